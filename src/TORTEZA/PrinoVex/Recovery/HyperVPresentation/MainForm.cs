/*
 * Drives one VHDManager at a time from the window. OpenFile asks for the recovery mode. OpenImage
 * then builds a manager, which CreateVHDManager wires to the window, and lists the partitions it
 * reports, falling back to SearchPartitions when none come. StartScan fills a fresh files table on
 * a worker thread, and its folder and file events are marshalled back with Invoke and BeginInvoke;
 * selecting a folder then lists the table's rows whose ParentSeqNo matches it. RecoverFiles
 * rebuilds each selected row as a FileMetaData and saves it on a worker thread, and the single
 * m_ScanThread field keeps a scan and a save from running together.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TORTEZA.PrinoVex.Recovery.HyperVEngine;

namespace TORTEZA.PrinoVex.Recovery.HyperVPresentation
{
    /// <summary>
    /// The main window: opens an image, lists its partitions, scans one into a folder tree and a
    /// file list, and recovers the selected files.
    /// </summary>
    public partial class MainForm : Form
    {
        /// <summary>
        /// Path given on the command line, or null; it is opened once the window is first shown.
        /// </summary>
        private string m_strStartImagePath;
        /// <summary>
        /// Null until an image is opened. OpenImage and SearchPartitions replace it, so the
        /// handlers read the field afresh each time.
        /// </summary>
        private VHDManager m_objVHDManager;
        /// <summary>
        /// The mode picked when the image was opened, reused by every later scan of that image.
        /// </summary>
        private bool m_bQuickScanSelectedFlag;
        /// <summary>
        /// Shared by scans and saves: while this thread is alive, StartScan and RecoverFiles return
        /// without doing anything.
        /// </summary>
        internal Thread m_ScanThread;
        /// <summary>
        /// Start of the current scan or save; VHDManager_UpdateTime measures the elapsed time from
        /// it.
        /// </summary>
        private DateTime m_ScanStartTime;
        /// <summary>
        /// Last elapsed time and percentage posted to the window, kept so that an unchanged value
        /// is not posted again.
        /// </summary>
        private string m_strElapsedTime;
        private int m_iPercentage;

        public MainForm(string p_strStartImagePath)
        {
            InitializeComponent();
            // Replaces the designer's title with Message.CAPTION, which the alert in OpenImage
            // uses too.
            this.Text = Message.CAPTION;
            m_strStartImagePath = p_strStartImagePath;
        }

        #region Events

        private void MainForm_Shown(object sender, EventArgs e)
        {
            // Opening here rather than in the constructor lets the mode dialog take an already
            // visible window as its owner.
            if (m_strStartImagePath != null)
            {
                OpenFile(m_strStartImagePath);
            }
        }

        private void OpenButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog objOpenFileDialog = new OpenFileDialog())
            {
                // All files are offered too; OpenImage turns away a file that the manager gives no
                // file type for.
                objOpenFileDialog.Filter = "VHD files (*.vhd)|*.vhd|All files (*.*)|*.*";
                if (objOpenFileDialog.ShowDialog(this) == DialogResult.OK)
                {
                    OpenFile(objOpenFileDialog.FileName);
                }
            }
        }

        private void ScanButton_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one item is selected, and its Tag is the
            // PartitionMetaData set in OpenImage.
            if (PartitionListView.SelectedItems.Count > 0)
            {
                StartScan((PartitionMetaData)PartitionListView.SelectedItems[0].Tag);
            }
        }

        private void StopButton_Click(object sender, EventArgs e)
        {
            // One Stop button serves both a scan and a save, so both are asked to stop; before an
            // image is opened there is nothing to stop.
            if (m_objVHDManager != null)
            {
                m_objVHDManager.StopScanProcess();
                m_objVHDManager.StopSaveProcess();
            }
        }

        private void RecoverButton_Click(object sender, EventArgs e)
        {
            if (FileListView.SelectedItems.Count == 0)
            {
                return;
            }
            using (FolderBrowserDialog objFolderBrowserDialog = new FolderBrowserDialog())
            {
                if (objFolderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The rows are read from the items here, on the window's thread, because the
                    // worker that saves them must not touch the list view.
                    DataRow[] objRows = new DataRow[FileListView.SelectedItems.Count];
                    for (int iIndex = 0; iIndex < objRows.Length; iIndex++)
                    {
                        objRows[iIndex] = (DataRow)FileListView.SelectedItems[iIndex].Tag;
                    }
                    RecoverFiles(objRows, objFolderBrowserDialog.SelectedPath);
                }
            }
        }

        /// <summary>
        /// Lists the files whose parent is the selected folder.
        /// </summary>
        private void FolderTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            FileListView.Items.Clear();
            NodeData objNodeData = e.Node.Tag as NodeData;
            // The table is null before the first image is opened, and it holds rows only after a
            // scan.
            DataTable objFilesTable = m_objVHDManager == null ? null : m_objVHDManager.m_objFilesTable;
            if (objNodeData == null || objFilesTable == null)
            {
                return;
            }
            FileListView.BeginUpdate();
            for (int iIndex = 0; iIndex < objFilesTable.Rows.Count; iIndex++)
            {
                DataRow objRow = objFilesTable.Rows[iIndex];
                // Every row of the table is tested on each selection. A row whose ParentSeqNo is
                // not a string gives null and never matches.
                if (objNodeData.m_strSeqNo.Equals(objRow["ParentSeqNo"] as string))
                {
                    bool bDeleted = Convert.ToBoolean(objRow["IsDeleted"]);
                    // Each of these cells is cast to string, so these columns must hold strings
                    // for every row listed here.
                    ListViewItem objItem = new ListViewItem(new string[] {
                        (string)objRow["strName"], (string)objRow["RealSize"], (string)objRow["Created"],
                        (string)objRow["Modified"], (string)objRow["Accessed"], bDeleted ? "Yes" : "No" });
                    // The row rides on the item so that RecoverButton_Click can pass it to
                    // RecoverFiles.
                    objItem.Tag = objRow;
                    if (bDeleted)
                    {
                        objItem.ForeColor = Color.Red;
                    }
                    FileListView.Items.Add(objItem);
                }
            }
            FileListView.EndUpdate();
        }

        private void VHDManager_FolderFound(ParamsForProgress p_objParams)
        {
            // Invoke holds the worker until the node is placed, so nodes enter the tree in the
            // order they are reported.
            this.Invoke((MethodInvoker)delegate
            {
                TreeNode objChildNode = p_objParams.m_objChildNode;
                // A node already in a tree or under a parent is not added again, since a TreeNode
                // can sit in only one place and adding it twice throws.
                if (objChildNode.TreeView != null || objChildNode.Parent != null)
                {
                    return;
                }
                NodeData objNodeData = objChildNode.Tag as NodeData;
                if (objNodeData != null && objNodeData.m_bisDeleted)
                {
                    objChildNode.ForeColor = Color.Red;
                }
                // The machine node comes as its own parent and is the root of the tree.
                if (p_objParams.m_objParentNode == null || p_objParams.m_objParentNode == objChildNode)
                {
                    FolderTreeView.Nodes.Add(objChildNode);
                }
                else
                {
                    // The parent may not be in the tree yet, because a folder can be met before
                    // its parent. The child then appears along with the parent once that parent is
                    // attached.
                    p_objParams.m_objParentNode.Nodes.Add(objChildNode);
                }
            });
        }

        /// <summary>
        /// Raised on the worker thread of a scan or a save.
        /// </summary>
        private void VHDManager_FileFound(ParamsForProgress p_objParams)
        {
            // Only the latest name is shown. BeginInvoke lets the worker go on without waiting,
            // and a call made on the window's own thread sets the label directly.
            MethodInvoker objShowName = delegate { StatusLabel.Text = p_objParams.m_strFileName; };
            if (this.InvokeRequired)
            {
                this.BeginInvoke(objShowName);
            }
            else
            {
                objShowName();
            }
        }

        /// <summary>
        /// The engine reports progress and time very often; only a change of what is shown is
        /// passed on, so the window's thread is not flooded. Progress reports refresh the elapsed
        /// time too, as some readers report no time.
        /// </summary>
        private void VHDManager_UpdateProgress(int p_iPercentage)
        {
            VHDManager_UpdateTime();
            // ProgressBar.Value throws outside its range, which is 0 to 100 here. So a report of
            // 120 shows as 100, and a report of -5 as 0.
            int iPercentage = Math.Max(0, Math.Min(100, p_iPercentage));
            // Reports of 41, 41 and 42 post two updates, not three.
            if (iPercentage != m_iPercentage)
            {
                m_iPercentage = iPercentage;
                this.BeginInvoke((MethodInvoker)delegate { ScanProgressBar.Value = iPercentage; });
            }
        }

        private void VHDManager_UpdateTime()
        {
            // The text changes at most once a second, so at most one update per second reaches the
            // window.
            string strElapsedTime = (DateTime.Now - m_ScanStartTime).ToString(@"hh\:mm\:ss");
            if (strElapsedTime != m_strElapsedTime)
            {
                m_strElapsedTime = strElapsedTime;
                this.BeginInvoke((MethodInvoker)delegate { ElapsedTimeLabel.Text = strElapsedTime; });
            }
        }

        private void VHDManager_UpdateProgressInDriveList(int p_iPercentage, int p_iPartitionCount, string p_strCurPartitionName)
        {
            // This event is raised only during SearchPartitions, which runs on the window's
            // thread. So the label is set directly, and Refresh repaints the strip while that
            // thread is busy. The reported count runs one above the partitions found: a count of 5
            // shows "found 4".
            StatusLabel.Text = "Searching for partitions: " + p_iPercentage + "%, found " + (p_iPartitionCount - 1) +
                (string.IsNullOrEmpty(p_strCurPartitionName) ? string.Empty : ", the last " + p_strCurPartitionName);
            StatusStrip.Refresh();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Asks for the recovery mode, then opens the image.
        /// </summary>
        private void OpenFile(string p_strImagePath)
        {
            using (RecoveryModeSelectionForm objModeForm = new RecoveryModeSelectionForm())
            {
                // Cancelling the mode dialog leaves the current image and its lists as they are.
                if (objModeForm.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                OpenImage(p_strImagePath, objModeForm.m_bQuickScanSelectedFlag);
            }
        }

        /// <summary>
        /// Reads the image's partitions, searching the whole image for them when its partition
        /// table gives none, and lists them.
        /// </summary>
        internal void OpenImage(string p_strImagePath, bool p_bQuickScanSelectedFlag)
        {
            m_bQuickScanSelectedFlag = p_bQuickScanSelectedFlag;
            PartitionListView.Items.Clear();
            FolderTreeView.Nodes.Clear();
            FileListView.Items.Clear();
            // The old manager's scan is stopped and its file closed before the manager is
            // replaced.
            if (m_objVHDManager != null)
            {
                m_objVHDManager.StopScanProcess();
                m_objVHDManager.CloseFile();
            }
            // Every manager is built through CreateVHDManager, so its progress, time, folder and
            // file events reach this window.
            m_objVHDManager = CreateVHDManager(new VHDManager(p_strImagePath, 1));
            if (!m_objVHDManager.OpenVHDFile())
            {
                // A file that cannot be opened leaves the three lists empty and the status text
                // unchanged.
                return;
            }
            ArrayList objPartitions = null;
            // Quick mode reads the partition table through Init. Advanced mode checks the file
            // type first and lists partitions only when the type is not Nil.
            if (p_bQuickScanSelectedFlag)
            {
                m_objVHDManager.Init();
                objPartitions = m_objVHDManager.GetAllPartitions();
            }
            else
            {
                VHDCommonStructures.FILE_TYPE objFileType = (VHDCommonStructures.FILE_TYPE)m_objVHDManager.CheckVHDFileType();
                if (objFileType != VHDCommonStructures.FILE_TYPE.Nil)
                {
                    m_objVHDManager.AdvanceScanForPartitionList(objFileType, false);
                    objPartitions = m_objVHDManager.GetAllPartitions();
                }
            }
            // An empty file type marks a file that is not a VHD. This check comes before the deep
            // search, so such a file is never searched.
            if (m_objVHDManager.m_strFileType.Equals(string.Empty))
            {
                StatusLabel.Text = "Not a VHD file.";
                PrinoVex.Gadgets.Util.ShowAlert(Message.CAPTION, "The selected file is not a VHD file.");
                return;
            }
            if (objPartitions == null || objPartitions.Count == 0)
            {
                // When the table gives no partition, as with a wiped table, the slower deep search
                // runs instead, and it also replaces m_objVHDManager.
                objPartitions = SearchPartitions(p_strImagePath);
            }
            foreach (PartitionMetaData objPartition in objPartitions)
            {
                // Size is shown with one decimal after dividing by 1048576: 40960 sectors of 512
                // bytes are 20971520 bytes and show as 20.0 MB.
                ListViewItem objItem = new ListViewItem(new string[] {
                    objPartition.m_strPartitionName, objPartition.m_PARTITION_TYPE.ToString(),
                    (objPartition.m_lActualSizeInBytes / 1048576.0).ToString("0.0") + " MB" });
                objItem.Tag = objPartition;
                PartitionListView.Items.Add(objItem);
            }
            StatusLabel.Text = objPartitions.Count + " partition(s) in " + p_strImagePath;
        }

        /// <summary>
        /// The deep partition search, for an image whose partition table gives no partition.
        /// </summary>
        private ArrayList SearchPartitions(string p_strImagePath)
        {
            ArrayList objPartitions;
            // The quick or advanced manager is closed and replaced by a deep one, which the later
            // scans of the listed partitions then use.
            m_objVHDManager.CloseFile();
            m_objVHDManager = CreateVHDManager(new VHDManager(p_strImagePath, 1, "deep"));
            // Only this manager reports search progress. It reports on this thread, since the
            // search runs synchronously and blocks the window until it ends.
            m_objVHDManager.eUpdateProgressInDriveList += VHDManager_UpdateProgressInDriveList;
            m_objVHDManager.OpenVHDFile();
            UInt16 uiFileType = m_objVHDManager.InitForDeepScan();
            m_objVHDManager.StartScanProcess();
            // The search runs between StartScanProcess and StopScanProcess; its last argument is
            // false only for a dynamic image, as in the tests.
            m_objVHDManager.DeepScanPartitionFinder(0, out objPartitions, uiFileType != (UInt16)VHDCommonStructures.FILE_TYPE.DynamicVHD);
            m_objVHDManager.StopScanProcess();
            // Called after the search with true, as the tests do before scanning a partition found
            // this way.
            m_objVHDManager.AdvanceScanForPartitionList((VHDCommonStructures.FILE_TYPE)uiFileType, true);
            return objPartitions;
        }

        private VHDManager CreateVHDManager(VHDManager p_objVHDManager)
        {
            p_objVHDManager.FolderFound += VHDManager_FolderFound;
            p_objVHDManager.FileFound += VHDManager_FileFound;
            p_objVHDManager.eUpdateProgress += VHDManager_UpdateProgress;
            p_objVHDManager.eUpdateTime += VHDManager_UpdateTime;
            return p_objVHDManager;
        }

        /// <summary>
        /// Scans the partition on a worker thread into a new files table named after it.
        /// </summary>
        internal void StartScan(PartitionMetaData p_objPartition)
        {
            // A second scan, or a scan started during a save, is ignored without notice.
            if (m_ScanThread != null && m_ScanThread.IsAlive)
            {
                return;
            }
            FolderTreeView.Nodes.Clear();
            FileListView.Items.Clear();
            ScanProgressBar.Value = 0;
            m_iPercentage = 0;
            // The old table is replaced rather than emptied, and AddColumns must run before Scan
            // fills it.
            m_objVHDManager.m_objFilesTable = new DataTable(p_objPartition.m_strPartitionName);
            m_objVHDManager.AddColumns();
            // StartScanProcess comes before the thread starts. StopScanProcess ends the process,
            // called either from the Stop button or after Scan returns.
            m_objVHDManager.StartScanProcess();
            m_ScanStartTime = DateTime.Now;
            StatusLabel.Text = "Scanning " + p_objPartition.m_strPartitionName;
            // Local copies fix the manager and mode for this run, even if another image is opened
            // while the thread works.
            VHDManager objVHDManager = m_objVHDManager;
            bool bQuickScanSelectedFlag = m_bQuickScanSelectedFlag;
            m_ScanThread = new Thread(delegate ()
            {
                objVHDManager.Scan(ref p_objPartition, bQuickScanSelectedFlag);
                objVHDManager.StopScanProcess();
                this.BeginInvoke((MethodInvoker)delegate
                {
                    StatusLabel.Text = "Scan ended: " + objVHDManager.m_objFilesTable.Rows.Count + " file(s) found.";
                });
            });
            // A background thread does not keep the process alive once the window closes.
            m_ScanThread.IsBackground = true;
            m_ScanThread.Start();
        }

        /// <summary>
        /// Saves the files of the given rows of the files table into the folder, on a worker
        /// thread.
        /// </summary>
        internal void RecoverFiles(DataRow[] p_objRows, string p_strTargetFolder)
        {
            // Uses the scan's thread field, so a recovery started during a scan, or during another
            // recovery, is ignored.
            if (m_ScanThread != null && m_ScanThread.IsAlive)
            {
                return;
            }
            VHDManager objVHDManager = m_objVHDManager;
            // StartSaveProcess comes before the worker starts; the Stop button reaches the save
            // through StopSaveProcess.
            objVHDManager.StartSaveProcess();
            m_ScanStartTime = DateTime.Now;
            m_ScanThread = new Thread(delegate () { SaveFiles(objVHDManager, p_objRows, p_strTargetFolder); });
            m_ScanThread.IsBackground = true;
            m_ScanThread.Start();
        }

        private void SaveFiles(VHDManager p_objVHDManager, DataRow[] p_objRows, string p_strTargetFolder)
        {
            // Runs on the worker thread. Each row's columns, under the names AddColumns gives
            // them, are copied back into a FileMetaData for Save, and only saves that return true
            // are counted.
            int iSavedCount = 0;
            foreach (DataRow objRow in p_objRows)
            {
                FileMetaData objFileMetaData = new FileMetaData();
                objFileMetaData.m_strName = (string)objRow["strName"];
                objFileMetaData.m_strType = objRow["strType"] as string;
                objFileMetaData.m_lAllocationSize = Convert.ToInt64(objRow["AllocationSize"]);
                objFileMetaData.m_lRealSize = Convert.ToInt64(objRow["RealSize"]);
                objFileMetaData.m_Created = Convert.ToDateTime(objRow["Created"]);
                objFileMetaData.m_Modified = Convert.ToDateTime(objRow["Modified"]);
                objFileMetaData.m_Accessed = Convert.ToDateTime(objRow["Accessed"]);
                objFileMetaData.m_bIsDeleted = Convert.ToBoolean(objRow["IsDeleted"]);
                objFileMetaData.m_FILEFLAG = (VHDCommonStructures.FILE_FLAGS)objRow["FILEFLAG"];
                objFileMetaData.m_uiRootDIRSectorNo = Convert.ToUInt32(objRow["RootDIRSectorNo"]);
                objFileMetaData.m_lFileEntryOffsetOrClusterNo = Convert.ToInt64(objRow["FileEntryOffset"]);
                objFileMetaData.m_PARTITION_TYPE = (VHDCommonStructures.PARTITION_TYPE)objRow["PARTITION_TYPE"];
                objFileMetaData.m_strSeqNo = objRow["SeqNo"] as string;
                objFileMetaData.m_strParentSeqNo = objRow["ParentSeqNo"] as string;
                // The target folder is passed as both ref arguments, as the tests also do, and
                // each file is written directly into it.
                if (p_objVHDManager.Save(ref objFileMetaData, ref p_strTargetFolder, ref p_strTargetFolder))
                {
                    iSavedCount++;
                }
            }
            p_objVHDManager.StopSaveProcess();
            // Save sets m_bFilePathExceedsFlag when a path was too long. The tests show that Save
            // still writes the file in that case and adds a line to PathExceededFiles.csv in the
            // target folder.
            string strStatus = iSavedCount + " file(s) saved to " + p_strTargetFolder + "." + (p_objVHDManager.m_bFilePathExceedsFlag
                ? " PathExceededFiles.csv in that folder lists the paths that were too long." : string.Empty);
            this.BeginInvoke((MethodInvoker)delegate { StatusLabel.Text = strStatus; });
        }

        #endregion
    }
}
