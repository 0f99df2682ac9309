#region Using Directives

using System;
using System.Data;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections;
using System.Text;
using System.Threading;
using static TORTEZA.PrinoVex.Recovery.HyperVEngine.VHDCommonStructures;
using log4net;

#endregion Using Directives

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// Scanner and file extractor for one FAT32 partition. It shares m_DataOffset, the block
    /// allocation table and the read helpers with DynamicVHD, and each call to getBlockIndex
    /// overwrites m_DataOffset, so a method must use that value before calling anything else that
    /// recomputes it.
    /// </summary>
    [Serializable]
    class DynamicFat32Manager : DynamicVHD
    {
        /// <summary>
        /// Bytes per cluster, BytesPerSector times SectorsPerCluster from the boot sector. It is
        /// zero until a ReadBootSector overload succeeds and then sets the size of each
        /// directory-table read. For example, 512 bytes per sector and 8 sectors per cluster give
        /// 4096.
        /// </summary>
        uint m_uiCLUSTER_SIZE = 0;
        Thread m_ScanThread;
       
        #region----------------Collection Related--------------
        /// <summary>
        /// System.Collections.Queue For Recursion of SubDirectors
        /// </summary>
        Queue m_objSubDirectories;
        /// <summary>
        /// Set while TraverseSubDirectories drains the queue.
        /// </summary>
        bool m_bTraversingSubDirectories;

        /// <summary>
        /// VHD offsets of every directory table already parsed. ReadDirectoryTable adds to it, and
        /// ReadSector and ReadRootDirectoryTable check it, so a table reached both by the tree walk
        /// and by the block scan is parsed only once. Nothing in this class clears it.
        /// </summary>
        ArrayList m_objAllDirectoryRead;
        #endregion

        /// <summary>
        /// Parsed boot sector. It is replaced each time a ReadBootSector overload runs, and the
        /// FAT, cluster and root-directory calculations all read its fields.
        /// </summary>
        FAT32_BOOT_SECTOR m_BootSector = new FAT32_BOOT_SECTOR();// Boot Sector Instance for Backup Purpose

        /// <summary>
        /// Hands the VHD reader and the partition metadata to DynamicVHD and creates the
        /// sub-directory queue and the visited-offset list. The boot sector is not read here, so a
        /// scan must run before Save can map clusters.
        /// </summary>
        public DynamicFat32Manager(ref PartitionMetaData p_objPartitionMetaData, ref DynamicVHD p_objDynamicVHD)
            : base(ref p_objDynamicVHD, ref p_objPartitionMetaData)
        {
            m_objSubDirectories = new Queue();
            m_objAllDirectoryRead = new ArrayList();
        }

         #region--------------Implementation Methods-----------------------
         
        /// <summary>
        /// This Function will Add Columns to the DataTable to Represnt it.
        /// </summary>
        /// <param name="p_objFileTable">Receives the DataTable to which columns are to be added.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddColumns(ref DataTable p_objFileTable)
        {
            // Column names match the FileMetaData field names. Columns.Add with only a name
            // creates a string column, so every value is stored as text.
            p_objFileTable.Columns.Add("m_strName");
            p_objFileTable.Columns.Add("m_strType");
            p_objFileTable.Columns.Add("m_lAllocationSize");
            p_objFileTable.Columns.Add("m_lRealSize");
            p_objFileTable.Columns.Add("m_Created");
            p_objFileTable.Columns.Add("m_Modified");
            p_objFileTable.Columns.Add("m_Accessed");
            p_objFileTable.Columns.Add("m_bIsDeleted");
            p_objFileTable.Columns.Add("m_FILEFLAG");
            p_objFileTable.Columns.Add("m_lRootDIRSectorNo");
            p_objFileTable.Columns.Add("m_lFileEntryOffsetOrClusterNo");
            p_objFileTable.Columns.Add("m_PARTITION_TYPE");
            p_objFileTable.Columns.Add("m_strSeqNo");
            p_objFileTable.Columns.Add("m_strParentSeqNo");
        }

        /// <summary>
        /// This Function Read the Boot Sector of FAT32 Partition.
        /// It Works For Both FAT32 and FAT32WithCHS.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadBootSector()
        {
            int iLenOfDataRead = 0;
            long lOffsetInVHD = -1;
            byte[] byteBufferToRead = null;
            int iNoOfByteToRead = SECTOR_SIZE;
            // Finds the partition's first sector. getBlockIndex splits the sector number into a
            // block and a sector within that block, the block allocation table gives the block's
            // VHD offset, and the sector index times SECTOR_SIZE is added to it.
            m_DataOffset = getBlockIndex(m_objPartitionMetaData.m_uiOffsetInSectors);
            lOffsetInVHD = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);
            lOffsetInVHD += (System.Convert.ToInt64(m_DataOffset.m_uiSectorInBlock) * System.Convert.ToInt64(SECTOR_SIZE));
            try
            {
                #region Reading Boot Sector
                iLenOfDataRead = ReadData(out byteBufferToRead, ref lOffsetInVHD, ref iNoOfByteToRead);
                if (iLenOfDataRead >= 0)
                {
                    // Marshaling of FAT32 Boot Sector.
                    m_BootSector = new FAT32_BOOT_SECTOR();
                    // Pins the sector buffer so PtrToStructure can lay FAT32_BOOT_SECTOR over its
                    // bytes. The copy that follows writes the first 84 bytes onto the same pinned
                    // memory, so the buffer keeps its contents. Free must follow, or the array
                    // stays pinned.
                    GCHandle ptr = GCHandle.Alloc(byteBufferToRead, GCHandleType.Pinned);
                    IntPtr dst = ptr.AddrOfPinnedObject();
                    Marshal.Copy(byteBufferToRead, 0, dst, 84);
                    m_BootSector = (FAT32_BOOT_SECTOR)Marshal.PtrToStructure(dst, typeof(FAT32_BOOT_SECTOR));
                    ptr.Free();
                    // BytesPerSector is a two-byte field read with BitConverter. For example, 512
                    // bytes per sector and a SectorsPerCluster of 8 give a 4096-byte cluster,
                    // which later sets the size of each directory-table read.
                    m_uiCLUSTER_SIZE = Convert.ToUInt16(BitConverter.ToUInt16(m_BootSector.BytesPerSector, 0)) * Convert.ToUInt32(m_BootSector.SectorsPerCluster);
                }
                #endregion
            }
            catch (Exception bootsectorex)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : readBootSector()->" + bootsectorex.Message);
                // A failure is logged and false is returned, and both QuickScan and AdvanceScan
                // then skip the whole scan.
                return false;

            }
            return true;
        }

        /// <summary>
        /// Polymorphic Version of ReadBootSector.
        /// </summary>
        /// <param name="f_lOffset">The offset to read from.</param>
        /// <returns>Boolean</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadBootSector(long f_lOffset)
        {
          
            // Parses the same way as the parameterless overload, but the caller gives the VHD byte
            // offset directly. QuickScan's deep mode passes the partition's m_lOffsetInBytes here
            // without translating it through the block allocation table.
            int iLenOfDataRead = 0;
            byte[] byteBufferToRead = null;
            int iNoOfByteToRead = SECTOR_SIZE;
            try
            {
                #region Reading Boot Sector
                iLenOfDataRead = ReadData(out byteBufferToRead, ref f_lOffset, ref iNoOfByteToRead);
                if (iLenOfDataRead >= 0)
                {
                    // Marshalling of FAT32 Boot Sector
                    m_BootSector = new FAT32_BOOT_SECTOR();
                    GCHandle ptr = GCHandle.Alloc(byteBufferToRead, GCHandleType.Pinned);
                    IntPtr dst = ptr.AddrOfPinnedObject();
                    Marshal.Copy(byteBufferToRead, 0, dst, 84);
                    m_BootSector = (FAT32_BOOT_SECTOR)Marshal.PtrToStructure(dst, typeof(FAT32_BOOT_SECTOR));
                    ptr.Free();
                    m_uiCLUSTER_SIZE = Convert.ToUInt16(BitConverter.ToUInt16(m_BootSector.BytesPerSector, 0)) * Convert.ToUInt32(m_BootSector.SectorsPerCluster);
                }
                #endregion
            }
            catch (Exception bootsectorex)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : readBootSector()->" + bootsectorex.Message);
                return false;

            }
            return true;
        }

        /// <summary>
        /// Reads the next cluster number from the file allocation table.
        /// </summary>
        /// <param name="p_uiStartClusterNo">The cluster whose successor is read.</param>
        /// <returns>uint</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private uint ReadNxtClusterSectorNoFromFileAllocationTable(ref uint p_uiStartClusterNo)
        {
            long lOffsetInVHD = -1; //To Store the Offset in the VHD File
            uint uiNxtClusterSectorNo = 0; //To Store the Cluster SectorNo
            uint uiBlockSize = 0;
            // Each FAT32 entry is four bytes wide, so the entry for cluster N lies 4*N bytes into
            // the table. For cluster 5 that is byte 20.
            long lAddressToRead = Convert.ToInt64(p_uiStartClusterNo) * 4; //To Store the Address to be read from the BlockAllocationTable.
            long lBlockOffsetInVHD = -1;
            long lEndOffsetOfBlockInVHD = -1;
            uint uiSectorNo = 0;
            int iBytesToRead = 0;
            int iBytesRead = 0;
            byte[] byteReadBuffer = null;

            #region Determining Block Sector No

            try //to  Determine the sector no from which we have to start our reading
            {
                // If the block size cannot be read, 0 is returned. ReadDirectoryTable's mask test
                // treats 0 as the end of the chain.
                GetBlockSizeInBytes(out uiBlockSize);
            }
            catch (Exception FATManagerEx)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicFat32Manager : GetNxtClusterOffsetFromFileAllocationTable() ->" + FATManagerEx.Message);
                HelperBaseClass.m_objLogFile.Error(FATManagerEx.StackTrace);
                return 0;
            }

            #endregion
            // Reading data ot of VHD
            try
            {
                //Start Position of file allocatio table in sec no from partition started
                uiSectorNo = m_objPartitionMetaData.m_uiOffsetInSectors + Convert.ToUInt32(m_BootSector.ReservedSectorCount);
                //Calculate block no and sec no in block of selected partititon in VHD
                m_DataOffset = getBlockIndex(uiSectorNo);
                //Read LBA of File allocation table
                lBlockOffsetInVHD = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);
                //File Allocation table vhd offset
                lOffsetInVHD = lBlockOffsetInVHD + ((Convert.ToInt64(m_DataOffset.m_uiSectorInBlock)) * SECTOR_SIZE);
                //end pointer at end of the block holding the file allocation table
                lEndOffsetOfBlockInVHD = lBlockOffsetInVHD + uiBlockSize;
                // The lookup runs only when a whole block fits in one buffer. For larger blocks
                // nothing is read, and 0 is returned.
                if (uiBlockSize <= Convert.ToUInt32(BUFFER_SIZE))
                {
                    #region Reading into the BlockAllocationTable
                    // Records whether the loop moved past the first buffer. In that case the block
                    // index and VHD offset have to be recomputed for the advanced sector.
                    bool byteReadAfterLoop = false;
                    // This steps the sector forward one buffer at a time until the remaining byte
                    // offset falls within a single buffer. For example, offset 70000 with a
                    // 65536-byte buffer advances by 128 sectors and leaves 4464. An offset equal
                    // to BUFFER_SIZE is the first entry of the next buffer.
                    for (iBytesToRead = BUFFER_SIZE; lAddressToRead >= BUFFER_SIZE; lAddressToRead -= BUFFER_SIZE)
                    {
                        byteReadAfterLoop = true;
                        uiSectorNo += (Convert.ToUInt32(BUFFER_SIZE / SECTOR_SIZE));
                    }
                    if (lAddressToRead < BUFFER_SIZE)
                    {
                        if (byteReadAfterLoop == true)
                        {
                            // The advanced sector may lie in another VHD block, so its offset is
                            // found again through the block allocation table instead of being
                            // added to the old offset.
                            m_DataOffset = getBlockIndex(uiSectorNo);
                            lBlockOffsetInVHD = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);
                            lOffsetInVHD = lBlockOffsetInVHD + ((Convert.ToInt64(m_DataOffset.m_uiSectorInBlock)) * SECTOR_SIZE);
                        }
                        // Reads one full BUFFER_SIZE from the FAT position and picks the four-byte
                        // entry at the leftover offset. With the example above, that is bytes 4464
                        // to 4467 of the buffer.
                        iBytesRead = ReadData(out byteReadBuffer, ref lOffsetInVHD, ref iBytesToRead);
                        if (iBytesRead > 0)
                        {
                            // The value keeps its upper four bits. ReadDirectoryTable masks it
                            // with 0x0FFFFFFF before judging it.
                            uiNxtClusterSectorNo = BitConverter.ToUInt32(byteReadBuffer, Convert.ToInt32(lAddressToRead));
                        }
                    }
                    #endregion


                }

            }
            catch (Exception ReadNxtSectorFromFileAllocationTableEx)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicFat32Manager : GetNxtClusterOffsetFromFileAllocationTable() ->" + ReadNxtSectorFromFileAllocationTableEx.Message);
                HelperBaseClass.m_objLogFile.Error(ReadNxtSectorFromFileAllocationTableEx.StackTrace);
                return 0;
            }
            return uiNxtClusterSectorNo;
        }

        /// <summary>
        /// This function Adds the High byte to the low word of the first cluster.
        /// If the High Byte is zero it means the starting cluster is out of Range.
        /// </summary>
        /// <param name="p_bytHighByte">Receives the High Byte.</param>
        /// <param name="p_usStartCluster">Receives the Low Word.</param>
        /// <returns>uint</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private uint AddHigherByteToStartCluster(byte[] p_bytHighByte, ushort p_usStartCluster)
        {
            // Builds a four-byte array from the low word's two bytes followed by the entry's two
            // high-word bytes, then reads it back as one cluster number. For a low word of 3 and
            // high bytes {0x01, 0x00}, the array is 03 00 01 00, which gives 0x00010003, or 65539.
            uint uiStartCluster = 0;

            #region Converting The Fields

            byte[] bytARCluster = BitConverter.GetBytes(p_usStartCluster);
            byte[] bytStartCluster = null;

            #endregion
            try
            {
                #region Determining the low_cluster
                bytStartCluster = new byte[bytARCluster.Length + 2];

                for (int iCounter = 0; iCounter < bytARCluster.Length; iCounter++)
                {
                    bytStartCluster[iCounter] = bytARCluster[iCounter];
                }

                // The first high byte always goes into the third position, even when it is zero.
                bytStartCluster[bytARCluster.Length] = p_bytHighByte[0];

                // The second high byte is copied whenever it is non-zero. A high word such as
                // {0x00, 0x01} gives a zero third byte and 0x01 as the fourth.
                if (p_bytHighByte[1] != 0)
                {
                    bytStartCluster[bytARCluster.Length + 1] = p_bytHighByte[1];
                }
                else if (p_bytHighByte[0] != 0)
                {
                    // The new array is already zero-filled, so this branch, and the case where
                    // both high bytes are zero, leave the fourth byte at 0.
                    bytStartCluster[bytARCluster.Length + 1] = 0;
                }
                uiStartCluster = BitConverter.ToUInt32(bytStartCluster, 0);
                #endregion
            }
            catch (Exception AddHigherByteToStartClusterEx)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : addHigherByteToStartCluster() -> " + AddHigherByteToStartClusterEx.Message);
                HelperBaseClass.m_objLogFile.Error(AddHigherByteToStartClusterEx.StackTrace);
            }
            // On an exception the error is logged and 0 is returned. Callers invoke this only when
            // at least one high byte is non-zero.
            return uiStartCluster;
        }

        /// <summary>
        /// Gets the RootDIRSectorNo.
        /// </summary>
        /// <param name="p_strRawSectorNo">Receives the RawSectorNo.</param>
        /// <param name="p_uiStartClusterNo">Receives the StartCluster.</param>
        /// <returns>RootDIRSectorNo as string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetRootDIRRawSectorNo(ref string p_strRawSectorNo, ref uint p_uiStartClusterNo)
        {
            uint uiRootDIRSectorNo = 0;//Receives the RawSectorNo

            uint uiRawSectorNo = Convert.ToUInt32(p_strRawSectorNo);
            uint uiBlockSize = 0;

            try
            {
                GetBlockSizeInBytes(out uiBlockSize);
                // Reverses the cluster-to-sector mapping. A table at cluster N sits (N - 2) *
                // SectorsPerCluster sectors past the start of cluster 2, so subtracting that
                // amount gives the base that other clusters are measured from. For sector 10000,
                // cluster 6 and 8 sectors per cluster, the base is 10000 - 32 = 9968.
                uiRootDIRSectorNo = uiRawSectorNo - ((p_uiStartClusterNo - 2) * m_BootSector.SectorsPerCluster);
                return uiRootDIRSectorNo.ToString();
            }
            catch (Exception GetRootDIRRawSectorNoEx)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicFat32Manager : GetRootDIRRawSectorNo() -> " + GetRootDIRRawSectorNoEx.Message);
                HelperBaseClass.m_objLogFile.Error(GetRootDIRRawSectorNoEx.StackTrace);
                // Conversion failures return "0" as text, so the caller then uses a base sector of
                // zero.
                return (0.ToString());
            }

        }

        /// <summary>
        /// This function Calculates the Raw SectorNo.
        /// </summary>
        /// <param name="p_strBlockNo">Block number holding the sector.</param>
        /// <param name="p_uiSectorInBlock">Sector index inside the block.</param>
        /// <returns>Raw SectorNo as string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetDIRRawSectorNo(ref string p_strBlockNo, ref uint p_uiSectorInBlock)
        {
            uint uiRawSectorNo = 0;
            uint uiBlockNo = 0;
            uint uiBlockSize = 0;
            
            try
            {
                uiBlockNo = Convert.ToUInt32(p_strBlockNo);
                GetBlockSizeInBytes(out uiBlockSize);
                // Turns a block number and a sector within the block into a sector number across
                // blocks. Block 3 with 2 MiB blocks (4096 sectors of 512 bytes) and sector 10
                // gives 3*4096 + 10 = 12298. The result serves as a folder's sequence number,
                // which links children to parents.
                uiRawSectorNo = uiBlockNo * (uiBlockSize / SECTOR_SIZE) + p_uiSectorInBlock;
                return uiRawSectorNo.ToString();
            }
            catch (Exception GetRootDIRRawSectorNoEx)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicFat32Manager : GetRootDIRRawSectorNo() -> " + GetRootDIRRawSectorNoEx.Message);
                HelperBaseClass.m_objLogFile.Error(GetRootDIRRawSectorNoEx.StackTrace);
                return (0.ToString());
            }

        }
        
        /// <summary>
        /// This Function calculates the address of the DIR cluster and reads the DIR table.
        /// </summary>
        /// <param name="p_strRootDirRawSectorNo">Root DIR SectorNo.</param>
        /// <param name="p_uiNxtClusterNo">Cluster No to read.</param>
        /// <param name="p_strSubDirName">Directory name for the recursive calls of the DIR.</param>
        /// <param name="p_strName">DIR Name for the directory whose record is being read.</param>
        /// <param name="p_strBlockNo">Receives a ref to the BlockNo</param>
        /// <param name="p_uiSectorInBlock">Receives a ref to the sector in block.</param>
        /// <param name="p_bisDeleted">Enlists if the record is deleted.</param>
        /// <returns>Boolean</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadClusterData(string p_strRootDirRawSectorNo, ref uint p_uiNxtClusterNo, ref string p_strSubDirName, ref string p_strName, ref string p_strBlockNo, ref uint p_uiSectorInBlock, ref bool p_bisDeleted)
        {
            byte[] bytDirReadBuffer = null;
            int iLenOfBytesRead = -1;
            int iBytesToRead = -1;
            long lOffsetInVHD = -1;
            long lOffsetOfNxtBlockInVHD = -1;
            long lCurrentReadOffsetInVHD = -1;
            uint uiNoOfBytesInBlock = 0;

            // The sector of cluster N is the cluster-2 base plus (N - 2) * SectorsPerCluster. With
            // base 9968, cluster 7 and 8 sectors per cluster, that is 9968 + 40 = 10008.
            uint uiRootDIRSectorNo = System.Convert.ToUInt32(p_strRootDirRawSectorNo) + (p_uiNxtClusterNo - 2) * m_BootSector.SectorsPerCluster;

            m_DataOffset = getBlockIndex(uiRootDIRSectorNo);
            lOffsetInVHD = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);
            lCurrentReadOffsetInVHD = lOffsetInVHD + ((Convert.ToInt64(m_DataOffset.m_uiSectorInBlock) * SECTOR_SIZE));
            GetBlockSizeInBytes(out uiNoOfBytesInBlock);
            lOffsetOfNxtBlockInVHD = lOffsetInVHD + uiNoOfBytesInBlock;
            // The cluster is read only if it ends within the current VHD block. A cluster that
            // crosses into the next block is logged and skipped, and true is still returned.
            if (lOffsetOfNxtBlockInVHD >= (lCurrentReadOffsetInVHD + m_uiCLUSTER_SIZE))
            {
                iBytesToRead = (int)(this.m_uiCLUSTER_SIZE);
                iLenOfBytesRead = ReadData(out bytDirReadBuffer, ref lCurrentReadOffsetInVHD, ref iBytesToRead);
                if (iLenOfBytesRead > 0)
                {
                    // Parses this cluster as the next part of the same directory, passing on the
                    // folder name and any long name still being gathered. The chain is therefore
                    // read one cluster per nesting level.
                    ReadDirectoryTable(ref bytDirReadBuffer, ref lCurrentReadOffsetInVHD, p_strRootDirRawSectorNo, ref p_strBlockNo, ref p_uiSectorInBlock, p_strSubDirName, p_strName, p_uiNxtClusterNo, p_bisDeleted);
                }
            }
            else
            {
                HelperBaseClass.m_objLogFile.Info("DynamicFat32Manager : ReadClusterData() -> outer bound limit reached");
            }
            return true;
        }

        /// <summary>
        /// This Function will read the Directory Table in the FAT32 Partition.
        /// </summary>
        /// <param name="p_bytDirectoryTable">The directory table read from the VHD.</param>
        /// <param name="p_lOffset">VHD offset of the directory table.</param>
        /// <param name="p_strRootDirRawSectorNo">Root DIR SectorNo.</param>
        /// <param name="p_strBlockNo">Block number holding the directory table.</param>
        /// <param name="p_uiSectorInBlock">Sector index inside the block.</param>
        /// <param name="p_strSubDirName">Current DIR name.</param>
        /// <param name="p_strName">Long name collected so far.</param>
        /// <param name="p_uiStartClustNo">Cluster No of the directory table.</param>
        /// <param name="p_bisDeleted">Controls the deleted flag of the entries.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadDirectoryTable(ref byte[] p_bytDirectoryTable, ref long p_lOffset, string p_strRootDirRawSectorNo, ref string p_strBlockNo, ref uint p_uiSectorInBlock, string p_strSubDirName, string p_strName, uint p_uiStartClustNo, bool p_bisDeleted)
        {

            // Starts as the caller's cluster-2 base and is replaced when a '.' entry or a volume
            // label is seen. Every child's sector number is derived from it.
            string strRootDirRawSectorNo = p_strRootDirRawSectorNo;
            string strSeqNo = null;
            int iDirEntryOffset = 0;
            int iTotalLen = p_bytDirectoryTable.Length;
            string strDirectoryName = null;
            /*****************************************************************************/
            #region FAT Directory Entry Variables
            FATShortEntry objFATDirectoryEntry;
            FATLongEntry objFATLongDirectoryEntry;
            #endregion
            /*****************************************************************************/
            #region FAT ShortEntryVariables
            uint uiStartCluser = 0;
            /*****************************************************************************/
            #endregion
            #region FAT Long Entry Variables
            string strLongFileName = null;
            #endregion
            /*****************************************************************************/
            #region File Meta Data Variables.
            // Variable to store the directory attributes.
            FileMetaData objFileMetaData;
            // Variable to store the extension of the file being read.
            int iFileExtensionIndex = 0;
            #endregion
            /*****************************************************************************/
            try
            {
                // Each stage polls IsScan so a cancelled scan unwinds. Returning false here stops
                // this table and the rest of its chain.
                UpdateTime();
                //to check if the process has been stopped
                if (!IsScan() )
                {
                    return false;
                }
                // Byte 11 of the first entry is its attribute byte. A zero there means the buffer
                // is not parsed as a directory table.
                if (p_bytDirectoryTable[11] == 0)
                {
                    return false;
                }
                // The table's VHD offset is marked visited before parsing begins, so recursion
                // through cluster chains or queued folders cannot parse it a second time.
                if (!(m_objAllDirectoryRead.Contains(p_lOffset)))
                {
                    m_objAllDirectoryRead.Add(p_lOffset);
                }
                else
                {
                    return false;
                }
                //Calculate Current Raw Sector no as we are currently reading directory entry
                strSeqNo = GetDIRRawSectorNo(ref p_strBlockNo, ref p_uiSectorInBlock);
                if (String.IsNullOrEmpty(p_strSubDirName))
                {
                    // Tables reached without a known folder name, as in the block scan, are named
                    // "Orphan" followed by that sector number.
                    strDirectoryName = "Orphan" + strSeqNo;
                }
                else
                {
                    strDirectoryName = p_strSubDirName;
                }
                //to iterate through all the entries in the directory table
                while (iDirEntryOffset < iTotalLen)
                {
                    if (!IsScan())
                    {
                        return false;
                    }
                    // Marshalling one directory entry of 32 bytes.
                    GCHandle ptr = GCHandle.Alloc(p_bytDirectoryTable, GCHandleType.Pinned); 
                    // dst points at the start of the array, and Marshal.Copy writes the entry
                    // found at iDirEntryOffset there. The first 32 bytes of the array therefore
                    // always hold the entry being parsed, and PtrToStructure reads it from that
                    // position.
                    IntPtr dst = ptr.AddrOfPinnedObject();
                    Marshal.Copy(p_bytDirectoryTable, iDirEntryOffset, dst, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                    objFATDirectoryEntry = (FATShortEntry)Marshal.PtrToStructure(dst, typeof(FATShortEntry));
                    ptr.Free();
                    // An entry whose attributes, cluster and size are all zero ends the table, and
                    // the loop stops. Deleted entries, whose first name byte is 0xE5, still carry
                    // these fields and are parsed like any other.
                    if (objFATDirectoryEntry.FileAttributes == 0 && objFATDirectoryEntry.Location==0 && objFATDirectoryEntry.HighBit[0] == 0 && objFATDirectoryEntry.HighBit[1] == 0 && objFATDirectoryEntry.SizeOfFile == 0)
                    {
                        break;
                    }
                    // To check if its a Folder.
                    if ((objFATDirectoryEntry.FileAttributes & 0x8) == 0x8 && (objFATDirectoryEntry.FileAttributes != 0xF))
                    {
                        // to Stpre the current directroy seqno to it can be used as the parent fo rthe recursively just started sudir.
                        strRootDirRawSectorNo = strSeqNo;
                        // A volume-label entry (attribute bit 0x8, not a long-name slot) registers
                        // this table as a folder that is its own parent. The line above also makes
                        // the table's sector the cluster base for its children, which matches the
                        // real base when the table is a root at cluster 2.
                        UpdateFolderEntry(ref strDirectoryName, ref strSeqNo, ref strSeqNo, ref p_bisDeleted);
                    }
                    // The '.' entry holds this directory's own start cluster, so the cluster-2
                    // base is recomputed from this table's sector and that cluster.
                    if (objFATDirectoryEntry.FileName[0] == 0x2E && objFATDirectoryEntry.FileName[1] != 0x2E)
                    {
                        uiStartCluser = 0;
                        // A non-zero high word needs AddHigherByteToStartCluster. Otherwise the
                        // 16-bit Location field is the whole cluster number.
                        if (objFATDirectoryEntry.HighBit[0] != 0 || objFATDirectoryEntry.HighBit[1] != 0)
                        {
                            uiStartCluser = AddHigherByteToStartCluster(objFATDirectoryEntry.HighBit, objFATDirectoryEntry.Location);
                        }
                        else
                        {
                            uiStartCluser = Convert.ToUInt32(objFATDirectoryEntry.Location);
                        }
                        strRootDirRawSectorNo = GetRootDIRRawSectorNo(ref strSeqNo, ref uiStartCluser);
                    }
                    else if (objFATDirectoryEntry.FileName[0] == 0x2E && objFATDirectoryEntry.FileName[1] == 0x2E)
                    {
                        // '..' entries point at the parent and are ignored, so the walk never
                        // climbs back up the tree.
                        ;
                    }
                    else if (objFATDirectoryEntry.FileAttributes == 0xF)
                    {
                        #region To Determine Long File Name
                        /*********************************************************************/
                        // Retreving the Long Directory FAT Entry From the Directory Table
                        // Linear FileName Encountered.
                        objFATLongDirectoryEntry = new FATLongEntry();
                        // The attribute value 0xF marks a long-name slot, so the same pinned copy
                        // is repeated using the long-entry layout.
                        ptr = GCHandle.Alloc(p_bytDirectoryTable, GCHandleType.Pinned);
                        dst = ptr.AddrOfPinnedObject();
                        Marshal.Copy(p_bytDirectoryTable, iDirEntryOffset, dst, VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE);
                        objFATLongDirectoryEntry = (FATLongEntry)Marshal.PtrToStructure(dst, typeof(FATLongEntry));
                        ptr.Free();
                        // Long-name slots hold UTF-16 text split across three fields. 0xFFFF
                        // padding and NULs are stripped. Slots come before their short entry in reverse
                        // order, so each new piece is prepended.
                        string strLognName = (Encoding.Unicode.GetString(StringToByteArray(
                          BitConverter.ToString(objFATLongDirectoryEntry.FileNameFirstPart).Replace("-", "")
                                                        + BitConverter.ToString(objFATLongDirectoryEntry.FileNameSecondPart).Replace("-", "")
                                                        + BitConverter.ToString(objFATLongDirectoryEntry.FileNameThirdPart).Replace("-", "")))).Replace("\uFFFF", "").Replace("\0", "");
                        // The gathered name lives in p_strName until the next folder or file entry
                        // uses it and clears it. Pieces left at the end of one cluster carry into
                        // the next through ReadClusterData.
                        p_strName = strLognName + p_strName;
                        #endregion
                    }
                    #region to parse the directory entry since it is pointing to a directory
                    else if ((objFATDirectoryEntry.FileAttributes & 0x10) == 0x10 && (objFATDirectoryEntry.FileAttributes != 0xF) && objFATDirectoryEntry.Location != 0)
                    {
                        #region Local Variable Declaration
                        // Variable to store if the directory entery has been deleted or exists.
                        bool bisCurrentRecordDeleted = false;
                        // Stores the directory information.
                        DirectoryEntry objDir = new DirectoryEntry();
                        #endregion
                        /*************************************************************************/
                        if (!p_bisDeleted)
                        {
                            // When p_bisDeleted is false, a first name byte of 0xE5 marks the
                            // entry as deleted. When it is true, as in the block scan, entries
                            // here are reported as not deleted.
                            if (objFATDirectoryEntry.FileName[0] == 0xE5)
                            {
                                bisCurrentRecordDeleted = true;
                            }
                            else
                            {
                                bisCurrentRecordDeleted = false;
                            }
                        }
                        else
                        {
                            bisCurrentRecordDeleted = false;
                        }
                        if (String.IsNullOrEmpty(p_strName))
                        {
                            // A short name is eight name bytes and three extension bytes,
                            // space-padded and decoded as ASCII. For folders, both branches join
                            // the trimmed name and the trimmed extension with no dot, so "DOCS"
                            // with a blank extension stays "DOCS".
                            if (objFATDirectoryEntry.FileExtension[0] != 0x20 || objFATDirectoryEntry.FileExtension[1] != 0x20 || objFATDirectoryEntry.FileExtension[2] != 0x20)
                            {
                                p_strName = (Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(objFATDirectoryEntry.FileName, 0, 8).Replace("-", "")))).Trim() +
                                    (Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(objFATDirectoryEntry.FileExtension, 0, 3).Replace("-", "")))).Trim();
                            }
                            else
                            {
                                p_strName = (Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(objFATDirectoryEntry.FileName, 0, 8).Replace("-", "")))).Trim();
                                p_strName += (Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(objFATDirectoryEntry.FileExtension, 0, 3).Replace("-", "")))).Trim();
                            }
                        }
                        #region Fill in the Required Data.
                        objDir.m_strName = p_strName.Trim();
                        uiStartCluser = 0;
                        if (objFATDirectoryEntry.HighBit[0] != 0 || objFATDirectoryEntry.HighBit[1] != 0)
                        {
                            uiStartCluser = AddHigherByteToStartCluster(objFATDirectoryEntry.HighBit, objFATDirectoryEntry.Location);
                        }
                        else
                        {
                            uiStartCluser = Convert.ToUInt32(objFATDirectoryEntry.Location);
                        }
                        // The folder's sequence number is the sector of its first cluster: the
                        // base plus (cluster - 2) * SectorsPerCluster. For example, base 9968,
                        // cluster 12 and 8 sectors per cluster give 10048, which is where
                        // TraverseSubDirectories later starts reading.
                        objDir.m_strSeqNo = (Convert.ToUInt32(strRootDirRawSectorNo) + (((uiStartCluser - 2)) * m_BootSector.SectorsPerCluster)).ToString();
                        objDir.m_strParentSeqNo = strSeqNo;
                        // The raw sector and the cluster number are what TraverseSubDirectories
                        // needs later to locate the folder and follow its chain.
                        objDir.m_uiRawSectorNo = Convert.ToUInt32(objDir.m_strSeqNo);
                        objDir.m_uiClusterNo = uiStartCluser;
                        // The deleted state travels with the queued entry and becomes p_bisDeleted
                        // for the folder's own table. The folder is registered now, but its
                        // contents are read only after this table and its chain are finished.
                        objDir.m_bisDeleted = bisCurrentRecordDeleted;
                        #endregion
                        //Reading Directory name
                        UpdateFolderEntry(ref objDir.m_strName, ref objDir.m_strSeqNo, ref strSeqNo, ref bisCurrentRecordDeleted);
                        // Storing the objDir Contents to be used later. For SubDIR Reading Later On.
                        m_objSubDirectories.Enqueue(objDir);
                        // Clearing the strLongFileName for to Read the Long file Name of For IIstEntryof the File.
                        p_strName = null;
                    }
                    #endregion
                    #region to read archieve, systemm, hidden OR all other extension
                    else if (((objFATDirectoryEntry.FileAttributes & 0x1) == 0x1 ||
                                                                (objFATDirectoryEntry.FileAttributes & 0x2) == 0x2 ||
                                                                    (objFATDirectoryEntry.FileAttributes & 0x4) == 0x4 ||
                                                                        (objFATDirectoryEntry.FileAttributes & 0x20) == 0x20) //Archieve, System , Hidden An Extension
                                                                    && !((objFATDirectoryEntry.FileAttributes & 0x8) == 0x8 || (objFATDirectoryEntry.FileAttributes & 0x10) == 0x10
                                                                        || (objFATDirectoryEntry.FileAttributes == 0xF) || (objFATDirectoryEntry.FileAttributes == 0x00)))
                    {
                        #region To Determine if the Record is Deleted

                        // Files are entries with the read-only, hidden, system or archive bit set
                        // and none of the label, directory or long-name markers. An entry whose
                        // attribute byte is 0 never reaches this branch.
                        bool bisCurrentRecordDeleted = false;
                       
                        if (!p_bisDeleted)
                        {
                            if (objFATDirectoryEntry.FileName[0] == 0xE5)
                            {
                                bisCurrentRecordDeleted = true;
                            }
                            else
                            {
                                bisCurrentRecordDeleted = false;
                            }
                        }
                        else
                        {
                            bisCurrentRecordDeleted = false;
                        }
                        #endregion
                        // Each file gets a new FileMetaData, which is handed to UpdateFileEntry
                        // below.
                        objFileMetaData = new FileMetaData();//Display the File Information of .
                        #region to Retrieve the Directory Name
                        if (String.IsNullOrEmpty(p_strName))
                        {
                            // Without a long name, the 8.3 name is joined with a dot even when the
                            // extension is blank. "README" with no extension therefore becomes
                            // "README.", and its type becomes empty.
                            p_strName = (Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(objFATDirectoryEntry.FileName, 0, 8).Replace("-", "")))).Trim();
                            p_strName = p_strName.Trim();
                            p_strName = p_strName + "." + (Encoding.ASCII.GetString(StringToByteArray(BitConverter.ToString(objFATDirectoryEntry.FileExtension, 0, 3).Replace("-", "")))).Trim();
                        }
                        #endregion
                        /*************************************************************************/
                        #region to Get the FileCluster Number
                        uiStartCluser = 0;
                        if (objFATDirectoryEntry.HighBit[0] != 0 || objFATDirectoryEntry.HighBit[1] != 0)
                        {
                            uiStartCluser = AddHigherByteToStartCluster(objFATDirectoryEntry.HighBit, objFATDirectoryEntry.Location);
                        }
                        else
                        {
                            uiStartCluser = Convert.ToUInt32(objFATDirectoryEntry.Location);
                        }
                        #endregion
                        /**************************************************************************/
                        #region to remove ivalid char form filename
                        removeInvalidChar(ref p_strName);
                        #endregion
                        /**************************************************************************/
                        #region to popylate the filemetadata
                        objFileMetaData.m_strName = p_strName;
                        // Every file is tagged FAT32_WITH_CHS, and the allocation size is set
                        // equal to the real size, the 32-bit size taken from the entry.
                        objFileMetaData.m_PARTITION_TYPE = PARTITION_TYPE.FAT32_WITH_CHS;
                        objFileMetaData.m_lAllocationSize = objFATDirectoryEntry.SizeOfFile;
                        objFileMetaData.m_lRealSize = objFATDirectoryEntry.SizeOfFile;
                        objFileMetaData.m_Created = GetDateTime(objFATDirectoryEntry.CreateDate, objFATDirectoryEntry.CreateTime);
                        objFileMetaData.m_Modified = GetDateTime(objFATDirectoryEntry.ModifyDate, objFATDirectoryEntry.ModifyTime);
                        // The entry keeps only a date for last access, so 0 is passed as the time.
                        objFileMetaData.m_Accessed = GetDateTime(objFATDirectoryEntry.LastAccessDate, 0);
                        // Save uses the start cluster together with m_uiRootDIRSectorNo to find
                        // the file's data. That field holds the cluster-2 base, not the folder's
                        // own sector.
                        objFileMetaData.m_lFileEntryOffsetOrClusterNo = uiStartCluser;
                        objFileMetaData.m_uiRootDIRSectorNo = Convert.ToUInt32(strRootDirRawSectorNo);
                        objFileMetaData.m_strParentSeqNo = strSeqNo;
                        objFileMetaData.m_bIsDeleted = bisCurrentRecordDeleted;
                        // The text after the last dot is the type. "report.final.doc" gives "doc",
                        // and a name without a dot gives an empty type.
                        iFileExtensionIndex = objFileMetaData.m_strName.LastIndexOf('.');
                        if (iFileExtensionIndex != -1)
                        {
                            objFileMetaData.m_strType = objFileMetaData.m_strName.Substring(iFileExtensionIndex + 1, (objFileMetaData.m_strName.Length - iFileExtensionIndex - 1));
                        }
                        else
                        {
                            objFileMetaData.m_strType = "";
                        }
                        #endregion
                        /**************************************************************************/
                        #region Reading  Directory Data
                        UpdateFileEntry(ref objFileMetaData);
                        #endregion
                        // Clearing the strLongFileName for to Read the Long file Name of Next Entry of the File.
                        p_strName = null;
                    }
                    #endregion
                    //next of  the directory entry
                    iDirEntryOffset += VHDCommonStructures.FAT32_SHORT_ENTRY_SIZE;
                    // Once the buffer is used up, a table with a known start cluster continues
                    // along its FAT chain. Tables from the block scan pass cluster 0 and stop
                    // after one buffer.
                    if ((iDirEntryOffset >= iTotalLen) && (p_uiStartClustNo != 0))
                    {
                        uint uiNxtStartClusterNo = ReadNxtClusterSectorNoFromFileAllocationTable(ref p_uiStartClustNo);// To Get the Next ClusterNo
                        // Free (0, also the result of a failed lookup), reserved, bad and
                        // end-of-chain values end the chain.
                        if ((uiNxtStartClusterNo & 0x0FFFFFFF) >= 2 && (uiNxtStartClusterNo & 0x0FFFFFFF) < 0x0FFFFFF7)
                        {
                            // A null base, as when a table from the block scan had no '.' entry or
                            // label, falls back to this table's own sector.
                            if (strRootDirRawSectorNo == null)
                            {
                                HelperBaseClass.m_objLogFile.Info("DynmicFat32Manager : ReadDirectoryTable() -> Root DIR Sector No Not Found.");
                                strRootDirRawSectorNo = strSeqNo;
                            }
                            // Each further cluster is parsed by a nested call, so a chain of n
                            // clusters nests about n levels deep.
                            ReadClusterData(strRootDirRawSectorNo, ref uiNxtStartClusterNo, ref p_strSubDirName, ref p_strName, ref p_strBlockNo, ref p_uiSectorInBlock, ref p_bisDeleted);
                        }
                    }
                }

                // Queued sub-directories are drained after every table. The queue is shared;
                // while it is being drained, a nested table leaves it to the drain under way.
                TraverseSubDirectories();
            }
            catch (Exception ReadDirectoryTableEx)
            {
                HelperBaseClass.m_objLogFile.Error("DynmicFat32Manager : ReadDirectoryTable() -> " + ReadDirectoryTableEx.Message);
                HelperBaseClass.m_objLogFile.Error(ReadDirectoryTableEx.StackTrace);
                return false;
            }
            return true;
        }
        /// <summary>
        /// To Iterate through the DIR of Sub Directories.
        /// </summary>
        /// <returns>Boolean</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TraverseSubDirectories()
        {
            long lOffset = -1; //To Read the Absolute VHD offset in BlockAllocation .
            DirectoryEntry objDir = null;
            // The queue is emptied one entry a pass of the loop, by the outermost call only, so
            // the depth does not grow with the number of queued folders.
            if (m_objSubDirectories.Count == 0 || m_bTraversingSubDirectories)
            {
                return true;
            }
            m_bTraversingSubDirectories = true;
            try
            {
                while (m_objSubDirectories.Count > 0)
                {
                    try
                    {
                        UpdateTime();
                        if (!IsScan())
                        {
                            return false;
                        }
                        // Entries come out in queue order. A cancelled scan, or a queued entry
                        // with cluster 0, returns false and leaves the remaining entries queued,
                        // and the finally block still resets the flag.
                        objDir = (DirectoryEntry)m_objSubDirectories.Dequeue();
                        if (objDir.m_uiClusterNo == 0)
                        {
                            return false;
                        }
                            // Locate the sector of the queued sub directory.
                            m_DataOffset = getBlockIndex(objDir.m_uiRawSectorNo);
                            //Read the next Raw sector from BAT.The Cluster No Read from FAT32 is the RawSecotrNo of Root DIR.
                            lOffset = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber) + (Convert.ToInt64(m_DataOffset.m_uiSectorInBlock) * SECTOR_SIZE);
                            // ReadSector receives the folder name, so it reads a single cluster
                            // and passes it to ReadDirectoryTable. That call may queue more
                            // folders, and this same loop then drains them.
                            ReadSector(lOffset, true, m_DataOffset.m_uiBlockNumber.ToString(), Convert.ToUInt32(m_DataOffset.m_uiSectorInBlock), objDir.m_strName, objDir.m_uiClusterNo, objDir.m_bisDeleted);
                    }
                    catch (Exception traverseSubDirectoriesEx)
                    {
                        // A failure on one folder is logged, and the loop moves on to the next
                        // queued entry.
                        HelperBaseClass.m_objLogFile.Error("DynamicFat32Manager : traverseSubDirectories() -> " + traverseSubDirectoriesEx.Message);
                        HelperBaseClass.m_objLogFile.Error(traverseSubDirectoriesEx.StackTrace);
                    }
                }
            }
            finally
            {
                m_bTraversingSubDirectories = false;
            }
            // ReadDirectoryTable ignores this result.
            return false;
        }

        /// <summary>
        /// This function will read all the Directory Table and MFT Entries from the given buffer.
        /// </summary>
        /// <param name="p_bytDataBuffer">Data Buffer Read From the VHD File.</param>
        /// <param name="p_lOffset">Offset of the buffer in VHD.</param>
        /// <param name="p_strBlockNo">Block number holding the buffer.</param>
        /// <returns>Boolean(True : False)</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetDirectoryTableEntry(ref byte[] p_bytDataBuffer, long p_lOffset, ref string p_strBlockNo)
        {
            uint uiBufferOffset = 0;
            int iLength = p_bytDataBuffer.Length;
            uint uiRECORDCOUNTER = 0;
            if (p_bytDataBuffer == null)
            {
                return false;
            }
            try
            {
                // For Iterating Through the entire buffer.
                while (uiBufferOffset < iLength)
                {
                    // Steps through the buffer one sector at a time. A sector whose first byte is
                    // '.' and whose next 32-byte entry starts with '..' is taken as the start of a
                    // directory table.
                    UpdateTime();
                    if (!IsScan())
                    {
                        break;
                    }
                    // Check for Directory Table Entry.
                    if (p_bytDataBuffer[uiBufferOffset] == 0x2E && p_bytDataBuffer[uiBufferOffset + 32] == 0x2E && p_bytDataBuffer[uiBufferOffset + 33] == 0x2E)
                    {
                        // If it is a directory.
                        byte[] bytRecord = null;
                        // Up to one cluster, starting at this sector, is copied as the table. Near
                        // the end of the buffer only the remaining bytes are taken.
                        if (uiBufferOffset + this.m_uiCLUSTER_SIZE <= iLength)
                        {
                            bytRecord = new byte[this.m_uiCLUSTER_SIZE];
                            Array.Copy(p_bytDataBuffer, uiBufferOffset, bytRecord, 0, m_uiCLUSTER_SIZE);
                        }
                        else
                        {
                            bytRecord = new byte[iLength - uiBufferOffset];
                            Array.Copy(p_bytDataBuffer, uiBufferOffset, bytRecord, 0, iLength - uiBufferOffset);
                        }
                        // The table's sector in its block: the buffer may start past the block
                        // start, whose data follows the block's bitmap sector.
                        uiRECORDCOUNTER = (uint)((p_lOffset - (Convert.ToInt64(m_objBlockAllocationTable[p_strBlockNo]) * SECTOR_SIZE + SECTOR_SIZE)) / SECTOR_SIZE);
                        // For example, if the block's table entry is sector 1000 and p_lOffset is
                        // 1000*512 + 512 + 4096, the sector within the block is 8. The table is
                        // parsed with no known base, name or cluster, and with p_bisDeleted true,
                        // so no entry is reported as deleted.
                        ReadDirectoryTable(ref bytRecord, ref p_lOffset, null, ref p_strBlockNo, ref uiRECORDCOUNTER, null, null, 0, true);

                    }
                    // Check for MFT Entry.
                    else if (p_bytDataBuffer[uiBufferOffset] == 0x46 && p_bytDataBuffer[uiBufferOffset + 1] == 0x49 && p_bytDataBuffer[uiBufferOffset + 2] == 0x4C && p_bytDataBuffer[uiBufferOffset + 3] == 0x45 && p_bytDataBuffer[uiBufferOffset + 4] == 0x30)
                    {
                        // If its a MFT SIGNATURE.
                        byte[] bytRecord = null;
                        // A sector starting with the five-byte record signature is read as a
                        // record of MFT_FILE_SIZE bytes. If the whole record fits in the buffer,
                        // it is copied and passed to ReadMFTFileEntry.
                        if (uiBufferOffset + MFT_FILE_SIZE <= iLength)
                        {
                            bytRecord = new byte[MFT_FILE_SIZE];
                            Array.Copy(p_bytDataBuffer, uiBufferOffset, bytRecord, 0, MFT_FILE_SIZE);
                            ReadMFTFileEntry(ref bytRecord, p_lOffset);
                        }
                        else if (uiBufferOffset + SECTOR_SIZE <= iLength)
                        {
                            // To read the Second Record of Huge Cluster Files.
                            bytRecord = new byte[MFT_FILE_SIZE];
                            Array.Copy(p_bytDataBuffer, uiBufferOffset, bytRecord, 0, SECTOR_SIZE);
                            // Calculating the fixup index Values.
                            string strBlockAddrTableOffset = (Convert.ToUInt32(p_strBlockNo) + 1).ToString();
                            // When only the record's first sector fits, its second sector is taken
                            // from the start of the data of the block keyed by the block number
                            // plus one.
                            if (m_objBlockAllocationTable.Contains(strBlockAddrTableOffset))//Block Address Table Key.
                            {
                                // Table entries are sector numbers, and a block's data begins one
                                // sector later, past its bitmap.
                                long lOffsetInVHD = (Convert.ToInt64(m_objBlockAllocationTable[strBlockAddrTableOffset]) * Convert.ToInt64(SECTOR_SIZE)) + Convert.ToInt64(SECTOR_SIZE);
                                byte[] bytBuffer = new byte[SECTOR_SIZE];
                                int iBytesToRead = SECTOR_SIZE;
                                int iBytesRead = ReadData(out bytBuffer, ref lOffsetInVHD, ref iBytesToRead);
                                if (iBytesRead > 0)
                                {
                                    Array.Copy(bytBuffer, 0, bytRecord, SECTOR_SIZE, SECTOR_SIZE);
                                    ReadMFTFileEntry(ref bytRecord, p_lOffset);
                                }
                            }
                        }
                        // After a record, the scan advances by the record size, with the sector
                        // added below.
                        uiBufferOffset += (uint)(MFT_FILE_SIZE - SECTOR_SIZE);
                        p_lOffset += MFT_FILE_SIZE - SECTOR_SIZE;
                    }
                    uiBufferOffset += SECTOR_SIZE;
                    p_lOffset += SECTOR_SIZE;
                }
            }
            catch (Exception GetMFTFileEntryEx)
            {
                // Any exception stops the scan of this buffer, and true is still returned.
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : GetMFTFileEntry() -> " + GetMFTFileEntryEx.Message);
            }
            return true;

        }


        /// <summary>
        /// This Function will read a Sectore of the Partition.
        /// </summary>
        /// <param name="p_lOffest">Reference of the Offset To read from.</param>
        /// <returns>Boolean(True : False)</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadSector(long p_lOffest, bool p_bStart, string p_strBlockNo, uint p_uiSectorInBlock, string p_strSubDirName, uint p_uiClusterNo, bool p_bisDeleted)
        {
            byte[] bytDataBuffer;
            byte[] bytSignatureArray = new byte[4];                // Variable to Store the 4 byte signatures to MFT Entries.
            int iLenOfDataRead = -1;                                //Stores the read length of data;
            int iNoOfByteToRead = BUFFER_SIZE;                      //Stores the number of byts to read at one time.
            uint uiBlockSize = 0;
            UpdateTime();
            //To check if the process has been stopped.
            if (!IsScan())
            {
                return false;
            }
            // A table offset that has already been parsed is skipped before anything is read.
            if (m_objAllDirectoryRead.Contains(p_lOffest))
            {
                return false;
            }
            try
            {
                GetBlockSizeInBytes(out uiBlockSize);
            }
            catch (Exception GetBlockSizeEx)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicFAT32Manager : ScanPartition -> " + GetBlockSizeEx.Message);
                uiBlockSize = 0;
            }
            // Blocks smaller than a buffer, and named sub-directories, are read in one call.
            // Otherwise the block is read one buffer at a time.
            if (uiBlockSize < Convert.ToUInt32(BUFFER_SIZE) || !String.IsNullOrEmpty(p_strSubDirName))
            {
                #region To read the Complete Block in One Full Go.
                iNoOfByteToRead = Convert.ToInt32(uiBlockSize);
                if (p_bStart)
                {
                    m_DataOffset = getBlockIndex(m_objPartitionMetaData.m_uiOffsetInSectors);
                    // At the partition's first block, reading starts at the partition's first
                    // sector, so the bitmap sector and the sectors before the partition are left
                    // out. For a 2 MiB block and a partition at sector 128 of the block, that is
                    // 2097152 - 512 - 65536 = 2031104 bytes.
                    iNoOfByteToRead = (Convert.ToInt32(uiBlockSize) - SECTOR_SIZE) - (Convert.ToInt32(m_DataOffset.m_uiSectorInBlock) * SECTOR_SIZE);
                }
                if (!String.IsNullOrEmpty(p_strSubDirName))
                {
                    // A named sub-directory reads only one cluster, which overrides the sizes set
                    // above.
                    iNoOfByteToRead = (int)this.m_uiCLUSTER_SIZE;
                }
                try
                {
                    iLenOfDataRead = ReadData(out bytDataBuffer, ref p_lOffest, ref iNoOfByteToRead);
                    if (iLenOfDataRead >= 0)
                    {
                        if (String.IsNullOrEmpty(p_strSubDirName))
                        {
                            // Without a folder name the buffer is searched for tables and records.
                            // With a name it is parsed as that folder's table.
                            GetDirectoryTableEntry(ref bytDataBuffer, p_lOffest, ref p_strBlockNo);
                        }
                        else
                        {
                            ReadDirectoryTable(ref bytDataBuffer, ref p_lOffest, null, ref p_strBlockNo, ref p_uiSectorInBlock, p_strSubDirName, null, p_uiClusterNo, p_bisDeleted);
                        }
                    }
                }
                catch (Exception readData)
                {
                    HelperBaseClass.m_objLogFile.Error("DynamicFAT32Manager : ReadSector()-> " + readData.Message);
                    return false;
                }
                #endregion
            }
            else
            {
                #region To read the Complete Block in Partial Read.
                long lByteCounter = 0;
                iNoOfByteToRead = BUFFER_SIZE;//READ INITIALLY ONE BUFFER
                if (p_bStart)
                {
                    // only for first partition start
                    m_DataOffset = getBlockIndex(m_objPartitionMetaData.m_uiOffsetInSectors);
                    iNoOfByteToRead = ((Convert.ToInt32(uiBlockSize) - SECTOR_SIZE) - (Convert.ToInt32(m_DataOffset.m_uiSectorInBlock) * SECTOR_SIZE));
                }
                // While another read of the current size still fits in the block, the data is read
                // a piece at a time, and the counter and offset move on by the bytes read. With a
                // 2 MiB block and a 64 KiB buffer, 32 reads cover the block.
                while ((lByteCounter + iNoOfByteToRead) <= uiBlockSize) // till start of next block
                {
                    try
                    {
                        iLenOfDataRead = ReadData(out bytDataBuffer, ref p_lOffest, ref iNoOfByteToRead);
                        if (iLenOfDataRead >= 0)
                        {
                            if (String.IsNullOrEmpty(p_strSubDirName))
                            {
                                GetDirectoryTableEntry(ref bytDataBuffer, p_lOffest, ref p_strBlockNo);
                            }
                            else
                            {
                                ReadDirectoryTable(ref bytDataBuffer, ref p_lOffest, null, ref p_strBlockNo, ref p_uiSectorInBlock, p_strSubDirName, null, p_uiClusterNo, p_bisDeleted);
                            }
                        }
                        lByteCounter += iLenOfDataRead;
                        p_lOffest += iLenOfDataRead;
                    }
                    catch (Exception readData)
                    {
                        HelperBaseClass.m_objLogFile.Error("DynamicFAT32Manager : ReadSector()-> " + readData.Message);
                        return false;
                    }
                }
                // The bytes left between the counter and the block size are read in one last call.
                if ((lByteCounter + BUFFER_SIZE) > uiBlockSize)//pending read
                {

                    try
                    {
                        // The remaining partial read runs from the bytes already counted to the
                        // block size.
                        iNoOfByteToRead = Convert.ToInt32(uiBlockSize - lByteCounter);
                        iLenOfDataRead = ReadData(out bytDataBuffer, ref p_lOffest, ref iNoOfByteToRead);
                        if (iLenOfDataRead >= 0)
                        {
                            if (String.IsNullOrEmpty(p_strSubDirName))
                            {
                                GetDirectoryTableEntry(ref bytDataBuffer, p_lOffest, ref p_strBlockNo);
                            }
                            else
                            {
                                ReadDirectoryTable(ref bytDataBuffer, ref p_lOffest, null, ref p_strBlockNo, ref p_uiSectorInBlock, p_strSubDirName, null, p_uiClusterNo, p_bisDeleted);
                            }
                        }
                        lByteCounter += iLenOfDataRead;
                    }
                    catch (Exception readData)
                    {
                        HelperBaseClass.m_objLogFile.Error("DynamicFAT32Manager : ReadSector()-> " + readData.Message);
                        return false;
                    }

                }
                #endregion
            }
            return true;
        }

        /// <summary>
        /// This function locates the root directory table of the FAT32 partition
        /// and passes it on to ReadDirectoryTable.
        /// </summary>
        /// <returns>Boolean</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadRootDirectoryTable()
        {
            //Variables to Store the Various Portion of RootDIRs
            int iNoOfBytesToRead = -1;
            int iLenOfDataRead = -1;
            uint uiNoOfSectInPartition = 0;
            uint uiSectorInBlock = 0;
            long lOffsetInVHD = -1;
            byte[] bytDirectoryTable = null;
            string strBlockNo = null;
            long lBlockAddrOfFAT = -1;
            long lBlockAddrOfRootDIRForBlockEnd = -1;
            // The root directory follows the reserved sectors and all copies of the FAT. With the
            // partition at sector 2048, 32 reserved sectors and two FATs of 1000 sectors each, it
            // starts at sector 2048 + 32 + 2000 = 4080.
            uiNoOfSectInPartition = m_objPartitionMetaData.m_uiOffsetInSectors + m_BootSector.ReservedSectorCount + (m_BootSector.SectorsPerFAT) * Convert.ToUInt32(m_BootSector.NumberOfFATS);
            m_DataOffset = getBlockIndex(uiNoOfSectInPartition);
            lBlockAddrOfFAT = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);
            lOffsetInVHD = lBlockAddrOfFAT + (Convert.ToInt64(m_DataOffset.m_uiSectorInBlock) * SECTOR_SIZE);
            strBlockNo = m_DataOffset.m_uiBlockNumber.ToString();
            // If the root's offset has already been parsed, nothing is read and false is returned.
            if (m_objAllDirectoryRead.Contains(lOffsetInVHD))
            {
                return false;
            }
            try
            {
                // The variable is reused to hold the block size in bytes, and the end of the block
                // bounds the root read.
                GetBlockSizeInBytes(out uiNoOfSectInPartition);
                lBlockAddrOfRootDIRForBlockEnd = lBlockAddrOfFAT + uiNoOfSectInPartition;
            }
            catch (Exception GetBlockSizeEx)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicFAT32Manager : ReadRootDirectoryTable -> " + GetBlockSizeEx.Message);
                uiNoOfSectInPartition = 0;
            }
            if (!(lOffsetInVHD > lBlockAddrOfRootDIRForBlockEnd))
            {
                // Read the root directory table
                if (lOffsetInVHD + m_uiCLUSTER_SIZE <= lBlockAddrOfRootDIRForBlockEnd)
                {
                    iNoOfBytesToRead = (int)m_uiCLUSTER_SIZE;
                    iLenOfDataRead = ReadData(out bytDirectoryTable, ref lOffsetInVHD, ref iNoOfBytesToRead);
                    if (iLenOfDataRead > 0)
                    {
                        uiSectorInBlock = m_DataOffset.m_uiSectorInBlock;
                        // The root is read as cluster 2, the usual FAT32 root, under the name ".",
                        // and not as deleted. Its own sector is then the cluster-2 base.
                        string strRootSeqNo = GetDIRRawSectorNo(ref strBlockNo, ref uiSectorInBlock);
                        // Passing cluster 2 as the start cluster lets ReadDirectoryTable follow
                        // the root's FAT chain past its first cluster.
                        ReadDirectoryTable(ref bytDirectoryTable, ref lOffsetInVHD, strRootSeqNo, ref strBlockNo, ref uiSectorInBlock, ".", null, 2, false);
                        // The volume-label entry gives the root its folder. A root without one
                        // gets it here, and what it holds is placed under it with the orphans.
                        if (!m_objDIRMapSeqToPath.Contains(strRootSeqNo))
                        {
                            string strRootName = ".";
                            bool bRootDeleted = false;
                            // The root is registered as its own parent, under the same sequence
                            // number the entries already parsed refer to.
                            UpdateFolderEntry(ref strRootName, ref strRootSeqNo, ref strRootSeqNo, ref bRootDeleted);
                        }
                    }
                }
                else
                {
                    HelperBaseClass.m_objLogFile.Error("DynamicFat32Manager : ReadRootDirectoryTable() -> Boundary Limit Cross.");
                }
                return true;
            }
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void QuickScan()
        {
            // The machine node is created first. The deep mode reads the boot sector at the raw
            // byte offset from the partition metadata and passes only the partition size as the
            // end. The other mode goes through the block allocation table and passes start plus
            // size.
            CreateMachineNode();
            #region Deep Scan
            if (m_strScanFileType.Equals("deep"))
            {
                if (ReadBootSector(m_objPartitionMetaData.m_lOffsetInBytes))
                {
                    if (GetAllPartitionSectorsFromBlockAllocationTable(ref m_objPartitionMetaData.m_uiOffsetInSectors, m_objPartitionMetaData.m_uiTotalSizeInSectors))
                    {
                        try
                        {
                            // Progress moves from 30 to 80 to 100 around the root walk and the
                            // orphan pass. The half-second sleep holds the thread after 100 is
                            // reported.
                            UpdateProgress(30);
                            ReadRootDirectoryTable();
                            CreateOrphanNode();
                            UpdateProgress(80);
                            GetAllOrphans();
                            UpdateProgress(100);
                            Thread.Sleep(500);
                        }
                        catch (Exception ReadRootDirEx)
                        {
                            HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ScanPartition -> " + ReadRootDirEx.Message);
                            return;
                        }
                    }
                }
            }
            #endregion
            else
            {
                // The quick mode locates the boot sector through the partition's sector offset and
                // the block allocation table.
                if (ReadBootSector())
                {
                    if (GetAllPartitionSectorsFromBlockAllocationTable(ref m_objPartitionMetaData.m_uiOffsetInSectors, m_objPartitionMetaData.m_uiOffsetInSectors + m_objPartitionMetaData.m_uiTotalSizeInSectors))
                    {
                        try
                        {
                            UpdateProgress(30);
                            ReadRootDirectoryTable();
                            CreateOrphanNode();
                            UpdateProgress(80);
                            GetAllOrphans();
                            UpdateProgress(100);
                            Thread.Sleep(500);
                        }
                        catch (Exception ReadRootDirEx)
                        {
                            HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ScanPartition -> " + ReadRootDirEx.Message);
                            return;
                        }
                    }
                }
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AdvanceScan()
        {
            bool bIsFirstBlock = true;
            long lOffset = -1;
            int iProgress = 0;
            int iBlocksDone = 0;
            CreateMachineNode();
            if (ReadBootSector())
            {
                // Here the end sector passed is the boot sector's TotalSectors, not start plus
                // size.
                if (GetAllPartitionSectorsFromBlockAllocationTable(ref m_objPartitionMetaData.m_uiOffsetInSectors, m_BootSector.TotalSectors))
                {
                    try
                    {
                        UpdateProgress(3);
                        #region Read Root DIR
                        ReadRootDirectoryTable();
                        #endregion
                        #region Read Block Wise
                        // Every block key is scanned after the root walk. Cancelling breaks out of
                        // this loop, but the orphan step below still runs.
                        foreach (String strKey in m_objBlockAllocationTable.Keys)
                        {
                            #region To check for Cancel and updaate Current Time.
                            UpdateTime();
                            if (!IsScan())
                            {
                                break;
                            }
                            #endregion
                            iBlocksDone++;
                            if (bIsFirstBlock)
                            {
                                //only for first partition start
                                m_DataOffset = getBlockIndex(m_objPartitionMetaData.m_uiOffsetInSectors);
                                // The first key enumerated is entered at the partition's first
                                // sector: its table entry times SECTOR_SIZE, plus the sector
                                // within the block times SECTOR_SIZE, plus one sector for the
                                // bitmap. Entry 1000 and sector 128 give 512000 + 65536 + 512 =
                                // 578048.
                                lOffset = Convert.ToInt64(m_objBlockAllocationTable[strKey]) * Convert.ToInt64(SECTOR_SIZE) + Convert.ToInt64((m_DataOffset.m_uiSectorInBlock) * Convert.ToInt64(SECTOR_SIZE)) + Convert.ToInt64(SECTOR_SIZE);
                                // p_bStart true makes ReadSector shorten its first read to the
                                // part of the block from the partition's start.
                                ReadSector(lOffset, true, strKey, Convert.ToUInt32(m_DataOffset.m_uiSectorInBlock), null, 0, false);
                                bIsFirstBlock = false;
                            }
                            else
                            {
                                // next all other blcoks
                                lOffset = Convert.ToInt64(m_objBlockAllocationTable[strKey]) * Convert.ToInt64(SECTOR_SIZE) + Convert.ToInt64(SECTOR_SIZE);
                                // Every other block is read from the start of its data, right
                                // after the bitmap sector.
                                ReadSector(lOffset, false, strKey, 0, null, 0, false);
                            }
                            #region To Update The Progress Bar.
                            // Progress is the share of blocks done, so 50 of 200 blocks gives 25.
                            // Values of 3 or less and 99 or more are not sent here, and 100 is
                            // sent at the end.
                            iProgress = (iBlocksDone * 100) / m_objBlockAllocationTable.Count;
                            if (iProgress > 3 && iProgress < 99)
                            {
                                UpdateProgress(iProgress);
                            }
                            #endregion
                        }
                        #endregion
                        CreateOrphanNode();
                        GetAllOrphans();
                        UpdateProgress(100);
                    }
                    catch (Exception ScanPartitionEx)
                    {
                        HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ScanPartition -> " + ScanPartitionEx.Message);
                        return;
                    }
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ScanPartition(bool p_bQuickScanSelectedFlag)
        {
            // true selects QuickScan and false selects AdvanceScan. True is returned either way.
            if (p_bQuickScanSelectedFlag)
            {
                QuickScan();
            }
            else
            {
                AdvanceScan();
            }
            return true;
        }

        /// <summary>
        /// Saves the file represented by the metadata into the target path.
        /// A file that fits in one cluster is read in one go, otherwise its cluster chain is followed.
        /// </summary>
        /// <returns>Boolean(True : False)</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Save(ref FileMetaData p_objFileMetaData, ref string p_strTargetFilePath)
        {
            int iBytesRead = 0;   //Stores the no of bytes read.
            byte[] byteReadBuffer = null;
            uint uiSectorNo = 0;
            long lBlockOffset = -1;
            long lOffset = -1;
            ExportFileManager objExportFileManager = null;
            uint uiCurrentClusterNo = Convert.ToUInt32(p_objFileMetaData.m_lFileEntryOffsetOrClusterNo);
            // The cluster size in bytes is BytesPerSector, read as a signed 16-bit value, times
            // SectorsPerCluster.
            int iClusterSizeInBytes = BitConverter.ToInt16(m_BootSector.BytesPerSector, 0) * m_BootSector.SectorsPerCluster;
            uint uiBlockSizeInSec = 0;
            long lSuccessFullWriteCounter = iClusterSizeInBytes;

            try
            {
                GetBlockSizeInBytes(out uiBlockSizeInSec);
                objExportFileManager = new ExportFileManager(ref p_strTargetFilePath, ref p_objFileMetaData.m_strName);
                // If the target file cannot be opened, false is returned, and the finally block
                // still closes the manager.
                if (!objExportFileManager.OpenFile())
                {
                    return false;
                }
                // A file no larger than one cluster is read directly from its start cluster, using
                // the same mapping as the scan: base plus (cluster - 2) * SectorsPerCluster.
                // Larger files go through WriteData.
                if (iClusterSizeInBytes >= p_objFileMetaData.m_lRealSize)
                {
                    iClusterSizeInBytes = Convert.ToInt32(p_objFileMetaData.m_lRealSize);
                    uiSectorNo = p_objFileMetaData.m_uiRootDIRSectorNo + (Convert.ToUInt32((uiCurrentClusterNo - 2)) * m_BootSector.SectorsPerCluster);
                    m_DataOffset = getBlockIndex(uiSectorNo);
                    lBlockOffset = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);
                    lOffset = lBlockOffset + (m_DataOffset.m_uiSectorInBlock * BitConverter.ToInt16(m_BootSector.BytesPerSector, 0));
                    // A cluster crossing the block end is read in two parts, the second from the
                    // next block's start.
                    int iFirstPart = Convert.ToInt32(Math.Min(iClusterSizeInBytes, lBlockOffset + uiBlockSizeInSec - lOffset));
                    // For example, a 3000-byte file whose start lies 1000 bytes before the end of
                    // its block is read as a first part of 1000 bytes and a second part of 2000.
                    iBytesRead = ReadData(out byteReadBuffer, ref lOffset, ref iFirstPart);
                    if (iBytesRead >= 0)
                    {
                        objExportFileManager.WriteData(ref byteReadBuffer);
                    }
                    if (iFirstPart < iClusterSizeInBytes)
                    {
                        lOffset = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber + 1);
                        int iSecondPart = iClusterSizeInBytes - iFirstPart;
                        iBytesRead = ReadData(out byteReadBuffer, ref lOffset, ref iSecondPart);
                        if (iBytesRead >= 0)
                        {
                            objExportFileManager.WriteData(ref byteReadBuffer);
                        }
                    }
                }
                else
                {
                    if (WriteData(ref p_objFileMetaData, ref objExportFileManager) == false)
                    {
                        return false;
                    }
                }
                objExportFileManager.CloseFile();
                return true;
            }
            catch (Exception RecoverFileEx)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicFa32Manager : Save()-> " + RecoverFileEx.Message + "\n" + RecoverFileEx.StackTrace);
                return false;
            }
            finally
            {
                if (objExportFileManager != null)
                {
                    objExportFileManager.CloseFile();
                }
            }
        }

        /// <summary>
        /// This function writes the data of the file by following its cluster chain.
        /// </summary>
        /// <param name="p_objFileMetaData">FileMetaData for the current file that has to be saved.</param>
        /// <param name="f_objExportFile">Reference to the expored file manager instance for the saving purpose.</param>
        /// <returns>Boolean</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WriteData(ref FileMetaData p_objFileMetaData, ref ExportFileManager f_objExportFile)
        {
            int iBytesToRead = 0; //Stores the bytes to be read.
            int iBytesRead = 0;   //Stores the no of bytes read.
            byte[] byteReadBuffer = null;
            uint uiBlockNo = 0;
            long lBlockAddress = -1;
            long lAddress = -1;
            uint uiSectorNo = 0;
            uint uiCurrentClusterNo = Convert.ToUInt32(p_objFileMetaData.m_lFileEntryOffsetOrClusterNo);
            uint uiBlockSize = 0;
            int iClusterSizeInBytes = BitConverter.ToInt16(m_BootSector.BytesPerSector, 0) * m_BootSector.SectorsPerCluster;
            // The counter starts one cluster ahead, so the loop stops as soon as the bytes counted
            // pass the real size. The last partial cluster is then read by the tail section below.
            long lSuccessFullWriteCounter = iClusterSizeInBytes;
            try
            {
                GetBlockSizeInBytes(out uiBlockSize);
                // The loop runs while the VHD manager allows saving. Each pass copies one cluster
                // and then looks up the next one in the FAT.
                while (m_objVHDMgr.IsSave())
                {
                    UpdateTime();
                    if (lSuccessFullWriteCounter > p_objFileMetaData.m_lRealSize)
                    {
                        break;
                    }
                    // A non-zero cluster is mapped to its sector and VHD offset. A cluster number
                    // of 0 instead continues the read right after the bytes read last.
                    if (uiCurrentClusterNo != 0)
                    {
                        uiSectorNo = p_objFileMetaData.m_uiRootDIRSectorNo + (Convert.ToUInt32((uiCurrentClusterNo - 2)) * m_BootSector.SectorsPerCluster);
                        m_DataOffset = getBlockIndex(uiSectorNo);
                        uiBlockNo = m_DataOffset.m_uiBlockNumber;
                        lBlockAddress = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);
                        lAddress = lBlockAddress + (m_DataOffset.m_uiSectorInBlock * (BitConverter.ToInt16(m_BootSector.BytesPerSector, 0)));

                    }
                    else
                    {
                        lAddress += iBytesRead;
                    }

                    // A cluster that ends within the current VHD block is read in one call, as
                    // long as its start is not past the end of the VHD file.
                    if (lBlockAddress + uiBlockSize >= (lAddress + iClusterSizeInBytes))
                    {
                        if (GetFileSize() >= lAddress)
                        {
                            iBytesRead = ReadData(out byteReadBuffer, ref lAddress, ref iClusterSizeInBytes);
                            lSuccessFullWriteCounter += iBytesRead;
                            if (iBytesRead > 0)
                            {
                                f_objExportFile.WriteData(ref byteReadBuffer);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        // Otherwise the part up to the block end is read first, then the rest from
                        // the start of the next numbered block. For a 4096-byte cluster with 1536
                        // bytes left in the block, that is 1536 bytes and then 2560.
                        iBytesToRead = (int)((lBlockAddress + uiBlockSize) - lAddress);
                        if (GetFileSize() >= lAddress)
                        {
                            if (iBytesToRead > 0)
                            {
                                iBytesRead = ReadData(out byteReadBuffer, ref lAddress, ref iBytesToRead);
                                lSuccessFullWriteCounter += iBytesRead;
                                if (iBytesRead >= 0)
                                {
                                    f_objExportFile.WriteData(ref byteReadBuffer);
                                }
                            }
                        }
                        else
                        {
                            break;
                        }
                        uiBlockNo++;
                        lBlockAddress = ReadOffsetFromBlockAllocationTable(uiBlockNo);
                        lAddress = lBlockAddress;
                        iBytesToRead = iClusterSizeInBytes - iBytesToRead;
                        if (GetFileSize() >= lAddress)
                        {
                            iBytesRead = ReadData(out byteReadBuffer, ref lAddress, ref iBytesToRead);
                            lSuccessFullWriteCounter += iBytesRead;
                            if (iBytesRead >= 0)
                            {
                                f_objExportFile.WriteData(ref byteReadBuffer);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (uiCurrentClusterNo != 0)
                    {
                        // The FAT gives the cluster used in the next pass.
                        uiCurrentClusterNo = ReadNxtClusterSectorNoFromFileAllocationTable(ref uiCurrentClusterNo);
                    }

                }

                if (lSuccessFullWriteCounter > p_objFileMetaData.m_lRealSize)
                {
                    // For a 10000-byte file with 4096-byte clusters, two full clusters are written
                    // and the counter reaches 12288. Stepping back one cluster leaves 8192, so the
                    // tail is 10000 - 8192 = 1808 bytes from the next cluster.
                    lSuccessFullWriteCounter -= iClusterSizeInBytes;
                    iBytesToRead = Convert.ToInt32(p_objFileMetaData.m_lRealSize - lSuccessFullWriteCounter);
                    int iTailBytes = iBytesToRead;
                    if (iBytesToRead > 0)
                    {
                        // The tail lies in the cluster the chain names next; without a chain it
                        // follows the bytes read last.
                        if (uiCurrentClusterNo != 0)
                        {
                            uiSectorNo = p_objFileMetaData.m_uiRootDIRSectorNo + (Convert.ToUInt32((uiCurrentClusterNo - 2)) * m_BootSector.SectorsPerCluster);
                            m_DataOffset = getBlockIndex(uiSectorNo);
                            uiBlockNo = m_DataOffset.m_uiBlockNumber;
                            lBlockAddress = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);
                            lAddress = lBlockAddress + (m_DataOffset.m_uiSectorInBlock * (BitConverter.ToInt16(m_BootSector.BytesPerSector, 0)));
                        }
                        else
                        {
                            lAddress += iBytesRead;
                        }
                        if (lBlockAddress + uiBlockSize >= (lAddress + iBytesToRead))
                        {
                            if (GetFileSize() >= lAddress)
                            {
                                iBytesRead = ReadData(out byteReadBuffer, ref lAddress, ref iBytesToRead);
                                lSuccessFullWriteCounter += iBytesRead;
                                if (iBytesRead >= 0)
                                {
                                    f_objExportFile.WriteData(ref byteReadBuffer);
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            iBytesToRead = (int)((lBlockAddress + uiBlockSize) - lAddress);
                            if (GetFileSize() >= lAddress)
                            {
                                iBytesRead = ReadData(out byteReadBuffer, ref lAddress, ref iBytesToRead);
                                lSuccessFullWriteCounter += iBytesRead;
                                if (iBytesRead >= 0)
                                {
                                    f_objExportFile.WriteData(ref byteReadBuffer);
                                }
                            }
                            else
                            {
                                return false;
                            }
                            uiBlockNo++;
                            lBlockAddress = ReadOffsetFromBlockAllocationTable(uiBlockNo);
                            // As in the loop, the tail's second part starts at the next block's
                            // start and holds the rest of the tail.
                            lAddress = lBlockAddress;
                            iBytesToRead = iTailBytes - iBytesToRead;
                            if (GetFileSize() >= lAddress)
                            {
                                iBytesRead = ReadData(out byteReadBuffer, ref lAddress, ref iBytesToRead);
                                lSuccessFullWriteCounter += iBytesRead;
                                if (iBytesRead > 0)
                                {
                                    f_objExportFile.WriteData(ref byteReadBuffer);
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception FAT32SaveFileEx)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicFat32Manager : WriteData()-> " + FAT32SaveFileEx.Message + "\n" + FAT32SaveFileEx.StackTrace);
                return false;
            }
            finally
            {
                // The export file is closed here on every path out of WriteData.
                f_objExportFile.CloseFile();
            }
        }
        #endregion
    }
}
