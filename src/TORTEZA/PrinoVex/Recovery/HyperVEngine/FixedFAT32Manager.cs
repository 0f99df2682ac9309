/*
 * Rebuilds the folder and file tree of a FAT32 partition inside a fixed VHD, including entries
 * whose first name byte is 0xE5, and exports file contents by following the FAT. ScanPartition
 * reads the boot sector, derives the cluster size, then runs either the quick scan or the advanced
 * scan. The quick scan starts at the root directory cluster. The advanced scan also sweeps the
 * whole partition for clusters that open with "." and ".." entries. Both hand each directory
 * cluster to GetAllFilesAndFolders, which queues subfolders in m_objSubDirectories and drains that
 * queue through traverseforsubdirectories. The fields are shared across these recursive calls:
 * m_objAllDirectoryRead stops a cluster being parsed twice, m_bNextParentClusterNoSetterFlag marks
 * continuation clusters, and m_iCLUSTERSIZE must be set before any cluster is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Runtime.CompilerServices;
namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// FAT32 reader built on FixedVHD. All offsets it computes come from m_objFAt32BootSector, so
    /// nothing here gives meaningful positions until readBootSector has run through ScanPartition.
    /// </summary>
    [Serializable]
    class FixedFAT32Manager : FixedVHD
    {
        /// <summary>
        /// Replaced by readBootSector. Every later sector, cluster and FAT offset is derived from
        /// its BytesPerSector, SectorsPerCluster, ReservedSectorCount, NumberOfFATS and
        /// SectorsPerFAT fields.
        /// </summary>
        VHDCommonStructures.FAT32_BOOT_SECTOR m_objFAt32BootSector = new VHDCommonStructures.FAT32_BOOT_SECTOR();
        /// <summary>
        /// Folders found in a directory cluster but not yet listed. GetAllFilesAndFolders and
        /// traverseforsubdirectories enqueue them, and traverseforsubdirectories dequeues one per
        /// call, so folders are listed level by level in the order found.
        /// </summary>
        Queue m_objSubDirectories = new Queue();
        /// <summary>
        /// Byte offsets of directory clusters already parsed, stored as boxed longs.
        /// ArrayList.Contains compares by value, so a cluster reached again through the root walk,
        /// the sweep or a FAT chain is skipped.
        /// </summary>
        ArrayList m_objAllDirectoryRead = new ArrayList();
        ArrayList m_FatEntries = new ArrayList();
        /// <summary>
        /// Set through the ref argument of WriteFileData on each Save, so after a save it holds the
        /// writer for the last target file.
        /// </summary>
        ExportFileManager m_objExportFile = null;
        /// <summary>
        /// True only around the recursive GetAllFilesAndFolders call made for a continuation
        /// cluster. It is cleared after that call and again after the entry loop, so it never stays
        /// set for the next directory.
        /// </summary>
        bool m_bNextParentClusterNoSetterFlag = false;
        /// <summary>
        /// Bytes per cluster, set in ScanPartition. For example, 512 bytes per sector and 8 sectors
        /// per cluster give 4096. It is passed by ref to ReadData as the cluster read length.
        /// </summary>
        int m_iCLUSTERSIZE = 0;
        /// <summary>
        /// Hands both references to FixedVHD. The base constructor takes them in the reverse order
        /// of this constructor's parameters.
        /// </summary>
        public FixedFAT32Manager(ref PartitionMetaData p_objPartitionMetaData, ref FixedVHD p_objFixedVHD)
            : base(ref p_objFixedVHD, ref p_objPartitionMetaData)
        {
        }

        /// <summary>
        /// Entry point. It returns without scanning when there is no partition metadata or the VHD
        /// path is null or empty. Otherwise the flag chooses the quick scan (root tree only) or the
        /// advanced scan (root tree plus a full-partition sweep).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ScanPartition(bool p_bQuickScanTypeFlag)
        {
            if ((m_objPartitionMetaData == null) || (m_strVHDFilePath == null || m_strVHDFilePath.Equals(String.Empty)))
            {
                return;
            }
            // Must run first: the next statement multiplies the boot sector's bytes per sector by
            // its sectors per cluster. For example, 512 × 8 = 4096 bytes per cluster, which every
            // later cluster read uses.
            readBootSector();
            //Calculate Cluster Size for fat table Data 
            m_iCLUSTERSIZE = System.Convert.ToInt32(BitConverter.ToUInt16(m_objFAt32BootSector.BytesPerSector, 0) * (UInt32)m_objFAt32BootSector.SectorsPerCluster);
            // Both scanners return true on every path, including after a logged exception.
            if (p_bQuickScanTypeFlag)
            {
                if (DoWorkQuickScanner())
                {
                    HelperBaseClass.m_objLogFile.Info("Scanning Completed For FixedFAT32Manager : ScanPartition()");
                }
                else
                {
                    HelperBaseClass.m_objLogFile.Info(" Scanning  Fail");
                }
            }
            else
            {
                if (DoWorkAdvanceScanner())
                {
                    HelperBaseClass.m_objLogFile.Info("Scanning Completed");
                }
                else
                {
                    HelperBaseClass.m_objLogFile.Info(" Scanning  FAil");
                }
            }
        }
        /// <summary>
        /// Finds the root directory's absolute byte offset from the boot sector and walks the tree
        /// from there. For example, with the partition at byte 1048576, 32 reserved sectors, 2 FATs
        /// of 1000 sectors, root cluster 2 and 512-byte sectors: (32 + 2000 + 0) × 512 = 1040384,
        /// so the root is read at byte 2088960.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DoWorkQuickScanner()
        {
            int iReadReturnValue = 0;
            long lOffset = m_objPartitionMetaData.m_lOffsetInBytes;
            long lOffsetInBytes = 0;
            long lOffsetForRootDirectory = 0;
            ArrayList arrRootDirectories = new ArrayList();
            try
            {
                lOffsetInBytes += iReadReturnValue;
                ushort usBytesPerSector = System.BitConverter.ToUInt16(m_objFAt32BootSector.BytesPerSector, 0);
                ulong ReservedSector = m_objFAt32BootSector.ReservedSectorCount;

                // The sectors taken by all FAT copies together, which lie between the reserved
                // area and the data area.
                ulong TotalSectorsForFAT = m_objFAt32BootSector.NumberOfFATS * m_objFAt32BootSector.SectorsPerFAT;
                // Data clusters are numbered from 2, so 2 is subtracted before scaling. With root
                // cluster 2 this term is 0 and the root starts exactly at the data area.
                ulong RootDirectorySector = (System.BitConverter.ToUInt32(m_objFAt32BootSector.RootDirectoryCluster, 0) - 2) * m_objFAt32BootSector.SectorsPerCluster;
                long lOffsetForData = (long)(ReservedSector) + (long)TotalSectorsForFAT + (long)RootDirectorySector;
                // Absolute byte offset of the root cluster. ScanFirstRootDirectoryEntry uses it
                // both as the read position and as the base from which later cluster numbers are
                // turned into offsets.
                lOffsetForRootDirectory = System.Convert.ToInt64(lOffset) + System.Convert.ToInt64(lOffsetForData) * System.Convert.ToInt64(usBytesPerSector);
                // The machine node is created before any folder is reported, and the orphan node
                // only after the walk has finished.
                CreateMachineNode();
                // The walk starts with cluster number 2 so the root's FAT chain can be followed,
                // and with "." as the root folder's display name.
                UpdateProgress(30);
                // Scans the first Entry ie., "." of Root directory entry
                ScanFirstRootDirectoryEntry(ref lOffsetForRootDirectory, 2, ".");

                UpdateProgress(80);
                Thread.Sleep(100);
                // Orphans are collected only after the whole tree has been walked, since
                // GetAllFilesAndFolders drains the subfolder queue before
                // ScanFirstRootDirectoryEntry returns.
                CreateOrphanNode();
                GetAllOrphans();
                UpdateProgress(100);
                Thread.Sleep(100);

            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : DoWork()-->" + ex.Message);
            }
            // Returns true whether or not an exception was caught and logged above.
            return true;
        }
        /// <summary>
        /// Runs the same root walk as the quick scan, then sweeps the partition in 64 KiB blocks
        /// looking for directory clusters that were not reached from the root. Each candidate
        /// cluster is parsed with GetAllFilesAndFolders, which files it under a generated "Folder"
        /// name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DoWorkAdvanceScanner()
        {
            /* Algorithm :   1. At first read boot sector
             *               2. While(IsScan())
             *                  {
             *                      1. Get Single Root Directory Entry (512 Bytes)or(32*15 Bytes)
             *                      2. Read File or Folder Information from that Root Directory
             *                         If Entry is file, store it in a varible anyway
             *                         If Entry is Folder, add it to Queue and mark scanning is complete for it if only the scan completes 
             *                      3. If the end of one Root Directory reached,
             *                         Get The Cluster No of that Root Directory and Get the Corresponding Offset for Cluster 
             *                         Start Reading from that Offset for Data Directory
             *                     }
             *             3. Proceed till the end of the Physical Drive
             *             4. In the Queue, there will be all Folder Entries Scanning is Complete on them
             * 
            */
            int iProgressValue = 0;
            // Size of the block currently in pbytResultBuffer. lAddOnOffsetInBytes is the sweep
            // position inside that block, and the sweep reads a new block once the position
            // reaches this size.
            int iReadReturnValue = 0;
            uint uiFATEntryForNextClusterNo = 0;                  // Cluster No of Next cluster 
            byte[] pbytResultBuffer = null;
           
            long lOffset = m_objPartitionMetaData.m_lOffsetInBytes;
            long lOffsetForRootDirectory = 0;
            long lAddOnOffsetInBytes = 0;
            long lOffsetInBytes = 0;
           
            ArrayList arrRootDirectories = new ArrayList();
            // Block length for the sweep. It is passed by ref to ReadData on every block read.
            int iBytes = 65536;
            try
            {
                // The sweep position lOffset starts one sector before the partition start whenever
                // the partition starts at least one sector into the disk.
                if (lOffset >= SECTOR_SIZE)
                {
                    lOffset -= SECTOR_SIZE;
                }
                // First block of the sweep. From here on, lOffset is advanced by the same step as
                // lAddOnOffsetInBytes, so when a block is used up, the next ReadData starts right
                // after it.
                iReadReturnValue = ReadData(out pbytResultBuffer, ref lOffset, ref iBytes);
                lOffsetInBytes += iReadReturnValue;
                ushort usBytesPerSector = System.BitConverter.ToUInt16(m_objFAt32BootSector.BytesPerSector, 0);
                ulong ReservedSector = m_objFAt32BootSector.ReservedSectorCount;

                ulong TotalSectorsForFAT = m_objFAt32BootSector.NumberOfFATS * m_objFAt32BootSector.SectorsPerFAT;
                ulong RootDirectorySector = (System.BitConverter.ToUInt32(m_objFAt32BootSector.RootDirectoryCluster, 0) - 2) * m_objFAt32BootSector.SectorsPerCluster;
                long lOffsetForData = (long)(ReservedSector) + (long)TotalSectorsForFAT + (long)RootDirectorySector;

                // This matches the quick-scan root offset. The added sector undoes the one-sector
                // step back taken above.
                lOffsetInBytes = System.Convert.ToInt64(lOffset + SECTOR_SIZE) + System.Convert.ToInt64(lOffsetForData) * System.Convert.ToInt64(usBytesPerSector);
                // Same order as the quick scan: machine node, root walk, then the sweep, and
                // finally the orphan node.
                CreateMachineNode();
                UpdateProgress(3);
                // Scans the first Entry ie., "." of Root directory entry
                ScanFirstRootDirectoryEntry(ref lOffsetInBytes, 2, ".");
                // while loop for reading every root directory and data inside it
                while (IsScan())
                {
                    // Percentage of the way from the disk start to the partition end. For example,
                    // lOffset 500 MiB with the partition ending at 1000 MiB gives 50. Only values
                    // 4 to 98 are reported, so the fixed 3 and 100 set elsewhere are never
                    // overwritten.
                    iProgressValue = System.Convert.ToInt32(lOffset * 100 / (m_objPartitionMetaData.m_lActualSizeInBytes + m_objPartitionMetaData.m_lOffsetInBytes));
                    if (iProgressValue > 3 && iProgressValue < 99)
                    {
                        UpdateProgress(iProgressValue);
                    }

                    // The sweep ends once lOffset reaches the partition end, which is the
                    // partition offset plus its actual size.
                    if (!(lOffset < m_objPartitionMetaData.m_lActualSizeInBytes + m_objPartitionMetaData.m_lOffsetInBytes))
                    {
                        break;
                    }

                    // The current block is used up, so the position inside the block resets and a
                    // fresh block is read at lOffset.
                    if (lAddOnOffsetInBytes >= iReadReturnValue)
                    {
                        lAddOnOffsetInBytes = 0;
                        iReadReturnValue = ReadData(out pbytResultBuffer, ref lOffset, ref iBytes);
                        lOffsetInBytes += iReadReturnValue;
                    }

                    // A directory cluster is recognised by its first entry's name starting with
                    // '.', the next 32-byte entry's name starting with "..", and the first entry's
                    // attribute byte being exactly 0x10.
                    if (pbytResultBuffer[lAddOnOffsetInBytes] == (byte)'.' && 
                        pbytResultBuffer[(lAddOnOffsetInBytes + 32)] == (byte)'.' &&
                        pbytResultBuffer[(lAddOnOffsetInBytes + 33)] == (byte)'.' && 
                        pbytResultBuffer[lAddOnOffsetInBytes + 11] == 0x10)
                    {
                        // The cluster is parsed only if all of it lies inside the current block;
                        // otherwise a new block is read from its start. The sweep then moves
                        // past one cluster.
                        if ((lAddOnOffsetInBytes + m_iCLUSTERSIZE) <= iReadReturnValue)
                        {
                            byte[] bytResultBuffer = new byte[m_iCLUSTERSIZE];
                            Array.Copy(pbytResultBuffer, lAddOnOffsetInBytes, bytResultBuffer, 0, m_iCLUSTERSIZE);
                            // Takes the "." entry's start cluster and works back to the data area
                            // base (the offset of cluster 2). It also sets
                            // uiFATEntryForNextClusterNo to that cluster so the folder's FAT chain
                            // can be followed.
                            lOffsetForRootDirectory = GetRootDirectoriesOffset(ref bytResultBuffer, ref lOffset, ref uiFATEntryForNextClusterNo);
                            // Before Traversing Check whether it is Read or Not
                            if (!m_objAllDirectoryRead.Contains(lOffset))
                            {
                                // A null name makes GetAllFilesAndFolders name this folder
                                // "Folder" plus its sector number. GetAllFilesAndFolders repeats
                                // the already-read check and records the offset itself.
                                GetAllFilesAndFolders(lOffset, lOffsetForRootDirectory, ref uiFATEntryForNextClusterNo, null, null);
                            }
                        }
                        else if (lAddOnOffsetInBytes > 0)
                        {
                            // A cluster crossing the block edge is read again from its start.
                            lAddOnOffsetInBytes = iReadReturnValue;
                            continue;
                        }
                        // The sweep moves one whole cluster ahead, whether or not the cluster was
                        // parsed just above.
                        lAddOnOffsetInBytes += m_iCLUSTERSIZE;
                        lOffset += m_iCLUSTERSIZE;

                    }
                    else if (pbytResultBuffer[lAddOnOffsetInBytes] == (byte)'F' &&
                        pbytResultBuffer[lAddOnOffsetInBytes] == (byte)'I' &&
                        pbytResultBuffer[lAddOnOffsetInBytes] == (byte)'L' &&
                        pbytResultBuffer[lAddOnOffsetInBytes] == (byte)'E' &&
                        pbytResultBuffer[lAddOnOffsetInBytes] == (byte)'0')
                    {
                        // Logic if MFT Entry Has Been Found 
                        if ((lAddOnOffsetInBytes + MFT_FILE_SIZE) <= iReadReturnValue)
                        {
                            byte[] bytResultBuffer = new byte[MFT_FILE_SIZE];
                            Array.Copy(pbytResultBuffer, bytResultBuffer, MFT_FILE_SIZE);
                            ReadMFTEntry(ref pbytResultBuffer, lOffset);
                            lAddOnOffsetInBytes += MFT_FILE_SIZE;
                            lOffset += MFT_FILE_SIZE;


                        }

                    }
                    else
                    {
                        // Since At Current Offset  there is no Entry,
                        // We sholuld read the next 512 Byte blocks
                        if ((lAddOnOffsetInBytes + SECTOR_SIZE) <= iReadReturnValue)
                        {
                            // No directory signature at this position, so the sweep moves one
                            // sector ahead inside the block.
                            lAddOnOffsetInBytes += SECTOR_SIZE;
                            lOffset += SECTOR_SIZE;
                        }
                    }
                }

                
                CreateOrphanNode();
                GetAllOrphans();
                UpdateProgress(100);

            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : DoWorkAdvanceScanner()-->" + ex.Message+ex.StackTrace+ex.Source+ex.TargetSite);
            }
            // Like the quick scan, this returns true even after an exception has been logged.
            return true;
        }
        
        /// <summary>
        /// Starts a directory walk at the given offset. That offset is also passed as the data area
        /// base, so cluster numbers found below are resolved relative to it. No continuation parent
        /// is given, and the method returns true even if the walk fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ScanFirstRootDirectoryEntry(ref long f_ByteOffsetForRootDirectory, uint p_parentRootClusterNumber, string p_strFolderName)
        {
            try
            {
                GetAllFilesAndFolders(f_ByteOffsetForRootDirectory, f_ByteOffsetForRootDirectory, ref p_parentRootClusterNumber, p_strFolderName,null);

            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : ScanFirstRootDirectoryEntry -->" + ex.Message);
            }
            return true;
        }
        /// <summary>
        /// Parses one directory cluster at p_lOffset. It reports the folder itself from its "."
        /// entry, reports each file, and enqueues each subfolder. If the cluster is full and the
        /// FAT links it to another cluster, it recurses into that continuation. It then drains the
        /// subfolder queue. It returns false when the cluster is rejected, was already read, or
        /// scanning stops.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetAllFilesAndFolders(long p_lOffset, long p_offsetforRootDirectory, ref uint p_startClusterNumber, string p_strFolderName,string p_oldParentSeqNo)
        {
            
            int iByteCounter = 0;
            byte[] bytDataBuffer = null;
            // Once an entry with a zero first name byte and zero attributes is seen, this stays
            // false. Every later entry in the cluster is then stepped over without being reported.
            bool bisShortNameFlag = true;
            // Long-name pieces gathered from LFN entries wait here until the short entry that
            // follows them consumes and resets them.
            bool bLongEntryFiles = false;
            string strLongFileName = string.Empty;
            uint uinextClusterNumber = 0;
           
            long lOffset = 0;
            string fileName = string.Empty;
            GCHandle handle;
            IntPtr buffer;
            DirectoryEntry objDirectoryEntry = null;
            bool bDeletedEntry = false;
            VHDCommonStructures.FATShortEntry objShrotFileEntry;
            VHDCommonStructures.FATLongEntry objLongFileEntry;
            try
            {
                // Nothing is read once IsScan() returns false. The same check inside the entry
                // loop stops a scan part-way through a cluster.
                if (IsScan() == false)
                {
                    return false;
                }

                // Scanning is Complete for the Entire Physical Drive
                if (!((p_lOffset < (p_lOffset + m_objPartitionMetaData.m_lTotalSizeInBytes))))
                {
                    return false;
                }

                // Exactly one cluster is read. m_iCLUSTERSIZE is passed by ref, so it must already
                // have been set in ScanPartition.
                ReadData(out bytDataBuffer, ref p_lOffset, ref m_iCLUSTERSIZE);
                // The folder whose entries this cluster holds: itself, or for a continuation
                // cluster the folder p_oldParentSeqNo names.
                string strFolderSeqNo = m_bNextParentClusterNoSetterFlag ? p_oldParentSeqNo : Convert.ToUInt32(p_lOffset / SECTOR_SIZE).ToString();
                // The number of bytes actually returned. It bounds the entry loop and decides when
                // the FAT is consulted for a continuation cluster.
                int iReadReturnValue = bytDataBuffer.Length;  
                // The attribute byte (offset 11) of the cluster's first 32-byte entry must match
                // one of the listed attribute flags, must not be 0xFF, and must equal one listed
                // value exactly. Otherwise the cluster is not treated as a directory.
                if (!(((bytDataBuffer[11] & 0x01) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.READ_ONLY) ||
                     ((bytDataBuffer[11] & 0x02) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.HIDDEN) ||
                     ((bytDataBuffer[11] & 0x04) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.SYSTEM) ||
                     ((bytDataBuffer[11] & 0x08) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.VOLUME_LABEL) ||
                     ((bytDataBuffer[11] & 0x10) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.SUB_DIRECTORY) ||
                     ((bytDataBuffer[11] & 0x20) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.ARCHIEVE) ||
                     ((bytDataBuffer[11] & 0x40) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.DEVICE) ||
                     ((bytDataBuffer[11] & 0x80) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.RESERVED) ||
                     ((bytDataBuffer[11] & 0x0F) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.LONG_FILE_NAME)))
                {
                    return false;
                }
                if (bytDataBuffer[11] == 0xFF)
                {
                    return false;
                }
                if (!(bytDataBuffer[11] == (byte)VHDCommonStructures.FILE_ATTRIBUTES.READ_ONLY ||
                    (bytDataBuffer[11]) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.HIDDEN ||
                     (bytDataBuffer[11]) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.SYSTEM ||
                     (bytDataBuffer[11]) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.VOLUME_LABEL ||
                     (bytDataBuffer[11]) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.SUB_DIRECTORY ||
                     (bytDataBuffer[11]) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.ARCHIEVE ||
                     (bytDataBuffer[11]) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.DEVICE ||
                     (bytDataBuffer[11]) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.RESERVED ||
                     (bytDataBuffer[11]) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.LONG_FILE_NAME))
                {
                    return false;
                }

                // Logic For Added Entries
                if (string.IsNullOrEmpty(p_strFolderName) == true)
                {
                    fileName = "Folder" + (System.Convert.ToInt32(p_lOffset / SECTOR_SIZE)).ToString();
                }
                else
                {
                    fileName = p_strFolderName;
                }
                
                // Recording the offset before the entries are parsed also stops a FAT chain that
                // leads back to this cluster from parsing it again. A repeat visit returns false
                // at once.
                if ((m_objAllDirectoryRead.Contains(p_lOffset)) == false)
                {
                    m_objAllDirectoryRead.Add(p_lOffset);
                }
                else
                {
                    return false;
                }
                
                // Steps through the cluster one 32-byte short-entry slot at a time. "." and ".."
                // entries advance the counter themselves and skip the continuation check at the
                // bottom.
                while (iByteCounter < (iReadReturnValue))
                {
                    // Converting Byte[] to srtucture
                    if ((IsScan() == false))
                    {
                        return false;
                    }
                    // The pinned address is the start of bytDataBuffer itself. Each entry at
                    // iByteCounter is therefore copied over the buffer's first slot and marshaled
                    // from there, so that slot always holds the most recently decoded entry.
                    handle = GCHandle.Alloc(bytDataBuffer, GCHandleType.Pinned);
                    objShrotFileEntry = new VHDCommonStructures.FATShortEntry();
                    buffer = handle.AddrOfPinnedObject();
                    Marshal.Copy(bytDataBuffer, iByteCounter, buffer, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                    objShrotFileEntry = (VHDCommonStructures.FATShortEntry)Marshal.PtrToStructure(buffer, typeof(VHDCommonStructures.FATShortEntry));
                    handle.Free();
                    // An entry with zero attributes, a zero cluster and a zero size ends the
                    // directory. Breaking here also skips the FAT lookup below, so no continuation
                    // cluster is read after it.
                    if ((objShrotFileEntry.FileAttributes == 0x00) &&
                        ((objShrotFileEntry.HighBit[0] == (char)0x00) && (objShrotFileEntry.HighBit[1] == (char)0x00)) && (objShrotFileEntry.Location == (char)0x00) && (objShrotFileEntry.SizeOfFile == 0x00000000))
                    {
                        // No Need of Reading further Entries
                        break;
                    }


                    // The "." entry stands for the folder itself. It is reported with the folder's
                    // own name, with its sequence number taken from this cluster's sector and its
                    // parent taken from the data area base's sector.
                    if ((objShrotFileEntry.FileName[0] == 0x2e) && (objShrotFileEntry.FileName[1] != 0x2e))
                    {
                        objDirectoryEntry = new DirectoryEntry();
                        objDirectoryEntry.m_strName = fileName;
                        objDirectoryEntry.m_lRootDIROffset = p_offsetforRootDirectory;
                        objDirectoryEntry.m_lStartOffsetInBytes = p_lOffset;
                        objDirectoryEntry.m_strParentSeqNo = System.Convert.ToInt32(p_offsetforRootDirectory / SECTOR_SIZE).ToString();
                        objDirectoryEntry.m_strSeqNo = System.Convert.ToInt32(p_lOffset / SECTOR_SIZE).ToString();
                        objDirectoryEntry.m_uiRawSectorNo = System.Convert.ToUInt32(p_lOffset / SECTOR_SIZE);
                        UpdateFolderEntry(ref objDirectoryEntry.m_strName, ref objDirectoryEntry.m_strSeqNo, ref objDirectoryEntry.m_strParentSeqNo, true);
                        iByteCounter += VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                        continue;
                    }
                    else if ((objShrotFileEntry.FileName[0] == 0x2e) && (objShrotFileEntry.FileName[1] == 0x2e))
                    {
                        // ".." points back to the parent, which is already known, so it is only
                        // stepped over.
                        iByteCounter += VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                        continue;
                    }
                   
                    // A zero first name byte with zero attributes but other non-zero fields
                    // switches off all later entries of this cluster.
                    if ((objShrotFileEntry.FileName[0] == (char)0x00) && objShrotFileEntry.FileAttributes == 0x00)
                    {
                        bisShortNameFlag = false;
                    }
                    if (bisShortNameFlag)
                    {
                        // Volume label: the 0x08 bit is set but the byte is not the 0x0F LFN
                        // pattern. It is reported under the current folder's name rather than a
                        // name decoded from the entry.
                        if ((objShrotFileEntry.FileAttributes & 0x08) == 0x08 && objShrotFileEntry.FileAttributes != 0x0f)
                        {
                            // Volume label entry
                            string strFileName = string.Empty;
                            uint uiSeqNo = 0;
                            uint uiParentSeqNo = 0;
                            objDirectoryEntry = new DirectoryEntry();

                            strFileName = fileName;
                            CalculateFolderInfo(ref uiSeqNo, ref uiParentSeqNo, ref strFileName, ref objShrotFileEntry, p_offsetforRootDirectory, p_lOffset, ref objDirectoryEntry, p_oldParentSeqNo);
                            UpdateFolderEntry(ref fileName, ref objDirectoryEntry.m_strSeqNo, ref objDirectoryEntry.m_strParentSeqNo, false);

                        }
                        else if ((objShrotFileEntry.FileAttributes & 0x10) == 0x10)
                        {
                            // This is a folder 
                            string strFileName = string.Empty;
                            uint uiSeqNo = 0;
                            uint uiParentSeqNo = 0;
                            objDirectoryEntry = new DirectoryEntry();

                            // Name choice for a folder. A collected long name wins. Otherwise the
                            // 8 name bytes are decoded as ASCII and trimmed. A blank extension
                            // (three spaces) adds nothing, and any other extension is joined with
                            // a dot. For example, "DOCS    " with "TXT" gives "DOCS.TXT".
                            if (bLongEntryFiles == true)
                            {
                                if (!(string.IsNullOrEmpty(strLongFileName)))
                                {
                                    strFileName = strLongFileName;
                                }
                                else
                                {
                                    strFileName = System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileName, 0, 8).Replace("-", string.Empty)));
                                    strFileName = strFileName.Trim();
                                    strFileName += System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileExtension, 0, 3).Replace("-", string.Empty)));
                                }
                                strLongFileName = string.Empty;
                                bLongEntryFiles = false;
                            }
                            else if (objShrotFileEntry.FileExtension[0] == 0x20 &&
                                    objShrotFileEntry.FileExtension[1] == 0x20 &&
                                    objShrotFileEntry.FileExtension[2] == 0x20)
                            {
                                strFileName = System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileName, 0, 8).Replace("-", string.Empty)));
                                strFileName = strFileName.Trim();
                                strFileName += System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileExtension, 0, 3).Replace("-", string.Empty))).Trim();
                            }
                            else
                            {
                                strFileName = System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileName, 0, 8).Replace("-", string.Empty)));
                                strFileName = strFileName.Trim(); // ASCII ENCODING
                                strFileName += ".";
                                strFileName += System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileExtension, 0, 3).Replace("-", string.Empty)));
                            }
                            // 0xE5 as the first name byte marks an entry as deleted. The flag is
                            // ORed with the one CalculateFolderInfo inherits from the parent
                            // folder, so either source marks the folder deleted.
                            if (objShrotFileEntry.FileName[0] == 0xe5)
                            {
                                bDeletedEntry = true;
                            }
                            // Resolves the folder's start cluster, sequence number, parent number
                            // and start offset. For a continuation cluster, the flag makes the
                            // parent come from p_oldParentSeqNo.
                            CalculateFolderInfo(ref uiSeqNo, ref uiParentSeqNo, ref strFileName, ref objShrotFileEntry, p_offsetforRootDirectory, p_lOffset, ref objDirectoryEntry, p_oldParentSeqNo);
                            if (objDirectoryEntry.m_bisDeleted)
                            {
                                bDeletedEntry = objDirectoryEntry.m_bisDeleted;
                            }
                            objDirectoryEntry.m_bisDeleted = bDeletedEntry;
                            UpdateFolderEntry(ref objDirectoryEntry.m_strName, ref objDirectoryEntry.m_strSeqNo, ref objDirectoryEntry.m_strParentSeqNo, bDeletedEntry);
                            bDeletedEntry = false;
                            // Queued, not parsed now. It is listed later by
                            // traverseforsubdirectories.
                            m_objSubDirectories.Enqueue(objDirectoryEntry);
                        }
                        // This is a file
                        else if (((objShrotFileEntry.FileAttributes & 0x01) == 0x01 ||
                                  (objShrotFileEntry.FileAttributes & 0x02) == 0x02 ||
                                  (objShrotFileEntry.FileAttributes & 0x04) == 0x04 ||
                                  (objShrotFileEntry.FileAttributes & 0x20) == 0x20) &&
                                 !((objShrotFileEntry.FileAttributes & 0x08) == 0x08 ||
                                   (objShrotFileEntry.FileAttributes & 0x10) == 0x10 ||
                                   objShrotFileEntry.FileAttributes == 0x0f))
                        {
                            // Reached for entries with at least one of the read-only, hidden,
                            // system or archive bits and without the label or folder bits. An
                            // entry with attribute 0 matches no branch and is not reported.
                            string strFileName = string.Empty;
                            if (bLongEntryFiles == true)
                            {
                                if (!(string.IsNullOrEmpty(strLongFileName)))
                                {
                                    strFileName = strLongFileName;
                                }
                                else
                                {
                                    strFileName = System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileName, 0, 8).Replace("-", string.Empty)));
                                    strFileName = strFileName.Trim();
                                    strFileName += ".";
                                    strFileName += System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileExtension, 0, 3).Replace("-", string.Empty)));
                                }
                                strLongFileName = string.Empty;
                                bLongEntryFiles = false;
                            }
                            else
                            {
                                strFileName = System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileName, 0, 8).Replace("-", string.Empty)));
                                strFileName = strFileName.Trim();
                                strFileName += ".";
                                strFileName += System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileExtension, 0, 3).Replace("-", string.Empty)));
                            }
                            strFileName = strFileName.Trim();
                            if (objShrotFileEntry.FileName[0] == 0xe5)
                            {
                                bDeletedEntry = true;
                            }
                            // The parent offset is rebuilt from strFolderSeqNo. In a continuation
                            // cluster, that is the original folder's number, so the file is filed
                            // under that folder and not under the continuation cluster.
                            FileMetaData objFileMetaData = CalCulateFileInformation(ref objShrotFileEntry, p_offsetforRootDirectory, Convert.ToInt64(strFolderSeqNo) * SECTOR_SIZE, ref strFileName);

                            // Deleted if either the entry's own 0xE5 marker or the parent folder's
                            // deleted state (checked inside CalCulateFileInformation) says so.
                            if (objFileMetaData.m_bIsDeleted)
                            {
                                bDeletedEntry = objFileMetaData.m_bIsDeleted;
                            }
                            else
                            {
                                objFileMetaData.m_bIsDeleted = bDeletedEntry;
                            }
                          
                            UpdateFileEntry(ref objFileMetaData);
                            bDeletedEntry = false;
                        }

                        // Logic  if Long file Names Present Eg., Folder  ,Which has more than 8 length file
                        else if (objShrotFileEntry.FileAttributes == (byte)VHDCommonStructures.FILE_ATTRIBUTES.LONG_FILE_NAME)
                        {
                            // The LFN entry is decoded through the same self-copy into the
                            // buffer's first slot as short entries. Both layouts are one 32-byte
                            // slot.
                            handle = GCHandle.Alloc(bytDataBuffer, GCHandleType.Pinned);
                            buffer = handle.AddrOfPinnedObject();
                            objLongFileEntry = new VHDCommonStructures.FATLongEntry();
                            Marshal.Copy(bytDataBuffer, iByteCounter, buffer, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                            objLongFileEntry = (VHDCommonStructures.FATLongEntry)Marshal.PtrToStructure(buffer, typeof(VHDCommonStructures.FATLongEntry));
                            handle.Free();
                            bLongEntryFiles = true;
                            // Each LFN entry holds three UTF-16 name pieces. The 0xFFFF padding
                            // characters and NUL characters are stripped.
                            string fullFileName = System.Text.Encoding.Unicode.GetString(StringToByteArray(System.BitConverter.ToString(objLongFileEntry.FileNameFirstPart).Replace("-", string.Empty) + System.BitConverter.ToString(objLongFileEntry.FileNameSecondPart).Replace("-", string.Empty) + System.BitConverter.ToString(objLongFileEntry.FileNameThirdPart).Replace("-", string.Empty))).Replace("\uFFFF", "").Replace("\0", "");
                            // LFN entries come before their short entry, last piece first, so each
                            // new piece is put in front. For example, "VeryLongDocument.txt" is
                            // read as "ent.txt" and then "VeryLongDocum", which together give the
                            // full name.
                            strLongFileName = fullFileName + strLongFileName;
                            // reads the name of the file
                        }
                    }
                    // After the last entry of a full cluster, the FAT is consulted for the next
                    // cluster of this directory, unless the start cluster is 0.
                    iByteCounter += VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                    // Read New Cluster If The root Directory already read
                    if ((iByteCounter >= (iReadReturnValue)) && p_startClusterNumber != 0)
                    {
                        // Example: with a data area base of 2088960 and 4096-byte clusters, a FAT
                        // value of 5 gives a continuation cluster at 2088960 + 3 × 4096 = 2101248.
                        // A value of 0x0FFFFFFF ends the chain.
                        uinextClusterNumber = CalCulateNextClusterNumberFromFAT(ref p_startClusterNumber);
                        // Free (0), reserved, bad and end-of-chain values end the chain, and no
                        // continuation is read.
                        if ((uinextClusterNumber & 0x0FFFFFFF) >= 2 && (uinextClusterNumber & 0x0FFFFFFF) < 0x0FFFFFF7)
                        {
                            // set the offset for new Cluster
                            lOffset = p_offsetforRootDirectory + ((((long)System.Convert.ToUInt64(uinextClusterNumber) - 2) * m_objFAt32BootSector.SectorsPerCluster * System.BitConverter.ToUInt16(m_objFAt32BootSector.BytesPerSector, 0)));

                            // While this flag is set, CalculateFolderInfo takes the parent from
                            // p_oldParentSeqNo. Folders in the continuation cluster then stay
                            // under the original directory, whose own sequence number is passed.
                            m_bNextParentClusterNoSetterFlag = true;
                            GetAllFilesAndFolders(lOffset, p_offsetforRootDirectory, ref  uinextClusterNumber, fileName, strFolderSeqNo);
                            m_bNextParentClusterNoSetterFlag = false;
                        }
                    }
                }
                // Cleared again so that folders enqueued here and drained next are not resolved as
                // continuation entries.
                m_bNextParentClusterNoSetterFlag = false;
                // This drains the subfolder queue, one folder a call, once this cluster has been
                // read.
                while (traverseforsubdirectories())
                {
                }
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("FixedFAT32Manager : GetAllFilesAndFolders --> " + ex.Message);
            }

            return true;
        }

        /// <summary>
        /// Reads the Fat Table and Find the cluster no for the next cluster if any.
        /// This function helps if the folder has been segmented to multiple clusters
        /// Eg if one folder has 5 files then the data of root Directory will have 6 entries 
        /// one for '.' and the remaining for 5 files, here file size may vary from 16 bytes to 63kb
        /// If the Folder has more entries, then it uses another Cluster and continues the root Directory Entry
        /// 
        /// This consists of the cluster number in the FAT Table
        /// </summary>
        /// <returns></returns>

        #region GetClusterEntryFromFAT
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint CalCulateNextClusterNumberFromFAT(ref uint p_startClusterNumber)
        {
            // Each FAT32 entry is 4 bytes, so the entry for cluster N is at byte N × 4 from the
            // start of the first FAT. For example, cluster 5 is read at byte 20. If the read
            // fails, the array stays zero and 0 is returned.
            byte[] bytResultBuffer = null;
            byte[] abytArrayValueForNextClusterNo = new byte[4];
     
            uint uinextClusterNumber;

            int iLength = abytArrayValueForNextClusterNo.Length;
            uint uiStartIndexForClusterNumber = p_startClusterNumber * 4;

            try
            {
                if (ReadClusterEntryFromFATTable(out bytResultBuffer, ref uiStartIndexForClusterNumber, iLength))
                {
                    abytArrayValueForNextClusterNo[0] = bytResultBuffer[0];
                    abytArrayValueForNextClusterNo[1] = bytResultBuffer[1];
                    abytArrayValueForNextClusterNo[2] = bytResultBuffer[2];
                    abytArrayValueForNextClusterNo[3] = bytResultBuffer[3];
                }
                else
                {
                    HelperBaseClass.m_objLogFile.Error("Error In FixedFAT32Manager : ReadFAtTAble Functionality");
                }
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : CalCulateNextClusterNumberFromFAT--> " + ex.Message);
            }
            // The raw 32-bit value is returned with its top four bits intact.
            // GetAllFilesAndFolders and traverseforsubdirectories mask it to 28 bits, while
            // WriteFileData compares the raw value.
            uinextClusterNumber = System.BitConverter.ToUInt32(abytArrayValueForNextClusterNo, 0);
            return uinextClusterNumber;
        }

        #region ReadFATTAble

        /// <summary>
        /// Reads p_iCLUSTERSIZE bytes (4 when called from CalCulateNextClusterNumberFromFAT) from
        /// the first FAT copy. It returns true when ReadData returns a non-zero count.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadClusterEntryFromFATTable(out byte[] f_FATEntryBuffer, ref uint p_uiStartIndexForClusterNumber, int p_iCLUSTERSIZE)
        {
            Int64 lOffset = 0;
            int iFATSectorSize = 0;
            try
            {
                // Calculate The Offset for the FAT Entry Table  Based on the Start Index for Cluster Number
                lOffset = (long)(m_objPartitionMetaData.m_uiOffsetInSectors + m_objFAt32BootSector.ReservedSectorCount) * BitConverter.ToUInt16(m_objFAt32BootSector.BytesPerSector, 0);
                // The first FAT starts right after the reserved sectors. For example, a partition
                // at sector 2048 with 32 reserved 512-byte sectors gives (2048 + 32) × 512 =
                // 1064960, and the entry for cluster 5 is then read at 1064980.
                iFATSectorSize = System.Convert.ToInt32(m_objFAt32BootSector.SectorsPerFAT);
                lOffset += p_uiStartIndexForClusterNumber;

            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : ReadClusterEntryFromFATTAble -->" + ex.Message);
            }
            if (System.Convert.ToBoolean(ReadData(out f_FATEntryBuffer, ref lOffset, ref p_iCLUSTERSIZE)))
            {
                return true;
            }
            return false;

        }

        #endregion
        #endregion
        /// <summary>
        /// Exports one file to the target path. The writer WriteFileData creates is kept in
        /// m_objExportFile. Exceptions thrown here are logged and reported as false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Save(ref FileMetaData p_objFileMetaData, ref string p_strTargetFilePath)
        {
            try
            {
            
              return WriteFileData(ref p_strTargetFilePath, ref p_objFileMetaData, ref m_objExportFile);
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : Save() Function" + ex.Message);
                return false;
            }
            finally
            { }
        }
        /// <summary>
        /// Writes a file's clusters to a new export file, in one of three ways. A start cluster of
        /// 0 gives an empty file. A non-zero FAT entry means the chain is followed cluster by
        /// cluster. A zero FAT entry, as for a cleared chain, means the clusters are read as one
        /// contiguous run from the start cluster.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WriteFileData(ref string p_strTargetFilePath, ref FileMetaData p_objFileMetaData, ref ExportFileManager p_objExportFile)
        {
            long lOffset = -1;
            byte[] abytDirEntry = null;
            long lOffsetInBytes = 0;
            long lFileSize = 0;
            int iEntrySize = 0;
            int iReadReturnValue = 0;
            uint uiclusterNo = 0;
            uint usNextClusterNumber = 0;
            try
            {
                // m_lAllocationSize holds the directory entry's byte size (see
                // CalCulateFileInformation). It sets how much data is written in total.
                lFileSize = p_objFileMetaData.m_lAllocationSize;
                p_objExportFile = new ExportFileManager(ref p_strTargetFilePath, ref p_objFileMetaData.m_strName);
                if (!p_objExportFile.OpenFile())
                {
                    return false;
                }
               
                // CalCulateFileInformation leaves the start cluster number in this field. Cluster
                // 0 means the file has no data, so only the empty export file remains.
                uiclusterNo = (uint)p_objFileMetaData.m_lFileEntryOffsetOrClusterNo;
                if (uiclusterNo == 0)
                {
                    return true;
                }
                // Each pass writes one cluster of a chained file. m_objVHDMgr.IsSave() returning
                // false stops the export, and whatever was written is kept.
                while (lOffsetInBytes <= lFileSize)
                {
                   
                    if (!m_objVHDMgr.IsSave())
                    {
                        break;
                    }
                    // m_uiRootDIRSectorNo actually holds the data area base as a byte offset (set
                    // in CalCulateFileInformation), so this gives the cluster's absolute byte
                    // offset.
                    lOffset = getOffsetFromClusterNo(uiclusterNo, p_objFileMetaData.m_uiRootDIRSectorNo.ToString());
                    // Write The File if cluster is spanned on single Cluster
                    iEntrySize = m_iCLUSTERSIZE;
                    // The FAT value of the current cluster decides between chain following and the
                    // contiguous read below.
                    usNextClusterNumber = CalCulateNextClusterNumberFromFAT(ref uiclusterNo);

                    // A non-zero FAT value means a chain exists. A file smaller than one cluster
                    // is read at its exact size and the export ends.
                    if (Convert.ToBoolean(usNextClusterNumber))
                    {
                        // Otherwise Traverse to next Cluster and Write the Data
                        if (lFileSize < m_iCLUSTERSIZE)
                        {
                            int fileSize = System.Convert.ToInt32(lFileSize);
                            iReadReturnValue = ReadData(out abytDirEntry, ref lOffset, ref fileSize);
                            p_objExportFile.WriteData(ref abytDirEntry);
                            break;
                        }
                        iReadReturnValue = ReadData(out abytDirEntry, ref lOffset, ref iEntrySize);
                        lOffsetInBytes += iReadReturnValue;
                        if (iReadReturnValue > 0)
                        {
                            p_objExportFile.WriteData(ref abytDirEntry);
                        }
                        // Example: a 10000-byte file in 4096-byte clusters with chain 5, 6, 7,
                        // end. Cluster 5 writes 4096. Cluster 6 writes 4096, and the lookahead
                        // finds the end marker after 7, so cluster 7 supplies 10000 − 8192 = 1808
                        // bytes and the loop stops.
                        if (usNextClusterNumber != 0xffffffff && usNextClusterNumber != 0x0FFFFFFF)
                        {
                            
                            // Looks one link ahead. When the next cluster is the last one, only
                            // the remaining byte count is read from it, so the export is not
                            // padded to a whole cluster.
                            uint NextClusterNUmber = CalCulateNextClusterNumberFromFAT(ref usNextClusterNumber);
                            if ((NextClusterNUmber == 0xffffffff || NextClusterNUmber == 0x0FFFFFFF))
                            {
                                int fileSize = System.Convert.ToInt32(p_objFileMetaData.m_lAllocationSize - lOffsetInBytes);
                                lOffset = getOffsetFromClusterNo(usNextClusterNumber, p_objFileMetaData.m_uiRootDIRSectorNo.ToString());
                                iReadReturnValue = ReadData(out abytDirEntry, ref lOffset, ref fileSize);
                                lOffsetInBytes += iReadReturnValue;
                                if (iReadReturnValue > 0)
                                {
                                    p_objExportFile.WriteData(ref abytDirEntry);
                                }
                                break;

                            }
                            // The Cluster Traversal Occurs  uiclusterNo--usNextClusterNumber--NextClusterNUmber(to be find)
                            
                            uiclusterNo = usNextClusterNumber;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        // FAT value 0: the data is read as one contiguous run from the start
                        // cluster. For example, a 10000-byte file reads 4096, 4096 and then 1808
                        // bytes, and stops when 10000 bytes are written.
                        while (lOffsetInBytes < lFileSize)
                        {
                            if (lFileSize < m_iCLUSTERSIZE)
                            {
                                int fileSize = (int)lFileSize; int iNReadReturnValue = ReadData(out abytDirEntry, ref lOffset, ref fileSize);
                                if (iNReadReturnValue > 0)
                                {
                                    p_objExportFile.WriteData(ref abytDirEntry);
                                }
                                break;
                            }
                            if (m_objVHDMgr.IsSave() == false)
                            {
                                break;
                            }
                            // The last cluster is read only as far as the file goes.
                            iEntrySize = System.Convert.ToInt32(Math.Min(m_iCLUSTERSIZE, lFileSize - lOffsetInBytes));
                            // lOffset is advanced by hand after each read by the length of the
                            // buffer returned.
                            iReadReturnValue = ReadData(out abytDirEntry, ref lOffset, ref iEntrySize);
                            lOffsetInBytes += iReadReturnValue;
                            lOffset += abytDirEntry.Length;

                            if (iReadReturnValue > 0)   
                            {
                                p_objExportFile.WriteData(ref abytDirEntry);
                            }
                        }
                        break;
                    }
                }
              
                // CloseFile runs here and again in the finally block on every path, including the
                // early returns above.
                p_objExportFile.CloseFile();
                return true;
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : WriteData()-> " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
            finally
            {
                p_objExportFile.CloseFile();
            }
            }

        /// <summary>
        /// Lists one queued folder per call: it reads the folder's first cluster, reports its
        /// files, and enqueues its subfolders. A full cluster with a FAT successor is handed to
        /// GetAllFilesAndFolders as a continuation. A false return ends the caller's draining loop,
        /// and any folders still queued wait for the next drain.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool traverseforsubdirectories()
        {
            byte[] bytDataBuffer = null;
        
            bool bisShortNameFlag = true;
            bool bLongEntryFiles = false;
            string strLongFileName = string.Empty;
            uint iByteCounter = 0;
            NodeData objNodeData = new NodeData();
            DirectoryEntry objDFNode = null; DirectoryEntry objDFNode1 = null;
            uint uinextClusterNumber;
            uint uiReturnValueForSectorsInFATTable = 0;
            long lOffsetInBytes = 0;
            long myOffsetForSubdirectory = 0;
            long lOffset = 0;
            GCHandle handle;
            IntPtr buffer;
            bool bDeletedEntry = false;
            
            
            VHDCommonStructures.FATShortEntry objShrotFileEntry;
            VHDCommonStructures.FATLongEntry objLongFileEntry;
            try
            {
                // An empty queue returns false, which is how the draining loop in
                // GetAllFilesAndFolders normally ends.
                if (m_objSubDirectories.Count == 0)
                {
                    return false;
                }
                objDFNode = (DirectoryEntry)m_objSubDirectories.Dequeue();
                if (IsScan() == false)
                {
                    return false;
                }
                if (objDFNode == null)
                {                   
                    return false;
                }
                // A folder whose start cluster is 0 has no cluster of its own to list, and it also
                // ends the current drain.
                if (objDFNode.m_uiClusterNo == 0)
                {
                    return false;
                }
                if (!(objDFNode.m_lStartOffsetInBytes < (objDFNode.m_lStartOffsetInBytes + m_objPartitionMetaData.m_lTotalSizeInBytes)))
                {
                    return false;
                }
                // The folder's first cluster is located from its cluster number and the data area
                // base it was found with.
                myOffsetForSubdirectory = getOffsetFromClusterNo(objDFNode.m_uiClusterNo, objDFNode.m_lRootDIROffset.ToString());

                if (myOffsetForSubdirectory == objDFNode.m_lStartOffsetInBytes)
                {
                    lOffsetInBytes = objDFNode.m_lStartOffsetInBytes;
                }
                else
                {
                    lOffsetInBytes = myOffsetForSubdirectory;
                }
                
                // To avioid Reading the Same Folder Again
                if (!m_objAllDirectoryRead.Contains(lOffsetInBytes))
                {
                    // Marked as read before parsing, in the same set GetAllFilesAndFolders uses,
                    // so neither routine lists this cluster again.
                    m_objAllDirectoryRead.Add(lOffsetInBytes);
                    ushort usBytesPerSector = System.BitConverter.ToUInt16(m_objFAt32BootSector.BytesPerSector, 0);
                    // One cluster's length. For example, 512 × 8 = 4096.
                    int iLength = usBytesPerSector * System.Convert.ToUInt16(m_objFAt32BootSector.SectorsPerCluster);
                    if (Convert.ToBoolean(ReadData(out bytDataBuffer, ref lOffsetInBytes, ref iLength)))
                    {
                        while (iByteCounter < iLength)
                        {
                            // The checks below read bytDataBuffer[11], the attribute byte of the
                            // buffer's first slot. Each pass copies the current entry into that
                            // slot, so from the second pass on they test the previously decoded
                            // entry, not the one at iByteCounter.
                            if (IsScan() == false)
                            {
                                return false;
                            }     
                            // Converting Byte[] to srtucture
                            if (!((bytDataBuffer[11] & 0x01) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.READ_ONLY ||
                                (bytDataBuffer[11] & 0x02) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.HIDDEN ||
                                (bytDataBuffer[11] & 0x04) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.SYSTEM ||
                                (bytDataBuffer[11] & 0x08) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.VOLUME_LABEL ||
                                (bytDataBuffer[11] & 0x10) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.SUB_DIRECTORY ||
                                (bytDataBuffer[11] & 0x20) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.ARCHIEVE ||
                                (bytDataBuffer[11] & 0x40) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.DEVICE ||
                                (bytDataBuffer[11] & 0x80) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.RESERVED ||
                                (bytDataBuffer[11] & 0x0F) == (byte)VHDCommonStructures.FILE_ATTRIBUTES.LONG_FILE_NAME ||
                                (bytDataBuffer[11] & 0x26) == 0x26 ||
                                (bytDataBuffer[11] & 0x30) == 0x30))
                            {
                                break;
                            }
                            // Exact attribute values 0x30, 0x26 and 0x22, and any mix of the
                            // read-only, hidden, system, folder and archive bits, are accepted here
                            // as well, on top of the single values.
                            if (!(bytDataBuffer[11] == (byte)VHDCommonStructures.FILE_ATTRIBUTES.READ_ONLY ||
                                bytDataBuffer[11] == (byte)VHDCommonStructures.FILE_ATTRIBUTES.HIDDEN ||
                                 bytDataBuffer[11] == (byte)VHDCommonStructures.FILE_ATTRIBUTES.SYSTEM ||
                                 bytDataBuffer[11] == (byte)VHDCommonStructures.FILE_ATTRIBUTES.VOLUME_LABEL ||
                                 bytDataBuffer[11] == (byte)VHDCommonStructures.FILE_ATTRIBUTES.SUB_DIRECTORY ||
                                 bytDataBuffer[11] == (byte)VHDCommonStructures.FILE_ATTRIBUTES.ARCHIEVE ||
                                 bytDataBuffer[11] == (byte)VHDCommonStructures.FILE_ATTRIBUTES.DEVICE ||
                                 bytDataBuffer[11] == (byte)VHDCommonStructures.FILE_ATTRIBUTES.RESERVED ||
                                 bytDataBuffer[11] == (byte)VHDCommonStructures.FILE_ATTRIBUTES.LONG_FILE_NAME ||
                                 bytDataBuffer[11] == 0x30 ||
                                 bytDataBuffer[11] == 0x26 ||
                                 bytDataBuffer[11] == 0x22 ||
                                 (bytDataBuffer[11] & 0xC8) == 0))
                            {
                                break;
                            }
                            // An attribute byte of 0xFF ends the listing of this cluster.
                            if (bytDataBuffer[11] == 0xFF)
                            {
                                break;
                            }
                        
                            // As in GetAllFilesAndFolders, the entry is copied over the start of
                            // bytDataBuffer itself and marshaled from there.
                            handle = GCHandle.Alloc(bytDataBuffer, GCHandleType.Pinned);
                            buffer = handle.AddrOfPinnedObject();
                            objShrotFileEntry = new VHDCommonStructures.FATShortEntry();
                            Marshal.Copy(bytDataBuffer, (int)iByteCounter, buffer, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                            objShrotFileEntry = (VHDCommonStructures.FATShortEntry)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(VHDCommonStructures.FATShortEntry));
                            handle.Free();
                            // An all-zero entry ends the directory. The break also skips the
                            // continuation lookup, so no further cluster of this folder is read.
                            if ((objShrotFileEntry.FileAttributes == 0x00) && (objShrotFileEntry.FileName[0] == (char)0x00) &&
                            ((objShrotFileEntry.HighBit[0] == (char)0x00) && (objShrotFileEntry.HighBit[1] == (char)0x00)) && (objShrotFileEntry.Location == (char)0x00) && (objShrotFileEntry.SizeOfFile == 0x00000000))
                            {
                                break;
                            }

                            // Both "." and ".." begin with 0x2E and are skipped, because this
                            // folder was already reported when it was found in its parent.
                            if (objShrotFileEntry.FileName[0] == 0x2e)
                            {
                                iByteCounter += VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                                continue;
                            }
                            if ((objShrotFileEntry.FileName[0] == (char)0x00) && objShrotFileEntry.FileAttributes == 0x00)
                            {
                                bisShortNameFlag = false;
                            }
                            if (bisShortNameFlag)
                            {
                                if ((objShrotFileEntry.FileAttributes & 0x10) == 0x10 && objShrotFileEntry.FileAttributes != 0x0f
                                    && objShrotFileEntry.Location != 0x00)
                                {
                                    
                                    // This is a folder 
                                    string strFileName = string.Empty;

                                    // Subfolders are only accepted with a non-zero low cluster
                                    // word (Location) and without the 0x0F LFN pattern. They are
                                    // named by the same rules as in GetAllFilesAndFolders.
                                    objDFNode1 = new DirectoryEntry();

                                    if (bLongEntryFiles == true)
                                    {
                                        if (!(string.IsNullOrEmpty(strLongFileName)))
                                        {
                                            strFileName = strLongFileName;
                                        }
                                        else
                                        {
                                            strFileName = System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileName, 0, 8).Replace("-", string.Empty)));
                                            strFileName = strFileName.Trim();
                                            strFileName += System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileExtension, 0, 3).Replace("-", string.Empty)));
                                        }
                                        strLongFileName = null;
                                        bLongEntryFiles = false;
                                    }
                                    else if (objShrotFileEntry.FileExtension[0] == 0x20 &&
                                            objShrotFileEntry.FileExtension[1] == 0x20 &&
                                            objShrotFileEntry.FileExtension[2] == 0x20)
                                    {
                                        strFileName = System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileName, 0, 8).Replace("-", string.Empty)));
                                        strFileName = strFileName.Trim();
                                        strFileName += System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileExtension, 0, 3).Replace("-", string.Empty)));
                                    }
                                    else
                                    {
                                        strFileName = System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileName, 0, 8).Replace("-", string.Empty)));
                                        strFileName = strFileName.Trim();
                                        strFileName += ".";
                                        strFileName += System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileExtension, 0, 3).Replace("-", string.Empty)));
                                    }
                                    if (objShrotFileEntry.FileName[0] == 0xe5)
                                    {
                                        bDeletedEntry = true;
                                    }

                                    uint uiSeqNo = 0;
                                    uint uiParentSeqNo = 0;
                                    // No continuation parent is passed and the flag is false here,
                                    // so the parent number is the folder's start offset divided by
                                    // SECTOR_SIZE.
                                    CalculateFolderInfo(ref uiSeqNo, ref uiParentSeqNo, ref strFileName, ref objShrotFileEntry, objDFNode.m_lRootDIROffset, objDFNode.m_lStartOffsetInBytes, ref objDFNode1,null);
                                    
                                    if (objDFNode1.m_bisDeleted)
                                    {
                                        bDeletedEntry = objDFNode1.m_bisDeleted;
                                    }
                                    objDFNode1.m_bisDeleted = bDeletedEntry;
                                    UpdateFolderEntry(ref objDFNode1.m_strName, ref objDFNode1.m_strSeqNo, ref objDFNode1.m_strParentSeqNo, bDeletedEntry);
                                    bDeletedEntry = false;
                                    // Enqueued behind the folders already waiting, so the tree is
                                    // listed one level at a time.
                                    m_objSubDirectories.Enqueue(objDFNode1);

                                }
                                else if (((objShrotFileEntry.FileAttributes & 0x01) == 0x01 ||
                                          (objShrotFileEntry.FileAttributes & 0x02) == 0x02 ||
                                          (objShrotFileEntry.FileAttributes & 0x04) == 0x04 ||
                                          (objShrotFileEntry.FileAttributes & 0x20) == 0x20) &&
                                         !((objShrotFileEntry.FileAttributes & 0x08) == 0x08 ||
                                           (objShrotFileEntry.FileAttributes & 0x10) == 0x10 ||
                                           objShrotFileEntry.FileAttributes == 0x0f))
                                {
                                    string strFileName = string.Empty;
                                    if (bLongEntryFiles == true)
                                    {
                                        if (!(string.IsNullOrEmpty(strLongFileName)))
                                        {
                                            strFileName = strLongFileName;
                                        }
                                        else
                                        {
                                            strFileName = System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileName, 0, 8).Replace("-", string.Empty)));
                                            strFileName = strFileName.Trim();
                                            strFileName += System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileExtension, 0, 3).Replace("-", string.Empty)));
                                        }
                                        strLongFileName = "";
                                        bLongEntryFiles = false;
                                    }
                                   
                                    else
                                    {
                                        strFileName = System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileName, 0, 8).Replace("-", string.Empty)));
                                        strFileName = strFileName.Trim();
                                        strFileName += ".";
                                        strFileName += System.Text.Encoding.ASCII.GetString(StringToByteArray(System.BitConverter.ToString(objShrotFileEntry.FileExtension, 0, 3).Replace("-", string.Empty)));
                                    }
                                    strFileName = strFileName.Trim();
                                   
                                    if (objShrotFileEntry.FileName[0] == 0xe5)
                                    {
                                        bDeletedEntry = true;
                                    }
                                    // The file is filed under the folder being listed, through
                                    // that folder's start offset.
                                    FileMetaData objFileMetaData = CalCulateFileInformation(ref objShrotFileEntry, objDFNode.m_lRootDIROffset, objDFNode.m_lStartOffsetInBytes,ref strFileName);

                                    if (objFileMetaData.m_bIsDeleted)
                                    {
                                        bDeletedEntry = objFileMetaData.m_bIsDeleted;
                                    }
                                    else
                                    {
                                        objFileMetaData.m_bIsDeleted = bDeletedEntry;
                                    }
                                    UpdateFileEntry(ref objFileMetaData);
                                    bDeletedEntry = false;
                                }
                                else if (objShrotFileEntry.FileAttributes == (byte)VHDCommonStructures.FILE_ATTRIBUTES.LONG_FILE_NAME)
                                {
                                    handle = GCHandle.Alloc(bytDataBuffer, GCHandleType.Pinned);
                                    buffer = handle.AddrOfPinnedObject();
                                    objLongFileEntry = new VHDCommonStructures.FATLongEntry();
                                    Marshal.Copy(bytDataBuffer, (int)iByteCounter, buffer, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                                    objLongFileEntry = (VHDCommonStructures.FATLongEntry)Marshal.PtrToStructure(buffer, typeof(VHDCommonStructures.FATLongEntry));
                                    handle.Free();
                                    bLongEntryFiles = true;
                                    string fullFileName = System.Text.Encoding.Unicode.GetString(StringToByteArray(System.BitConverter.ToString(objLongFileEntry.FileNameFirstPart).Replace("-", string.Empty) + System.BitConverter.ToString(objLongFileEntry.FileNameSecondPart).Replace("-", string.Empty) + System.BitConverter.ToString(objLongFileEntry.FileNameThirdPart).Replace("-", string.Empty))).Replace("\uFFFF", "").Replace("\0", "");
                                    // Pieces are prepended, as in GetAllFilesAndFolders, because
                                    // LFN entries come last piece first.
                                    strLongFileName = fullFileName + strLongFileName;

                                }

                            }
                            // After the last slot, only the FAT entry of the folder's first
                            // cluster is looked up here. Later links are followed by
                            // GetAllFilesAndFolders, which recurses on the cluster number it is
                            // given.
                            iByteCounter += VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                            // Read New Cluster If The root Directory already read
                            if ((iByteCounter >= (iLength) && objDFNode.m_uiClusterNo != 0))
                            {
                                // get the Cluster No
                                uinextClusterNumber = objDFNode.m_uiClusterNo;
                                // Values outside 2 to 0x0FFFFFF6 after masking, such as free, bad
                                // and end-of-chain, mean the folder has no continuation.
                                uiReturnValueForSectorsInFATTable = CalCulateNextClusterNumberFromFAT(ref uinextClusterNumber);
                                if ((uiReturnValueForSectorsInFATTable & 0x0FFFFFFF) >= 2 && (uiReturnValueForSectorsInFATTable & 0x0FFFFFFF) < 0x0FFFFFF7)
                                {
                                    // set the offset for new Cluster
                                    lOffset = getOffsetFromClusterNo(uiReturnValueForSectorsInFATTable, objDFNode.m_lRootDIROffset.ToString());
                                    m_bNextParentClusterNoSetterFlag = true;
                                    GetAllFilesAndFolders(lOffset, objDFNode.m_lRootDIROffset, ref  uiReturnValueForSectorsInFATTable, objDFNode.m_strName, objDFNode.m_strSeqNo);
                                    m_bNextParentClusterNoSetterFlag = false;
                                }

                            }
                                
                        }
                    }
                    else
                    {
                        HelperBaseClass.m_objLogFile.Error("FATFileManager -> traverse() -> Read error");
                    }
                }
                // The caller goes on with the next queued folder even when this one was already
                // read or failed to read.
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : traversesubdirectories " + ex.Message + ex.StackTrace);
            }
                  
            // Returns true after a read error or an exception as well, so the caller goes on to
            // the next queued folder.
            return true;
        }
        
        /// <summary>
        /// Turns a cluster number into an absolute byte offset, given the data area base (the
        /// offset of cluster 2) as a decimal string. For example, a base of 2088960, cluster 5, 8
        /// sectors per cluster and 512 bytes per sector give 2088960 + 3 × 4096 = 2101248.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private long getOffsetFromClusterNo(uint p_ClusterNo, string p_offsetForRootDirectoryEntry)
        {
            long lOffsetForData = 0;
            long byteOfAFATSector = System.BitConverter.ToUInt16(m_objFAt32BootSector.BytesPerSector, 0);
            long sectorPerCluster = System.Convert.ToUInt16(m_objFAt32BootSector.SectorsPerCluster);
           
            lOffsetForData = System.Convert.ToInt64(p_offsetForRootDirectoryEntry) + ((p_ClusterNo - 2) * sectorPerCluster * byteOfAFATSector);
            long offset = lOffsetForData;
           return offset;
        }
      

       
        /// <summary>
        /// Builds a file's metadata from its short entry: name, type, timestamps, size, start
        /// cluster and parent number. The deleted flag is set from the 0xE5 marker or from the
        /// parent folder. Exceptions are logged and the object is returned as filled so far.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private FileMetaData CalCulateFileInformation(ref VHDCommonStructures.FATShortEntry p_objShrotFileEntry, long p_offsetforRootDirectory, long f_lOffset,ref string p_fileName)
        {
            long uiSeqNo = 0;
            string strStartCluster = string.Empty;
            FileMetaData objFileMetaData = new FileMetaData();
            try
            {
                // FAT32 splits the start cluster into a high word (HighBit) and a low word
                // (Location). The high part is merged in only when it is non-zero.
                if (p_objShrotFileEntry.HighBit[0] != 0x00
                        || p_objShrotFileEntry.HighBit[1] != 0x00)
                {
                    strStartCluster = addHigherByteToStartCluster(p_objShrotFileEntry.HighBit, p_objShrotFileEntry.Location).ToString();
                }
                else
                {
                    strStartCluster = Convert.ToUInt32(p_objShrotFileEntry.Location).ToString();
                }
               
                if (string.IsNullOrEmpty(p_fileName))
                {
                    objFileMetaData.m_strType = " ";

                }
                else
                {
                    // The type is the text after the last dot. For example, "REPORT.PDF" gives
                    // "PDF". With no dot, LastIndexOf returns -1 and the whole name becomes the
                    // type.
                    int len = p_fileName.LastIndexOf(".");
                    objFileMetaData.m_strType = p_fileName.Substring(len + 1, p_fileName.Length - len - 1);
                }
                removeInvalidChar(ref p_fileName);
                
                if (p_objShrotFileEntry.FileName[0] == 0xe5)
                {
                    objFileMetaData.m_bIsDeleted = true;
                    
                }
                else
                {
                    objFileMetaData.m_bIsDeleted = false;
                }

                // This byte offset is overwritten further down with the plain start cluster
                // number, which is the value WriteFileData reads.
                objFileMetaData.m_lFileEntryOffsetOrClusterNo = p_offsetforRootDirectory + (((Convert.ToUInt32(strStartCluster) - 2) * m_objFAt32BootSector.SectorsPerCluster * System.BitConverter.ToUInt16(m_objFAt32BootSector.BytesPerSector, 0)));
                // uiSeqNo is never changed from 0, so every file's sequence number is "0".
                objFileMetaData.m_strSeqNo = System.Convert.ToString(uiSeqNo / SECTOR_SIZE);
                objFileMetaData.m_strParentSeqNo = System.Convert.ToString(f_lOffset / SECTOR_SIZE);
                objFileMetaData.m_strName = p_fileName;
                objFileMetaData.m_Accessed = GetDateTime(p_objShrotFileEntry.LastAccessDate, 0);
                objFileMetaData.m_Created = GetDateTime(p_objShrotFileEntry.CreateDate, p_objShrotFileEntry.CreateTime);
                objFileMetaData.m_Modified = GetDateTime(p_objShrotFileEntry.ModifyDate, p_objShrotFileEntry.ModifyTime);
                objFileMetaData.m_PARTITION_TYPE = VHDCommonStructures.PARTITION_TYPE.FAT32X_WITH_LBA;
                objFileMetaData.m_lAllocationSize = p_objShrotFileEntry.SizeOfFile;
                //allocation size
                if (p_objShrotFileEntry.SizeOfFile == 0)
                {
                    objFileMetaData.m_lRealSize = p_objShrotFileEntry.SizeOfFile;
                }
                else
                {
                    // Rounds the size to whole clusters. For example, 10000 bytes with 4096-byte
                    // clusters gives 2 × 4096 + 4096 = 12288.
                    objFileMetaData.m_lRealSize = ((p_objShrotFileEntry.SizeOfFile / m_iCLUSTERSIZE) * m_iCLUSTERSIZE) + m_iCLUSTERSIZE;
                }



                objFileMetaData.m_uiRootDIRSectorNo = (uint)p_offsetforRootDirectory;
                // WriteFileData reads this field as the first cluster of the file.
                objFileMetaData.m_lFileEntryOffsetOrClusterNo = System.Convert.ToInt64(strStartCluster);
                // The parent folder's node is looked up by its sequence number. If that folder is
                // marked deleted, the file is marked deleted too.
                TreeNode node = (TreeNode)m_objMapSeqToPath[objFileMetaData.m_strParentSeqNo];
                NodeData objNodeData = (NodeData)node.Tag;
                if (objNodeData.m_bisDeleted)
                {
                    objFileMetaData.m_bIsDeleted = true;
                }
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("FixedFAT32Manager : CalCulateFileInformation()" + ex.Message);
            }
            return objFileMetaData;
        }
        /// <summary>
        /// Resolves a folder entry's numbers. A start cluster of 0 gives both the sequence and
        /// parent number of the data area base. Otherwise the sequence number is the folder's first
        /// sector: base sector + (cluster − 2) × sectors per cluster. For example, if SECTOR_SIZE
        /// is 512, base 2088960 is sector 4080, so cluster 5 at 8 sectors per cluster gives 4104.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CalculateFolderInfo(ref uint p_lseqNo, ref uint p_parentSeqNo, ref string p_strFileName, ref VHDCommonStructures.FATShortEntry p_objShortFileEntry, long p_offsetforRootDirectory, long p_loffset, ref DirectoryEntry p_objDirectoryEntry, string p_oldParentSeqNo)
        {
            string strCluster = string.Empty;
           
            // Same high-word and low-word merge as in CalCulateFileInformation.
            if (p_objShortFileEntry.HighBit[0] != 0x00
                   || p_objShortFileEntry.HighBit[1] != 0x00)
            {
                strCluster = addHigherByteToStartCluster(p_objShortFileEntry.HighBit, p_objShortFileEntry.Location).ToString();
            }
            else
            {
                strCluster = Convert.ToUInt32(p_objShortFileEntry.Location).ToString();
            }
            if (strCluster.Equals("0"))
            {
                p_parentSeqNo = System.Convert.ToUInt32(p_offsetforRootDirectory / SECTOR_SIZE);
                p_lseqNo = System.Convert.ToUInt32(p_offsetforRootDirectory / SECTOR_SIZE);
            }
            else
            {
                // In a continuation cluster, p_loffset is the continuation's offset, so the parent
                // is taken from p_oldParentSeqNo instead to keep the folder under the original
                // directory.
                if (!m_bNextParentClusterNoSetterFlag)
                {
                    p_parentSeqNo = System.Convert.ToUInt32(p_loffset / SECTOR_SIZE);
                    p_lseqNo = System.Convert.ToUInt32(p_offsetforRootDirectory / SECTOR_SIZE) + (System.Convert.ToUInt32(strCluster) - 2) * m_objFAt32BootSector.SectorsPerCluster;
                }
                else
                {
                    p_parentSeqNo = System.Convert.ToUInt32(p_oldParentSeqNo);
                    p_lseqNo = System.Convert.ToUInt32(p_offsetforRootDirectory / SECTOR_SIZE) + (System.Convert.ToUInt32(strCluster) - 2) * m_objFAt32BootSector.SectorsPerCluster;
                }
            }
            if (strCluster.Equals("0"))
            {
                p_objDirectoryEntry.m_lStartOffsetInBytes = p_offsetforRootDirectory;
            }
            else
            {
                p_objDirectoryEntry.m_lStartOffsetInBytes = p_offsetforRootDirectory + (((Convert.ToInt64(strCluster) - 2) * m_objFAt32BootSector.SectorsPerCluster * System.BitConverter.ToUInt16(m_objFAt32BootSector.BytesPerSector, 0)));
            }
            // Callers apply their own 0xE5 check again afterwards, because the parent lookup below
            // can reset this flag to false.
            if (p_objShortFileEntry.FileName[0] == 0xe5)
            {
                p_objDirectoryEntry.m_bisDeleted = true;
            }

            
            p_objDirectoryEntry.m_strName = p_strFileName;
            p_objDirectoryEntry.m_lRootDIROffset = p_offsetforRootDirectory;
            p_objDirectoryEntry.m_strParentSeqNo = p_parentSeqNo.ToString();
            p_objDirectoryEntry.m_strSeqNo = p_lseqNo.ToString();
            p_objDirectoryEntry.m_uiClusterNo = Convert.ToUInt32(strCluster);
            p_objDirectoryEntry.m_uiRawSectorNo = p_lseqNo;

            // When the parent is already in m_objMapSeqToPath, its deleted state replaces the one
            // set above.
            if (m_objMapSeqToPath.Contains(p_objDirectoryEntry.m_strParentSeqNo))
            {
                TreeNode node = (TreeNode)m_objMapSeqToPath[p_objDirectoryEntry.m_strParentSeqNo];
                NodeData objNodeData = (NodeData)node.Tag;
                if (objNodeData.m_bisDeleted)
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
        [MethodImpl(MethodImplOptions.NoInlining)]
        private uint addHigherByteToStartCluster(byte[] p_HighByte, ushort p_StartCluster)
        {
            byte[] abytStartCluster = null;
            uint uiStartCluster = 0;
             
            try
            { 
                // Builds a little-endian uint from the low word followed by the two high bytes.
                // For example, Location 0x0005 with HighBit {0x01, 0x00} gives bytes 05 00 01 00,
                // which is 65541.
                byte[] Location = System.BitConverter.GetBytes(p_StartCluster);
                abytStartCluster = new byte[Location.Length + 2];
                for (int i = 0; i < Location.Length; i++)
                {
                    abytStartCluster[i] = Location[i];
                }
                abytStartCluster[Location.Length] = p_HighByte[0];
                // The second high byte is copied whenever it is non-zero. Otherwise that byte stays
                // 0.
                if (p_HighByte[1] != 0)
                {
                    abytStartCluster[Location.Length + 1] = p_HighByte[1];
                }
                else if (p_HighByte[0] != 0)
                {
                    abytStartCluster[Location.Length + 1] = 0;
                }
                
                uiStartCluster = System.BitConverter.ToUInt32(abytStartCluster, 0);
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedFAT32Manager : addHighByteTOStartCluster " + ex.Message);
            }
            return uiStartCluster;
        }
        /// <summary>
        /// Decodes the first entry of a directory cluster found by the sweep (its "." entry). It
        /// returns the data area base worked back from that entry's cluster and stores the cluster
        /// in p_ParentRootEntryClusterNumber. On an exception it returns 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public long GetRootDirectoriesOffset(ref byte[] f_bytDataBuffer, ref long f_lOffset, ref uint p_ParentRootEntryClusterNumber)
        {
           
            int iByteCounter = 0;
            string uiReturnValueForSectorsInFATTable = string.Empty;
            long lOffsetForData = 0;
            VHDCommonStructures.FATShortEntry objShrotFileEntry;
            GCHandle handle;
            IntPtr buffer;
        
            
            try
            {

                // Slot 0 is copied onto itself, so the buffer is unchanged before it is marshaled.
                handle = GCHandle.Alloc(f_bytDataBuffer, GCHandleType.Pinned);
                buffer = handle.AddrOfPinnedObject();
                objShrotFileEntry = new VHDCommonStructures.FATShortEntry();
                Marshal.Copy(f_bytDataBuffer, iByteCounter, buffer, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                objShrotFileEntry = (VHDCommonStructures.FATShortEntry)Marshal.PtrToStructure(buffer, typeof(VHDCommonStructures.FATShortEntry));

                handle.Free();
                
                if (objShrotFileEntry.HighBit[0] != 0x00 || objShrotFileEntry.HighBit[1] != 0x00)
                {
                    uiReturnValueForSectorsInFATTable = addHigherByteToStartCluster(objShrotFileEntry.HighBit, objShrotFileEntry.Location).ToString();
                }
                else
                {
                    uiReturnValueForSectorsInFATTable = Convert.ToUInt32(objShrotFileEntry.Location).ToString();
                }

                // Example: a "." entry at 2101248 with cluster 5 and 4096-byte clusters gives a
                // base of 2101248 − 3 × 4096 = 2088960.
                lOffsetForData = OffsetForRootDirectory(f_lOffset, uiReturnValueForSectorsInFATTable);
                    
                p_ParentRootEntryClusterNumber = System.Convert.ToUInt32(uiReturnValueForSectorsInFATTable);


            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("Exception In FixedFAT32Manager : GetRootDirectories" + ex.Message);
            }
            return lOffsetForData;
        }
        /// <summary>
        /// Inverse of getOffsetFromClusterNo: the "." entry's offset minus (cluster − 2) clusters
        /// gives the offset of cluster 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public long OffsetForRootDirectory(long p_offsetOfDotEntry, string p_clusterNoOfDotEntry)
        {
            ulong usBytePerSector = System.BitConverter.ToUInt16(m_objFAt32BootSector.BytesPerSector, 0);
            ulong iSectorPerBoundary = System.Convert.ToUInt16(m_objFAt32BootSector.SectorsPerCluster);
            
            long lRootDirectoryOffset=0;
            // The cluster number arrives as a decimal string. Exactly "0" returns 0 rather than a
            // computed base.
            if(p_clusterNoOfDotEntry.Equals("0"))
            {
                lRootDirectoryOffset=System.Convert.ToInt64(p_clusterNoOfDotEntry);
            }
            else
            {
                lRootDirectoryOffset= System.Convert.ToInt64(p_offsetOfDotEntry) - ((System.Convert.ToInt64(p_clusterNoOfDotEntry) - 2) * System.Convert.ToInt64(usBytePerSector * iSectorPerBoundary));
            }
            return lRootDirectoryOffset;
        }
        /// <summary>
        /// Reads SECTOR_SIZE bytes at the partition start and marshals the boot sector struct from
        /// them. Any non-negative read count, including 0, is accepted. A failure is only logged
        /// and leaves the previous struct in place.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void readBootSector()
        {
            int freadnoofSectors = 0;
            int uiBufferSize = SECTOR_SIZE;
            byte[] bytResultBuffer = null;
            GCHandle _handle;
            IntPtr _buffer;
            try
            {

                freadnoofSectors = ReadData(out bytResultBuffer, ref m_objPartitionMetaData.m_lOffsetInBytes, ref uiBufferSize);
                if (freadnoofSectors >= 0)
                {
                    m_objFAt32BootSector = new VHDCommonStructures.FAT32_BOOT_SECTOR();

                    _handle = GCHandle.Alloc(bytResultBuffer, GCHandleType.Pinned);
                    _buffer = _handle.AddrOfPinnedObject();
                    // The first 84 bytes are copied onto the same pinned buffer, which leaves it
                    // unchanged, and the struct is then marshaled from the buffer start.
                    Marshal.Copy(bytResultBuffer, 0, _buffer, 84);
                    m_objFAt32BootSector = (VHDCommonStructures.FAT32_BOOT_SECTOR)Marshal.PtrToStructure(_buffer, typeof(VHDCommonStructures.FAT32_BOOT_SECTOR));

                    _handle.Free();
                }

            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : readBootSector()->", ex);
            }
                    
        }
    }
}
