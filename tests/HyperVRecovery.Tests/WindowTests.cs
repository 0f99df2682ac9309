/*
 * Drives the recovery windows on a real message loop and checks what they show and do. The mode
 * dialog is tested by raising hover and click from its Shown handler, because ShowDialog blocks
 * until the dialog closes. The main-window tests open a shared test image and scan a partition.
 * They then browse the folder tree and save files, pumping messages until the window's worker
 * thread ends. One test holds that worker from a FileFound handler so that Stop can be pressed
 * midway through a save.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TORTEZA.PrinoVex.Recovery.HyperVEngine;
using TORTEZA.PrinoVex.Recovery.HyperVPresentation;
using Xunit;

namespace HyperVRecovery.Tests
{
    /// <summary>
    /// The windows, under a display (Xvfb).
    /// </summary>
    [Collection("images")]
    public class WindowTests
    {
        /// <summary>
        /// Shared images supplied by the "images" collection fixture, so every test reads the same
        /// image files and folder.
        /// </summary>
        private readonly TestImages m_objImages;

        public WindowTests(TestImages p_objImages)
        {
            m_objImages = p_objImages;
        }

        /// <summary>
        /// Searches the whole control tree by name; Single throws when no control or more than one
        /// control has that name, which fails the test.
        /// </summary>
        private static T Find<T>(Control p_objParent, string p_strName) where T : Control
        {
            return (T)p_objParent.Controls.Find(p_strName, true).Single();
        }

        [Theory]
        [InlineData("QuickScanButton", true)]
        [InlineData("AdvanceScanButton", false)]
        public void ModeDialogClosesWithTheChoice(string p_strButton, bool p_bQuickScan)
        {
            using (RecoveryModeSelectionForm objForm = new RecoveryModeSelectionForm())
            {
                // Starts the flag at the opposite of the expected value, so the final assertion
                // can only pass if the button click set it.
                objForm.m_bQuickScanSelectedFlag = !p_bQuickScan;
                Button objButton = Find<Button>(objForm, p_strButton);
                string strInfo = null, strToolTip = null;
                // Shown runs once the modal loop is up, so the hover and the click happen inside
                // ShowDialog and the click closes it.
                objForm.Shown += delegate
                {
                    // OnMouseHover is protected, so it is invoked by reflection to raise the
                    // button's MouseHover event without a real mouse.
                    typeof(Control).GetMethod("OnMouseHover", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(objButton, new object[] { EventArgs.Empty });
                    strInfo = Find<Label>(objForm, "ScanInfoLabel").Text;
                    // The tooltip component is a non-public field, read by reflection so its text
                    // for the button can be compared with the button's Tag.
                    ToolTip objToolTip = (ToolTip)typeof(RecoveryModeSelectionForm).GetField("ButtonToolTipStrip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objForm);
                    strToolTip = objToolTip.GetToolTip(objButton);
                    objButton.PerformClick();
                };
                Assert.Equal(DialogResult.OK, objForm.ShowDialog());
                Assert.Equal(p_bQuickScan, objForm.m_bQuickScanSelectedFlag);
                Assert.Equal(TORTEZA.PrinoVex.Recovery.HyperVPresentation.Message.CAPTION, objForm.Text);
                // The info label must have changed from its default prompt, which shows the hover
                // handler ran.
                Assert.NotEqual("Please select the recovery mode.", strInfo);
                Assert.Equal(objButton.Tag.ToString(), strToolTip);
            }
        }

        /// <summary>
        /// Selects one partition row by index and starts a scan, then pumps messages until the scan
        /// thread has ended.
        /// </summary>
        private static void ScanAndWait(MainForm p_objForm, int p_iPartition)
        {
            ListView objPartitions = Find<ListView>(p_objForm, "PartitionListView");
            objPartitions.Items[p_iPartition].Selected = true;
            Find<Button>(p_objForm, "ScanButton").PerformClick();
            Wait(p_objForm);
        }

        /// <summary>
        /// Runs the window's messages until its scan or save has ended.
        /// </summary>
        private static void Wait(MainForm p_objForm)
        {
            // The same thread field serves both scan and save. Pumping messages instead of joining
            // keeps the window handling its messages while the worker runs.
            while (p_objForm.m_ScanThread.IsAlive)
            {
                Application.DoEvents();
            }
            // One more pass handles messages that were posted just before the thread ended.
            Application.DoEvents();
        }

        [Fact]
        public void MainWindowOpensScansBrowsesAndRecovers()
        {
            using (MainForm objForm = new MainForm(null))
            {
                objForm.Show();
                objForm.OpenImage(m_objImages.Image("dynamic.vhd"), true);
                Assert.Equal(4, Find<ListView>(objForm, "PartitionListView").Items.Count);
                ScanAndWait(objForm, 0);

                TreeView objTree = Find<TreeView>(objForm, "FolderTreeView");
                // Takes the first child under the top node that is not LostFolders.
                TreeNode objRoot = objTree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text != "LostFolders");
                ListView objFiles = Find<ListView>(objForm, "FileListView");
                objTree.SelectedNode = objRoot;
                ListViewItem objDeleted = objFiles.Items.Cast<ListViewItem>().Single(i => i.Text == "DEL.TXT");
                // The test expects the sixth column to read Yes for the deleted file and No for a
                // file that was not deleted.
                Assert.Equal("Yes", objDeleted.SubItems[5].Text);
                Assert.Equal("No", objFiles.Items.Cast<ListViewItem>().Single(i => i.Text == "ONE.TXT").SubItems[5].Text);

                objTree.SelectedNode = objRoot.Nodes.Cast<TreeNode>().Single(n => n.Text == "DIR1");
                Assert.Equal(new[] { "INNER.TXT" }, objFiles.Items.Cast<ListViewItem>().Select(i => i.Text));

                string strTarget = Path.Combine(m_objImages.Folder, "recovered");
                Directory.CreateDirectory(strTarget);
                // Each file item carries its DataRow in Tag. One live file and one deleted file
                // are saved together.
                objForm.RecoverFiles(new[] { (DataRow)objFiles.Items[0].Tag, (DataRow)objDeleted.Tag }, strTarget);
                Wait(objForm);
                Assert.Equal(m_objImages.Original("NTFS", "INNER.TXT"), File.ReadAllBytes(Path.Combine(strTarget, "INNER.TXT")));
                Assert.Equal(m_objImages.Original("NTFS", "DEL.TXT"), File.ReadAllBytes(Path.Combine(strTarget, "DEL.TXT")));
                // The status line must start by counting both saved files.
                Assert.StartsWith("2 file(s) saved", objForm.Controls.OfType<StatusStrip>().Single().Items["StatusLabel"].Text);
            }
        }

        /// <summary>
        /// The save runs on a worker thread, so Stop, pressed once the first file's name shows,
        /// ends it before the second file is written. The worker waits until Stop is pressed.
        /// </summary>
        [Fact]
        public void StopEndsARecover()
        {
            using (MainForm objForm = new MainForm(null))
            using (ManualResetEvent objStopped = new ManualResetEvent(false))
            {
                objForm.Show();
                objForm.OpenImage(m_objImages.Image("dynamic.vhd"), true);
                ScanAndWait(objForm, 0);
                VHDManager objVHDManager = (VHDManager)typeof(MainForm).GetField("m_objVHDManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(objForm);
                // The handler blocks the worker for up to 5000 ms until the test signals, so the
                // save stalls after a file is found.
                objVHDManager.FileFound += p => objStopped.WaitOne(5000);
                DataRow[] objRows = new[] { "ONE.TXT", "MULTI.BIN" }.Select(n => objVHDManager.m_objFilesTable.Rows.Cast<DataRow>().First(r => (string)r["strName"] == n)).ToArray();
                string strTarget = Path.Combine(m_objImages.Folder, "stopped");
                Directory.CreateDirectory(strTarget);
                ToolStripItem objStatus = objForm.Controls.OfType<StatusStrip>().Single().Items["StatusLabel"];
                objForm.RecoverFiles(objRows, strTarget);
                // Waits until the status shows the first file's name, or until the worker has
                // already ended.
                while (objForm.m_ScanThread.IsAlive && objStatus.Text != "ONE.TXT")
                {
                    Application.DoEvents();
                }
                Find<Button>(objForm, "StopButton").PerformClick();
                // Releases the blocked worker only after Stop was pressed, so it resumes with the
                // stop already requested.
                objStopped.Set();
                Wait(objForm);
                Assert.Equal(m_objImages.Original("NTFS", "ONE.TXT"), File.ReadAllBytes(Path.Combine(strTarget, "ONE.TXT")));
                string strSecond = Path.Combine(strTarget, "MULTI.BIN");
                // The second file may exist partly written, but it must not match the original in
                // full.
                Assert.False(File.Exists(strSecond) && File.ReadAllBytes(strSecond).SequenceEqual(m_objImages.Original("NTFS", "MULTI.BIN")));
            }
        }

        [Fact]
        public void MainWindowSearchesAWipedTableForPartitions()
        {
            using (MainForm objForm = new MainForm(null))
            {
                objForm.Show();
                // The test expects the wiped image to still show four partition entries, and a
                // scan of the second entry to find DIR1.
                objForm.OpenImage(m_objImages.Image("wiped.vhd"), true);
                Assert.Equal(4, Find<ListView>(objForm, "PartitionListView").Items.Count);
                ScanAndWait(objForm, 1);
                TreeNode objRoot = Find<TreeView>(objForm, "FolderTreeView").Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text != "LostFolders");
                Assert.Equal("DIR1", objRoot.Nodes[0].Text);
            }
        }
    }
}
