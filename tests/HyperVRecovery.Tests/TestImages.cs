using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using TORTEZA.PrinoVex.Recovery.HyperVEngine;
using Xunit;

namespace HyperVRecovery.Tests
{
    /// <summary>
    /// Makes the test images once for all tests, with make-images.sh.
    /// </summary>
    public class TestImages : IDisposable
    {
        public readonly string Folder;

        public TestImages()
        {
            Folder = Path.Combine(Path.GetTempPath(), "hyperv-tests-" + Guid.NewGuid().ToString("N"));
            string strScript = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "make-images.sh");
            Process objProcess = Process.Start(new ProcessStartInfo("bash", "\"" + strScript + "\" \"" + Folder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            });
            string strErrors = objProcess.StandardError.ReadToEnd();
            objProcess.WaitForExit();
            if (objProcess.ExitCode != 0)
            {
                throw new InvalidOperationException("make-images.sh failed: " + strErrors);
            }
        }

        public string Image(string p_strName)
        {
            return Path.Combine(Folder, p_strName);
        }

        /// <summary>
        /// The bytes a file was made with; FAT32, FAT16, NTFS or UNALIGNED.
        /// </summary>
        public byte[] Original(string p_strFileSystem, string p_strName)
        {
            return File.ReadAllBytes(Path.Combine(Folder, "files", p_strFileSystem, p_strName));
        }

        /// <summary>
        /// A VHDManager with the image opened and its partitions read, as the main window's quick
        /// mode does.
        /// </summary>
        public VHDManager Open(string p_strImage, out ArrayList p_objPartitions)
        {
            VHDManager objVHDManager = new VHDManager(Image(p_strImage), 1);
            Assert.True(objVHDManager.OpenVHDFile());
            Assert.True(objVHDManager.Init());
            p_objPartitions = objVHDManager.GetAllPartitions();
            return objVHDManager;
        }

        /// <summary>
        /// Scans partition p_iIndex of the image into a new files table, as the main window does,
        /// after p_objBeforeScan, if given, has seen the manager.
        /// </summary>
        public VHDManager Scan(string p_strImage, int p_iIndex, bool p_bQuickScan, Action<VHDManager> p_objBeforeScan = null)
        {
            ArrayList objPartitions;
            VHDManager objVHDManager = Open(p_strImage, out objPartitions);
            PartitionMetaData objPartition = (PartitionMetaData)objPartitions[p_iIndex];
            objVHDManager.m_objFilesTable = new DataTable(objPartition.m_strPartitionName);
            objVHDManager.AddColumns();
            p_objBeforeScan?.Invoke(objVHDManager);
            objVHDManager.StartScanProcess();
            Assert.True(objVHDManager.Scan(ref objPartition, p_bQuickScan));
            objVHDManager.StopScanProcess();
            return objVHDManager;
        }

        public void Dispose()
        {
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    [CollectionDefinition("images")]
    public class ImagesCollection : ICollectionFixture<TestImages>
    {
    }
}
