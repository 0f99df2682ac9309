/*
 * Tests VHDManager end to end on images from the TestImages fixture. The tests cover footer types,
 * partition lists from the table and from the deep search, scans that raise FolderFound and fill
 * the files table, and saves compared byte for byte with the originals. They keep the order the
 * window relies on: OpenVHDFile, then Init or a partition search, then a new DataTable with
 * AddColumns, then StartScanProcess and Scan, and StartSaveProcess before Save. TestFiles.FromRow
 * turns a files table row back into the FileMetaData that Save takes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TORTEZA.PrinoVex.Recovery.HyperVEngine;
using Xunit;

namespace HyperVRecovery.Tests
{
    /// <summary>
    /// Tests in the images collection run one at a time, and xUnit hands each instance the
    /// collection's shared TestImages.
    /// </summary>
    [Collection("images")]
    public class VHDManagerTests
    {
        private readonly TestImages m_objImages;

        public VHDManagerTests(TestImages p_objImages)
        {
            m_objImages = p_objImages;
        }

        [Theory]
        [InlineData("fixed.vhd", 2)]
        [InlineData("dynamic.vhd", 3)]
        [InlineData("differencing.vhd", 4)]
        [InlineData("notvhd.bin", 0)]
        public void CheckVHDFileTypeReadsTheFooter(string p_strImage, int p_iType)
        {
            // CheckVHDFileType needs the file opened first; notvhd.bin, with no VHD footer, gives
            // 0.
            VHDManager objVHDManager = new VHDManager(m_objImages.Image(p_strImage), 1);
            objVHDManager.OpenVHDFile();
            Assert.Equal(p_iType, objVHDManager.CheckVHDFileType());
        }

        /// <summary>
        /// The fourth partition is the logical one inside the extended partition.
        /// </summary>
        [Theory]
        [InlineData("fixed.vhd")]
        [InlineData("dynamic.vhd")]
        public void InitListsEveryPartition(string p_strImage)
        {
            ArrayList objPartitions;
            m_objImages.Open(p_strImage, out objPartitions);
            // Each entry is the type, the start sector and the actual size in 512-byte sectors.
            // The first three partitions sit back to back: 2048 + 40960 = 43008, and 43008 + 81920
            // = 124928.
            Assert.Equal(new[] { "NTFS 2048 40960", "FAT32_WITH_CHS 43008 81920", "FAT16_WITH_LBA 124928 32768", "FAT16_WITH_LBA 159744 14336" },
                objPartitions.Cast<PartitionMetaData>().Select(p => p.m_PARTITION_TYPE + " " + p.m_uiOffsetInSectors + " " + p.m_lActualSizeInBytes / 512));
            // Byte offsets are checked only on the fixed image, where each one is its start sector
            // times 512.
            if (p_strImage == "fixed.vhd")
            {
                Assert.Equal(new long[] { 2048 * 512, 43008 * 512, 124928 * 512, 159744 * 512 },
                    objPartitions.Cast<PartitionMetaData>().Select(p => p.m_lOffsetInBytes));
            }
        }

        /// <summary>
        /// A 4.5 GB FAT32 partition, then a logical partition past 4 GB of the image: the table's
        /// offsets, the deep search's sizes, and FAR's second cluster past 4 GB of the data.
        /// </summary>
        [Fact]
        public void PartitionsAndFoldersPast4GB()
        {
            ArrayList objPartitions;
            m_objImages.Open("big.vhd", out objPartitions);
            // The logical partition starts at sector 9441280, which is 4833935360 bytes. That is
            // above the 4294967296 a 32-bit offset can reach, so its byte offset must be kept in a
            // long.
            Assert.Equal(new uint[] { 2048, 9441280 }, objPartitions.Cast<PartitionMetaData>().Select(p => p.m_uiOffsetInSectors));

            VHDManager objVHDManager = new VHDManager(m_objImages.Image("big.vhd"), 1, "deep");
            objVHDManager.OpenVHDFile();
            // InitForDeepScan gives the same value here that CheckVHDFileType gives for fixed.vhd.
            Assert.Equal(2, objVHDManager.InitForDeepScan());
            objVHDManager.StartScanProcess();
            objVHDManager.DeepScanPartitionFinder(0, out objPartitions, true);
            // 1048576 is sector 2048 times 512, and 4833935360 is sector 9441280 times 512, so the
            // search agrees with the table.
            Assert.Equal(new[] { "FAT32_WITH_CHS 1048576", "FAT16_WITH_LBA 4833935360" },
                objPartitions.Cast<PartitionMetaData>().Select(p => p.m_PARTITION_TYPE + " " + p.m_lOffsetInBytes));
            // The table gives 9437184 sectors, which is 4831838208 bytes or 4.5 GB. The size the
            // search finds may fall short of that by up to 1048576 bytes, but may not exceed it.
            Assert.InRange(((PartitionMetaData)objPartitions[0]).m_lTotalSizeInBytes, 9437184L * 512 - 1048576, 9437184L * 512);

            List<ParamsForProgress> objFolders = new List<ParamsForProgress>();
            objVHDManager = m_objImages.Scan("big.vhd", 0, true, m => m.FolderFound += objFolders.Add);
            // FAR is found by its node's text, and the sequence number in the node's NodeData
            // links it to its rows in the files table.
            string strFarSeqNo = ((NodeData)objFolders.Single(f => f.m_objChildNode.Text == "FAR").m_objChildNode.Tag).m_strSeqNo;
            Assert.Equal(150, objVHDManager.m_objFilesTable.Rows.Cast<DataRow>().Count(r => (string)r["ParentSeqNo"] == strFarSeqNo));
        }

        [Fact]
        public void InitFailsOnADynamicImageWithoutItsHeader()
        {
            VHDManager objVHDManager = new VHDManager(m_objImages.Image("truncated.vhd"), 1);
            // The file opens, yet Init, which needs the dynamic header, reports failure.
            Assert.True(objVHDManager.OpenVHDFile());
            Assert.False(objVHDManager.Init());
        }

        [Fact]
        public void InitPassesOverAnUnsupportedPartition()
        {
            ArrayList objPartitions;
            m_objImages.Open("linuxfirst.vhd", out objPartitions);
            // The first partition, at sector 2048, is left out, while the three after it keep
            // their places.
            Assert.Equal(new uint[] { 43008, 124928, 159744 },
                objPartitions.Cast<PartitionMetaData>().Select(p => p.m_uiOffsetInSectors));
        }

        [Fact]
        public void AdvanceModeListsTheSamePartitions()
        {
            VHDManager objVHDManager = new VHDManager(m_objImages.Image("dynamic.vhd"), 1);
            objVHDManager.OpenVHDFile();
            // Advance mode, given the type read from the footer, lists the same start sectors that
            // Init lists for this image.
            Assert.True(objVHDManager.AdvanceScanForPartitionList((VHDCommonStructures.FILE_TYPE)objVHDManager.CheckVHDFileType(), false));
            Assert.Equal(new uint[] { 2048, 43008, 124928, 159744 },
                objVHDManager.GetAllPartitions().Cast<PartitionMetaData>().Select(p => p.m_uiOffsetInSectors));
        }

        /// <summary>
        /// The FAT16 partition lies right after the FAT32 one, so skipping past FAT32 must not
        /// overshoot it. The first search runs with nobody listening to its progress.
        /// </summary>
        [Fact]
        public void DeepScanFindsThePartitionsOfAWipedTable()
        {
            VHDManager objVHDManager = new VHDManager(m_objImages.Image("wiped.vhd"), 1, "deep");
            objVHDManager.OpenVHDFile();
            // The table is wiped, so Init fails and only the deep search can find the partitions.
            Assert.False(objVHDManager.Init());
            List<string> objReports = new List<string>();
            Assert.Equal(2, objVHDManager.InitForDeepScan());
            objVHDManager.StartScanProcess();
            ArrayList objPartitions;
            // This first search runs before any handler is added to eUpdateProgressInDriveList.
            objVHDManager.DeepScanPartitionFinder(0, out objPartitions, true);
            Assert.Equal(4, objPartitions.Count);
            objVHDManager.eUpdateProgressInDriveList += (p, c, n) => objReports.Add(c + " " + n);
            objVHDManager.DeepScanPartitionFinder(0, out objPartitions, true);
            // Each byte offset is a start sector times 512, for sectors 2048, 43008, 124928 and
            // 159744, the same places as in fixed.vhd.
            Assert.Equal(new[] { "NTFS 1048576", "FAT32_WITH_CHS 22020096", "FAT16_WITH_LBA 63963136", "FAT16_WITH_LBA 81788928" },
                objPartitions.Cast<PartitionMetaData>().Select(p => p.m_PARTITION_TYPE + " " + p.m_lOffsetInBytes));
            // With four partitions found, the reported count reaches 5, the number MainForm lowers
            // by one when it shows it.
            Assert.Contains("5 FAT16_WITH_LBA", objReports);

            // After AdvanceScanForPartitionList with true, a partition found by the search scans
            // like one from the table: the FAT16 partition at 63963136 yields INNER.TXT.
            Assert.True(objVHDManager.AdvanceScanForPartitionList(VHDCommonStructures.FILE_TYPE.FixedVHD, true));
            PartitionMetaData objPartition = (PartitionMetaData)objPartitions[2];
            objVHDManager.m_objFilesTable = new DataTable(objPartition.m_strPartitionName);
            objVHDManager.AddColumns();
            Assert.True(objVHDManager.Scan(ref objPartition, false));
            Assert.Contains("INNER.TXT", objVHDManager.m_objFilesTable.Rows.Cast<DataRow>().Select(r => (string)r["strName"]));
        }

        /// <summary>
        /// On a dynamic image the search finds boot sectors by their place in the file, yet the
        /// scans and the save read the partition through the block table from its disk sector.
        /// </summary>
        [Fact]
        public void DeepScanOfADynamicImageScansAndSavesItsPartitions()
        {
            VHDManager objVHDManager = new VHDManager(m_objImages.Image("wiped-dynamic.vhd"), 1, "deep");
            objVHDManager.OpenVHDFile();
            // The deep init gives the same value here that CheckVHDFileType gives for dynamic.vhd.
            // The finder gets false, as SearchPartitions passes for a dynamic image.
            Assert.Equal(3, objVHDManager.InitForDeepScan());
            objVHDManager.StartScanProcess();
            ArrayList objPartitions;
            objVHDManager.DeepScanPartitionFinder(0, out objPartitions, false);
            Assert.True(objVHDManager.AdvanceScanForPartitionList(VHDCommonStructures.FILE_TYPE.DynamicVHD, true));
            foreach (string strFileSystem in new[] { "NTFS", "FAT32" })
            {
                foreach (bool bQuickScan in new[] { true, false })
                {
                    PartitionMetaData objPartition = objPartitions.Cast<PartitionMetaData>().First(p => p.m_PARTITION_TYPE.ToString().StartsWith(strFileSystem));
                    objVHDManager.m_objFilesTable = new DataTable(objPartition.m_strPartitionName);
                    objVHDManager.AddColumns();
                    // Each of the four runs gets a fresh table, a fresh StartScanProcess and its
                    // own target folder, so no run sees another run's rows or files.
                    objVHDManager.StartScanProcess();
                    Assert.True(objVHDManager.Scan(ref objPartition, bQuickScan));
                    string strTarget = Path.Combine(m_objImages.Folder, "saved-wiped-dynamic-" + strFileSystem + bQuickScan);
                    Directory.CreateDirectory(strTarget);
                    // Single requires exactly one MULTI.BIN row in the partition.
                    FileMetaData objFile = TestFiles.FromRow(objVHDManager.m_objFilesTable.Rows.Cast<DataRow>().Single(r => (string)r["strName"] == "MULTI.BIN"));
                    objVHDManager.StartSaveProcess();
                    Assert.True(objVHDManager.Save(ref objFile, ref strTarget, ref strTarget));
                    Assert.Equal(m_objImages.Original(strFileSystem, "MULTI.BIN"), File.ReadAllBytes(Path.Combine(strTarget, "MULTI.BIN")));
                }
            }
        }

        /// <summary>
        /// The folder tree and the files table of a scan: the partition's root under the machine
        /// node, DIR1 under the root, the files under their folders with their sizes, and the
        /// deleted file marked. FAT keeps the deleted name with its first letter lost.
        /// </summary>
        [Theory]
        [InlineData("fixed.vhd", 0, "NTFS", true)]
        [InlineData("fixed.vhd", 0, "NTFS", false)]
        [InlineData("fixed.vhd", 1, "FAT32", true)]
        [InlineData("fixed.vhd", 1, "FAT32", false)]
        [InlineData("fixed.vhd", 2, "FAT16", true)]
        [InlineData("fixed.vhd", 2, "FAT16", false)]
        [InlineData("dynamic.vhd", 0, "NTFS", true)]
        [InlineData("dynamic.vhd", 0, "NTFS", false)]
        [InlineData("dynamic.vhd", 1, "FAT32", true)]
        [InlineData("dynamic.vhd", 1, "FAT32", false)]
        public void ScanFindsTheFoldersAndFiles(string p_strImage, int p_iPartition, string p_strFileSystem, bool p_bQuickScan)
        {
            ArrayList objPartitions;
            VHDManager objVHDManager = m_objImages.Open(p_strImage, out objPartitions);
            List<ParamsForProgress> objFolders = new List<ParamsForProgress>();
            List<string> objFileNames = new List<string>();
            objVHDManager.FolderFound += objFolders.Add;
            objVHDManager.FileFound += p => objFileNames.Add(p.m_strFileName);
            PartitionMetaData objPartition = (PartitionMetaData)objPartitions[p_iPartition];
            objVHDManager.m_objFilesTable = new DataTable(objPartition.m_strPartitionName);
            objVHDManager.AddColumns();
            objVHDManager.StartScanProcess();
            Assert.True(objVHDManager.Scan(ref objPartition, p_bQuickScan));

            // The first folder reported is the machine node, which is reported as its own parent.
            TreeNode objMachineNode = objFolders[0].m_objChildNode;
            Assert.Same(objMachineNode, objFolders[0].m_objParentNode);
            // The partition's root is the one other child of the machine node, apart from
            // LostFolders.
            ParamsForProgress objRoot = objFolders.Single(f => f.m_objParentNode == objMachineNode && f.m_objChildNode != objMachineNode && f.m_objChildNode.Text != "LostFolders");
            ParamsForProgress objDir = objFolders.Single(f => f.m_objChildNode.Text == "DIR1");
            Assert.Same(objRoot.m_objChildNode, objDir.m_objParentNode);
            string strRootSeqNo = ((NodeData)objRoot.m_objChildNode.Tag).m_strSeqNo;
            string strDirSeqNo = ((NodeData)objDir.m_objChildNode.Tag).m_strSeqNo;

            // On FAT the deleted DEL.TXT is listed as _EL.TXT, while its length is still taken
            // from the original DEL.TXT.
            string strDeleted = p_strFileSystem == "NTFS" ? "DEL.TXT" : "_EL.TXT";
            foreach (string strName in new[] { "ONE.TXT", "MULTI.BIN", "INNER.TXT", strDeleted })
            {
                DataRow objRow = objVHDManager.m_objFilesTable.Rows.Cast<DataRow>()
                    .Single(r => (string)r["strName"] == strName && (string)r["ParentSeqNo"] == (strName == "INNER.TXT" ? strDirSeqNo : strRootSeqNo));
                long lLength = m_objImages.Original(p_strFileSystem, strName == strDeleted ? "DEL.TXT" : strName).Length;
                // The smaller of the two size columns must equal the original length. For example,
                // a row with sizes 4096 and 11 passes for an 11-byte file.
                Assert.Equal(lLength, Math.Min(Convert.ToInt64(objRow["AllocationSize"]), Convert.ToInt64(objRow["RealSize"])));
                Assert.Equal(strName == strDeleted, Convert.ToBoolean(objRow["IsDeleted"]));
                // Every checked file must also have been reported through FileFound.
                Assert.Contains(strName, objFileNames);
            }
            // Counts the rows under the given parent whose names start with the prefix.
            Func<string, string, int> Count = (p_strPrefix, p_strParentSeqNo) => objVHDManager.m_objFilesTable.Rows.Cast<DataRow>()
                .Count(r => ((string)r["strName"]).StartsWith(p_strPrefix) && (string)r["ParentSeqNo"] == p_strParentSeqNo);
            if (p_strFileSystem == "NTFS")
            {
                // The records of MANY's files lie in later pieces of the $MFT.
                Assert.Equal(400, Count("G", ((NodeData)objFolders.Single(f => f.m_objChildNode.Text == "MANY").m_objChildNode.Tag).m_strSeqNo));
                // CLEVEL, BLEVEL and ALEVEL are met before their parents, and so is LEAF.TXT.
                ParamsForProgress objC = objFolders.Single(f => f.m_objChildNode.Text == "CLEVEL");
                Assert.Equal("BLEVEL", objC.m_objParentNode.Text);
                Assert.Equal("ALEVEL", objFolders.Single(f => f.m_objChildNode.Text == "BLEVEL").m_objParentNode.Text);
                Assert.Equal(1, Count("LEAF.TXT", ((NodeData)objC.m_objChildNode.Tag).m_strSeqNo));
                return;
            }

            // FAT: a folder's and the root's entries past their first cluster, a file after a
            // read-only one, and a long name with 0xFF in its UTF-16 bytes.
            ParamsForProgress objBig = objFolders.Single(f => f.m_objChildNode.Text == "BIG");
            Assert.Same(objRoot.m_objChildNode, objBig.m_objParentNode);
            string strBigSeqNo = ((NodeData)objBig.m_objChildNode.Tag).m_strSeqNo;
            Assert.Equal(150, Count("F", strBigSeqNo));
            Assert.Equal(130, Count("R", strRootSeqNo));
            Assert.Equal(1, Count("AFTER.TXT", strDirSeqNo));
            Assert.Equal(1, Count("crème ÿ.txt", strRootSeqNo));
        }

        [Theory]
        [InlineData("fixed.vhd", 0, "NTFS")]
        [InlineData("fixed.vhd", 1, "FAT32")]
        [InlineData("fixed.vhd", 2, "FAT16")]
        [InlineData("dynamic.vhd", 0, "NTFS")]
        [InlineData("dynamic.vhd", 1, "FAT32")]
        public void SaveWritesEachFileWithItsBytes(string p_strImage, int p_iPartition, string p_strFileSystem)
        {
            // After a quick scan of the partition, every row of the table, deleted ones included,
            // is saved into one folder.
            VHDManager objVHDManager = m_objImages.Scan(p_strImage, p_iPartition, true);
            string strTarget = Path.Combine(m_objImages.Folder, "saved-" + p_strImage + p_iPartition);
            Directory.CreateDirectory(strTarget);
            objVHDManager.StartSaveProcess();
            foreach (DataRow objRow in objVHDManager.m_objFilesTable.Rows)
            {
                FileMetaData objFile = TestFiles.FromRow(objRow);
                Assert.True(objVHDManager.Save(ref objFile, ref strTarget, ref strTarget));
            }
            foreach (string strName in p_strFileSystem == "NTFS" ? new[] { "ONE.TXT", "MULTI.BIN", "INNER.TXT", "DEL.TXT", "RES.TXT", "SPARSE.BIN" } : new[] { "ONE.TXT", "MULTI.BIN", "INNER.TXT", "DEL.TXT", "GONE.BIN" })
            {
                // FAT saves deleted files under their listed names, with the first letter lost. So
                // DEL.TXT becomes _EL.TXT and GONE.BIN becomes _ONE.BIN, while the bytes must
                // still match the originals.
                string strSaved = Path.Combine(strTarget, p_strFileSystem == "NTFS" ? strName : strName == "DEL.TXT" ? "_EL.TXT" : strName == "GONE.BIN" ? "_ONE.BIN" : strName);
                Assert.Equal(m_objImages.Original(p_strFileSystem, strName), File.ReadAllBytes(strSaved));
            }
            // A short target path leaves the too-long flag unset.
            Assert.False(objVHDManager.m_bFilePathExceedsFlag);
        }

        /// <summary>
        /// Dynamic FAT32 with no volume label, whose root is still the partition's folder, and
        /// clusters that cross the 2 MB block ends: SMALL.TXT's one cluster, the last parts of TAIL.BIN and TAIL2.BIN, and FRAG.BIN's last
        /// part apart from the clusters before it.
        /// </summary>
        [Fact]
        public void DynamicFAT32SavesClustersAcrossBlockEnds()
        {
            List<ParamsForProgress> objFolders = new List<ParamsForProgress>();
            VHDManager objVHDManager = m_objImages.Scan("unaligned.vhd", 0, true, m => m.FolderFound += objFolders.Add);
            // DIR1's parent is the partition root, which is named Partition 1 when there is no
            // volume label, and the root is not marked deleted.
            TreeNode objDir = objFolders.Single(f => f.m_objChildNode.Text == "DIR1").m_objParentNode;
            Assert.Equal("Partition 1", objDir.Text);
            Assert.False(((NodeData)objDir.Tag).m_bisDeleted);
            string strTarget = Path.Combine(m_objImages.Folder, "saved-unaligned");
            Directory.CreateDirectory(strTarget);
            objVHDManager.StartSaveProcess();
            foreach (string strName in new[] { "INNER.TXT", "SMALL.TXT", "TAIL.BIN", "TAIL2.BIN", "FRAG.BIN" })
            {
                FileMetaData objFile = TestFiles.FromRow(objVHDManager.m_objFilesTable.Rows.Cast<DataRow>().Single(r => (string)r["strName"] == strName));
                Assert.True(objVHDManager.Save(ref objFile, ref strTarget, ref strTarget));
                Assert.Equal(m_objImages.Original("UNALIGNED", strName), File.ReadAllBytes(Path.Combine(strTarget, strName)));
            }
        }

        /// <summary>
        /// 20,100 folders, each walked in turn.
        /// </summary>
        [Theory]
        [InlineData("folders.vhd")]
        [InlineData("folders-dynamic.vhd")]
        public void ScanWalksThousandsOfFolders(string p_strImage)
        {
            List<string> objFolderNames = new List<string>();
            m_objImages.Scan(p_strImage, 0, true, m => m.FolderFound += p => objFolderNames.Add(p.m_objChildNode.Text));
            // Only four-letter names starting with P or D are counted, so the tree's other nodes
            // do not add to the 20100.
            Assert.Equal(20100, objFolderNames.Count(n => n.Length == 4 && (n[0] == 'P' || n[0] == 'D')));
        }

        [Theory]
        [InlineData("fixed.vhd")]
        [InlineData("dynamic.vhd")]
        public void SaveReportsAFileItCouldNotWrite(string p_strImage)
        {
            VHDManager objVHDManager = m_objImages.Scan(p_strImage, 0, true);
            // The target folder is never created, so Save must return false.
            string strTarget = Path.Combine(m_objImages.Folder, "missing-" + p_strImage);
            FileMetaData objFile = TestFiles.FromRow(objVHDManager.m_objFilesTable.Rows.Cast<DataRow>().First(r => (string)r["strName"] == "MULTI.BIN"));
            objVHDManager.StartSaveProcess();
            Assert.False(objVHDManager.Save(ref objFile, ref strTarget, ref strTarget));
        }

        [Fact]
        public void SaveListsATooLongTargetPath()
        {
            VHDManager objVHDManager = m_objImages.Scan("fixed.vhd", 0, true);
            // Three 100-letter folder names make a target of over 300 characters, beyond the usual
            // 260-character Windows path limit.
            string strTarget = Path.Combine(m_objImages.Folder, new string('a', 100), new string('b', 100), new string('c', 100));
            Directory.CreateDirectory(strTarget);
            DataRow objRow = objVHDManager.m_objFilesTable.Rows.Cast<DataRow>().First(r => (string)r["strName"] == "ONE.TXT");
            FileMetaData objFile = TestFiles.FromRow(objRow);
            objVHDManager.StartSaveProcess();
            // Save still returns true and writes the file. It also sets the flag and records the
            // file name and folder in PathExceededFiles.csv.
            Assert.True(objVHDManager.Save(ref objFile, ref strTarget, ref strTarget));
            Assert.True(objVHDManager.m_bFilePathExceedsFlag);
            // Each line of the CSV holds the file name and the target folder, with a comma before
            // the newline.
            Assert.Equal("ONE.TXT," + strTarget + ",\n", File.ReadAllText(Path.Combine(strTarget, "PathExceededFiles.csv")));
            Assert.Equal(m_objImages.Original("NTFS", "ONE.TXT"), File.ReadAllBytes(Path.Combine(strTarget, "ONE.TXT")));
        }

        [Fact]
        public void FixedFAT16ScanReportsTheTime()
        {
            int iTimeReports = 0;
            // A scan of the fixed FAT16 partition must raise eUpdateTime at least once; the window
            // uses that event for its elapsed time.
            m_objImages.Scan("fixed.vhd", 2, true, m => m.eUpdateTime += () => iTimeReports++);
            Assert.NotEqual(0, iTimeReports);
        }

        [Fact]
        public void StopScanProcessEndsARunningScan()
        {
            ArrayList objPartitions;
            VHDManager objVHDManager = m_objImages.Open("fixed.vhd", out objPartitions);
            PartitionMetaData objPartition = (PartitionMetaData)objPartitions[0];
            objVHDManager.m_objFilesTable = new DataTable(objPartition.m_strPartitionName);
            objVHDManager.AddColumns();
            // The first FolderFound stops the scan from inside the worker thread.
            objVHDManager.FolderFound += p => objVHDManager.StopScanProcess();
            objVHDManager.StartScanProcess();
            Thread objThread = new Thread(() => objVHDManager.Scan(ref objPartition, true));
            objThread.Start();
            // Join waits at most 30 seconds, so a scan that ignores the stop fails the test
            // instead of hanging it.
            Assert.True(objThread.Join(30000));
            // No file rows at all: the scan ends before listing any file.
            Assert.Equal(0, objVHDManager.m_objFilesTable.Rows.Count);
        }
    }

    /// <summary>
    /// Mirrors SaveFiles in MainForm, but leaves out the type and the three times; the saves in
    /// these tests succeed without them.
    /// </summary>
    static class TestFiles
    {
        /// <summary>
        /// A files table row back as a FileMetaData, from the columns of VHDManager.AddColumns.
        /// </summary>
        public static FileMetaData FromRow(DataRow p_objRow)
        {
            return new FileMetaData
            {
                m_strName = (string)p_objRow["strName"],
                m_lAllocationSize = Convert.ToInt64(p_objRow["AllocationSize"]),
                m_lRealSize = Convert.ToInt64(p_objRow["RealSize"]),
                m_bIsDeleted = Convert.ToBoolean(p_objRow["IsDeleted"]),
                m_FILEFLAG = (VHDCommonStructures.FILE_FLAGS)p_objRow["FILEFLAG"],
                m_uiRootDIRSectorNo = Convert.ToUInt32(p_objRow["RootDIRSectorNo"]),
                m_lFileEntryOffsetOrClusterNo = Convert.ToInt64(p_objRow["FileEntryOffset"]),
                m_PARTITION_TYPE = (VHDCommonStructures.PARTITION_TYPE)p_objRow["PARTITION_TYPE"],
                m_strSeqNo = p_objRow["SeqNo"] as string,
                m_strParentSeqNo = p_objRow["ParentSeqNo"] as string
            };
        }
    }
}
