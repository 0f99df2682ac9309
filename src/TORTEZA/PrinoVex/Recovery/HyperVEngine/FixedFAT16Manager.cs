using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;
using log4net;
using System.IO;
using System.Diagnostics;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    [Serializable()]
    class FixedFAT16Manager : FixedVHD
    {
        /// <summary>
        /// Filled only by readBootSector; every size and offset below is derived from its fields,
        /// so it must be read before any scan or export.
        /// </summary>
        private VHDCommonStructures.FAT16_BOOT_SECTOR m_objFAT16BootSector = new VHDCommonStructures.FAT16_BOOT_SECTOR();
        /// <summary>
        /// Folders waiting to be listed, consumed first in first out by traverseNextSubDirectory,
        /// which makes the listing breadth first.
        /// </summary>
        private Queue m_objSubDirectories = new Queue();
        /// <summary>
        /// Byte offsets of directory clusters already listed; checked before listing so no cluster
        /// is visited twice and a cluster chain that loops back cannot recurse forever.
        /// </summary>
        private ArrayList m_objAllDirectoryRead = new ArrayList();
        private ArrayList m_FatEntries = new ArrayList();
        private ExportFileManager m_objExportFile = null;

        /// <summary>
        /// True only while GetAllFilesAndFolders lists a continuation cluster of a folder;
        /// CalculateFolderInfo then takes the parent sequence number passed in instead of deriving
        /// it from the cluster's own offset.
        /// </summary>
        private bool m_bNextParentClusterNoSetterFlag = false;

        /// <summary>
        /// The root directory size in bytes (entries times 32); it is added to byte offsets to skip
        /// past the fixed root area.
        /// </summary>
        private long f_lRootDirectorySizeInBytes;
        /// <summary>
        /// Bytes per cluster; set at the start of ScanPartition and used by every read of directory
        /// or file data.
        /// </summary>
        private int m_iCLUSTERSIZE;

        public FixedFAT16Manager(ref PartitionMetaData p_objPartitionMetaData, ref FixedVHD p_objFixedVHD)
            : base(ref p_objFixedVHD, ref p_objPartitionMetaData)
        {
        }

        #region <<Scan Functionality>>

        /// <summary>
        /// Scans the Complete Partition
        /// </summary>
        /// 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ScanPartition(bool p_bQuickScanTypeFlag)
        {
            // Without partition metadata or an image path there is nothing to read, so the scan
            // does nothing and reports nothing.
            if (m_objPartitionMetaData == null)
                return;
            if ((m_strVHDFilePath == null) || m_strVHDFilePath.Equals(string.Empty))
                return;

            // To read the bootSector
            readBootSector();

            // To initialize the cluster Size
            m_iCLUSTERSIZE = Convert.ToInt32(BitConverter.ToUInt16(m_objFAT16BootSector.BytesPerSector, 0) * m_objFAT16BootSector.SectorsPerCluster);

            // A zeroed or unreadable boot sector gives 0 here; scanning would then read empty
            // clusters and never advance, so it stops early.
            if (m_iCLUSTERSIZE <= 0)
            {
                HelperBaseClass.m_objLogFile.Error("FixedFAT16Manager : ScanPartition() --> Invalid cluster size in boot sector");
                return;
            }

            // The quick scan only walks the tree from the root; the deep scan below also sweeps
            // every sector of the partition for orphaned directory clusters.
            if (p_bQuickScanTypeFlag)
            {
                if (DoWorkQuickScanner())
                    HelperBaseClass.m_objLogFile.Info("Scanning Completed");
                else
                    HelperBaseClass.m_objLogFile.Info(" Scanning  FAil");
                return;
            }
            else
            {
                // To read the subsequent
                if (DoWorkAdvanceScanner())
                    HelperBaseClass.m_objLogFile.Info("Scanning Completed");
                else
                    HelperBaseClass.m_objLogFile.Info(" Scanning  Fail");
            }
        }

        /// <summary>
        /// This method performs the scanning part for the FAT16 Only 
        /// </summary>
        /// 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool DoWorkQuickScanner()
        {
            int f_iBytesRead = 0;
            long f_lPartitionStartOffset = m_objPartitionMetaData.m_lOffsetInBytes;
            long f_lOffset = 0;
            long f_ByteOffsetForRootDirectory = 0;

            ArrayList f_objAlldirectoryRead = new ArrayList();

            CMemoryMappedFile f_objMemoryMapFiles = new CMemoryMappedFile(m_strVHDFilePath, null);
            try
            {
                f_lOffset += f_iBytesRead;
                UInt32 f_ReservedSectors = m_objFAT16BootSector.ReservedSectorCount;

                // Sectors taken by all FAT copies, e.g. 2 FATs of 200 sectors each = 400 sectors.
                UInt32 f_uiTotalSectorOccupiedByTwoFats = (UInt32)m_objFAT16BootSector.NumberOfFATS * Convert.ToUInt16(BitConverter.ToUInt16(m_objFAT16BootSector.SectorsPerFAT, 0));
                // Root directory size in bytes: each entry is 32 bytes, so 512 entries give 16384
                // bytes.
                this.f_lRootDirectorySizeInBytes = (Convert.ToUInt16(BitConverter.ToUInt16(m_objFAT16BootSector.RootEntryCount, 0))) * VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                //Offset For the root Directory...
                f_ByteOffsetForRootDirectory = Convert.ToInt64(f_lPartitionStartOffset) + Convert.ToInt64((f_ReservedSectors + f_uiTotalSectorOccupiedByTwoFats) * Convert.ToInt64(BitConverter.ToUInt16(m_objFAT16BootSector.BytesPerSector, 0)));    // root

                // The machine node must exist before any folder or file entry is added under it.
                CreateMachineNode();
                UpdateProgress(30);
                // The root is listed with start cluster 2 and the name "."; the walk of its
                // subfolders happens inside this call.
                ScanFirstRootDirectoryEntry(ref f_ByteOffsetForRootDirectory, 2, ".");
                UpdateProgress(80);
                // Orphans are collected only after the normal tree is built, so entries whose
                // parent is already known are not treated as orphans.
                CreateOrphanNode();
                GetAllOrphans();

                UpdateProgress(100);
                System.Threading.Thread.Sleep(1000);
                // The memory-mapped file is closed only on the success path; an exception skips
                // the close.
                f_objMemoryMapFiles._fs.Close();
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : DoWork()-->" + obe.Message);
            }
            // Always returns true, even after an exception, so the caller always logs completion.
            return true;
        }

        /// <summary>
        /// This method performs the scanning part for the FAT16Manager 
        /// </summary>
        /// 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool DoWorkAdvanceScanner()
        {
            int f_iAdvancedScannedPercentage = 0;
            int f_iBytesRead = 0;
            ushort f_parentrootClusterNumber = 0;
            //Taken for Root Offset
            byte[] f_objReadBuffer = null;
            long f_lPartitionStartOffset = m_objPartitionMetaData.m_lOffsetInBytes;
            long f_lOffset = 0;
            long f_localOffset = 0;
            long f_ByteOffsetForRootDirectory = 0;

            ArrayList f_objAlldirectoryRead = new ArrayList();

            CMemoryMappedFile f_objMemoryMapFiles = new CMemoryMappedFile(m_strVHDFilePath, null);
            long f_OffsetOfMemoryMapFile = 0;

            try
            {
                // The first block read starts at the partition start; the sweep then moves forward
                // through the buffer.
                f_iBytesRead = f_objMemoryMapFiles.Read(out f_objReadBuffer, f_lPartitionStartOffset, out f_OffsetOfMemoryMapFile);

                f_lOffset += f_iBytesRead;
                UpdateProgress(3);

                UInt32 f_ReservedSectors = m_objFAT16BootSector.ReservedSectorCount;
                UInt32 f_uiTotalSectorOccupiedByTwoFats = (UInt32)m_objFAT16BootSector.NumberOfFATS * Convert.ToUInt16(BitConverter.ToUInt16(m_objFAT16BootSector.SectorsPerFAT, 0));
                this.f_lRootDirectorySizeInBytes = (Convert.ToUInt16(BitConverter.ToUInt16(m_objFAT16BootSector.RootEntryCount, 0))) * VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                //Offset For the root Directory...
                f_ByteOffsetForRootDirectory = Convert.ToInt64(f_lPartitionStartOffset) + Convert.ToInt64((f_ReservedSectors + f_uiTotalSectorOccupiedByTwoFats) * Convert.ToInt64(BitConverter.ToUInt16(m_objFAT16BootSector.BytesPerSector, 0)));    // root

                CreateMachineNode();
                // The normal tree is built first so the sweep can skip directory clusters it has
                // already listed.
                ScanFirstRootDirectoryEntry(ref f_ByteOffsetForRootDirectory, 2, ".");

                while (IsScan())
                {
                    // Progress is the current absolute offset as a share of the partition end,
                    // e.g. offset 50 MB with the partition ending at 100 MB gives 50.
                    f_iAdvancedScannedPercentage = Convert.ToInt32((f_lPartitionStartOffset * 100) / (m_objPartitionMetaData.m_lOffsetInBytes + m_objPartitionMetaData.m_lTotalSizeInBytes));

                    // 0 to 3 percent was already reported before the loop and 100 is reported
                    // after it, so only values in between are sent here.
                    if (f_iAdvancedScannedPercentage > 3 && f_iAdvancedScannedPercentage < 99)
                        UpdateProgress(f_iAdvancedScannedPercentage);
                    // Stops at the partition end; both sides of the test compare against the same
                    // end offset.
                    if (!(f_lPartitionStartOffset < (m_objPartitionMetaData.m_lOffsetInBytes + m_objPartitionMetaData.m_lTotalSizeInBytes) && f_lPartitionStartOffset < m_objPartitionMetaData.m_lTotalSizeInBytes + m_objPartitionMetaData.m_lOffsetInBytes))
                        break;

                    // When the buffer is used up, the next block is read from the current absolute
                    // offset and the in-buffer index restarts at 0.
                    if (f_localOffset >= f_iBytesRead)
                    {
                        f_localOffset = 0;
                        f_iBytesRead = f_objMemoryMapFiles.Read(out f_objReadBuffer, f_lPartitionStartOffset, out f_OffsetOfMemoryMapFile);
                        f_lOffset += f_iBytesRead;
                    }

                    // After this Check we are going to scan the Root Directory
                    if (f_objReadBuffer[f_localOffset] == '.' && f_objReadBuffer[f_localOffset + 32] == '.' && f_objReadBuffer[f_localOffset + 33] == '.' && f_objReadBuffer[f_localOffset + 11] == 0x10)
                    {
                        // check for bounds of the array
                        if ((f_localOffset + m_iCLUSTERSIZE) <= f_iBytesRead)
                        {
                            byte[] f_buffer = new byte[m_iCLUSTERSIZE];
                            Array.Copy(f_objReadBuffer, f_localOffset, f_buffer, 0, m_iCLUSTERSIZE);
                            // Works out from the "." entry where the root directory must lie for
                            // this cluster and which cluster the folder starts at;
                            // f_lPartitionStartOffset is passed by ref and may be changed.
                            f_ByteOffsetForRootDirectory = GetRootDirectoriesOffset(ref f_buffer, ref f_lPartitionStartOffset, ref f_parentrootClusterNumber);

                            // Clusters already reached through the tree are not listed again.
                            if (!m_objAllDirectoryRead.Contains(f_lPartitionStartOffset))
                                GetAllFilesAndFolders(f_lPartitionStartOffset, f_ByteOffsetForRootDirectory, ref f_parentrootClusterNumber, null, null);
                        }

                        // Both the in-buffer index and the absolute offset move together so they
                        // stay in step.
                        f_localOffset = f_localOffset + m_iCLUSTERSIZE;
                        f_lPartitionStartOffset = f_lPartitionStartOffset + m_iCLUSTERSIZE;
                    }

                    // Each comparison tests the same byte against a different value, so this
                    // branch is never taken and the sweep always steps one sector.
                    else if (f_objReadBuffer[f_localOffset] == 'F' && f_objReadBuffer[f_localOffset] == 'I' && f_objReadBuffer[f_localOffset] == 'L' && f_objReadBuffer[f_localOffset] == 'E' && f_objReadBuffer[f_localOffset] == 0X30)
                    {
                        byte[] localBuffer = new byte[MFT_FILE_SIZE];

                        Array.Copy(f_objReadBuffer,0,localBuffer,0,MFT_FILE_SIZE);

                        ReadMFTEntry(ref f_objReadBuffer, f_lPartitionStartOffset);
                        f_localOffset = f_localOffset + MFT_FILE_SIZE;
                        f_lPartitionStartOffset = f_lPartitionStartOffset + MFT_FILE_SIZE;
                    }
                    else
                    {
                        // The sweep moves one sector at a time, so a directory cluster is found
                        // wherever it begins on a sector boundary.
                        f_localOffset = f_localOffset + SECTOR_SIZE;
                        f_lPartitionStartOffset = f_lPartitionStartOffset + SECTOR_SIZE;
                    }
                }

                CreateOrphanNode();
                GetAllOrphans();

                UpdateProgress(100);
                // Closed only on the success path; an exception skips the close.
                f_objMemoryMapFiles._fs.Close();
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : DoWork()-->" + obe.Message);
            }
            // Always returns true, even after an exception.
            return true;
        }

        /// <summary>
        /// This Class is being called from the Scanning Menu – CDeep Scanning to perform the scanning for the given Partition
        /// </summary>
        /// <param name="p_objParam">
        /// the parameters containing the start and end offset for the Scanning; 
        /// memory mapped file; done event from another scanning progress 
        /// for the QUICK SCAN one pass through ALL active sectors is done whereas for the DEEP Scanning we scan the complete partition.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DoWork(object p_objParam)
        {
            int f_iAdvancedScannedPercentage = 0;
            int f_iBytesRead = 0;
            ushort f_parentrootClusterNumber = 0;
            // The caller supplies the start and end offsets, an opened memory-mapped file and an
            // event to signal when this range is finished.
            ThreadParams f_objThreadParams = (ThreadParams)p_objParam;
            byte[] f_objReadBuffer = null;
            bool f_flagForScan = true;

            #region <<Local Variables>>

            long f_lPartitionStartOffset = f_objThreadParams.m_lStartOffset;
            // Length of the range; the loop itself compares against the absolute end offset.
            long f_lPartitionEndOffset = f_objThreadParams.m_lEndOffset - f_objThreadParams.m_lStartOffset;
            long f_lOffset = 0;
            long f_localOffset = 0;
            long f_ByteOffsetForRootDirectory = 0;

            ArrayList f_objAlldirectoryRead = new ArrayList();

            CMemoryMappedFile f_objMemoryMapFiles = null;
            long f_OffsetOfMemoryMapFile = 0;

            #endregion

            try
            {
                UpdateTime();

                // Starts one sector earlier so a directory cluster beginning right at the range
                // start is still found; 512 is added back in the root offset below.
                if (f_lPartitionStartOffset >= SECTOR_SIZE)
                    f_lPartitionStartOffset = f_lPartitionStartOffset - SECTOR_SIZE;

                // The memory-mapped file belongs to the caller and is shared with this worker; it
                // is closed below when the scan ends.
                f_objMemoryMapFiles = f_objThreadParams.m_cMemoryMappedFile;

                f_iBytesRead = f_objMemoryMapFiles.Read(out f_objReadBuffer, f_lPartitionStartOffset, out f_OffsetOfMemoryMapFile);

                UpdateTime();

                f_lOffset += f_iBytesRead;
                UInt32 f_ReservedSectors = m_objFAT16BootSector.ReservedSectorCount;
                UInt32 f_uiTotalSectorOccupiedByTwoFats = (UInt32)m_objFAT16BootSector.NumberOfFATS * Convert.ToUInt16(BitConverter.ToUInt16(m_objFAT16BootSector.SectorsPerFAT, 0));
                this.f_lRootDirectorySizeInBytes = (Convert.ToUInt16(BitConverter.ToUInt16(m_objFAT16BootSector.RootEntryCount, 0))) * VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                //Offset For the root Directory...
                f_ByteOffsetForRootDirectory = Convert.ToInt64(f_lPartitionStartOffset + SECTOR_SIZE) + Convert.ToInt64((f_ReservedSectors + f_uiTotalSectorOccupiedByTwoFats) * Convert.ToInt64(BitConverter.ToUInt16(m_objFAT16BootSector.BytesPerSector, 0)));    // root

                CreateMachineNode();

                ScanFirstRootDirectoryEntry(ref f_ByteOffsetForRootDirectory, 2, ".");

                while (IsScan())
                {
                    // Progress is relative to this range's absolute end offset, e.g. offset 30 MB
                    // with the range ending at 60 MB gives 50.
                    f_iAdvancedScannedPercentage = Convert.ToInt32((f_lPartitionStartOffset * 100) / f_objThreadParams.m_lEndOffset);
                    UpdateProgress(f_iAdvancedScannedPercentage);
                    UpdateTime();

                    // Stops at the end of this range or at the end of the partition, whichever
                    // comes first.
                    if (!(f_lPartitionStartOffset < f_objThreadParams.m_lEndOffset && f_lPartitionStartOffset < m_objPartitionMetaData.m_lTotalSizeInBytes + m_objPartitionMetaData.m_lOffsetInBytes))
                        break;

                    if (f_localOffset >= f_iBytesRead)
                    {
                        f_localOffset = 0;
                        f_iBytesRead = f_objMemoryMapFiles.Read(out f_objReadBuffer, f_lPartitionStartOffset, out f_OffsetOfMemoryMapFile);
                        UpdateTime();
                        f_lOffset += f_iBytesRead;
                    }

                    // After this Check we are going to scan the Root Directory
                    if (f_objReadBuffer[f_localOffset] == '.' && f_objReadBuffer[f_localOffset + 32] == '.' && f_objReadBuffer[f_localOffset + 33] == '.' && f_objReadBuffer[f_localOffset + 11] == 0x10)
                    {
                        // check for bounds of the array
                        if ((f_localOffset + m_iCLUSTERSIZE) <= f_iBytesRead)
                        {
                            byte[] f_buffer = new byte[m_iCLUSTERSIZE];
                            Array.Copy(f_objReadBuffer, f_localOffset, f_buffer, 0, m_iCLUSTERSIZE);
                            f_ByteOffsetForRootDirectory = GetRootDirectoriesOffset(ref f_buffer, ref f_lPartitionStartOffset, ref f_parentrootClusterNumber);

                            if (!m_objAllDirectoryRead.Contains(f_lPartitionStartOffset))
                                GetAllFilesAndFolders(f_lPartitionStartOffset, f_ByteOffsetForRootDirectory, ref f_parentrootClusterNumber, null, null);
                        }

                        f_localOffset = f_localOffset + m_iCLUSTERSIZE;
                        // The absolute offset moves by one cluster in step with the in-buffer
                        // index.
                        f_lPartitionStartOffset = f_lPartitionStartOffset + m_iCLUSTERSIZE;
                    }

                    // Each comparison tests the same byte, so this branch is never taken and the
                    // sweep always moves one sector.
                    else if (f_objReadBuffer[f_localOffset] == 'F' && f_objReadBuffer[f_localOffset] == 'I' && f_objReadBuffer[f_localOffset] == 'L' && f_objReadBuffer[f_localOffset] == 'E' && f_objReadBuffer[f_localOffset] == 0X30)
                    {
                        byte[] localBuffer = new byte[MFT_FILE_SIZE];

                        Array.Copy(f_objReadBuffer, localBuffer, MFT_FILE_SIZE);

                        ReadMFTEntry(ref f_objReadBuffer, f_lPartitionStartOffset);
                        f_localOffset = f_localOffset + MFT_FILE_SIZE;
                        f_lPartitionStartOffset = f_lPartitionStartOffset + MFT_FILE_SIZE;
                    }
                    else
                    {
                        f_localOffset = f_localOffset + SECTOR_SIZE;
                        f_lPartitionStartOffset = f_lPartitionStartOffset + SECTOR_SIZE;
                    }
                }

                CreateOrphanNode();
                GetAllOrphans();

                f_objMemoryMapFiles._fs.Close();
                // The done event is set when the range finishes, and after an exception too.
                f_objThreadParams.m_DoneEvent.Set();
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : DoWork()-->" + obe.Message);
                f_objThreadParams.m_DoneEvent.Set();
            }
        }

        /// <summary>
        /// this Method takes care of ScaninG first RootDirectory
        /// Update the offset for the Parent root Cluster no.
        /// </summary>
        /// <param name="f_lOffset">
        /// the offset where the data when found is not scanned 
        /// so we need to store the offset and go to the FAT Tables 
        /// to see the sequence fo clusters in which the root Directory is stored
        /// </param>
        /// 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ScanFirstRootDirectoryEntry(ref long f_ByteOffsetForRootDirectory, UInt16 p_parentRootClusterNumber, string p_strFolderName)
        {
            try
            {
                // Scan the Root Directory
                GetAllFilesAndFolders(f_ByteOffsetForRootDirectory, f_ByteOffsetForRootDirectory, ref p_parentRootClusterNumber, p_strFolderName, null);
            }
            catch (Exception obe)
            {
                // Always returns true; a failure is only logged.
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : ScanFirstRootDirectoryEntry -->" + obe.Message);
            }
            return true;
        }

        /// <summary>
        /// this Method takes the cararea of all the Root Directory Files
        /// </summary>
        /// <param name="f_lOffset">
        /// the offset where the data when found is not scanned 
        /// so we need to store the offset and go to the FAT Tables 
        /// to see the sequence fo clusters in which the root Directory is stored
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetAllFilesAndFolders(long p_lOffset, long p_offsetforRootDirectory, ref UInt16 p_startClusterNumber, string p_strFolderName, string p_oldParentSeqNo)
        {
            byte[] f_objReadBuffer = null;
            bool isFirstTimeScan = true;
            bool f_bHasChildtEntry = false;
            string filenameNew = string.Empty;
            string f_strLongFileNameNew = string.Empty;
            ushort f_ClusterNo = 0;
            long f_lNextByteOffsetForRootDirectory = 0;
            int f_iDirectoryIndex = 0;
            string filename = string.Empty;
            #region <<Local Variables>>
            System.Runtime.InteropServices.GCHandle f_objHandle;
            IntPtr f_objIntPtr;
            DirectoryEntry f_objDirectoryEntry = null;
            bool f_bIsDeleted = false;
            #endregion

            try
            {
                if (!IsScan())
                    return false;

                // Offsets past the end of the partition are not read at all.
                if (p_lOffset >= (m_objPartitionMetaData.m_lOffsetInBytes + m_objPartitionMetaData.m_lTotalSizeInBytes))
                    return false;

                // Reads exactly one cluster, so a folder larger than a cluster is handled by
                // following its chain below. The root area is read whole instead, as it has a
                // fixed size and no chain.
                bool bRootArea = p_lOffset == p_offsetforRootDirectory;
                // The folder whose entries this cluster holds: itself, or for a continuation
                // cluster the folder p_oldParentSeqNo names.
                string strFolderSeqNo = m_bNextParentClusterNoSetterFlag ? p_oldParentSeqNo : Convert.ToInt32(p_lOffset / SECTOR_SIZE).ToString();
                int iSizeToRead = bRootArea ? Convert.ToInt32(f_lRootDirectorySizeInBytes) : m_iCLUSTERSIZE;
                ReadData(out f_objReadBuffer, ref p_lOffset, ref iSizeToRead);

                int f_LengthOfBuffer = f_objReadBuffer.Length;

                // When byte 11 of the first entry (its attribute byte) has no bit set, the cluster
                // is not treated as a directory. The 0x0F test can only pass when all single-bit
                // tests already passed.
                if (((f_objReadBuffer[11] & 0x01) != 0x01) && ((f_objReadBuffer[11] & 0x02) != 0x02)
                    && ((f_objReadBuffer[11] & 0x04) != 0x04) && ((f_objReadBuffer[11] & 0x08) != 0x08)
                    && ((f_objReadBuffer[11] & 0x10) != 0x10) && ((f_objReadBuffer[11] & 0x20) != 0x20)
                    && ((f_objReadBuffer[11] & 0x40) != 0x40) && ((f_objReadBuffer[11] & 0x80) != 0x80)
                    && ((f_objReadBuffer[11] & 0x0F) != 0x0F))
                    return false;

                // Without a given name, a folder is named after its sector number, e.g. offset
                // 1048576 with 512-byte sectors gives "Folder2048".
                if (string.IsNullOrEmpty(p_strFolderName))
                    filename = "Folder" + Convert.ToInt32(p_lOffset / SECTOR_SIZE);
                else
                    filename = p_strFolderName;

                // The offset is recorded before listing, so a recursive call that reaches the same
                // cluster returns at once.
                if (!(m_objAllDirectoryRead.Contains(p_lOffset)))
                    m_objAllDirectoryRead.Add(p_lOffset);
                else
                    return false;

                // Walks the cluster one 32-byte directory entry at a time.
                while (f_iDirectoryIndex < f_LengthOfBuffer)
                {
                    UpdateTime();

                    if (!(IsScan()))
                        return false;
                    // The pinned buffer is also the copy target, so its first 32 bytes are
                    // overwritten with the current entry before it is read as a short entry. After
                    // the first entry, byte 11 of the buffer holds the attribute of the entry last
                    // read.
                    f_objHandle = GCHandle.Alloc(f_objReadBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                    VHDCommonStructures.FATShortEntry f_objShortFileEntry = new VHDCommonStructures.FATShortEntry();
                    f_objIntPtr = f_objHandle.AddrOfPinnedObject();
                    Marshal.Copy(f_objReadBuffer, f_iDirectoryIndex, f_objIntPtr, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                    f_objShortFileEntry = (VHDCommonStructures.FATShortEntry)Marshal.PtrToStructure(f_objIntPtr, typeof(VHDCommonStructures.FATShortEntry));
                    f_objHandle.Free();

                    // An entry with no attributes, no start cluster and size 0 ends the listing of
                    // this cluster.
                    if (f_objShortFileEntry.FileAttributes == 0 && f_objShortFileEntry.Location == 0 && f_objShortFileEntry.HighBit[0] == 0 && f_objShortFileEntry.HighBit[1] == 0 && f_objShortFileEntry.SizeOfFile == 0)
                        break;

                    // The "." entry describes the folder itself; it is added to the tree under its
                    // parent before its contents, so children find their parent node.
                    if (f_objShortFileEntry.FileName[0] == '.' && f_objShortFileEntry.FileName[1] != '.')
                    {
                        f_objDirectoryEntry = new DirectoryEntry();
                        f_objDirectoryEntry.m_strName = filename;
                        f_objDirectoryEntry.m_lRootDIROffset = p_offsetforRootDirectory;
                        f_objDirectoryEntry.m_lStartOffsetInBytes = p_lOffset;
                        // Sequence numbers are sector numbers; the parent of a listed cluster is
                        // the root offset in sectors, e.g. 205312 / 512 = 401.
                        f_objDirectoryEntry.m_strParentSeqNo = Convert.ToInt32(p_offsetforRootDirectory / SECTOR_SIZE).ToString();
                        f_objDirectoryEntry.m_strSeqNo = Convert.ToInt32(p_lOffset / SECTOR_SIZE).ToString();
                        f_objDirectoryEntry.m_uiRawSectorNo = Convert.ToUInt32(p_lOffset / SECTOR_SIZE);

                        UpdateFolderEntry(ref f_objDirectoryEntry.m_strName, ref f_objDirectoryEntry.m_strSeqNo, ref f_objDirectoryEntry.m_strParentSeqNo, true);

                        f_iDirectoryIndex = f_iDirectoryIndex + VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                        continue;
                    }
                    else if (f_objShortFileEntry.FileName[0] == '.' && f_objShortFileEntry.FileName[1] == '.')
                    {
                        f_iDirectoryIndex = f_iDirectoryIndex + VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                        continue;
                    }
                    else if (f_objShortFileEntry.FileName[0] == '\0' && f_objShortFileEntry.FileAttributes == '\0')
                    {
                        isFirstTimeScan = false;
                    }
                    else if (isFirstTimeScan && (f_objShortFileEntry.FileAttributes & 0x08) == 0x08 && f_objShortFileEntry.FileAttributes != 0x0f)
                    {
                        filenameNew = string.Empty;
                        UInt32 f_ulSeqNo = 0;
                        UInt32 f_ulparentSeqNo = 0;
                        f_objDirectoryEntry = new DirectoryEntry();
                        filenameNew = filename;

                        CalculateFolderInfo(ref f_ulSeqNo, ref f_ulparentSeqNo, ref filenameNew, ref f_objShortFileEntry, p_offsetforRootDirectory, p_lOffset, ref f_objDirectoryEntry, p_oldParentSeqNo);
                        UpdateFolderEntry(ref filename, ref f_objDirectoryEntry.m_strSeqNo, ref f_objDirectoryEntry.m_strParentSeqNo, false);
                    }
                    else if (isFirstTimeScan && ((f_objShortFileEntry.FileAttributes & 0x10) == 0x10) && (f_objShortFileEntry.FileAttributes != 0x0f))
                    {
                        filenameNew = string.Empty;
                        UInt32 f_ulSeqNo = 0;
                        UInt32 f_ulparentSeqNo = 0;
                        f_objDirectoryEntry = new DirectoryEntry();

                        //IF THE LONG NAME IS AVAILABLE SELECT THE LONGNAME
                        if (f_bHasChildtEntry)
                        {
                            if (!string.IsNullOrEmpty(f_strLongFileNameNew))
                            {
                                filenameNew = filenameNew.Trim();
                                filenameNew = f_strLongFileNameNew;
                            }
                            else
                            {
                                filenameNew = Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileName, 0, 8).Replace("-", "")));
                                filenameNew = filenameNew.Trim();
                                // Here name and extension are joined without a dot.
                                filenameNew = filenameNew + Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileExtension, 0, 3).Replace("-", "")));
                            }
                            f_strLongFileNameNew = "";
                            f_bHasChildtEntry = false;
                        }
                        else
                        {
                            // An extension of three spaces means there is none, so no dot is
                            // added.
                            if (!(f_objShortFileEntry.FileExtension[0] == 32 && f_objShortFileEntry.FileExtension[1] == 32 && f_objShortFileEntry.FileExtension[2] == 32))
                            {
                                string tempFileName = Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileName, 0, 8).Replace("-", "")));
                                tempFileName = tempFileName.Trim();
                                tempFileName = tempFileName + "." + Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileExtension, 0, 3).Replace("-", "")));
                                filenameNew = tempFileName;
                            }
                            else
                            {
                                filenameNew = Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileName, 0, 8).Replace("-", "")));
                                filenameNew = filenameNew.Trim();
                                filenameNew = filenameNew + Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileExtension, 0, 3).Replace("-", "")));
                            }
                        }
                        //CHECK IF THE FOLDER IS DELETED
                        if (f_objShortFileEntry.FileName[0] == 0xE5)
                        {
                            f_bIsDeleted = true;
                        }
                        CalculateFolderInfo(ref f_ulSeqNo, ref f_ulparentSeqNo, ref filenameNew, ref f_objShortFileEntry, p_offsetforRootDirectory, p_lOffset, ref f_objDirectoryEntry, p_oldParentSeqNo);
                        //Check if folder is marked as deleted.
                        if (f_objDirectoryEntry.m_bisDeleted)
                        {
                            f_bIsDeleted = f_objDirectoryEntry.m_bisDeleted;
                        }
                        f_objDirectoryEntry.m_bisDeleted = f_bIsDeleted;
                        UpdateFolderEntry(ref f_objDirectoryEntry.m_strName, ref f_objDirectoryEntry.m_strSeqNo, ref f_objDirectoryEntry.m_strParentSeqNo, f_bIsDeleted);
                        // Reset so the deleted state does not leak into the next entry.
                        f_bIsDeleted = false;
                        // Queued subfolders are listed by traverseforsubdirectories once this
                        // cluster and its chain are done.
                        m_objSubDirectories.Enqueue(f_objDirectoryEntry);
                    }
                    else if (isFirstTimeScan && (((f_objShortFileEntry.FileAttributes & 0x01) == 0x01) || ((f_objShortFileEntry.FileAttributes & 0x02) == 0x02) || ((f_objShortFileEntry.FileAttributes & 0x04) == 0x04) || ((f_objShortFileEntry.FileAttributes & 0x20) == 0x20)) && !((((f_objShortFileEntry.FileAttributes & 0x08) == 0x08) || ((f_objShortFileEntry.FileAttributes & 0x10) == 0x10) || f_objShortFileEntry.FileAttributes == 0x0f)))
                    {
                        filenameNew = string.Empty;

                        //IF THE LONG NAME IS AVAILABLE SELECT THE LONGNAME
                        if (f_bHasChildtEntry)
                        {
                            if (!string.IsNullOrEmpty(f_strLongFileNameNew))
                            {
                                filenameNew = filenameNew.Trim();
                                filenameNew = f_strLongFileNameNew;
                            }
                            else
                            {
                                filenameNew = Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileName, 0, 8).Replace("-", "")));
                                filenameNew = filenameNew.Trim();
                                filenameNew = filenameNew + "." + Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileExtension, 0, 3).Replace("-", "")));
                            }
                            f_strLongFileNameNew = "";
                            f_bHasChildtEntry = false;
                        }
                        else
                        {
                            filenameNew = Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileName, 0, 8).Replace("-", "")));
                            filenameNew = filenameNew.Trim();
                            filenameNew = filenameNew + "." + Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileExtension, 0, 3).Replace("-", "")));
                        }
                        // A trimmed name with no extension ends in a dot here, e.g. "README." when
                        // the extension is all spaces.
                        filenameNew = filenameNew.Trim();
                        //CHECK IF THE FILE IS DELETED
                        if (f_objShortFileEntry.FileName[0] == 0xE5)
                        {
                            f_bIsDeleted = true;
                        }
                        FileMetaData f_objFileMetaData = CalCulateFileInformation(ref f_objShortFileEntry, p_offsetforRootDirectory, Convert.ToInt64(strFolderSeqNo) * SECTOR_SIZE, ref filenameNew);
                        //Check if file is marked as deleted.
                        if (f_objFileMetaData.m_bIsDeleted)
                        {
                            f_bIsDeleted = f_objFileMetaData.m_bIsDeleted;
                        }
                        else
                        {
                            f_objFileMetaData.m_bIsDeleted = f_bIsDeleted;
                        }
                        UpdateFileEntry(ref f_objFileMetaData);
                        f_bIsDeleted = false;
                    }
                    else if (isFirstTimeScan && f_objShortFileEntry.FileAttributes == 0x0f)
                    {
                        // The current entry is copied into the start of the pinned buffer again,
                        // then read as a long-name entry.
                        f_objHandle = GCHandle.Alloc(f_objReadBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                        f_objIntPtr = f_objHandle.AddrOfPinnedObject();
                        VHDCommonStructures.FATLongEntry f_objLongFileEntry = new VHDCommonStructures.FATLongEntry();
                        Marshal.Copy(f_objReadBuffer, f_iDirectoryIndex, f_objIntPtr, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                        f_objLongFileEntry = (VHDCommonStructures.FATLongEntry)Marshal.PtrToStructure(f_objIntPtr, typeof(VHDCommonStructures.FATLongEntry));
                        f_objHandle.Free();
                        f_bHasChildtEntry = true;
                        // The three name pieces are UTF-16; 0xFFFF (padding) and null
                        // characters are dropped. Each new piece is put in front of the text so
                        // far, because the long-name entries are stored last piece first.
                        string f_strLongFileName = Encoding.Unicode.GetString(StringToByteArray(BitConverter.ToString(f_objLongFileEntry.FileNameFirstPart).Replace("-", "") + BitConverter.ToString(f_objLongFileEntry.FileNameSecondPart).Replace("-", "") + BitConverter.ToString(f_objLongFileEntry.FileNameThirdPart).Replace("-", ""))).Replace("\uFFFF", "").Replace("\0", "");
                        f_strLongFileNameNew = f_strLongFileName + f_strLongFileNameNew;
                    }
                    f_iDirectoryIndex = f_iDirectoryIndex + VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                    // When the cluster is used up and the folder has a start cluster, the next
                    // cluster of the chain is listed by a recursive call.
                    if (f_iDirectoryIndex >= f_LengthOfBuffer && p_startClusterNumber != 0 && !bRootArea)
                    {
                        f_ClusterNo = CalCulateNextClusterNumberFromFAT(ref p_startClusterNumber);
                        // Free (0), reserved, bad and end-of-chain values end the chain.
                        if (f_ClusterNo >= 2 && f_ClusterNo < 0xFFF7)
                        {
                            // The next cluster lies (cluster - 2) clusters past the data area,
                            // which follows the root area.
                            f_lNextByteOffsetForRootDirectory = getOffsetFromClusterNo(f_ClusterNo, p_offsetforRootDirectory.ToString());
                            // While the continuation is listed, its entries keep the sequence
                            // number of the folder that owns the chain as their parent.
                            m_bNextParentClusterNoSetterFlag = true;
                            GetAllFilesAndFolders(f_lNextByteOffsetForRootDirectory, p_offsetforRootDirectory, ref f_ClusterNo, filename, strFolderSeqNo);
                            m_bNextParentClusterNoSetterFlag = false;
                            // The rest of this call ends here, because the recursive call has
                            // handled the following cluster.
                            break;
                        }
                    }
                }
                m_bNextParentClusterNoSetterFlag = false;
                // Subfolders queued by this cluster and its chain are listed after it; the same
                // queue is drained again by every nested call.
                traverseforsubdirectories();
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("FixedFAT32Manager : GetAllFilesAndFolders --> " + obe.Message);
            }

            // Returns true even after an exception; a failure is only logged.
            return true;
        }

        /// <summary>
        /// This method calculates the next cluster number for the given cluster no for a sequential storage structure
        /// </summary>
        /// <param name="startClusterlocation">
        /// the start cluster location from which to find out next cluster.
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UInt16 CalCulateNextClusterNumberFromFAT(ref UInt16 p_startClusterNumber)
        {
            byte[] f_bufferforMetaData = null;
            // Each FAT16 entry is 2 bytes, so cluster 5 is at byte 10 of the table.
            UInt32 f_uiStartIndex = Convert.ToUInt32(p_startClusterNumber * 2);
            byte[] f_bytes = new byte[2];
            int iCLUSTERSIZE = f_bytes.Length;

            #region << Local Variables >>

            UInt16 f_uiNextClusterNumber = 0;

            #endregion
            try
            {
                if (ReadClusterEntryFromFATTable(out f_bufferforMetaData, ref f_uiStartIndex, iCLUSTERSIZE))
                {
                    f_bytes[0] = f_bufferforMetaData[0];
                    f_bytes[1] = f_bufferforMetaData[1];
                }
                else
                {
                    HelperBaseClass.m_objLogFile.Error("Error In FixedFAT32Manager : ReadFAtTAble Functionality");
                }
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : CalCulateNextClusterNumberFromFAT--> " + obe.Message);
            }
            // When the read fails, both bytes stay 0, so 0 is returned as the next cluster.
            f_uiNextClusterNumber = BitConverter.ToUInt16(f_bytes, 0);
            return f_uiNextClusterNumber;
        }

        /// <summary>
        /// this method read the FAT16 Table Entry for the given cluster No
        /// </summary>
        /// <param name="f_FATEntryBuffer">
        /// the reference byte array
        ///  after calling this method it is filled with the FATEntry for the Given Cluster Number
        ///</param>
        /// <param name="p_uiStartIndexForClusterNumber">
        /// For a given cluster number the Start byte for cluster Nos. in FAT table
        /// </param>
        /// <param name="p_iCLUSTERSIZE">
        /// the size to read from the particular offset in the FAT Table
        /// </param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ReadClusterEntryFromFATTable(out byte[] f_FATEntryBuffer, ref UInt32 p_uiStartIndexForClusterNumber, int p_iCLUSTERSIZE)
        {
            #region << Local Variables >>

            long f_lStartOffsetForCluster = 0;
            int f_iReturnedValue = 0;
            try
            {
                // The first FAT starts right after the reserved sectors of the partition, e.g.
                // partition at sector 128 with 1 reserved sector and 512-byte sectors gives (128 +
                // 1) * 512 = 66048.
                f_lStartOffsetForCluster = Convert.ToInt64(m_objPartitionMetaData.m_uiOffsetInSectors + m_objFAT16BootSector.ReservedSectorCount) * Convert.ToInt64(BitConverter.ToUInt16(m_objFAT16BootSector.BytesPerSector, 0));
                f_lStartOffsetForCluster = f_lStartOffsetForCluster + p_uiStartIndexForClusterNumber;
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : ReadClusterEntryFromFATTAble -->" + obe.Message);
            }
            #endregion

            // ReadData returns the number of bytes read; any nonzero count counts as success.
            if (Convert.ToBoolean(ReadData(out f_FATEntryBuffer, ref f_lStartOffsetForCluster, ref p_iCLUSTERSIZE)))
            {
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// This Method Saves the File to the Target Location
        /// </summary>
        /// <param name="p_objFileMetaData">the fileMetaData Information to be exported</param>
        /// <param name="p_strTargetFilePath">the target where the file is to be exported</param>
        /// <returns>this method returns a boolean specifying the exported status ie true when exported and false when exportation fails</returns>
        /// 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Save(ref FileMetaData p_objFileMetaData, ref string p_strTargetFilePath)
        {
            try
            {
                // The export manager is created inside WriteFileData and kept in the field.
                return WriteFileData(ref p_strTargetFilePath, ref p_objFileMetaData, ref m_objExportFile);
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : Save() Function" + obe.Message);
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// This method exports the file from its current location to the target location
        /// </summary>
        /// <param name="p_strTargetFilePath"> The Path where to save the file</param>
        /// <param name="p_objFileMetaData">The file to export</param>
        /// <param name="p_objExportFile">The Export file Manager Object</param>
        /// <returns>this method returns a boolean specifying the exported status</returns>
        /// 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool WriteFileData(ref string p_strTargetFilePath, ref FileMetaData p_objFileMetaData, ref ExportFileManager p_objExportFile)
        {
            long f_ByteOffSet = -1;
            byte[] f_ReadBuffer = null;
            long f_ActualSizeRead = 0;
            // The allocation size holds the size from the directory entry, i.e. the real file
            // length in bytes.
            long f_lFileSize = p_objFileMetaData.m_lAllocationSize; ;
            int iCLUSTERSIZE = 0, iBytesRead = 0;
            UInt16 f_uiNextClusterNumber = 0;
            // The file's start cluster, cut to 16 bits as FAT16 uses.
            UInt16 f_startClusterNumber = (UInt16)p_objFileMetaData.m_lFileEntryOffsetOrClusterNo;

            try
            {
                p_objExportFile = new ExportFileManager(ref p_strTargetFilePath, ref p_objFileMetaData.m_strName);
                if (!p_objExportFile.OpenFile())
                    return false;


                // A start cluster of 0 means no data; the export file is created empty.
                if (f_startClusterNumber == 0)
                    return true;
                // Stops on the IsSave check, on end of chain, or once the bytes read pass the file
                // size.
                while (f_ActualSizeRead <= f_lFileSize)
                {
                    if (!m_objVHDMgr.IsSave())
                        break;
                    // Each pass reads the cluster that f_startClusterNumber names.
                    f_ByteOffSet = getOffsetFromClusterNo(f_startClusterNumber, (p_objFileMetaData.m_uiRootDIRSectorNo).ToString());
                    iCLUSTERSIZE = m_iCLUSTERSIZE;
                    f_uiNextClusterNumber = CalCulateNextClusterNumberFromFAT(ref f_startClusterNumber);

                    // A nonzero FAT entry means the cluster is in a chain; 0 is read as a free
                    // cluster, which is the case for deleted files.
                    if (Convert.ToBoolean(f_uiNextClusterNumber))
                    {
                        // A file smaller than one cluster is read in one piece with its exact
                        // length.
                        if (f_lFileSize < m_iCLUSTERSIZE)
                        {
                            int iSizeToRead = Convert.ToInt32(f_lFileSize);
                            iBytesRead = ReadData(out f_ReadBuffer, ref f_ByteOffSet, ref iSizeToRead);
                            p_objExportFile.WriteData(ref f_ReadBuffer);
                            break;
                        }
                        iBytesRead = ReadData(out f_ReadBuffer, ref f_ByteOffSet, ref iCLUSTERSIZE);
                        f_ActualSizeRead = f_ActualSizeRead + iBytesRead;
                        if (iBytesRead > 0)
                            p_objExportFile.WriteData(ref f_ReadBuffer);
                        // 0xFFFF ends the chain; 0xFFF is also accepted as end.
                        if (!(f_uiNextClusterNumber == 0xFFFF || f_uiNextClusterNumber == 0xFFF))
                        {
                            // Looks one step ahead so the last cluster can be read with only the
                            // bytes left over.
                            uint f_uiNextClusterNO = CalCulateNextClusterNumberFromFAT(ref f_uiNextClusterNumber);

                            if (f_uiNextClusterNO == 0xFFFF || f_uiNextClusterNO == 0xFFF)
                            {
                                // Bytes left for the last cluster, e.g. a 5000-byte file after two
                                // 2048-byte clusters leaves 904.
                                int f_iBytesToRead = (Convert.ToInt32(p_objFileMetaData.m_lAllocationSize - f_ActualSizeRead));

                                f_ByteOffSet = getOffsetFromClusterNo(f_uiNextClusterNumber, (p_objFileMetaData.m_uiRootDIRSectorNo).ToString());
                                iBytesRead = ReadData(out f_ReadBuffer, ref f_ByteOffSet, ref f_iBytesToRead);

                                f_ActualSizeRead = f_ActualSizeRead + iBytesRead;
                                if (iBytesRead > 0)
                                    p_objExportFile.WriteData(ref f_ReadBuffer);
                                break;
                            }
                            else
                                f_startClusterNumber = f_uiNextClusterNumber;
                        }
                        else
                            break;
                    }
                    else
                    {
                        // Without a chain the data is taken as contiguous from the start cluster,
                        // one cluster at a time, up to the file size; this is the only
                        // way to read a deleted file whose FAT entries were freed.
                        while (f_ActualSizeRead < f_lFileSize)
                        {
                            if (f_lFileSize < m_iCLUSTERSIZE)
                            {
                                int iSizeToRead = Convert.ToInt32(f_lFileSize);
                                iBytesRead = ReadData(out f_ReadBuffer, ref f_ByteOffSet, ref iSizeToRead);
                                if (iBytesRead > 0)
                                    p_objExportFile.WriteData(ref f_ReadBuffer);
                                break;
                            }
                            if (!m_objVHDMgr.IsSave())
                                break;
                            // The last cluster is read only as far as the file goes.
                            iCLUSTERSIZE = Convert.ToInt32(Math.Min(m_iCLUSTERSIZE, f_lFileSize - f_ActualSizeRead));
                            iBytesRead = ReadData(out f_ReadBuffer, ref f_ByteOffSet, ref iCLUSTERSIZE);
                            f_ActualSizeRead = f_ActualSizeRead + iBytesRead;
                            // The offset advances by the size of the buffer returned, keeping
                            // reads back to back.
                            f_ByteOffSet = f_ByteOffSet + f_ReadBuffer.Length;
                            if (iBytesRead > 0)
                                p_objExportFile.WriteData(ref f_ReadBuffer);
                        }
                        break;
                    }
                }
                p_objExportFile.CloseFile();
                return true;
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : WriteData()-> " + obe.Message + "\n" + obe.StackTrace);
                return false;
            }
            finally
            {
                // Runs on every exit, so the file is closed even after an exception; on success it
                // runs after the close above.
                p_objExportFile.CloseFile();
            }
        }

        /// <summary>
        /// This Method traverses through all the SubDirectories of the ACTIVE 
        /// FAT16 Partition and find all the ACTIVE Files and Folders
        /// For the FAT16 as it is Sequntial Storage we just goes through all the sub directories available 
        /// and returns all the files and Folders
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool traverseforsubdirectories()
        {
            if (!traverseNextSubDirectory())
                return false;
            while (traverseNextSubDirectory())
            {
            }
            return true;
        }

        /// <summary>
        /// Takes the next queued sub directory and reads its files and folders
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool traverseNextSubDirectory()
        {
            #region << Local Variables >>

            byte[] f_objReadBuffer = null;
            bool f_isFirstTime = true;
            bool f_bHasChildtEntry = false;
            string f_strLongFileNameNew = string.Empty;
            int f_iDirectoryIndex = 0;
            NodeData f_strNode = new NodeData();
            DirectoryEntry f_objDirectoryEntry = null;
            DirectoryEntry f_objDirectoryEntryNew = null;
            UInt16 f_NoOfBytesInOne_ROOT_FAT_ENTRY = 0;
            long f_lNextByteOffsetForRootDirectory = 0;
            long f_lOffsetForDirectoryEntries = 0;
            bool f_bIsDeleted = false;

            #endregion
            UpdateTime();

            // An empty queue ends the walk.
            if (m_objSubDirectories.Count == 0)
                return false;
            f_objDirectoryEntry = (DirectoryEntry)m_objSubDirectories.Dequeue();
            if (!IsScan())
                return false;
            if (f_objDirectoryEntry == null)
                return false;
            // Start cluster 0 means the entry points to the root, which is already listed, so the
            // walk ends here.
            if (f_objDirectoryEntry.m_uiClusterNo == 0)
                return false;
            if (f_objDirectoryEntry.m_lStartOffsetInBytes >= m_objPartitionMetaData.m_lOffsetInBytes + m_objPartitionMetaData.m_lTotalSizeInBytes)
                return false;
            // The folder's data offset is rebuilt from its start cluster and its root offset, not
            // taken from the stored start offset.
            long f_lStartOffsetInBytes1 = getOffsetFromClusterNo(f_objDirectoryEntry.m_uiClusterNo, f_objDirectoryEntry.m_lRootDIROffset.ToString());
            f_lOffsetForDirectoryEntries = f_lStartOffsetInBytes1;
            // A cluster already listed is skipped, but true is still returned so the walk
            // continues with the next folder.
            if (!m_objAllDirectoryRead.Contains(f_lOffsetForDirectoryEntries))
            {
                m_objAllDirectoryRead.Add(f_lOffsetForDirectoryEntries);
                f_NoOfBytesInOne_ROOT_FAT_ENTRY = BitConverter.ToUInt16(m_objFAT16BootSector.BytesPerSector, 0);
                // One cluster, e.g. 512 * 4 = 2048 bytes.
                int iCLUSTERSIZE = f_NoOfBytesInOne_ROOT_FAT_ENTRY * Convert.ToUInt16(m_objFAT16BootSector.SectorsPerCluster);

                if (Convert.ToBoolean(ReadData(out f_objReadBuffer, ref f_lOffsetForDirectoryEntries, ref iCLUSTERSIZE)))
                {
                    while (f_iDirectoryIndex < iCLUSTERSIZE)
                    {
                        UpdateTime();
                        if (!IsScan())
                            return false;
                        // Byte 11 of the buffer is the attribute of the first entry, or after the
                        // first pass that of the entry last copied to the buffer start; all bits
                        // clear ends this cluster.
                        if ((f_objReadBuffer[11] & 0x01) != 0x01 && ((f_objReadBuffer[11] & 0x02) != 0x02) && ((f_objReadBuffer[11] & 0x04) != 0x04) && ((f_objReadBuffer[11] & 0x08) != 0x08) && ((f_objReadBuffer[11] & 0x10) != 0x10) && ((f_objReadBuffer[11] & 0x20) != 0x20) && ((f_objReadBuffer[11] & 0x40) != 0x40) && ((f_objReadBuffer[11] & 0x80) != 0x80) && ((f_objReadBuffer[11] & 0x0F) != 0x0F))
                            break;
                        // The current entry is copied into the start of the pinned buffer and read
                        // from there.
                        System.Runtime.InteropServices.GCHandle f_objHandle = GCHandle.Alloc(f_objReadBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                        VHDCommonStructures.FATShortEntry f_objShortFileEntry = new VHDCommonStructures.FATShortEntry();
                        IntPtr f_objIntPtr = f_objHandle.AddrOfPinnedObject();
                        Marshal.Copy(f_objReadBuffer, f_iDirectoryIndex, f_objIntPtr, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                        f_objShortFileEntry = (VHDCommonStructures.FATShortEntry)Marshal.PtrToStructure(f_objHandle.AddrOfPinnedObject(), typeof(VHDCommonStructures.FATShortEntry));
                        f_objHandle.Free();

                        // An all-zero entry ends this cluster.
                        if (f_objShortFileEntry.FileAttributes == 0 && f_objShortFileEntry.FileName[0] == 0 && f_objShortFileEntry.HighBit[0] == 0 && f_objShortFileEntry.HighBit[1] == 0 && f_objShortFileEntry.Location == 0 && f_objShortFileEntry.SizeOfFile == 0)
                            break;
                        // Both "." and ".." are skipped; the folder itself is already in the tree.
                        if (f_objShortFileEntry.FileName[0] == '.')
                        {
                            f_iDirectoryIndex = f_iDirectoryIndex + VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                            continue;
                        }
                        else if (f_objShortFileEntry.FileName[0] == '\0' && f_objShortFileEntry.FileAttributes == '\0')
                        {
                            f_isFirstTime = false;
                        }
                        else if (f_isFirstTime && ((f_objShortFileEntry.FileAttributes & 0x10) == 0x10) && (f_objShortFileEntry.FileAttributes != 0x0f) && (f_objShortFileEntry.Location != 0))
                        {
                            string f_strFileName = string.Empty;
                            UInt32 f_ulSeqNo = 0;
                            UInt32 f_ulparentSeqNo = 0;
                            f_objDirectoryEntryNew = new DirectoryEntry();

                            //IF THE LONG NAME IS AVAILABLE SELECT THE LONGNAME
                            if (f_bHasChildtEntry)
                            {
                                if (!string.IsNullOrEmpty(f_strLongFileNameNew))
                                {
                                    f_strFileName = f_strLongFileNameNew;
                                }
                                else
                                {
                                    f_strFileName = Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileName, 0, 8).Replace("-", "")));
                                    f_strFileName = f_strFileName.Trim();
                                    f_strFileName = f_strFileName + Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileExtension, 0, 3).Replace("-", "")));
                                }
                                f_strLongFileNameNew = null;
                                f_bHasChildtEntry = false;
                            }
                            else
                            {
                                if (!(f_objShortFileEntry.FileExtension[0] == 32 && f_objShortFileEntry.FileExtension[1] == 32 && f_objShortFileEntry.FileExtension[2] == 32))
                                {
                                    string tempFileName = Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileName, 0, 8).Replace("-", "")));
                                    tempFileName = tempFileName.Trim();
                                    tempFileName = tempFileName + "." + Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileExtension, 0, 3).Replace("-", "")));
                                    f_strFileName = tempFileName;
                                }
                                else
                                {
                                    f_strFileName = Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileName, 0, 8).Replace("-", "")));
                                    f_strFileName = f_strFileName.Trim();
                                    f_strFileName = f_strFileName + Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileExtension, 0, 3).Replace("-", "")));
                                }
                            }
                            //CHECK IF THE FOLDER IS DELETED
                            if (f_objShortFileEntry.FileName[0] == 0xE5)
                            {
                                f_bIsDeleted = true;
                            }
                            // The entry is placed under the queued folder, using its root offset
                            // and start offset.
                            CalculateFolderInfo(ref f_ulSeqNo, ref f_ulparentSeqNo, ref f_strFileName, ref f_objShortFileEntry, f_objDirectoryEntry.m_lRootDIROffset, f_objDirectoryEntry.m_lStartOffsetInBytes, ref f_objDirectoryEntryNew, null);
                            //Check if folder is marked as deleted.
                            if (f_objDirectoryEntryNew.m_bisDeleted)
                            {
                                f_bIsDeleted = f_objDirectoryEntryNew.m_bisDeleted;
                            }
                            f_objDirectoryEntryNew.m_bisDeleted = f_bIsDeleted;
                            UpdateFolderEntry(ref f_objDirectoryEntryNew.m_strName, ref f_objDirectoryEntryNew.m_strSeqNo, ref f_objDirectoryEntryNew.m_strParentSeqNo, f_bIsDeleted);
                            f_bIsDeleted = false;

                            // Queued after the current folder, so the tree is listed level by
                            // level.
                            m_objSubDirectories.Enqueue(f_objDirectoryEntryNew);
                        }
                        else if (f_isFirstTime && (((f_objShortFileEntry.FileAttributes & 0x01) == 0x01) || ((f_objShortFileEntry.FileAttributes & 0x02) == 0x02) || ((f_objShortFileEntry.FileAttributes & 0x04) == 0x04) || ((f_objShortFileEntry.FileAttributes & 0x20) == 0x20)) && !((((f_objShortFileEntry.FileAttributes & 0x08) == 0x08) || ((f_objShortFileEntry.FileAttributes & 0x10) == 0x10) || f_objShortFileEntry.FileAttributes == 0x0f)))
                        {
                            string f_FileName = string.Empty;
                            //IF THE LONG NAME IS AVAILABLE SELECT THE LONGNAME
                            if (f_bHasChildtEntry)
                            {
                                if (!string.IsNullOrEmpty(f_strLongFileNameNew))
                                {
                                    f_FileName = f_strLongFileNameNew;
                                }
                                else
                                {
                                    f_FileName = Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileName, 0, 8).Replace("-", "")));
                                    f_FileName = f_FileName.Trim();
                                    // Here name and extension are joined without a dot.
                                    f_FileName = f_FileName + Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileExtension, 0, 3).Replace("-", "")));
                                }
                                f_strLongFileNameNew = "";
                                f_bHasChildtEntry = false;
                            }
                            else
                            {
                                string f_strShortName = Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileName, 0, 8).Replace("-", "")));
                                f_strShortName = f_strShortName.Trim();
                                f_strShortName = f_strShortName + "." + Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(f_objShortFileEntry.FileExtension, 0, 3).Replace("-", "")));
                                f_FileName = f_strShortName;
                            }
                            f_FileName = f_FileName.Trim();
                            //CHECK IF THE FILE IS DELETED
                            if (f_objShortFileEntry.FileName[0] == 0xE5)
                            {
                                f_bIsDeleted = true;
                            }
                            FileMetaData f_objFileMetaData = CalCulateFileInformation(ref f_objShortFileEntry, f_objDirectoryEntry.m_lRootDIROffset, f_objDirectoryEntry.m_lStartOffsetInBytes, ref f_FileName);
                            //Check if file is marked as deleted.
                            if (f_objFileMetaData.m_bIsDeleted)
                            {
                                f_bIsDeleted = f_objFileMetaData.m_bIsDeleted;
                            }
                            else
                            {
                                f_objFileMetaData.m_bIsDeleted = f_bIsDeleted;
                            }
                            UpdateFileEntry(ref f_objFileMetaData);
                            f_bIsDeleted = false;

                        }
                        else if (f_isFirstTime && f_objShortFileEntry.FileAttributes == 0x0f)
                        {
                            f_objHandle = GCHandle.Alloc(f_objReadBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                            f_objIntPtr = f_objHandle.AddrOfPinnedObject();
                            VHDCommonStructures.FATLongEntry f_objLongFileEntry = new VHDCommonStructures.FATLongEntry();
                            Marshal.Copy(f_objReadBuffer, f_iDirectoryIndex, f_objIntPtr, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                            f_objLongFileEntry = (VHDCommonStructures.FATLongEntry)Marshal.PtrToStructure(f_objIntPtr, typeof(VHDCommonStructures.FATLongEntry));
                            f_objHandle.Free();
                            f_bHasChildtEntry = true;
                            // UTF-16 name pieces with 0xFFFF padding and nulls dropped; each piece
                            // goes in front, as the long-name entries are stored last piece first.
                            string f_strLongFileName = Encoding.Unicode.GetString(StringToByteArray(BitConverter.ToString(f_objLongFileEntry.FileNameFirstPart).Replace("-", "") + BitConverter.ToString(f_objLongFileEntry.FileNameSecondPart).Replace("-", "") + BitConverter.ToString(f_objLongFileEntry.FileNameThirdPart).Replace("-", ""))).Replace("\uFFFF", "").Replace("\0", "");
                            f_strLongFileNameNew = f_strLongFileName + f_strLongFileNameNew;
                        }
                        f_iDirectoryIndex = f_iDirectoryIndex + VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                        // When the first cluster is used up, the folder's chain is followed from
                        // its start cluster.
                        if (f_iDirectoryIndex >= iCLUSTERSIZE && f_objDirectoryEntry.m_uiClusterNo != 0)
                        {
                            UInt16 f_ClusterNo = (UInt16)f_objDirectoryEntry.m_uiClusterNo;
                            f_ClusterNo = CalCulateNextClusterNumberFromFAT(ref f_ClusterNo);
                            // Free (0), reserved, bad and end-of-chain values end the chain.
                            if (f_ClusterNo >= 2 && f_ClusterNo < 0xFFF7)
                            {
                                // Next cluster offset, in the data area after the root area.
                                f_lNextByteOffsetForRootDirectory = getOffsetFromClusterNo(f_ClusterNo, f_objDirectoryEntry.m_lRootDIROffset.ToString());

                                // The continuation keeps the folder's own sequence number as the
                                // parent of its entries.
                                m_bNextParentClusterNoSetterFlag = true;

                                GetAllFilesAndFolders(f_lNextByteOffsetForRootDirectory, f_objDirectoryEntry.m_lRootDIROffset, ref f_ClusterNo, f_objDirectoryEntry.m_strName, f_objDirectoryEntry.m_strSeqNo);

                                m_bNextParentClusterNoSetterFlag = false;
                                break;
                            }
                        }
                    }
                }
                else
                    HelperBaseClass.m_objLogFile.Error("FATFileManager -> traverse() -> Read error");
            }

            // Returns true whenever a folder was taken off the queue and not stopped, even if its
            // read failed.
            return true;
        }

        /// <summary>
        /// This method is to be called to obtain the start Offset from the cluster No
        /// </summary>
        /// <param name="p_ClusterNo">
        /// start cluster No
        /// </param>
        /// <param name="p_offsetForRootDirectoryEntry">
        /// offset of the root Directory where the cluster No is derive for
        /// </param>
        /// <returns>this method returns the byte offset according to the given cluster No</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private long getOffsetFromClusterNo(UInt32 p_ClusterNo, string p_offsetForRootDirectoryEntry)
        {
            #region << Local Variables >>

            long f_ByteOffsetForCurrentSector = 0;
            long iSectorSize = Convert.ToUInt16(BitConverter.ToUInt16(m_objFAT16BootSector.BytesPerSector, 0));
            long f_iSectorPerCluster = Convert.ToUInt16(m_objFAT16BootSector.SectorsPerCluster);

            #endregion
            // Data area starts after the root directory, and cluster 2 is its first cluster.
            // Example: root at 205312, root size 16384, cluster 5, 4 sectors of 512 bytes: 205312
            // + 16384 + 3 * 2048 = 227840.
            f_ByteOffsetForCurrentSector = Convert.ToInt64(p_offsetForRootDirectoryEntry) + f_lRootDirectorySizeInBytes + ((p_ClusterNo - 2) * f_iSectorPerCluster * iSectorSize);
            long f_ByteOffsetForCurrentSector1 = f_ByteOffsetForCurrentSector;
            return f_ByteOffsetForCurrentSector1;
        }

        /// <summary>
        /// this method calculate the FileMetaData From the Sector buffer
        /// </summary>
        /// <param name="p_objShrotFileEntry">the reference FATShortEntry structure</param>
        /// <param name="p_offsetforRootDirectory">the Root Offset of the Current DirectoryEntry</param>
        /// <param name="f_lOffset">the Offset for the parent Directory in Bytes</param>
        /// <param name="p_fileName">the file name</param>
        /// <returns>
        /// this method returns the calculated file MetaInformation
        /// </returns>
        /// 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private FileMetaData CalCulateFileInformation(ref VHDCommonStructures.FATShortEntry p_objShrotFileEntry, long p_offsetforRootDirectory, long f_lOffset, ref string p_fileName)
        {
            #region <<Local Variables>>

            long f_longOffsetForCurrentSector = 0;
            string f_strStartCluster = string.Empty;
            FileMetaData f_objFileMetaData = new FileMetaData();
            #endregion

            try
            {
                // The two high bytes are only added when one of them is set.
                if (!(p_objShrotFileEntry.HighBit[0] == 0 && p_objShrotFileEntry.HighBit[1] == 0))
                    f_strStartCluster = addHigherByteToStartCluster(p_objShrotFileEntry.HighBit, p_objShrotFileEntry.Location).ToString();
                else
                    f_strStartCluster = Convert.ToUInt32(p_objShrotFileEntry.Location).ToString();

                if (!string.IsNullOrEmpty(p_fileName))
                {
                    int iIndexForDot = p_fileName.LastIndexOf(".");
                    // The type is the text after the last dot; with no dot, LastIndexOf gives -1
                    // and the whole name is used.
                    f_objFileMetaData.m_strType = p_fileName.Substring(iIndexForDot + 1, p_fileName.Length - iIndexForDot - 1);
                }
                else
                {
                    f_objFileMetaData.m_strType = " ";
                }
                // Invalid characters are removed after the type is taken, so the type keeps the
                // original text.
                removeInvalidChar(ref p_fileName);

                if (p_objShrotFileEntry.FileName[0] == 0xE5)
                {
                    f_objFileMetaData.m_bIsDeleted = true;
                }
                else
                {
                    f_objFileMetaData.m_bIsDeleted = false;
                }
                f_objFileMetaData.m_lFileEntryOffsetOrClusterNo = (p_offsetforRootDirectory + f_lRootDirectorySizeInBytes) + ((Convert.ToUInt32(f_strStartCluster) - 2) * m_objFAT16BootSector.SectorsPerCluster * BitConverter.ToUInt16(m_objFAT16BootSector.BytesPerSector, 0));

                f_objFileMetaData.m_strSeqNo = Convert.ToString(f_longOffsetForCurrentSector / SECTOR_SIZE);
                // The parent sequence number is the sector of the listing cluster, e.g. offset
                // 227840 / 512 = 445; it must match the key used when the folder was added to the
                // tree.
                f_objFileMetaData.m_strParentSeqNo = Convert.ToString(f_lOffset / SECTOR_SIZE);
                f_objFileMetaData.m_strName = p_fileName;
                f_objFileMetaData.m_Accessed = GetDateTime(p_objShrotFileEntry.LastAccessDate, 0);
                f_objFileMetaData.m_Created = GetDateTime(p_objShrotFileEntry.CreateDate, p_objShrotFileEntry.CreateTime);
                f_objFileMetaData.m_Modified = GetDateTime(p_objShrotFileEntry.ModifyDate, p_objShrotFileEntry.ModifyTime);

                f_objFileMetaData.m_PARTITION_TYPE = VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_CHS;
                // The size from the directory entry, in bytes.
                f_objFileMetaData.m_lAllocationSize = p_objShrotFileEntry.SizeOfFile;
                if (p_objShrotFileEntry.SizeOfFile == 0)
                    f_objFileMetaData.m_lRealSize = p_objShrotFileEntry.SizeOfFile;
                else
                    f_objFileMetaData.m_lRealSize = (((Convert.ToInt64(p_objShrotFileEntry.SizeOfFile) / m_iCLUSTERSIZE) * m_iCLUSTERSIZE) + m_iCLUSTERSIZE);
                f_objFileMetaData.m_uiRootDIRSectorNo = (uint)p_offsetforRootDirectory;
                // From here on this field holds the start cluster, which WriteFileData reads back.
                f_objFileMetaData.m_lFileEntryOffsetOrClusterNo = Convert.ToInt64(f_strStartCluster);

                //CHECK IF THE PARENT IS A DELETED FOLDER THEN MARK IT AS ALSO DELETED
                TreeNode f_tnCurrentNode = (TreeNode)m_objMapSeqToPath[f_objFileMetaData.m_strParentSeqNo];
                NodeData f_strNodeToBind = (NodeData)f_tnCurrentNode.Tag;
                if (f_strNodeToBind.m_bisDeleted)
                {
                    f_objFileMetaData.m_bIsDeleted = true;
                }

                // Offset for the rootDIRECTORY + SectorCount for the Root Entries 
                // + Seqnumber -2 which are free * number of Sectors per cluster * No. of bytes per sector
                // Next we store the cluster no in the offset to calculate the sequence on the click
                // of the exporter method
                // after decrementing 2 we get the starting sector number for the cluster no of the file

            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("FixedFAT32Manager : CalCulateFileInformation()" + obe.Message);
            }

            return f_objFileMetaData;
        }

        /// <summary>
        /// This method calculates the DirectoryInformation ie. the start Root, SeqNo, parentOffset etc from the reference objects
        /// </summary>
        /// <param name="p_lseqNo">The seq No. of the Sector</param>
        /// <param name="p_parentSeqNo">The Parent Seq No</param>
        /// <param name="p_strFileName">The Folder Name</param>
        /// <param name="p_objShortFileEntry">the file entry ie the attributes of the directory and file</param>
        /// <param name="p_offsetforRootDirectory">teh Root Offset of the Current DirectoryEntry </param>
        /// <param name="p_loffset">the Offset for the Directory in Bytes</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool CalculateFolderInfo(ref UInt32 p_lseqNo, ref UInt32 p_parentSeqNo, ref string p_strFileName, ref VHDCommonStructures.FATShortEntry p_objShortFileEntry, long p_offsetforRootDirectory, long p_loffset, ref DirectoryEntry p_objDirectoryEntry, string p_oldParentSeqNo)
        {
            string f_strStartCluster = string.Empty;

            if (!(p_objShortFileEntry.HighBit[0] == 0 && p_objShortFileEntry.HighBit[1] == 0))
                //Calculate the Start cluster by adding the Higher cluster to the lower two Bytes
                f_strStartCluster = addHigherByteToStartCluster(p_objShortFileEntry.HighBit, p_objShortFileEntry.Location).ToString();
            else
                f_strStartCluster = Convert.ToUInt32(p_objShortFileEntry.Location).ToString();

            // Start cluster 0 points to the root, so the folder is given the root's own sector as
            // both its number and its parent.
            if (f_strStartCluster.Equals("0"))
            {
                //This Root Directory points to itself
                p_parentSeqNo = Convert.ToUInt32(p_offsetforRootDirectory / SECTOR_SIZE);
                p_lseqNo = Convert.ToUInt32(p_offsetforRootDirectory / SECTOR_SIZE);
            }
            else
            {
                // Outside a continuation cluster, the parent is the sector of the cluster being
                // listed.
                if (!m_bNextParentClusterNoSetterFlag)
                {
                    p_parentSeqNo = Convert.ToUInt32(p_loffset / SECTOR_SIZE);
                    // The folder's sector is the data area start plus (cluster - 2) clusters, e.g.
                    // (205312 + 16384) / 512 = 433, plus 3 * 4 = 445 for cluster 5.
                    p_lseqNo = Convert.ToUInt32((p_offsetforRootDirectory + f_lRootDirectorySizeInBytes) / SECTOR_SIZE) + ((Convert.ToUInt32(f_strStartCluster) - 2) * m_objFAT16BootSector.SectorsPerCluster);
                }
                else
                {
                    // Inside a continuation cluster, the parent stays the sector number passed in,
                    // i.e. that of the folder owning the chain.
                    p_parentSeqNo = Convert.ToUInt32(p_oldParentSeqNo);
                    p_lseqNo = Convert.ToUInt32((p_offsetforRootDirectory + f_lRootDirectorySizeInBytes) / SECTOR_SIZE) + ((Convert.ToUInt32(f_strStartCluster) - 2) * m_objFAT16BootSector.SectorsPerCluster);
                }
            }
            // Offset for the rootDIRECTORY + SectorCount for the Root Entries 
            // + Seqnumber -2 which are free * number of Sectors per cluster * No. of bytes per sector 
            // after decrementing 2 we get the starting sector number for the cluster no of the file


            if (f_strStartCluster.Equals("0"))
            {
                p_objDirectoryEntry.m_lStartOffsetInBytes = p_offsetforRootDirectory;
            }
            else
            {
                // The same position as in getOffsetFromClusterNo, e.g. 227840 for cluster 5.
                p_objDirectoryEntry.m_lStartOffsetInBytes = (p_offsetforRootDirectory + f_lRootDirectorySizeInBytes) + ((Convert.ToUInt32(f_strStartCluster) - 2) * m_objFAT16BootSector.SectorsPerCluster * BitConverter.ToUInt16(m_objFAT16BootSector.BytesPerSector, 0));
            }
            // Next we store the cluster no in the offset to calculate the sequence on the click
            // of the exporter method
            if (p_objShortFileEntry.FileName[0] == 0xE5)
            {
                p_objDirectoryEntry.m_bisDeleted = true;
            }
            p_objDirectoryEntry.m_strName = p_strFileName;
            p_objDirectoryEntry.m_lRootDIROffset = p_offsetforRootDirectory;
            p_objDirectoryEntry.m_strParentSeqNo = p_parentSeqNo.ToString();
            p_objDirectoryEntry.m_strSeqNo = p_lseqNo.ToString();
            // Stored so traverseNextSubDirectory can find the folder's data and follow its chain.
            p_objDirectoryEntry.m_uiClusterNo = Convert.ToUInt32(f_strStartCluster);
            p_objDirectoryEntry.m_uiRawSectorNo = p_lseqNo;

            //TO CHECK IF DIRECTORY's PARENT IS DELETED
            if (m_objMapSeqToPath.Contains(p_objDirectoryEntry.m_strParentSeqNo))
            {
                TreeNode f_tnCurrentNode = (TreeNode)m_objMapSeqToPath[p_objDirectoryEntry.m_strParentSeqNo];
                NodeData f_strNodeToBind = (NodeData)f_tnCurrentNode.Tag;
                if (f_strNodeToBind.m_bisDeleted)
                {
                    p_objDirectoryEntry.m_bisDeleted = true;
                }
                else
                {
                    p_objDirectoryEntry.m_bisDeleted = false;
                }
            }
            return true;
        }

        /// <summary>
        /// This method add the Higher Bytes to the start Cluster
        /// </summary>
        /// <param name="p_HighByte">the high byte like 00-00</param>
        /// <param name="p_StartCluster">the low byte eg. 05-ff</param>
        /// <returns>the higher byte plus the start cluster</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private UInt32 addHigherByteToStartCluster(byte[] p_HighByte, UInt16 p_StartCluster)
        {
            byte[] f_bytetoConvert = null;
            UInt32 f_uiStartCluster = 0;
            #region << Local Variables >>

            byte[] f_bytLowCluster;
            f_bytLowCluster = BitConverter.GetBytes(p_StartCluster);
            #endregion
            try
            {
                f_bytetoConvert = new byte[(f_bytLowCluster.Length) + 2];
                for (int i = 0; i < f_bytLowCluster.Length; i++)
                    f_bytetoConvert[i] = f_bytLowCluster[i];
                f_bytetoConvert[f_bytLowCluster.Length] = p_HighByte[0];
                // The second high byte is only copied when both high bytes are nonzero; otherwise
                // it stays 0.
                if (!(p_HighByte[0] == 0 || p_HighByte[1] == 0))
                    f_bytetoConvert[f_bytLowCluster.Length + 1] = p_HighByte[1];
                else if (!(p_HighByte[0] == 0))
                    f_bytetoConvert[f_bytLowCluster.Length + 1] = 0;
                f_uiStartCluster = BitConverter.ToUInt32(f_bytetoConvert, 0);
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : addHighByteTOStartCluster " + obe.Message);
            }
            // Returns 0 when an exception occurs.
            return f_uiStartCluster;
        }

        /// <summary>
        /// This method find out the RootDIrectory Entry of the given File Sector
        /// </summary>
        /// <param name="f_bytDataBuffer">the Sector Entry of the File For a Deleted File. </param>
        /// Actually there is no clue for a Deleted file that to which folder it belongs to, because of that 
        /// we first need to find it actual location ie. in which folder it is created.
        /// To find out the location we need to find out the DOT Entry of the file Sector. 
        /// and from here calculate the RootDIrectory offset from the cluster no.
        /// As these File Entry is not in Hexadecimal Format We first load the Buffer into the FATShortEntry Structure.
        /// <param name="f_lOffset">the current Offset of the File Entry Sector</param>
        /// <param name="p_ParentRootEntryClusterNumber">the output cluster No of the Current Directory from its DOT Entry</param>
        /// <returns>this method returns the Correct RootDirectory Offset </returns>

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long GetRootDirectoriesOffset(ref byte[] f_bytDataBuffer, ref long f_lOffset, ref UInt16 p_ParentRootEntryClusterNumber)
        {

            #region << Local Variabale >>
            int i = 0;
            string f_strStartCluster = string.Empty;
            long f_ByteOffsetForRootDirectory = 0;

            #endregion

            //update the Parent Cluster No from The Dot Entry of the  Sector
            try
            {
                System.Runtime.InteropServices.GCHandle f_objHandle = GCHandle.Alloc(f_bytDataBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                VHDCommonStructures.FATShortEntry f_objShortFileEntry = new VHDCommonStructures.FATShortEntry();
                IntPtr f_objIntPtr = f_objHandle.AddrOfPinnedObject();
                // The first 32 bytes of the buffer are the "." entry.
                Marshal.Copy(f_bytDataBuffer, i, f_objIntPtr, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                f_objShortFileEntry = (VHDCommonStructures.FATShortEntry)Marshal.PtrToStructure(f_objIntPtr, typeof(VHDCommonStructures.FATShortEntry));
                f_objHandle.Free();
                if (!(f_objShortFileEntry.HighBit[0] == 0 && f_objShortFileEntry.HighBit[1] == 0))
                    f_strStartCluster = addHigherByteToStartCluster(f_objShortFileEntry.HighBit, f_objShortFileEntry.Location).ToString();
                else
                    f_strStartCluster = Convert.ToUInt32(f_objShortFileEntry.Location).ToString();
                //update the RootOffset
                f_ByteOffsetForRootDirectory = OffsetForRootDirectory(f_lOffset, f_strStartCluster);
                // Conversion to 16 bits throws for clusters above 65535; the catch then leaves the
                // cluster number unchanged and returns 0 as the offset.
                p_ParentRootEntryClusterNumber = Convert.ToUInt16(f_strStartCluster);
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("Exception In FixedFAT32Manager : GetRootDirectories" + obe.Message);
            }
            return f_ByteOffsetForRootDirectory;
        }

        /// <summary>
        /// this method calculates the OffsetForRootDirectory from the given Offset and ClusterNo
        /// </summary>
        /// <param name="p_offsetOfDotEntry">the offset for the given First DOT Entry for the Deleted Files in Sequential Storage. 
        /// As these File Entry is not in Hexadecimal Format We first load the Buffer into the FATShortEntry Structure.
        /// </param>
        /// <param name="p_clusterNoOfDotEntry">the ClusterNo</param>
        /// <returns>
        /// this method calculates the OffsetForRootDirectory from the given Offset and ClusterNo
        ///  This Method is very useful to calculate the Root Directory Offset for the FAT Partition 
        ///  For the DeletedFiles Whose folders are also deleted from them we only have the DOTEntries started with the Sector
        ///  So from that sector it should be able to find out the ClusterNo For the Current Directory and from it calculate 
        ///  the Correct RootDirectory Offset Otherwise all the directories are having a seq. no. 2.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public long OffsetForRootDirectory(long p_offsetOfDotEntry, string p_clusterNoOfDotEntry)
        {
            #region << Local Variables >>

            UInt64 f_nSectorSize = BitConverter.ToUInt16(m_objFAT16BootSector.BytesPerSector, 0);
            UInt64 f_nClusterSize = Convert.ToUInt16(m_objFAT16BootSector.SectorsPerCluster);
            long f_ByteOffsetForRootDirectory = 0;

            #endregion

            // Cluster 0 refers to the root itself, and 0 is returned as the offset.
            if (p_clusterNoOfDotEntry.Equals("0"))
            {
                // This points to itself
                f_ByteOffsetForRootDirectory = Convert.ToInt64(p_clusterNoOfDotEntry);
            }
            else
            {
                // Example: offset 227840, cluster 5, 2048-byte clusters, root size 16384: 227840 -
                // (3 * 2048 + 16384) = 205312.
                f_ByteOffsetForRootDirectory = Convert.ToInt64(p_offsetOfDotEntry) - (((Convert.ToInt64(p_clusterNoOfDotEntry) - 2) * (Convert.ToInt64(f_nSectorSize * f_nClusterSize)) + f_lRootDirectorySizeInBytes));
            }
            return f_ByteOffsetForRootDirectory;
        }

        /// <summary>
        /// This method read the 1st SectorSize number of bytes from the given offset ie. BootSector Entry
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void readBootSector()
        {
            int f_Returned = 0;
            int iSectorSize = SECTOR_SIZE;
            byte[] readBuffer = null;

            try
            {
                // The partition start offset is passed by ref, so ReadData may change it.
                f_Returned = ReadData(out readBuffer, ref m_objPartitionMetaData.m_lOffsetInBytes, ref iSectorSize);
                // Zero bytes read still pass this test, so the structure is built from whatever
                // the buffer holds.
                if (f_Returned >= 0)
                {
                    m_objFAT16BootSector = new VHDCommonStructures.FAT16_BOOT_SECTOR();

                    System.Runtime.InteropServices.GCHandle f_objHandle = GCHandle.Alloc(readBuffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                    IntPtr f_objIntPtr = f_objHandle.AddrOfPinnedObject();
                    // Only the first 54 bytes, the boot sector fields the structure covers, are
                    // copied into the pinned buffer before mapping.
                    Marshal.Copy(readBuffer, 0, f_objIntPtr, 54);
                    m_objFAT16BootSector = (VHDCommonStructures.FAT16_BOOT_SECTOR)Marshal.PtrToStructure(f_objIntPtr, typeof(VHDCommonStructures.FAT16_BOOT_SECTOR));
                    f_objHandle.Free();
                }
            }
            catch (Exception obe)
            {
                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : readBootSector()->", obe);
            }
        }
    }
}
