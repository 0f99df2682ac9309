/*
 * Opens a virtual hard disk image, reads its footer to tell fixed, dynamic and differencing images
 * apart, and builds a FixedVHD or DynamicVHD reader that shares the inherited memory-mapped file.
 * Partitions are listed either by those readers or by DeepScanPartitionFinder, which walks the raw
 * image looking for boot-sector signatures. Scan then creates a filesystem manager for the chosen
 * partition, and Save later reuses that same manager to write recovered files, so a partition must
 * be scanned before its files are saved. Progress, found files and elapsed time go out through
 * events, and the scan and save flags let another thread stop the work.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Timers;
using log4net;
using log4net.Config;
using System.Security.Cryptography;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// Reads the image through members it does not declare itself, such as ReadData, GetFileSize,
    /// OpenFile, SECTOR_SIZE, m_objCMemoryMappedFile and m_objLogFile, so these come from
    /// HelperBaseClass. Most public methods return false, 0 or null on failure and log the error
    /// rather than throw.
    /// </summary>
    [Serializable]
    public class VHDManager : HelperBaseClass
    {
        /// <summary>
        /// Set by StartScanProcess and cleared by StopScanProcess. DeepScanPartitionFinder tests it
        /// through IsScan on every pass of its loop, so clearing it from another thread ends a deep
        /// scan. If StartScanProcess was never called, the deep scan returns at once with an empty
        /// list.
        /// </summary>
        protected bool m_bScanThreadFlag;
        /// <summary>
        /// Set and cleared by StartSaveProcess and StopSaveProcess and reported by IsSave; nothing
        /// else in this class reads it.
        /// </summary>
        protected bool m_bSaveThreadFlag;

        /// <summary>
        /// Becomes true when Save writes an over-long target path to the PathExceededFiles.csv
        /// list. Nothing in this class resets it, so it stays true for the life of the object.
        /// </summary>
        public bool m_bFilePathExceedsFlag;
        /// <summary>
        /// Set together with m_bFilePathExceedsFlag. On dynamic images Save checks it before
        /// writing, so only the first over-long path is listed; the fixed-image branch does not
        /// check it.
        /// </summary>
        public bool m_bFilePathExcededOcuurFirstFlag;

        #region Public Variables
        
        /// <summary>
        /// Holds the scan type given to the three-argument constructor; the other constructors
        /// leave it empty.
        /// </summary>
        public string m_scanSelectedScanType;

        /// <summary>
        /// Starts at -1 and is replaced by the thread count passed to the two- or three-argument
        /// constructor; nothing else in this class reads it.
        /// </summary>
        private int m_ScanThreadCount;

        /// <summary>
        /// Filled by CheckVHDFileType and handed by ref to each new DynamicVHD, so a dynamic reader
        /// built before any type check gets an empty footer. Init and InitForDeepScan run the check
        /// first; AdvanceScanForPartitionList does not.
        /// </summary>
        VHDCommonStructures.VHD_FOOTER m_VHDFooter;
        /// <summary>
        /// Scan, Save and Init pick their branch by testing which of the two readers is set. Scan
        /// and Save test the dynamic reader first, while GetAllPartitions tests the fixed one
        /// first.
        /// </summary>
        FixedVHD m_objFixedVHD;
        DynamicVHD m_objDynamicVHD;
        /// <summary>
        /// The filesystem managers are created by Scan for the partition being scanned and reused
        /// by Save. Each Scan replaces the manager of that kind, so Save works on the partition
        /// most recently scanned with that filesystem. Save returns false while the manager it
        /// needs is still null.
        /// </summary>
        FixedNTFSManager m_objFixedNTFSMgr;
        FixedFAT32Manager m_objFixedFAT32Mgr;
        FixedFAT16Manager m_objFixedFAT16Mgr;
        DynamicNTFSManager m_objNTFSmgr;
        DynamicFat32Manager m_objDynamicFAT32mgr;
        DynamicNTFSManager m_objDynamicNTFSmgr;

        //This Variable is used to Hold the VHD File Type
        public string m_strFileType;

        // This Variable is used to Store the File Data
        public DataTable m_objFilesTable;

        /// <summary>
        /// Set to null by every constructor and not otherwise used in this class.
        /// </summary>
        public string m_strPersentage;

        #endregion

        /// <summary>
        /// Builds a manager with no file path. Every reader and manager starts as null, and the
        /// scan and save flags start cleared. log4net is then configured from the application's
        /// configuration file.
        /// </summary>
        public VHDManager()
        {
            this.m_bFilePathExceedsFlag = false;
            this.m_bFilePathExcededOcuurFirstFlag = false;
            this.m_scanSelectedScanType = string.Empty;

            this.m_ScanThreadCount = -1;
            this.m_strFileType = string.Empty;
            this.m_objFilesTable = null;
            this.m_strPersentage = null;

            m_ScanThreadCount = -1;
            m_objFixedVHD = null;
            m_objDynamicVHD = null;
            m_objFixedNTFSMgr = null;
            m_objFixedFAT32Mgr = null;
            m_objNTFSmgr = null;
            m_objDynamicFAT32mgr = null;
            m_objDynamicNTFSmgr = null;
            m_strFileType = string.Empty;
            m_objFilesTable = null;

            FileFound = null;
            FolderFound = null;
            eUpdateProgress = null;

            m_bScanThreadFlag = false;
            m_bSaveThreadFlag = false;
            XmlConfigurator.Configure();
        }
        /// <summary>
        /// Passes the image path to the base class and keeps the requested scan thread count. The
        /// later assignment of p_ScanThreadCount replaces the -1 set just above it.
        /// </summary>
        public VHDManager(string p_strFilePath, int p_ScanThreadCount)
            : base(p_strFilePath)
        {
            this.m_bFilePathExceedsFlag = false;
            this.m_bFilePathExcededOcuurFirstFlag = false;
            this.m_scanSelectedScanType = string.Empty;

            this.m_ScanThreadCount = -1;
            this.m_strFileType = string.Empty;
            this.m_objFilesTable = null;
            this.m_strPersentage = null;

            m_ScanThreadCount = p_ScanThreadCount;
            m_objFixedVHD = null;
            m_objDynamicVHD = null;
            m_objFixedNTFSMgr = null;
            m_objFixedFAT32Mgr = null;
            m_objNTFSmgr = null;
            m_objDynamicFAT32mgr = null;
            m_objDynamicNTFSmgr = null;
            m_strFileType = string.Empty;
            m_objFilesTable = null;

            FileFound = null;
            FolderFound = null;
            eUpdateProgress = null;

            XmlConfigurator.Configure();
        }
        /// <summary>
        /// Same as the two-argument constructor, but also passes the scan type to the base class.
        /// The type is kept in m_scanSelectedScanType, and the last line replaces the empty string
        /// set at the top.
        /// </summary>
        public VHDManager(string p_strFilePath, int p_ScanThreadCount, string p_scanSelectedScanType)
            : base(p_strFilePath, p_scanSelectedScanType)
        {
            this.m_bFilePathExceedsFlag = false;
            this.m_bFilePathExcededOcuurFirstFlag = false;
            this.m_scanSelectedScanType = string.Empty;

            this.m_ScanThreadCount = -1;
            this.m_strFileType = string.Empty;
            this.m_objFilesTable = null;
            this.m_strPersentage = null;

            m_ScanThreadCount = p_ScanThreadCount;
            m_objFixedVHD = null;
            m_objDynamicVHD = null;
            m_objFixedNTFSMgr = null;
            m_objFixedFAT32Mgr = null;
            m_objNTFSmgr = null;
            m_objDynamicFAT32mgr = null;
            m_objDynamicNTFSmgr = null;
            m_strFileType = string.Empty;
            m_objFilesTable = null;

            FileFound = null;
            FolderFound = null;
            eUpdateProgress = null;

            XmlConfigurator.Configure();
            m_scanSelectedScanType = p_scanSelectedScanType;
        }
        /// <summary>
        /// Returns the result of the inherited OpenFile unchanged. The footer check and every
        /// partition read go through the inherited ReadData.
        /// </summary>
        public bool OpenVHDFile()
        {
            if (!this.OpenFile())
            {
                return false;
            }
            return true; 
        }
        #region Public Methods

        //Destructor to Release the Resources
        ~VHDManager()
        {
            // Runs on the finalizer thread and disposes the memory-mapped file, if there is one,
            // when the object is collected.
            this.CloseFile();
        }

        //To Add the Column to the Record Set
        public void AddColumns()
        {
            // m_objFilesTable is null after every constructor, so a DataTable must be assigned to
            // it before this is called, or the first Add throws. Columns added without a type
            // default to string; only FILEFLAG and PARTITION_TYPE hold enum values.
            m_objFilesTable.Columns.Add("strName");
            m_objFilesTable.Columns.Add("strType");
            m_objFilesTable.Columns.Add("AllocationSize" );
            m_objFilesTable.Columns.Add("RealSize");
            m_objFilesTable.Columns.Add("Created");
            m_objFilesTable.Columns.Add("Modified");
            m_objFilesTable.Columns.Add("Accessed");
            m_objFilesTable.Columns.Add("IsDeleted");
            m_objFilesTable.Columns.Add("FILEFLAG" , typeof(VHDCommonStructures.FILE_FLAGS));
            m_objFilesTable.Columns.Add("RootDIRSectorNo");
            m_objFilesTable.Columns.Add("FileEntryOffset");
            m_objFilesTable.Columns.Add("PARTITION_TYPE", typeof(VHDCommonStructures.PARTITION_TYPE));
            m_objFilesTable.Columns.Add("SeqNo");
            m_objFilesTable.Columns.Add("ParentSeqNo");
        }

        //Retruns the file record which was generated
        public bool GetFileTable(out DataTable p_objFileTable)
        {
            // Hands back the same table object, not a copy, so rows added later through
            // m_objFilesTable also appear in the caller's table.
            if (m_objFilesTable != null)
            {
                p_objFileTable = m_objFilesTable;
                return true;
            }
            else
            {
                p_objFileTable = null;
                return false;
            }
        }

        //Closes the VHD File
        public bool CloseFile()
        {
            // The result is true only when there was no mapped file to close. After a dispose it
            // stays false.
            bool returnVal = false;
            if (m_objCMemoryMappedFile != null)
            {
                m_objCMemoryMappedFile.Dispose();
            }
            else
            {
                returnVal = true;
            }
            return returnVal;
        }

        // Scan a VHD file in bit chunks and find the place where partition record is present and store partition records in 
        // PartitionMetaData object and return all partition records to user
        public void DeepScanPartitionFinder(long f_loffset, out ArrayList p_objPartitionList, bool p_bFixedVHDFileFlag)
        {
            // The scan stops once f_loffset reaches this file length.
            long lTotalFileSize = GetFileSize();
            byte[] pByteFullHDDChunk = null;
            int iReadSize = 0;
            // Asks for 16 * 1024 = 16384 bytes per read. It is passed by ref, so ReadData can
            // change the size used on later reads.
            int iChunkSize = 16 * 1024;
            // Absolute file offset just past the end of the current buffer. Together with
            // lCurTraversalSizeInBytes, the position inside that buffer, it moves in step with
            // f_loffset, so f_loffset always equals lTotalTraversalInBytes - iReadSize +
            // lCurTraversalSizeInBytes.
            long lTotalTraversalInBytes = 0;
            long lCurTraversalSizeInBytes = 0;
            // The number used for the next partition name, so the first match is named
            // "Partition1". It is also the count sent to eUpdateProgressInDriveList.
            int totalPartitionCount = 1;
            int iPercentageCount = 0;
            String partitionType = String.Empty;
            //This variable is used to skip a bootsector which is already added
            Boolean bSkip = false;
            // Only one of these three boot-sector layouts is filled for each match, chosen by the
            // filesystem checks below.
            VHDCommonStructures.NTFS_BOOT_SETCOR pCurPartitionInfo;
            VHDCommonStructures.FAT32_BOOT_SECTOR pFAT32MetaData;
            VHDCommonStructures.FAT16_BOOT_SECTOR pFAT16MetaData;
            PartitionMetaData objCurPartitionMetaData = null;

            // A dynamic image reads its dynamic-disk header first. GetSectorOnDisk needs it later
            // to turn a file offset into a disk sector.
            if (!p_bFixedVHDFileFlag)
            {
                m_objDynamicVHD.ReadDynamicDiskHeaderForDeepScan();
            }
            // The list is created before the first read. On a failed read or a caught exception
            // the caller still gets a list, empty or holding the partitions found so far.
            p_objPartitionList = new ArrayList();
            VHDCommonStructures.PARTITION_TYPE tempType = VHDCommonStructures.PARTITION_TYPE.NUL;

            // The chunk size (16 KB) is passed by ref, so ReadData may change it. The first read
            // also fixes whether the loop runs at all: zero bytes read only logs an error.
            iReadSize = ReadData(out pByteFullHDDChunk, ref f_loffset, ref iChunkSize);
            // After this read, lTotalTraversalInBytes is the file offset just past the buffer, for
            // example f_loffset 0 + 16384 = 16384.
            lTotalTraversalInBytes += iReadSize;
           
            try
            {
                if (iReadSize > 0)
                {
                    while (true)
                    {
                        // The cancel check. It returns straight away and keeps whatever partitions
                        // were already added to the list.
                        if (!IsScan())
                        {
                            return;
                        }
                        // This is the only way the loop ends normally; every branch below either
                        // moves f_loffset forward or leaves it for this check.
                        if (f_loffset >= lTotalFileSize)
                        {
                            break;
                        }
                        // A match can move f_loffset far past the buffer, for instance past a
                        // whole volume on a fixed image, so the next read starts at that new
                        // offset. Example: with a 16384-byte buffer, an NTFS match at 1048576 of
                        // 2048 sectors of 512 bytes moves f_loffset to 1048576 + 1048576 + 512 =
                        // 2097664. The next read starts there, with the in-buffer position reset
                        // to 0.
                        if (f_loffset >= lTotalTraversalInBytes)
                        {
                            lTotalTraversalInBytes = f_loffset;
                            lCurTraversalSizeInBytes = 0;
                            iReadSize = ReadData(out pByteFullHDDChunk, ref f_loffset, ref iChunkSize);
                            lTotalTraversalInBytes += iReadSize;
                            if (eUpdateProgressInDriveList != null)
                            {
                                // The percentage is an integer, for example 52428800 * 100 /
                                // 104857600 = 50. The count and type sent are those of the most
                                // recent match, or 1 and empty before any match.
                                iPercentageCount = Convert.ToInt32((f_loffset * 100) / lTotalFileSize);
                                eUpdateProgressInDriveList(iPercentageCount, totalPartitionCount, partitionType);
                            }
                        }
                        // Looks at a sector only when its last bytes fall inside the bytes
                        // actually read.
                        if (lCurTraversalSizeInBytes + 511 <= iReadSize)
                        {
                            //Partition Header check
                            if ((pByteFullHDDChunk[lCurTraversalSizeInBytes + 0x1fe] == 0x55) && (pByteFullHDDChunk[lCurTraversalSizeInBytes + 0x1ff] == 0xAA))
                            {
                                // Copies the candidate sector into its own SECTOR_SIZE array so
                                // the boot-sector structures can be read from offset 0.
                                Byte[] byteBootSector = new byte[SECTOR_SIZE];
                                Array.Copy(pByteFullHDDChunk, lCurTraversalSizeInBytes, byteBootSector, 0, SECTOR_SIZE);
                                if ((byteBootSector[510] == 0x55) && (byteBootSector[511] == 0xAA))
                                {
                                    // Bytes 3 to 6 hold the OEM name that this code matches as
                                    // NTFS. Bytes 11 and 12 hold the bytes-per-sector field, which
                                    // must not be zero because the offset and size below are
                                    // computed from it.
                                    if ((byteBootSector[3] == 0x4E) && (byteBootSector[4] == 0x54) && (byteBootSector[5] == 0x46) && (byteBootSector[6] == 0x53) && (byteBootSector[11] != 0 || byteBootSector[12] != 0))
                                    {
                                        pCurPartitionInfo = new VHDCommonStructures.NTFS_BOOT_SETCOR();
                                        // The array is pinned so that PtrToStructure can read the
                                        // structure from its address. The handle is freed right
                                        // after, and the structure keeps its own copy of the
                                        // values.
                                        GCHandle handle = GCHandle.Alloc(byteBootSector, GCHandleType.Pinned);
                                        IntPtr iPtr = handle.AddrOfPinnedObject();
                                        Marshal.Copy(byteBootSector, 0, iPtr, 84);
                                        pCurPartitionInfo = (VHDCommonStructures.NTFS_BOOT_SETCOR)Marshal.PtrToStructure(iPtr, typeof(VHDCommonStructures.NTFS_BOOT_SETCOR));
                                        handle.Free();

                                        objCurPartitionMetaData = new PartitionMetaData();
                                        objCurPartitionMetaData.m_PARTITION_TYPE = VHDCommonStructures.PARTITION_TYPE.NTFS;
                                        objCurPartitionMetaData.m_lOffsetInBytes = f_loffset;
                                        // The sector offset uses the volume's own bytes-per-sector
                                        // field from the boot sector, not SECTOR_SIZE. A sector
                                        // with a zero there is no volume and is stepped over. On
                                        // a dynamic image it is the disk's sector that the offset
                                        // in the file holds.
                                        objCurPartitionMetaData.m_uiOffsetInSectors = p_bFixedVHDFileFlag ? (uint)(f_loffset / System.BitConverter.ToInt16(pCurPartitionInfo.BytesperSector, 0)) : m_objDynamicVHD.GetSectorOnDisk(f_loffset);
                                        // TotalSectors is taken from the boot sector, so the
                                        // volume size comes from the volume itself and not from
                                        // the file size.
                                        objCurPartitionMetaData.m_uiTotalSizeInSectors = (uint)pCurPartitionInfo.TotalSectors;
                                        // Example: 204800 sectors * 512 bytes per sector =
                                        // 104857600 bytes. The total size and the actual size are
                                        // set to the same value here.
                                        objCurPartitionMetaData.m_lTotalSizeInBytes = (long)pCurPartitionInfo.TotalSectors * System.BitConverter.ToUInt16(pCurPartitionInfo.BytesperSector, 0);
                                        objCurPartitionMetaData.m_lActualSizeInBytes = (long)pCurPartitionInfo.TotalSectors * System.BitConverter.ToUInt16(pCurPartitionInfo.BytesperSector, 0);
                                        // The name is built before the count is raised, so the
                                        // first NTFS match is "Partition1" and the count then
                                        // becomes 2.
                                        objCurPartitionMetaData.m_strPartitionName = "Partition" + totalPartitionCount;
                                        objCurPartitionMetaData.m_strFileType = "FIXEDVHD";
                                        partitionType = objCurPartitionMetaData.m_PARTITION_TYPE.ToString();
                                        // On a fixed image the scan jumps past the whole volume
                                        // plus one more sector. The NTFS sector count leaves out
                                        // the backup boot sector at the volume's end, and the
                                        // extra sector steps over it so it is not found again as a
                                        // second volume.
                                        if (p_bFixedVHDFileFlag)
                                        {
                                            totalPartitionCount = totalPartitionCount + 1;
                                            p_objPartitionList.Add(objCurPartitionMetaData);
                                            f_loffset = f_loffset + objCurPartitionMetaData.m_lTotalSizeInBytes + SECTOR_SIZE;
                                            lCurTraversalSizeInBytes = lCurTraversalSizeInBytes + objCurPartitionMetaData.m_lTotalSizeInBytes + SECTOR_SIZE;
                                            eUpdateProgressInDriveList?.Invoke(iPercentageCount, totalPartitionCount, partitionType);
                                        }
                                        else
                                        {
                                            // On a dynamic image the scan moves one sector at a
                                            // time through the volume, so bSkip alternates: after
                                            // a match is added, the next NTFS match is dropped and
                                            // the flag resets. With three NTFS matches in a row,
                                            // the first and third are added and the second is
                                            // skipped.
                                            if (!bSkip)
                                            {
                                                totalPartitionCount = totalPartitionCount + 1;
                                                p_objPartitionList.Add(objCurPartitionMetaData);
                                                bSkip = true;
                                                eUpdateProgressInDriveList?.Invoke(iPercentageCount, totalPartitionCount, partitionType);
                                            }
                                            else
                                            {
                                                bSkip = false;
                                            }
                                            f_loffset = f_loffset + SECTOR_SIZE;
                                            lCurTraversalSizeInBytes = lCurTraversalSizeInBytes + SECTOR_SIZE;
                                        }
                                    }
                                    else if (((byteBootSector[3] == 0x4D) && (byteBootSector[4] == 0x53) && (byteBootSector[5] == 0x44) && (byteBootSector[6] == 0x4F) && (byteBootSector[7] == 0x53) && (byteBootSector[8] == 0x35) && (byteBootSector[9] == 0x2E) && (byteBootSector[10] == 0x30) && (byteBootSector[11] == 0x00) ||
                                             (byteBootSector[3] == 0x50) && (byteBootSector[4] == 0x4B) && (byteBootSector[5] == 0x57) && (byteBootSector[6] == 0x49) && (byteBootSector[7] == 0x4E) && (byteBootSector[8] == 0x34) && (byteBootSector[9] == 0x2E) && (byteBootSector[10] == 0x31) && (byteBootSector[11] == 0x00) ||
                                               (byteBootSector[3] == 0x4D) && (byteBootSector[4] == 0x53) && (byteBootSector[5] == 0x57) && (byteBootSector[6] == 0x49) && (byteBootSector[7] == 0x4E) && (byteBootSector[8] == 0x34) && (byteBootSector[9] == 0x2E) && (byteBootSector[10] == 0x31) && (byteBootSector[11] == 0x00)) && byteBootSector[12] != 0)
                                    {
                                        // Starts from FAT32, and FATPartitionTypeFinder replaces
                                        // it by the filesystem label; on a failure inside the
                                        // finder the FAT32 guess is kept.
                                        tempType = VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS;
                                        tempType = FATPartitionTypeFinder(ref byteBootSector, tempType);
                                        if (tempType == VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS)
                                        {
                                            pFAT32MetaData = new VHDCommonStructures.FAT32_BOOT_SECTOR();
                                            GCHandle handle = GCHandle.Alloc(byteBootSector, GCHandleType.Pinned);
                                            IntPtr iPtr = handle.AddrOfPinnedObject();
                                            Marshal.Copy(byteBootSector, 0, iPtr, 84);
                                            pFAT32MetaData = (VHDCommonStructures.FAT32_BOOT_SECTOR)Marshal.PtrToStructure(iPtr, typeof(VHDCommonStructures.FAT32_BOOT_SECTOR));
                                            handle.Free();

                                            objCurPartitionMetaData = new PartitionMetaData();
                                            objCurPartitionMetaData.m_PARTITION_TYPE = tempType;
                                            objCurPartitionMetaData.m_lOffsetInBytes = f_loffset;
                                            // On a fixed image the file offset divided by the
                                            // volume's bytes per sector gives the sector; for
                                            // example 1048576 / 512 = 2048. A dynamic image asks
                                            // the DynamicVHD for the disk sector instead.
                                            objCurPartitionMetaData.m_uiOffsetInSectors = p_bFixedVHDFileFlag ? (uint)(f_loffset / System.BitConverter.ToInt16(pFAT32MetaData.BytesPerSector, 0)) : m_objDynamicVHD.GetSectorOnDisk(f_loffset);
                                            objCurPartitionMetaData.m_lTotalSizeInBytes = (long)pFAT32MetaData.TotalSectors * System.BitConverter.ToUInt16(pFAT32MetaData.BytesPerSector, 0);
                                            objCurPartitionMetaData.m_uiTotalSizeInSectors = pFAT32MetaData.TotalSectors;
                                            // Post-increment: the name uses the current count, and
                                            // the raised count is what the progress event then
                                            // reports.
                                            objCurPartitionMetaData.m_strPartitionName = "Partition" + totalPartitionCount++;
                                            objCurPartitionMetaData.m_strFileType = "FIXEDVHD";
                                            objCurPartitionMetaData.m_lActualSizeInBytes = (long)pFAT32MetaData.TotalSectors * System.BitConverter.ToUInt16(pFAT32MetaData.BytesPerSector, 0);
                                            p_objPartitionList.Add(objCurPartitionMetaData);
                                            partitionType = objCurPartitionMetaData.m_PARTITION_TYPE.ToString();
                                            eUpdateProgressInDriveList?.Invoke(iPercentageCount, totalPartitionCount, partitionType);
                                            // A FAT32 hit on a fixed image skips the whole volume,
                                            // whose sector count takes in every sector of it, so a
                                            // partition that follows at once is still found. On a
                                            // dynamic image the scan advances seven sectors
                                            // instead, so nearby sectors inside the same reserved
                                            // area are not matched again.
                                            if (p_bFixedVHDFileFlag)
                                            {
                                                f_loffset = f_loffset + objCurPartitionMetaData.m_lTotalSizeInBytes;
                                                lCurTraversalSizeInBytes = lCurTraversalSizeInBytes + objCurPartitionMetaData.m_lTotalSizeInBytes;
                                            }
                                            else
                                            {
                                                f_loffset = f_loffset + SECTOR_SIZE * 7;
                                                lCurTraversalSizeInBytes = lCurTraversalSizeInBytes + SECTOR_SIZE * 7;
                                            }
                                        }
                                        else
                                        {
                                            // This branch handles both FAT16 and FAT12 results
                                            // from FATPartitionTypeFinder and reads the sector
                                            // with the FAT16 layout.
                                            UInt32 totalSectors = 0;
                                            pFAT16MetaData = new VHDCommonStructures.FAT16_BOOT_SECTOR();
                                            GCHandle handle = GCHandle.Alloc(byteBootSector, GCHandleType.Pinned);
                                            IntPtr iPtr = handle.AddrOfPinnedObject();
                                            Marshal.Copy(byteBootSector, 0, iPtr, 84);
                                            pFAT16MetaData = (VHDCommonStructures.FAT16_BOOT_SECTOR)Marshal.PtrToStructure(iPtr, typeof(VHDCommonStructures.FAT16_BOOT_SECTOR));
                                            handle.Free();

                                            objCurPartitionMetaData = new PartitionMetaData();
                                            objCurPartitionMetaData.m_PARTITION_TYPE = tempType;
                                            objCurPartitionMetaData.m_lOffsetInBytes = f_loffset;
                                            objCurPartitionMetaData.m_uiOffsetInSectors = p_bFixedVHDFileFlag ? (uint)(f_loffset / System.BitConverter.ToInt16(pFAT16MetaData.BytesPerSector, 0)) : m_objDynamicVHD.GetSectorOnDisk(f_loffset);
                                            // A zero in the 16-bit total-sectors field means the
                                            // volume is too large for it, so the 32-bit field is
                                            // used. Example: 16-bit field 0 and 32-bit field
                                            // 1048576 gives 1048576 sectors, or 536870912 bytes at
                                            // 512 bytes per sector.
                                            totalSectors = System.BitConverter.ToUInt16(pFAT16MetaData.TotalSectors, 0) == 0 ? pFAT16MetaData.fat32TotalSectors : System.BitConverter.ToUInt16(pFAT16MetaData.TotalSectors, 0);
                                            objCurPartitionMetaData.m_lTotalSizeInBytes = (long)totalSectors * System.BitConverter.ToUInt16(pFAT16MetaData.BytesPerSector, 0);
                                            objCurPartitionMetaData.m_uiTotalSizeInSectors = totalSectors;
                                            objCurPartitionMetaData.m_strPartitionName = "Partition" + totalPartitionCount++;
                                            objCurPartitionMetaData.m_strFileType = "FIXEDVHD";
                                            objCurPartitionMetaData.m_lActualSizeInBytes = (long)totalSectors * System.BitConverter.ToUInt16(pFAT16MetaData.BytesPerSector, 0);
                                            p_objPartitionList.Add(objCurPartitionMetaData);
                                            partitionType = objCurPartitionMetaData.m_PARTITION_TYPE.ToString();
                                            eUpdateProgressInDriveList?.Invoke(iPercentageCount, totalPartitionCount, partitionType);
                                            // On a fixed image the whole volume is skipped; a
                                            // dynamic image moves on by one sector.
                                            if (p_bFixedVHDFileFlag)
                                            {
                                                f_loffset = f_loffset + objCurPartitionMetaData.m_lTotalSizeInBytes;
                                                lCurTraversalSizeInBytes = lCurTraversalSizeInBytes + objCurPartitionMetaData.m_lTotalSizeInBytes;
                                            }
                                            else
                                            {
                                                f_loffset = f_loffset + SECTOR_SIZE;
                                                lCurTraversalSizeInBytes = lCurTraversalSizeInBytes + SECTOR_SIZE;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Has the boot signature but no known OEM name, so only
                                        // this sector is stepped over.
                                        f_loffset = f_loffset + SECTOR_SIZE;
                                        lCurTraversalSizeInBytes = lCurTraversalSizeInBytes + SECTOR_SIZE;
                                    }
                                }
                            }
                            else
                            {
                                // No boot signature at this position, so the scan moves on by one
                                // sector.
                                f_loffset = f_loffset + SECTOR_SIZE;
                                lCurTraversalSizeInBytes = lCurTraversalSizeInBytes + SECTOR_SIZE;
                            }
                        }
                    }
                }
                else
                {
                    // Reached only when the very first read returns no bytes; the caller gets an
                    // empty list.
                    m_objLogFile.Error("Unable to Read File in Chunk in : VHDManager : DeepScanPartitionFinder()");
                }
            }
            catch (Exception ex)
            {
                // Any exception, for example a read past the buffer, ends the scan. The list keeps
                // the partitions found before it.
                m_objLogFile.Error("Inside VHDMAnager : DeepScanPartitionFinder() " + ex.Message + ex.StackTrace);
            }
        }

        //Partition Type Finder for FAT
        public VHDCommonStructures.PARTITION_TYPE FATPartitionTypeFinder(ref byte[] p_byteBootSector, VHDCommonStructures.PARTITION_TYPE p_FATOldPartitionType)
        {
            // Returns the type passed in unchanged if reading the sector throws.
            VHDCommonStructures.PARTITION_TYPE curPartitionType = p_FATOldPartitionType;
            string strFileSystem = String.Empty;
            try
            {
                //Partition Type Fact32 Finder
                VHDCommonStructures.FAT32_BOOT_SECTOR pFAT32MetaData = new VHDCommonStructures.FAT32_BOOT_SECTOR();
                GCHandle handle = GCHandle.Alloc(p_byteBootSector, GCHandleType.Pinned);
                IntPtr iPtr = handle.AddrOfPinnedObject();
                Marshal.Copy(p_byteBootSector, 0, iPtr, 84);
                pFAT32MetaData = (VHDCommonStructures.FAT32_BOOT_SECTOR)Marshal.PtrToStructure(iPtr, typeof(VHDCommonStructures.FAT32_BOOT_SECTOR));
                handle.Free();
                // The label bytes are padded, so they are trimmed before the exact comparison with
                // "FAT32".
                strFileSystem = new ASCIIEncoding().GetString(pFAT32MetaData.VolumeFileSystem);
                strFileSystem = strFileSystem.Trim();
                if (strFileSystem.Equals("FAT32"))
                {
                    // A FAT32 label gives FAT32_WITH_CHS, the same type DeepScanPartitionFinder
                    // passes in. That is how the caller tells a FAT32 result apart from the other
                    // two.
                    curPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS;
                }
                else
                {
                    //Partition Type Fact16 Finder
                    VHDCommonStructures.FAT16_BOOT_SECTOR pFAT16MetaData = new VHDCommonStructures.FAT16_BOOT_SECTOR();
                    // When the FAT32-layout label does not match, the same sector is read again
                    // with the FAT16 layout, whose label sits at a different offset.
                    handle = GCHandle.Alloc(p_byteBootSector, GCHandleType.Pinned);
                    iPtr = handle.AddrOfPinnedObject();
                    Marshal.Copy(p_byteBootSector, 0, iPtr, 84);
                    pFAT16MetaData = (VHDCommonStructures.FAT16_BOOT_SECTOR)Marshal.PtrToStructure(iPtr, typeof(VHDCommonStructures.FAT16_BOOT_SECTOR));
                    handle.Free();
                    strFileSystem = new ASCIIEncoding().GetString(pFAT16MetaData.FileSystemType);
                    strFileSystem = strFileSystem.Trim();
                    if (strFileSystem.Equals("FAT16"))
                    {
                        curPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_LBA;
                    }
                    else
                    {
                        // Any label other than "FAT16", including an unreadable one, is reported
                        // as FAT12_WITH_LBA.
                        curPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT12_WITH_LBA;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("In PartitionManager : FATPartitionTypeFinder " + ex.Message + ex.StackTrace);
            }
            return curPartitionType;
        }

        //To Identify the VHD File Type
        public UInt16 CheckVHDFileType()
        {
            // Returns 2, 3 or 4 for a known disk type and 0 for every other case: no bytes read,
            // no valid cookie at either place, an unknown type, or an exception. Init compares the
            // result with the FILE_TYPE values.
            byte[] bytDiskType = new byte[4];
            UInt16 usDiskType = 0;
            int iBytesRead = 0;
            int iReadBlockSize = SECTOR_SIZE;
            byte[] bytBuffer = new byte[iReadBlockSize];
            // The footer is looked for in the last SECTOR_SIZE bytes of the file.
            long llCurrentReadLocation = GetFileSize() - SECTOR_SIZE;

            try
            {
                // The read moves llCurrentReadLocation and may change iReadBlockSize through ref,
                // which is why the location is set again before the second read.
                iBytesRead = ReadData(out bytBuffer, ref llCurrentReadLocation, ref iReadBlockSize);
                if (iBytesRead > 0)
                {
                    this.m_VHDFooter = new VHDCommonStructures.VHD_FOOTER();
                    GCHandle handle = GCHandle.Alloc(bytBuffer, GCHandleType.Pinned);
                    IntPtr iPtr = handle.AddrOfPinnedObject();
                    this.m_VHDFooter = (VHDCommonStructures.VHD_FOOTER)Marshal.PtrToStructure(iPtr, typeof(VHDCommonStructures.VHD_FOOTER));
                    handle.Free();
                    // If the end of the file has no valid cookie, the copy of the footer at offset
                    // 0 is tried. A dynamic image keeps one there.
                    if (!System.Text.Encoding.ASCII.GetString(m_VHDFooter.COOKIE).Equals(VHDCommonStructures.COOKIE))
                    {
                        llCurrentReadLocation = 0;
                        iBytesRead = ReadData(out bytBuffer, ref llCurrentReadLocation, ref iReadBlockSize);
                        handle = GCHandle.Alloc(bytBuffer, GCHandleType.Pinned);
                        iPtr = handle.AddrOfPinnedObject();
                        this.m_VHDFooter = (VHDCommonStructures.VHD_FOOTER)Marshal.PtrToStructure(iPtr, typeof(VHDCommonStructures.VHD_FOOTER));
                        handle.Free();
                        if (!System.Text.Encoding.ASCII.GetString(m_VHDFooter.COOKIE).Equals(VHDCommonStructures.COOKIE))
                        {
                            return (0);
                        }
                    }
                    // The disk-type field is big-endian, so its bytes are reversed before ToUInt16
                    // reads the low two. Example: 00 00 00 03 becomes 03 00 00 00, which gives 3.
                    bytDiskType[3] = m_VHDFooter.DISK_TYPE[0];
                    bytDiskType[2] = m_VHDFooter.DISK_TYPE[1];
                    bytDiskType[1] = m_VHDFooter.DISK_TYPE[2];
                    bytDiskType[0] = m_VHDFooter.DISK_TYPE[3];
                    usDiskType = System.BitConverter.ToUInt16(bytDiskType, 0);
                }
                else
                {
                    return (0);
                }

                // Values 2, 3 and 4 are the fixed, dynamic and differencing disk types of the VHD
                // format.
                switch (usDiskType)
                {
                    case 2:
                        return (2);

                    case 3:
                        return (3);

                    case 4:
                        return (4);

                    default:
                        return (0);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.Error("VHDManager : CheckVHDFILE_TYPE()->"+ex);
            }
            return (0);
        }

        /// <summary>
        /// Does the same type check and reader setup as Init but lists no partitions;
        /// DeepScanPartitionFinder finds them afterwards. A differencing image only records its
        /// type, and a result of 0 creates no reader.
        /// </summary>
        public UInt16 InitForDeepScan()
        {
            UInt16 usFileType = CheckVHDFileType();
            if (usFileType == (UInt16)VHDCommonStructures.FILE_TYPE.FixedVHD)
            {
                m_strFileType = VHDCommonStructures.FILE_TYPE.FixedVHD.ToString();
                // The reader gets the shared memory-mapped file by ref, so it reads through the
                // same mapping as this manager.
                m_objFixedVHD = new FixedVHD(this, m_strVHDFilePath, ref m_objCMemoryMappedFile);
            }
            else if (usFileType == (UInt16)VHDCommonStructures.FILE_TYPE.DynamicVHD)
            {
                m_strFileType = VHDCommonStructures.FILE_TYPE.DynamicVHD.ToString();
                // The footer read by CheckVHDFileType just above is passed in, so this call must
                // follow that check.
                m_objDynamicVHD = new DynamicVHD(this, ref m_VHDFooter, ref m_strVHDFilePath, ref m_objCMemoryMappedFile);
            }
            else if (usFileType == (UInt16)VHDCommonStructures.FILE_TYPE.DifferencingVHD)
            {
                m_strFileType = VHDCommonStructures.FILE_TYPE.DifferencingVHD.ToString();
            }

            return usFileType;
        }

        //Init the VHD File 
        public bool Init()
        {
            // Returns false for an unknown type or when the reader cannot list its partitions. A
            // differencing image returns true without any reader, so GetAllPartitions then returns
            // null.
            UInt16 usFileType = CheckVHDFileType();
            if (usFileType == (UInt16)VHDCommonStructures.FILE_TYPE.FixedVHD)
            {
                m_strFileType = VHDCommonStructures.FILE_TYPE.FixedVHD.ToString();
                m_objFixedVHD = new FixedVHD(this, m_strVHDFilePath, ref m_objCMemoryMappedFile);
                if (!m_objFixedVHD.GetAllPartitions())
                {
                    return false;
                }
                return true;
            }
            else if (usFileType == (UInt16)VHDCommonStructures.FILE_TYPE.DynamicVHD)
            {
                m_strFileType = VHDCommonStructures.FILE_TYPE.DynamicVHD.ToString();
                m_objDynamicVHD = new DynamicVHD(this, ref m_VHDFooter, ref m_strVHDFilePath, ref m_objCMemoryMappedFile);
                if (!m_objDynamicVHD.GetAllPartitions())
                {
                    return false;
                }
                return true;
            }
            else if (usFileType == (UInt16)VHDCommonStructures.FILE_TYPE.DifferencingVHD)
            {
                m_strFileType = VHDCommonStructures.FILE_TYPE.DifferencingVHD.ToString();
                return true;
            }
            else
            {
                return false;
            }
        }

        //Get All Partition Method
        public ArrayList GetAllPartitions()
        {
            // Returns the partition list of whichever reader Init or AdvanceScanForPartitionList
            // created, or null when neither exists.
            if (m_objFixedVHD != null)
            {
                return m_objFixedVHD.GetPartition();
            }
            else if (m_objDynamicVHD != null)
            {
                return m_objDynamicVHD.GetPartitions();
            }
            return null;
        }

        /// <summary>
        /// Uses the file type given by the caller instead of reading the footer. With
        /// p_bDeepScanFlag set, each of the three types creates a FixedVHD reader and lists
        /// nothing. Without it, the steps match Init, and the dynamic reader uses whatever footer
        /// m_VHDFooter already holds.
        /// </summary>
        public bool AdvanceScanForPartitionList(VHDCommonStructures.FILE_TYPE p_fileType, bool p_bDeepScanFlag)
        {
            if (p_bDeepScanFlag)
            {
                if (p_fileType == VHDCommonStructures.FILE_TYPE.FixedVHD)
                {
                    m_strFileType = VHDCommonStructures.FILE_TYPE.FixedVHD.ToString();
                    m_objFixedVHD = new FixedVHD(this, m_strVHDFilePath, ref m_objCMemoryMappedFile);
                    return true;
                }
                else if (p_fileType == VHDCommonStructures.FILE_TYPE.DynamicVHD)
                {
                    m_strFileType = VHDCommonStructures.FILE_TYPE.DynamicVHD.ToString();
                    m_objFixedVHD = new FixedVHD(this, m_strVHDFilePath, ref m_objCMemoryMappedFile);
                    return true;
                }
                else if (p_fileType == VHDCommonStructures.FILE_TYPE.DifferencingVHD)
                {
                    m_strFileType = VHDCommonStructures.FILE_TYPE.DifferencingVHD.ToString();
                    m_objFixedVHD = new FixedVHD(this, m_strVHDFilePath, ref m_objCMemoryMappedFile);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (p_fileType == VHDCommonStructures.FILE_TYPE.FixedVHD)
                {
                    m_strFileType = VHDCommonStructures.FILE_TYPE.FixedVHD.ToString();
                    m_objFixedVHD = new FixedVHD(this, m_strVHDFilePath, ref m_objCMemoryMappedFile);
                    if (!m_objFixedVHD.GetAllPartitions())
                    {
                        return false;
                    }
                    return true;
                }
                else if (p_fileType == VHDCommonStructures.FILE_TYPE.DynamicVHD)
                {
                    m_strFileType = VHDCommonStructures.FILE_TYPE.DynamicVHD.ToString();
                    m_objDynamicVHD = new DynamicVHD(this, ref m_VHDFooter, ref m_strVHDFilePath, ref m_objCMemoryMappedFile);
                    if (!m_objDynamicVHD.GetAllPartitions())
                    {
                        return false;
                    }
                    return true;
                }
                else if (p_fileType == VHDCommonStructures.FILE_TYPE.DifferencingVHD)
                {
                    m_strFileType = VHDCommonStructures.FILE_TYPE.DifferencingVHD.ToString();
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        //Scan Method
        public bool Scan(ref PartitionMetaData p_objPartitionInfo,bool p_bQuickScanSelectedFlag)
        {
            // Creates the filesystem manager that matches the partition's type and makes it scan,
            // keeping the manager for Save. It returns true whether or not a manager matched, and
            // false only when something throws.
            try
            {
                if (p_bQuickScanSelectedFlag)
                {
                    // The quick scan handles NTFS and FAT32 on dynamic images. A FAT16 partition
                    // on a dynamic image matches the empty branch and is not scanned.
                    if (m_objDynamicVHD != null)
                    {
                        if (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.NTFS)
                        {
                            m_objDynamicNTFSmgr = new DynamicNTFSManager(ref p_objPartitionInfo, ref m_objDynamicVHD);
                            m_objDynamicNTFSmgr.ScanPartition(p_bQuickScanSelectedFlag);
                        }
                        else if ((p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS) ||
                            (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32X_WITH_LBA))
                        {
                            m_objDynamicFAT32mgr = new DynamicFat32Manager(ref p_objPartitionInfo, ref m_objDynamicVHD);
                            m_objDynamicFAT32mgr.ScanPartition(p_bQuickScanSelectedFlag);
                        }
                        else if ((p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_CHS) ||
                            (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_LBA))
                        {
                        }
                        return true;
                    }
                    else if (m_objFixedVHD != null)
                    {
                        if (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.NTFS)
                        {
                            m_objFixedNTFSMgr = new FixedNTFSManager(ref p_objPartitionInfo, ref m_objFixedVHD);
                            m_objFixedNTFSMgr.ScanPartition(p_bQuickScanSelectedFlag);
                        }
                        else if ((p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS) ||
                            (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32X_WITH_LBA))
                        {
                            m_objFixedFAT32Mgr = new FixedFAT32Manager(ref p_objPartitionInfo, ref m_objFixedVHD);
                            m_objFixedFAT32Mgr.ScanPartition(p_bQuickScanSelectedFlag);
                        }
                        else if ((p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_LBA) ||
                            (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_CHS))
                        {
                            m_objFixedFAT16Mgr = new FixedFAT16Manager(ref p_objPartitionInfo, ref m_objFixedVHD);
                            m_objFixedFAT16Mgr.ScanPartition(p_bQuickScanSelectedFlag);
                        }
                        return true;
                    }
                    return true;
                }

                #region Deep Scan
                // The deep scan reaches here with the quick-scan flag false. On a fixed image it
                // scans FAT16 only when the type is FAT16_WITH_LBA, not FAT16_WITH_CHS.
                if (m_objDynamicVHD != null)
                {
                    if (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.NTFS)
                    {
                        m_objDynamicNTFSmgr = new DynamicNTFSManager(ref p_objPartitionInfo, ref m_objDynamicVHD);
                        m_objDynamicNTFSmgr.ScanPartition(p_bQuickScanSelectedFlag);
                    }
                    else if ((p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS) ||
                             (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32X_WITH_LBA))
                    {
                        m_objDynamicFAT32mgr = new DynamicFat32Manager(ref p_objPartitionInfo, ref m_objDynamicVHD);
                        m_objDynamicFAT32mgr.ScanPartition(p_bQuickScanSelectedFlag);
                    }
                    return true;
                }
                else if (m_objFixedVHD != null)
                {
                    if (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.NTFS)
                    {
                        // The partition metadata and the reader are passed by ref, so the manager
                        // works on the caller's object and the shared reader.
                        m_objFixedNTFSMgr = new FixedNTFSManager(ref p_objPartitionInfo, ref m_objFixedVHD);
                        m_objFixedNTFSMgr.ScanPartition(p_bQuickScanSelectedFlag);
                    }
                    else if ((p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS) ||
                    (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32X_WITH_LBA))
                    {
                        m_objFixedFAT32Mgr = new FixedFAT32Manager(ref p_objPartitionInfo, ref m_objFixedVHD);
                        m_objFixedFAT32Mgr.ScanPartition(p_bQuickScanSelectedFlag);
                    }
                    else if (p_objPartitionInfo.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_LBA)
                    {
                        m_objFixedFAT16Mgr = new FixedFAT16Manager(ref p_objPartitionInfo, ref m_objFixedVHD);
                        m_objFixedFAT16Mgr.ScanPartition(p_bQuickScanSelectedFlag);
                    }
                    return true;
                }
                return true;
                #endregion
            }
            catch (Exception)
            {
                m_objLogFile.Error("Error in Scan");
                return false;
            }
        }

        //Save Selected Files
        public bool Save(ref FileMetaData p_objFileMetaData, ref string p_strTargetFilePath,ref string p_strFolderToCreate)
        {
            // Saves one file through the manager that Scan created for the file's partition type,
            // then raises FileFound with the file name. It returns false when that manager is
            // missing or its Save fails. A partition type with no branch here saves nothing but
            // still returns true.
            try
            {
                if (m_objDynamicVHD != null)
                {
                    if (p_objFileMetaData.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.NTFS)
                    {
                        if (m_objDynamicNTFSmgr != null)
                        {
                            if (m_objDynamicNTFSmgr.Save(ref p_objFileMetaData, ref p_strTargetFilePath))
                            {
                                UpdateFile(new ParamsForProgress(p_objFileMetaData.m_strName, null, null));
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if ((p_objFileMetaData.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS) ||
                    (p_objFileMetaData.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32X_WITH_LBA))
                    {
                        if (m_objDynamicFAT32mgr != null)
                        {
                            if (m_objDynamicFAT32mgr.Save(ref p_objFileMetaData, ref p_strTargetFilePath))
                            {
                                UpdateFile(new ParamsForProgress(p_objFileMetaData.m_strName, null, null));
                            }
                            else
                            {
                                m_objLogFile.Info("Unable To Save The File" + p_objFileMetaData.m_strName);
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }

                    // Over-long target paths are added to PathExceededFiles.csv inside
                    // p_strFolderToCreate, one line per file such as "a.txt,<target path>,". On
                    // dynamic images the limit is more than 260 characters, and only the first
                    // such path is ever listed.
                    if (!m_bFilePathExcededOcuurFirstFlag)
                    {
                        if (p_strTargetFilePath.Length > 260)
                        {
                            try
                            {
                                File.AppendAllText(p_strFolderToCreate + "\\PathExceededFiles.csv", p_objFileMetaData.m_strName + "," + p_strTargetFilePath + ",\n");
                                m_objLogFile.Info("Suceeded Appending The File the Filename" + p_objFileMetaData.m_strName);
                                m_bFilePathExcededOcuurFirstFlag = true;
                                m_bFilePathExceedsFlag = true;
                            }
                            catch (Exception)
                            {
                                // A failed append is only logged; Save still returns true.
                                m_objLogFile.Info("Error In Appending The File");
                            }
                        }
                    }
                    return true;
                }
                else if (m_objFixedVHD != null)
                {
                    if (p_objFileMetaData.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.NTFS)
                    {
                        if (m_objFixedNTFSMgr != null)
                        {
                            if (m_objFixedNTFSMgr.Save(ref p_objFileMetaData, ref p_strTargetFilePath))
                            {
                                UpdateFile(new ParamsForProgress(p_objFileMetaData.m_strName, null, null));
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if ((p_objFileMetaData.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS) ||
                    (p_objFileMetaData.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT32X_WITH_LBA))
                    {
                        if (m_objFixedFAT32Mgr != null)
                        {
                            if (m_objFixedFAT32Mgr.Save(ref p_objFileMetaData, ref p_strTargetFilePath))
                            {
                                UpdateFile(new ParamsForProgress(p_objFileMetaData.m_strName, null, null));
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else if ((p_objFileMetaData.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_CHS) ||
                    (p_objFileMetaData.m_PARTITION_TYPE == VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_LBA))
                    {
                        if (m_objFixedFAT16Mgr != null)
                        {
                            if (m_objFixedFAT16Mgr.Save(ref p_objFileMetaData, ref p_strTargetFilePath))
                            {
                                UpdateFile(new ParamsForProgress(p_objFileMetaData.m_strName, null, null));
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    try
                    {

                        // On fixed images the limit is more than 255 characters, and every
                        // over-long path is added, since the first-occurrence flag is not checked
                        // here.
                        if (p_strTargetFilePath.Length > 255)
                        {
                            File.AppendAllText(p_strFolderToCreate + "\\PathExceededFiles.csv", p_objFileMetaData.m_strName + "," + p_strTargetFilePath + ",\n");
                            m_objLogFile.Info("Suceeded Appending The File the Filename" + p_objFileMetaData.m_strName);
                            m_bFilePathExcededOcuurFirstFlag = true;
                            m_bFilePathExceedsFlag = true;
                        }
                    }
                    catch (Exception)
                    {
                        m_objLogFile.Info("Error In The Appending The File");
                    }


                    return true; 
                }

                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.Error(ex.Message);
                return false;
            }
        }

        //Notify Callback Caller
        public void UpdateFile(ParamsForProgress p_strName)
        {
            // Each Update method raises its event only when someone has subscribed; with no
            // handlers it does nothing.
            if (FileFound != null)
            {
                FileFound(p_strName);
            }
        }
        //Notify Callback Caller
        public void UpdateFolderDetails(ParamsForProgress p_objParamsForAddNode)
        {
            if (FolderFound != null)
            {
                FolderFound(p_objParamsForAddNode);
            }
        }
        //Notify Callback Caller
        public void UpdateProgress(int p_iPercentage)
        {
            if (eUpdateProgress != null)
            {
                eUpdateProgress(p_iPercentage);
            }
        }
        //Notify Callback Caller
        public void UpdateTime()
        {
            if (eUpdateTime != null)
            {
                eUpdateTime();
            }
        }
        /// <summary>
        /// Returns the flag set by StartScanProcess; DeepScanPartitionFinder stops as soon as this
        /// returns false.
        /// </summary>
        public bool IsScan()
        {
            if (m_bScanThreadFlag == true)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the flag set by StartSaveProcess; no method in this class checks it.
        /// </summary>
        public bool IsSave()
        {
            if (m_bSaveThreadFlag == true)
            {
                return true;
            }
            return false;
        }
        #endregion
        /// <summary>
        /// Must be called before DeepScanPartitionFinder, or the scan returns at once with no
        /// partitions.
        /// </summary>
        public void StartScanProcess()
        {
            m_bScanThreadFlag = true;
        }
        public void StartSaveProcess()
        {
            m_bSaveThreadFlag = true;
        }
        /// <summary>
        /// Clearing the flag ends a deep scan at its next pass through the loop.
        /// </summary>
        public void StopScanProcess()
        {
            m_bScanThreadFlag = false;
        }
        public void StopSaveProcess()
        {
            m_bSaveThreadFlag = false;
        }

        #region Event Decleration and Defination
        //File and Folder From Both Header and Data are Redered using This. (Node Header Too)
        public delegate void OnFilesFoldersFound(ParamsForProgress p_objParamsForAddNode);
        /// <summary>
        /// Raised through UpdateFile by Save after each file is saved, with the file's name.
        /// </summary>
        public event OnFilesFoldersFound FileFound;
     
        /// <summary>
        /// Raised only through UpdateFolderDetails, with the details that caller supplies.
        /// </summary>
        public event OnFilesFoldersFound FolderFound;

        //This is used to Update the Progress Bar when Scaning is progressing
        public delegate void dUpdateProgress(int p_iPercentage);
        /// <summary>
        /// Raised through UpdateProgress with a percentage from whoever calls it.
        /// </summary>
        public event dUpdateProgress eUpdateProgress;

        //This is used to Update the Progress Bar when Scaning is progressing
        public delegate void dUpdateProgressInDriveList(int p_iPercentage, int p_iPartitionCount, String p_strCurPartitionName);
        /// <summary>
        /// Raised directly by DeepScanPartitionFinder after each buffer read and each match. It
        /// carries the scan percentage, the next partition number and the type name of the latest
        /// match.
        /// </summary>
        public event dUpdateProgressInDriveList eUpdateProgressInDriveList;

        //This is used to Update the Elapsed Time when i calls Back
        public delegate void dUpdateTime();
        /// <summary>
        /// Raised through UpdateTime with no arguments; the handler measures the elapsed time
        /// itself.
        /// </summary>
        public event dUpdateTime eUpdateTime;
        #endregion
    }
}
