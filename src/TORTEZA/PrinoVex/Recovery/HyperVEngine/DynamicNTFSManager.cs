/*
 * Finds NTFS file records inside a partition stored in a dynamic VHD and copies recovered file
 * contents out to local files. A scan reads the partition's boot sector and maps partition sectors
 * to VHD blocks through the block allocation table. It then reads each mapped block in
 * buffer-sized pieces and hands every piece to a signature search, which passes each record it
 * finds on for parsing; the quick scan limits this to the blocks holding the $MFT, found by
 * decoding the data runs of its first record, while the full scan walks every block of the
 * partition. Saving rereads one record, walks its attributes to the $DATA attribute, and writes
 * either its resident bytes or each data run, block by block, to an export file. The boot sector
 * read during a scan is kept in a field that the data-run arithmetic of saving also uses, so a
 * scan has to run on the instance before Save, and m_DataOffset is scratch state that many methods
 * overwrite with each new block lookup.
 */
using System;
using System.Collections;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    [Serializable]
    class DynamicNTFSManager : DynamicVHD
    {
        /// <summary>
        /// Boot sector parsed by readBootSector; its sectors per cluster, bytes per sector, $MFT
        /// start cluster and total sector count drive all cluster-to-sector arithmetic here,
        /// including in the save path, which never reads the boot sector itself.
        /// </summary>
        VHDCommonStructures.NTFS_BOOT_SETCOR m_BootSector;

        /// <summary>
        /// Passes the VHD reader and partition metadata to the base; the reading, block-mapping,
        /// logging and progress members used throughout this class are not declared here and come
        /// from there.
        /// </summary>
        public DynamicNTFSManager(ref PartitionMetaData p_objPartitionMetaData, ref DynamicVHD p_objDynamicVHD)
            : base(ref p_objDynamicVHD, ref p_objPartitionMetaData)
        {
        }

        /// <summary>
        /// Reads the partition's first sector and maps its first 84 bytes onto m_BootSector.
        /// Returns true only when ReadData reported more than zero bytes, so a zero-byte read still
        /// overwrites the field but reports failure; any exception is logged and gives false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool readBootSector()
        {
            int l_iResult = 0;

            Int64 l_lOffset = -1;

            byte[] l_bBootSector = null;

            //Read First Sector,as It Is The Bootsector

            int l_iSize = SECTOR_SIZE;

            // Locates the partition's first sector: getBlockIndex splits the sector number into a
            // VHD block and a sector within it, the table gives that block's byte offset, and the
            // sector offset is added. For example, a partition starting 63 sectors into a block is
            // read at the block's offset plus 63 × SECTOR_SIZE.
            m_DataOffset = getBlockIndex(m_objPartitionMetaData.m_uiOffsetInSectors);

            l_lOffset = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);

            l_lOffset = l_lOffset + Convert.ToInt64(m_DataOffset.m_uiSectorInBlock) * Convert.ToInt64(SECTOR_SIZE);

            try                  
            {
                l_iResult = ReadData(out l_bBootSector, ref l_lOffset, ref l_iSize);

                if (l_iResult >= 0)
                {
                    // Only the first 84 bytes are copied; PtrToStructure then builds the struct
                    // from the start of the pinned buffer.
                    int l_iStructureLength = 84;

                    m_BootSector = new VHDCommonStructures.NTFS_BOOT_SETCOR();

                    // Pinning keeps the byte array at a fixed address while PtrToStructure reads
                    // from it; the handle is freed once the struct has been built.
                    System.Runtime.InteropServices.GCHandle l_objPin =
                    System.Runtime.InteropServices.GCHandle.Alloc(l_bBootSector, System.Runtime.InteropServices.GCHandleType.Pinned);

                    IntPtr l_ptrAddrOfPinnedObject = l_objPin.AddrOfPinnedObject();

                    System.Runtime.InteropServices.Marshal.Copy(l_bBootSector, 0, l_ptrAddrOfPinnedObject, l_iStructureLength);
                    
                    m_BootSector = (VHDCommonStructures.NTFS_BOOT_SETCOR)System.Runtime.InteropServices.Marshal.PtrToStructure(l_ptrAddrOfPinnedObject, typeof(VHDCommonStructures.NTFS_BOOT_SETCOR));

                    l_objPin.Free();
                }
            }
            catch (Exception l_Exception)
            {
                m_objLogFile.Error("DynamicNTFSManager : readBootSector()->" + l_Exception.Message);
                return false;
            }
            return l_iResult > 0;
        }

        /// <summary>
        /// Walks a buffer read from the partition looking for records that start with the bytes
        /// 'FILE' followed by 0x30, and hands each one, with its absolute byte offset, to
        /// ReadMFTFileEntry. Unmatched positions advance one sector and matched ones one record, so
        /// p_lOffset always tracks the buffer position l_iCounter. A cancelled scan ends the walk
        /// early; exceptions are logged and the result is still true.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetMFTFileEntry(ref byte[] p_bytDataBuffer, Int64 p_lOffset, ref string p_strBlockNo)
        {
            int l_iCounter = 0;

            int l_iLength = p_bytDataBuffer.Length;

            UpdateTime();

            if (p_bytDataBuffer == null)
            {
                return false;
            }
            try
            {
                //Loop UNTIL buffer is available to parsethe MFT Table
                while (l_iCounter < l_iLength)
                {
                    UpdateTime();
                    // IsScan is checked before every step, so a cancelled scan stops mid-buffer
                    // rather than after the whole block.
                    if (!IsScan())
                    {
                        break;
                    }
                    // Check If It Is MFT File Entry, OR Not.
                    if ((p_bytDataBuffer[l_iCounter] == 'F') && (p_bytDataBuffer[l_iCounter + 1] == 'I') && (p_bytDataBuffer[l_iCounter + 2] == 'L') && (p_bytDataBuffer[l_iCounter + 3] == 'E') && (p_bytDataBuffer[l_iCounter + 4] == 0x30))
                    {
                        byte[] bytMFTDataBuffer = null;

                        // A record lying wholly inside the buffer is copied out and parsed
                        // directly.
                        if (l_iCounter + MFT_FILE_SIZE <= l_iLength)
                        {
                            bytMFTDataBuffer = new byte[MFT_FILE_SIZE];

                            Array.Copy(p_bytDataBuffer, l_iCounter, bytMFTDataBuffer, 0, MFT_FILE_SIZE);

                            m_objLogFile.Error("DynamicNTFSManager : GetMFTFileEntry() -> COPING THE BYTEARRAY SUCCESSFULY");

                            m_objLogFile.Error("DynamicNTFSManager : GetMFTFileEntry() -> " + bytMFTDataBuffer.ToString());

                            m_objLogFile.Error("DynamicNTFSManager : GetMFTFileEntry() -> Reading From The Byte Array\n");

                            ReadMFTFileEntry(ref bytMFTDataBuffer, p_lOffset);
                        }

                        //Partial File Entry Found
                        else if (l_iCounter + SECTOR_SIZE <= l_iLength)
                        {
                            // A record cut off by the buffer end, with at least one sector
                            // present: its first sector comes from this buffer and its second from
                            // the first sector of the next VHD block, looked up by block number
                            // plus one as a string key. Bytes beyond two sectors stay zero, and if
                            // the next block is not in the table the record is skipped.
                            bytMFTDataBuffer = new byte[MFT_FILE_SIZE];

                            //Copy The Present MFT File Entry With Sector Size
                            Array.Copy(p_bytDataBuffer, l_iCounter, bytMFTDataBuffer, 0, SECTOR_SIZE);

                            //Get The NextBlock Number In BlockAllocationTable
                            string l_strNextBlockNo = (Convert.ToUInt32(p_strBlockNo) + 1).ToString();

                            // Table values are sector positions, so the next block's bytes start
                            // at value × SECTOR_SIZE plus one more sector, the same step used for
                            // every block read in this class.
                            if (m_objBlockAllocationTable.Contains(l_strNextBlockNo))
                            {
                                //Get OffsetInbytes To Next Block
                                Int64 l_iBytesToCurrentBlock = Convert.ToInt64(m_objBlockAllocationTable[l_strNextBlockNo]) * Convert.ToInt64(SECTOR_SIZE) + Convert.ToInt64(SECTOR_SIZE);

                                byte[] l_bytTempBuffer = new byte[SECTOR_SIZE];

                                //Read One Sector ,which is first sector of Block

                                int l_iSize = SECTOR_SIZE;

                                int l_iResult = ReadData(out l_bytTempBuffer, ref l_iBytesToCurrentBlock, ref l_iSize);

                                //Copy Sector Read To the MFTFile Entry Allocated

                                if (l_iResult > 0)
                                {
                                    // The next block's first sector fills the record's second
                                    // sector slot; nothing is parsed when that read returns no
                                    // bytes.
                                    Array.Copy(l_bytTempBuffer, 0, bytMFTDataBuffer, SECTOR_SIZE, SECTOR_SIZE);

                                    ReadMFTFileEntry(ref bytMFTDataBuffer, p_lOffset);
                                }
                            }
                        }

                        // A match always skips a whole record, even when the record was not
                        // parsed, so a truncated record at the buffer end is not rescanned sector
                        // by sector.
                        l_iCounter = l_iCounter + MFT_FILE_SIZE;

                        p_lOffset = p_lOffset + MFT_FILE_SIZE;
                    }
                    else
                    {
                        l_iCounter = l_iCounter + SECTOR_SIZE;
                        p_lOffset = p_lOffset + SECTOR_SIZE;
                    }
                }
            }

            catch (Exception l_Exception)
            {
                m_objLogFile.Error("DynamicNTFSManager : GetMFTFileEntry() -> " + l_Exception.Message);
            }

            return true;
        }

        /// <summary>
        /// Reads one VHD block starting at p_lOffest and scans it for file records. The block size
        /// decides the strategy: a block smaller than BUFFER_SIZE is read in one call, and a larger
        /// one in BUFFER_SIZE pieces followed by a shorter tail. When p_bStart is set the block
        /// holds the partition start and the read begins part-way in, so the length drops by one
        /// sector plus the sectors before the partition. Returns false only on a cancelled scan at
        /// entry or an exception from a read.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ReadSector(Int64 p_lOffest, bool p_bStart, string p_strBlockNo)
        {
            byte[] l_bytMFTBuffer;
            int l_iResult = -1;
            int l_iSize = BUFFER_SIZE;
            UInt32 l_uiBlockSizeofPartition = 0;

            if (!IsScan())
            {
                return false;
            }
            try
            {
                GetBlockSizeInBytes(out l_uiBlockSizeofPartition);
            }
            catch (Exception l_Exception)
            {
                // If the block size can't be fetched it is taken as zero, which falls into the
                // single-read branch with a zero-length read.
                m_objLogFile.Error("DynamicNTFSManager : ScanPartition -> " + l_Exception.Message);
                l_uiBlockSizeofPartition = 0;
            }

            if (l_uiBlockSizeofPartition < Convert.ToUInt32(BUFFER_SIZE))
            {
                //Make The Buffer As The Block Size
                l_iSize = Convert.ToInt32(l_uiBlockSizeofPartition);

                if (p_bStart)
                {
                    m_DataOffset = getBlockIndex(m_objPartitionMetaData.m_uiOffsetInSectors);

                    // Example: with a 2,097,152-byte block, 512-byte sectors and the partition 63
                    // sectors into it, the read is 2,097,152 − 512 − 32,256 = 2,064,384 bytes.
                    l_iSize = Convert.ToInt32(l_uiBlockSizeofPartition) - SECTOR_SIZE - Convert.ToInt32(m_DataOffset.m_uiSectorInBlock) * SECTOR_SIZE;
                }

                try
                {

                    // The buffer is scanned only when ReadData reports zero or more bytes, and the
                    // offset handed to GetMFTFileEntry is whatever ReadData leaves in p_lOffest.
                    l_iResult = ReadData(out l_bytMFTBuffer, ref p_lOffest, ref l_iSize);

                    if (l_iResult >= 0)
                    {

                        GetMFTFileEntry(ref l_bytMFTBuffer, p_lOffest, ref p_strBlockNo);
                    }

                }
                catch (Exception l_Exception)
                {
                    m_objLogFile.Error("DynamicNTFSManager : ReadSector()-> " + l_Exception.Message);
                    return false;
                }
            }
            else
            {
                // l_iSizeRead counts bytes taken from this block; the loop reads pieces while a
                // full piece still fits, and the tail read below takes the remainder. With a
                // 10-unit block and a 4-unit buffer, the loop reads 4 and 4, stops at 8 because 8
                // + 4 > 10, and the tail reads the last 2.
                Int64 l_iSizeRead = 0;
                l_iSize = BUFFER_SIZE;

                if (p_bStart)
                {
                    m_DataOffset = getBlockIndex(m_objPartitionMetaData.m_uiOffsetInSectors);

                    l_iSize = Convert.ToInt32(l_uiBlockSizeofPartition) - SECTOR_SIZE - Convert.ToInt32(m_DataOffset.m_uiSectorInBlock) * SECTOR_SIZE;
                }
                //Read Till l_iSizeRead To The Block Size Of the Present Block Number
                while (l_iSizeRead + l_iSize <= l_uiBlockSizeofPartition)
                {
                    try
                    {


                        l_iResult = ReadData(out l_bytMFTBuffer, ref p_lOffest, ref l_iSize);

                        if (l_iResult >= 0)
                        {

                            GetMFTFileEntry(ref l_bytMFTBuffer, p_lOffest, ref p_strBlockNo);

                        }

                        // The count and offset move on by the bytes actually returned; a zero or
                        // negative result ends the loop so a failed read doesn't repeat at the
                        // same offset.
                        l_iSizeRead = l_iSizeRead + l_iResult;

                        p_lOffest = p_lOffest + l_iResult;

                        if (l_iResult <= 0)
                        {
                            break;
                        }

                    }
                    catch (Exception l_Exception)
                    {
                        m_objLogFile.Error("DynamicNTFSManager : ReadSector()-> " + l_Exception.Message);
                        return false;
                    }
                }

                //Get The Size To Read
                if (((l_iSizeRead + BUFFER_SIZE) > l_uiBlockSizeofPartition))
                {
                    try
                    {
                        // The tail covers whatever the loop left short of the block size; when the
                        // loop ended early on a failed read, this asks again from that offset for
                        // the whole remaining length.
                        l_iSize = Convert.ToInt32(l_uiBlockSizeofPartition - l_iSizeRead);

                        l_iResult = ReadData(out l_bytMFTBuffer, ref p_lOffest, ref l_iSize);

                        if (l_iResult >= 0)
                        {

                            GetMFTFileEntry(ref l_bytMFTBuffer, p_lOffest, ref p_strBlockNo);

                        }

                        l_iSizeRead = l_iSizeRead + l_iResult;

                    }
                    catch (Exception l_Exception)
                    {

                        m_objLogFile.Error("DynamicNTFSManager : ReadSector()-> " + l_Exception.Message);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Method to Scan DynamicNTFSPartition under Virtual PC partition
        /// </summary>
        /// <returns>bool</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ScanPartition(bool p_bQuickScanSelectedFlag)
        {
            try
            {
                // Both scans log their own failures; anything escaping them is logged here, and
                // the result is true in every case, so a caller can't tell from it whether the
                // scan succeeded.
                if (p_bQuickScanSelectedFlag == true)
                {
                    QuickScan();
                }
                else
                {
                    AdvanceScan();
                }
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("InSide DynamicNTFSManager : ScanPartiton()" + ex.Message + ex.StackTrace );
            }
            return true;
        }


        /// <summary>
        /// Scans only the VHD blocks that hold the $MFT. It finds the $MFT's first record from the
        /// boot sector, decodes that record's data runs, and for each run loads the block table for
        /// the run's sector range and reads each newly listed block through ReadSector. Blocks
        /// shared by runs are read once thanks to l_objBlocksRead. Orphan collection and the final
        /// progress update run afterwards unless an exception ends the block loop first.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void QuickScan()
        {
            Int64 l_iOffsetInBytes = -1;
            int l_iCount = 0;
            int l_iPercent = 0;

            UInt32 l_uiOffsetInSectors = 0;
            Int64 l_uiTotSizeOfMFT = 0;
            UInt32 l_uiSizeToRead = 0;

            //Function To Create All Machine MetaData
            CreateMachineNode();

            //Read The BootSector To Get The File Offset
            if (readBootSector())
            {
                // Absolute sector of the $MFT: start cluster × sectors per cluster + partition
                // start. For example, cluster 786,432 with 8 sectors per cluster in a partition
                // starting at sector 2,048 gives sector 6,293,504.
                l_uiOffsetInSectors = (uint)m_BootSector.MFTStartCluster * m_BootSector.SectorsperCluster + m_objPartitionMetaData.m_uiOffsetInSectors;

                m_DataOffset = getBlockIndex(l_uiOffsetInSectors);

                l_iOffsetInBytes = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);

                // Here the sector-in-block offset is scaled by the boot sector's bytes per sector,
                // not by SECTOR_SIZE.
                l_iOffsetInBytes = l_iOffsetInBytes + Convert.ToInt64(m_DataOffset.m_uiSectorInBlock * (BitConverter.ToInt16(m_BootSector.BytesperSector, 0)));

                //Get Size Of MFT By Parsing The DataRuns
                ArrayList l_objMFTRuns = new ArrayList();
                this.GetSizeOfMFTThroughDataRuns(l_iOffsetInBytes, ref l_uiTotSizeOfMFT, l_objMFTRuns);

                //Datarun May Consist Of Fragmented Clusters - Block Sizes
                l_uiSizeToRead = (uint)((uint)l_uiTotSizeOfMFT * Convert.ToInt16(m_BootSector.SectorsperCluster));

                // The blocks of each run of a fragmented $MFT are read in turn, each block once.
                Hashtable l_objBlocksRead = new Hashtable();
                // At least one pass always happens: when no runs were decoded, the pass uses the
                // $MFT start sector and l_uiSizeToRead, the summed run clusters × sectors per
                // cluster. Otherwise each pass takes its run's start sector and its size in
                // sectors, e.g. a 262,144-byte run with 512-byte sectors spans 512 sectors.
                for (int l_iRun = 0; l_iRun == 0 || l_iRun < l_objMFTRuns.Count; l_iRun++)
                {
                    if (l_iRun < l_objMFTRuns.Count)
                    {
                        l_uiOffsetInSectors = ((DataRun)l_objMFTRuns[l_iRun]).m_uiOffsetInSectors;
                        l_uiSizeToRead = (uint)(((DataRun)l_objMFTRuns[l_iRun]).m_lSizeinBytes / SECTOR_SIZE);
                    }
                    // The table is rebuilt for the given sector range; the start sector is passed
                    // by ref, so the call may change it before the next run replaces it.
                    if (GetAllPartitionSectorsFromBlockAllocationTable(ref l_uiOffsetInSectors, l_uiSizeToRead))
                    {
                        try
                        {
                            UpdateProgress(3);

                            // The table holds block numbers as string keys, each mapped to a
                            // sector position in the image.
                            foreach (string l_strBlockNo in m_objBlockAllocationTable.Keys)
                            {
                                if (!IsScan())
                                {
                                    break;
                                }

                                // Keys already seen in an earlier run are skipped, so a block
                                // holding parts of two runs is scanned once.
                                if (l_objBlocksRead.Contains(l_strBlockNo))
                                {
                                    continue;
                                }
                                l_objBlocksRead.Add(l_strBlockNo, null);

                                l_iCount = l_iCount + 1;

                                // Key "0" is read as the start block: its offset adds the
                                // partition's sector within its block, and ReadSector shortens the
                                // read to match.
                                if (l_strBlockNo.Equals("0"))
                                {

                                    m_DataOffset = getBlockIndex(m_objPartitionMetaData.m_uiOffsetInSectors);

                                    l_iOffsetInBytes = Convert.ToInt64(m_objBlockAllocationTable[l_strBlockNo]) * Convert.ToInt64(SECTOR_SIZE) + Convert.ToInt64(m_DataOffset.m_uiSectorInBlock) * Convert.ToInt64(SECTOR_SIZE) + Convert.ToInt64(SECTOR_SIZE);

                                    this.ReadSector(l_iOffsetInBytes, true, l_strBlockNo);
                                }

                                else
                                {

                                    l_iOffsetInBytes = Convert.ToInt64(m_objBlockAllocationTable[l_strBlockNo]) * Convert.ToInt64(SECTOR_SIZE) + Convert.ToInt64(SECTOR_SIZE);

                                    this.ReadSector(l_iOffsetInBytes, false, l_strBlockNo);
                                }

                                // Progress is blocks read so far over the current table's size,
                                // e.g. 50 of 200 gives 25. l_iCount keeps counting across runs
                                // while the divisor is the current run's table, and only values
                                // strictly between 3 and 99 are reported, leaving 3 and 100 to the
                                // fixed calls.
                                l_iPercent = ((l_iCount * 100) / m_objBlockAllocationTable.Count);

                                if (((l_iPercent > 3) && (l_iPercent < 99)))
                                {
                                    UpdateProgress((l_iPercent));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ScanPartition -> " + ex.Message);
                            return;
                        }
                    }
                }
            }

            // These also run when the boot sector can't be read, so such a scan still completes,
            // with no records found.
            CreateOrphanNode();
            GetAllOrphans();
            UpdateProgress(100);
        }


        /// <summary>
        /// Reads the $MFT's own file record at p_lOffset and walks its attributes to the first
        /// $DATA attribute (type 0x80). From that attribute's data runs it sums the run lengths in
        /// clusters into p_TotSizeOfMFT and appends one DataRun per run, holding its byte size and
        /// absolute start sector, to p_objMFTRuns. A resident $DATA instead sets the total to the
        /// attribute's byte length. Returns false only when an exception escapes the walk.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetSizeOfMFTThroughDataRuns(Int64 p_lOffset, ref Int64 p_TotSizeOfMFT, ArrayList p_objMFTRuns)
        {
            Int64 l_lRunCluster = 0;
            ArrayList l_objDataRuns = new ArrayList();

            byte[] l_buffer = null;
            int l_iLength = MFT_FILE_SIZE;
            int l_iResult = 0;

            //Read The Sector For MFT File Entry
            l_iResult = ReadData(out l_buffer, ref p_lOffset, ref l_iLength);

            try
            {
                ushort l_usAttributeCount = 0;

                bool l_bResidentAttribute = false;

                UInt32 l_ulAttributeOffset = 0;

                VHDCommonStructures.NTFS_MFT_FILE l_AMFTFileEntry = new VHDCommonStructures.NTFS_MFT_FILE();

                System.Runtime.InteropServices.GCHandle l_objPin = System.Runtime.InteropServices.GCHandle.Alloc(l_buffer, System.Runtime.InteropServices.GCHandleType.Pinned);

                IntPtr l_ptrAddrOfPinnedObject = l_objPin.AddrOfPinnedObject();

                // The header is built from the first 84 bytes; its usAttribOffset gives where the
                // attribute list starts within the record.
                System.Runtime.InteropServices.Marshal.Copy(l_buffer, 0, l_ptrAddrOfPinnedObject, 84);

                l_AMFTFileEntry = (VHDCommonStructures.NTFS_MFT_FILE)System.Runtime.InteropServices.Marshal.PtrToStructure(l_ptrAddrOfPinnedObject, typeof(VHDCommonStructures.NTFS_MFT_FILE));

                l_objPin.Free();

                l_bResidentAttribute = !Convert.ToBoolean(l_AMFTFileEntry.usFlags & 0x01);

                l_ulAttributeOffset = l_AMFTFileEntry.usAttribOffset;

                // Each step needs a full 0x40-byte window so the attribute header stays within the
                // record.
                while (l_ulAttributeOffset + 0x40 <= MFT_FILE_SIZE)
                {
                    VHDCommonStructures.NTFS_ATTRIBUTE l_objAttrib = new VHDCommonStructures.NTFS_ATTRIBUTE();

                    VHDCommonStructures.RESIDENT l_objResident = new VHDCommonStructures.RESIDENT();

                    VHDCommonStructures.NONRESIDENT l_objNonResident = new VHDCommonStructures.NONRESIDENT();

                    l_objPin = System.Runtime.InteropServices.GCHandle.Alloc(l_buffer, System.Runtime.InteropServices.GCHandleType.Pinned);

                    l_ptrAddrOfPinnedObject = l_objPin.AddrOfPinnedObject();

                    System.Runtime.InteropServices.Marshal.Copy(l_buffer, (Int32)l_ulAttributeOffset, l_ptrAddrOfPinnedObject, 0x40);

                    m_objLogFile.Error("DynamicNTFSManager : GetSizeOfMFTThroughDataRuns() -> NTFS FILE BYTE ARRY" + System.BitConverter.ToString(l_buffer));

                    try
                    {
                        l_objAttrib = (VHDCommonStructures.NTFS_ATTRIBUTE)System.Runtime.InteropServices.Marshal.PtrToStructure(l_ptrAddrOfPinnedObject, typeof(VHDCommonStructures.NTFS_ATTRIBUTE));                        
                    }
                    catch (Exception)
                    {
                        m_objLogFile.Error("DynamicNTFSManager : GetSizeOfMFTThroughDataRuns() -> While Assigning Values To The ATTR Structure");
                    }
                    
                    l_objPin.Free();
                    
                    UInt32 l_ulAttribOffSet = 0;
                    
                    // Both header variants begin 0x10 bytes into the attribute; bytNonResFlag
                    // picks which one is parsed, 8 bytes for resident and 48 for non-resident.
                    l_ulAttribOffSet = l_ulAttributeOffset + 0x10;
                    
                    if (l_objAttrib.bytNonResFlag == 0)
                    {
                        try
                        {
                            l_objPin = System.Runtime.InteropServices.GCHandle.Alloc(l_buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                            l_ptrAddrOfPinnedObject = l_objPin.AddrOfPinnedObject();
                            System.Runtime.InteropServices.Marshal.Copy(l_buffer, (Int32)l_ulAttribOffSet, l_ptrAddrOfPinnedObject, 8);
                            l_objResident = (VHDCommonStructures.RESIDENT)System.Runtime.InteropServices.Marshal.PtrToStructure(l_ptrAddrOfPinnedObject, typeof(VHDCommonStructures.RESIDENT));
                            l_objPin.Free();
                        }
                        catch (Exception ex)
                        {

                            HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + ex.Message + "\n" + ex.StackTrace);
                        }
                    }
                    else
                    {
                        try
                        {
                            l_objPin = System.Runtime.InteropServices.GCHandle.Alloc(l_buffer, System.Runtime.InteropServices.GCHandleType.Pinned);
                            l_ptrAddrOfPinnedObject = l_objPin.AddrOfPinnedObject();
                            System.Runtime.InteropServices.Marshal.Copy(l_buffer, (Int32)l_ulAttribOffSet, l_ptrAddrOfPinnedObject, 48);
                            l_objNonResident = (VHDCommonStructures.NONRESIDENT)System.Runtime.InteropServices.Marshal.PtrToStructure(l_ptrAddrOfPinnedObject, typeof(VHDCommonStructures.NONRESIDENT));
                            l_objPin.Free();
                        }
                        catch (Exception ex)
                        {
                            HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + ex.Message + "\n" + ex.StackTrace);
                        }
                    }
                    

                    // make sure attrib doesn't overflow onto next block
                    if (l_objAttrib.uiType >= 1024 || l_objAttrib.uiFullLength >= 1024)
                        break;

                    
                    // see whether we have the $DATA attrib
                    if (l_objAttrib.uiType == 0x80)
                    {
                        // when datarun is resident
                        if (l_objAttrib.bytNonResFlag == 0)
                        {

                            try
                            {
                                Int64 l_lOffset = p_lOffset + l_ulAttributeOffset + l_objResident.usAttrOffset;

                                int l_iSize = Convert.ToInt32(l_objResident.uiLength);

                                p_TotSizeOfMFT = l_iSize;
                            }

                            catch (Exception ex)
                            {

                                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ReadFileData()-> " + ex.Message + "\n" + ex.StackTrace);
                            }
                        }

                        // when datarun is non-resident we sum up the run-lengths of all datarun pieces
                        else
                        {

                            byte bytRunHeader = 0;

                            byte bytLengthFieldSize = 0;

                            byte bytOffsetFieldSize = 0;

                            ArrayList l_bytDataRun = new ArrayList();

                            Int64 l_lRunLength = 0;

                            // the datarun is stored as a compact integer list of 
                            // runlength / runoffset pairs cascaded one after another.

                            l_ulAttributeOffset = l_ulAttributeOffset + l_objNonResident.usDatarunOffset;

                            // Each run starts with a header byte: its low nibble is the byte count
                            // of the run length and its high nibble that of the run offset, both
                            // little-endian, and a zero header ends the list. For example, bytes
                            // 21 40 00 10 give a 1-byte length 0x40 (64 clusters) and a 2-byte
                            // offset 0x1000 (cluster 4,096).
                            while ((bytRunHeader = l_buffer[l_ulAttributeOffset++]) != 0x00)
                            {
                                // get the number of bytes used by the run-length and run-offset integers
                                bytLengthFieldSize = Convert.ToByte(bytRunHeader & 0xf);

                                bytOffsetFieldSize = Convert.ToByte((bytRunHeader & 0xf0) >> 4);

                                // A field wider than eight bytes can't fit an Int64, so decoding
                                // stops there, keeping the runs already found.
                                if (bytLengthFieldSize > sizeof(Int64) || bytOffsetFieldSize > sizeof(Int64))
                                {
                                    break;
                                }

                                IntPtr ptr ;
                                // read the run-length integer
                                l_lRunLength = 0;
                                unsafe
                                {
                                    // Copying the field's bytes into the low end of a zeroed Int64
                                    // yields its value on a little-endian machine.
                                    ptr = new IntPtr(&l_lRunLength);
                                }
                                System.Runtime.InteropServices.Marshal.Copy(l_buffer, Convert.ToInt32(l_ulAttributeOffset), ptr, Convert.ToInt32( bytLengthFieldSize));
                                
                                // Lengths are summed in clusters; QuickScan multiplies the total
                                // by sectors per cluster to get sectors.
                                p_TotSizeOfMFT = p_TotSizeOfMFT + l_lRunLength;

                                // The offset field is signed and counts from the previous run;
                                // each run is kept, so that a fragmented $MFT is read whole.
                                l_lRunCluster += ReadDataRunOffset(l_buffer, l_ulAttributeOffset + bytLengthFieldSize, bytOffsetFieldSize);
                                DataRun l_objMFTRun = new DataRun();
                                // Run byte size is clusters × sectors per cluster × SECTOR_SIZE,
                                // and its start sector is the running cluster × sectors per
                                // cluster plus the partition start. For example, 64 clusters at
                                // cluster 4,096 with 8 sectors per cluster, 512-byte sectors and a
                                // partition at sector 2,048 give 262,144 bytes from sector 34,816.
                                l_objMFTRun.m_lSizeinBytes = l_lRunLength * m_BootSector.SectorsperCluster * Convert.ToInt64(SECTOR_SIZE);
                                l_objMFTRun.m_uiOffsetInSectors = (uint)(l_lRunCluster * m_BootSector.SectorsperCluster + m_objPartitionMetaData.m_uiOffsetInSectors);
                                p_objMFTRuns.Add(l_objMFTRun);
                                
                                //calculate the starting address of the next range of bytes to process/read
                                l_ulAttributeOffset = l_ulAttributeOffset + bytLengthFieldSize;

                                l_ulAttributeOffset = l_ulAttributeOffset + bytOffsetFieldSize;
                            }
                        }

                        // Only the first $DATA attribute is decoded; the walk ends after it.
                        break;
                    }

                    // Adding the attribute's full length reaches the next header; at most 16
                    // attributes are visited.
                    l_ulAttributeOffset += l_objAttrib.uiFullLength;

                    l_usAttributeCount++;

                    if (l_usAttributeCount > 15)
                        break;
                }

                return true;
            }

            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ReadMFTFileEntry() -> " + ex.Message);
                return false;
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Full scan: loads the block table for every sector of the partition, using the boot
        /// sector's total sector count, and reads each listed block through ReadSector in table key
        /// order. It uses the same start-block handling and progress reporting as QuickScan, but
        /// without de-duplication, since only one table is built. The partition start is passed by
        /// ref, so any change the table call makes to it carries into the later getBlockIndex
        /// lookups.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AdvanceScan()
        {
            Int64 l_iOffsetInBytes = -1;
            int l_iCount = 0;
            int l_iPercent = 0;

            //Function To Create All Machine MetaData
            CreateMachineNode();

            //Read The BootSector To Get The File Offset
            if (readBootSector())
            {
                if (GetAllPartitionSectorsFromBlockAllocationTable(ref m_objPartitionMetaData.m_uiOffsetInSectors, Convert.ToUInt32(m_BootSector.TotalSectors)))
                {
                    try
                    {
                        UpdateProgress(3);

                        foreach (string l_strBlockNo in m_objBlockAllocationTable.Keys)
                        {
                            UpdateTime();

                            if (!IsScan())
                            {
                                break;
                            }

                            l_iCount = l_iCount + 1;

                            if (l_strBlockNo.Equals("0"))
                            {

                                m_DataOffset = getBlockIndex(m_objPartitionMetaData.m_uiOffsetInSectors);

                                // For example, table value 1,000 with the partition 63 sectors
                                // into the block and 512-byte sectors gives 512,000 + 32,256 + 512
                                // = 544,768.
                                l_iOffsetInBytes = Convert.ToInt64(m_objBlockAllocationTable[l_strBlockNo]) * Convert.ToInt64(SECTOR_SIZE) + Convert.ToInt64(m_DataOffset.m_uiSectorInBlock) * Convert.ToInt64(SECTOR_SIZE) + Convert.ToInt64(SECTOR_SIZE);

                                this.ReadSector(l_iOffsetInBytes, true, l_strBlockNo);
                            }

                            else
                            {

                                l_iOffsetInBytes = Convert.ToInt64(m_objBlockAllocationTable[l_strBlockNo]) * Convert.ToInt64(SECTOR_SIZE) + Convert.ToInt64(SECTOR_SIZE);

                                this.ReadSector(l_iOffsetInBytes, false, l_strBlockNo);
                            }

                            l_iPercent = ((l_iCount * 100) / m_objBlockAllocationTable.Count);

                            if (((l_iPercent > 3) && (l_iPercent < 99)))
                            {
                                UpdateProgress((l_iPercent));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ScanPartition -> " + ex.Message);
                        return;
                    }
                }
            }

            // These run on every path except an exception in the block loop, which returns first.
            CreateOrphanNode();
            GetAllOrphans();
            UpdateProgress(100);
        }

        /// <summary>
        /// Method to Save recovered files under the Local Hard Disk Drive
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Save(ref FileMetaData p_objFileMetaData, ref string p_strTargetFilePath)
        {
            int l_iResult = 0;

            byte[] l_bytFileEntryData = null;

            // The record's byte offset in the image was stored during the scan; exactly one
            // record's worth is reread from there.
            Int64 l_lFileEntryOffsetInBytes = p_objFileMetaData.m_lFileEntryOffsetOrClusterNo;

            int l_iSize = MFT_FILE_SIZE;

            try
            {

                l_iResult = ReadData(out l_bytFileEntryData, ref l_lFileEntryOffsetInBytes, ref l_iSize);

                // This has to come before the traversal, since the resident data copied there
                // relies on the record's sector ends being restored.
                RemoveSeqNoFromDataBuffer(ref l_bytFileEntryData);

                return TraverseMFTFileEntry(ref p_objFileMetaData, ref p_strTargetFilePath, ref l_bytFileEntryData);
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManger : Save() -> " + ex.Message + "\n" + ex.StackTrace);
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Walks the record's attributes to its first $DATA attribute and exports it under the
        /// file's name at p_strTargetFilePath. Resident data is written directly from the record.
        /// Non-resident data is decoded into a list of DataRuns, with sparse runs flagged; the last
        /// run is trimmed so the total matches the file size, and the list goes to WriteData. A
        /// record without $DATA, or whose walk ends on a guard, returns true without writing
        /// anything.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool TraverseMFTFileEntry(ref FileMetaData p_objFileMetaData, ref string p_strTargetFilePath, ref byte[] p_bytFileEntry)
        {
            ArrayList l_objDataRuns = new ArrayList();

            ExportFileManager l_objExportFile = null;

            // Shorter buffers can't hold a record, and the attribute walk below reads up to
            // MFT_FILE_SIZE.
            if (p_bytFileEntry.Length < MFT_FILE_SIZE)
            {
                return false;
            }

            try
            {

                string l_strFileName = String.Empty;

                UInt16 l_usAttributeCount = 0;

                bool l_bResidentAttribute = false;

                UInt32 l_ulAttributeOffset = 0;

                VHDCommonStructures.NTFS_MFT_FILE l_AMFTFileEntry = new VHDCommonStructures.NTFS_MFT_FILE();

                System.Runtime.InteropServices.GCHandle l_objPin = System.Runtime.InteropServices.GCHandle.Alloc(p_bytFileEntry, System.Runtime.InteropServices.GCHandleType.Pinned);

                IntPtr l_ptrAddrOfPinnedObject = l_objPin.AddrOfPinnedObject();

                System.Runtime.InteropServices.Marshal.Copy(p_bytFileEntry, 0, l_ptrAddrOfPinnedObject, 84);

                l_AMFTFileEntry = (VHDCommonStructures.NTFS_MFT_FILE)System.Runtime.InteropServices.Marshal.PtrToStructure(l_ptrAddrOfPinnedObject, typeof(VHDCommonStructures.NTFS_MFT_FILE));

                l_objPin.Free();

                l_bResidentAttribute = !Convert.ToBoolean(l_AMFTFileEntry.usFlags & 0x01);

                l_ulAttributeOffset = l_AMFTFileEntry.usAttribOffset;

                while (l_ulAttributeOffset + 0x40 <= MFT_FILE_SIZE)
                {
                    VHDCommonStructures.NTFS_ATTRIBUTE l_objAttrib = new VHDCommonStructures.NTFS_ATTRIBUTE();

                    VHDCommonStructures.RESIDENT l_objResident = new VHDCommonStructures.RESIDENT();

                    VHDCommonStructures.NONRESIDENT l_objNonResident = new VHDCommonStructures.NONRESIDENT();

                    UInt32 l_ulAttribOffSet = 0;

                    l_ulAttribOffSet = l_ulAttributeOffset + 0x10;

                    try
                    {
                        l_objPin = System.Runtime.InteropServices.GCHandle.Alloc(p_bytFileEntry, System.Runtime.InteropServices.GCHandleType.Pinned);

                        l_ptrAddrOfPinnedObject = l_objPin.AddrOfPinnedObject();

                        System.Runtime.InteropServices.Marshal.Copy(p_bytFileEntry, (Int32)l_ulAttributeOffset, l_ptrAddrOfPinnedObject, 0x40);

                        l_objAttrib = (VHDCommonStructures.NTFS_ATTRIBUTE)System.Runtime.InteropServices.Marshal.PtrToStructure(l_ptrAddrOfPinnedObject, typeof(VHDCommonStructures.NTFS_ATTRIBUTE));

                        l_objPin.Free();
                    }
                    catch (Exception)
                    {
                        HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : TraverseMFTFileEntry()-> ERROR WHILE ASSIGNING DATA BYTE DATA ALLIGNMENT ISSUE FACING");
                    }

                    if (l_objAttrib.bytNonResFlag == 0)
                    {
                        try
                        {
                            l_objPin = System.Runtime.InteropServices.GCHandle.Alloc(p_bytFileEntry, System.Runtime.InteropServices.GCHandleType.Pinned);

                            l_ptrAddrOfPinnedObject = l_objPin.AddrOfPinnedObject();

                            System.Runtime.InteropServices.Marshal.Copy(p_bytFileEntry, (Int32)l_ulAttribOffSet, l_ptrAddrOfPinnedObject, 8);

                            l_objResident = (VHDCommonStructures.RESIDENT)System.Runtime.InteropServices.Marshal.PtrToStructure(l_ptrAddrOfPinnedObject, typeof(VHDCommonStructures.RESIDENT));

                            l_objPin.Free();
                        }
                        catch (Exception ex)
                        {

                            HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + ex.Message + "\n" + ex.StackTrace);
                        }
                    }
                    else
                    {
                        try
                        {
                            l_objPin = System.Runtime.InteropServices.GCHandle.Alloc(p_bytFileEntry, System.Runtime.InteropServices.GCHandleType.Pinned);

                            l_ptrAddrOfPinnedObject = l_objPin.AddrOfPinnedObject();

                            System.Runtime.InteropServices.Marshal.Copy(p_bytFileEntry, (Int32)l_ulAttribOffSet, l_ptrAddrOfPinnedObject, 48);

                            l_objNonResident = (VHDCommonStructures.NONRESIDENT)System.Runtime.InteropServices.Marshal.PtrToStructure(l_ptrAddrOfPinnedObject, typeof(VHDCommonStructures.NONRESIDENT));

                            l_objPin.Free();

                        }
                        catch (Exception ex)
                        {
                            HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + ex.Message + "\n" + ex.StackTrace);
                        }
                    }

                    // make sure attrib doesn't overflow onto next block
                    if (l_objAttrib.uiType >= 1024 || l_objAttrib.uiFullLength >= 1024)
                        break;

                    // see whether we have the $DATA attrib
                    // if so go ahead and fetch it to the export file
                    if (l_objAttrib.uiType == 0x80)
                    {

                        // when datarun is resident
                        if (l_objAttrib.bytNonResFlag == 0)
                        {

                            try
                            {
                                // Resident data is taken from the record, whose sector ends
                                // have their original bytes back.
                                int l_iSize = Convert.ToInt32(l_objResident.uiLength);

                                byte[] l_bytData = new byte[l_iSize];

                                Array.Copy(p_bytFileEntry, l_ulAttributeOffset + l_objResident.usAttrOffset, l_bytData, 0, l_iSize);

                                Int32 l_iResult = l_iSize;

                                if (l_iResult >= 0)
                                {
                                    // The export file is created only once there is data to write;
                                    // a failed open returns false.
                                    l_objExportFile = new ExportFileManager(ref p_strTargetFilePath, ref p_objFileMetaData.m_strName);

                                    if (!l_objExportFile.OpenFile())
                                    {
                                        return false;
                                    }

                                    l_objExportFile.WriteData(ref l_bytData);

                                    l_objExportFile.CloseFile();

                                }
                            }

                            catch (Exception ex)
                            {

                                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ReadFileData()-> " + ex.Message + "\n" + ex.StackTrace);
                            }
                        }

                        // when datarun is non-resident we will extract 
                        // the single datarun pieces and append them to the exported file
                        else
                        {
                            // Bytes to export: the allocated size, lowered to the real size when
                            // that is positive and smaller, or the real size when no allocation is
                            // recorded. For example, 8,192 allocated and 5,000 real gives 5,000.
                            Int64 l_iSizeLeft = p_objFileMetaData.m_lAllocationSize;

                            if (l_iSizeLeft <= 0)
                            {
                                l_iSizeLeft = p_objFileMetaData.m_lRealSize;
                            }
                            else
                            {
                                if (p_objFileMetaData.m_lRealSize > 0)
                                {
                                    if (l_iSizeLeft >= p_objFileMetaData.m_lRealSize)
                                    {
                                        l_iSizeLeft = p_objFileMetaData.m_lRealSize;
                                    }
                                }
                            }

                            byte bytRunHeader = 0;

                            byte bytLengthFieldSize = 0;

                            byte bytOffsetFieldSize = 0;

                            ArrayList l_bytDataRun = new ArrayList();

                            Int64 l_lRunLength = 0;

                            // the datarun is stored as a compact integer list of 
                            // runlength / runoffset pairs cascaded one after another.

                            UInt32 l_uiRunCluster = 0;

                            // l_uiRunCluster adds up each run's relative offset into an absolute
                            // cluster, starting from zero.
                            l_ulAttributeOffset = l_ulAttributeOffset + l_objNonResident.usDatarunOffset;

                            while ((bytRunHeader = p_bytFileEntry[l_ulAttributeOffset++]) != 0x00)
                            {

                                // get the number of bytes used by the run-length and run-offset integers
                                bytLengthFieldSize = Convert.ToByte(bytRunHeader & 0xf);

                                bytOffsetFieldSize = Convert.ToByte((bytRunHeader & 0xf0) >> 4);

                                if (bytLengthFieldSize > sizeof(Int64) || bytOffsetFieldSize > sizeof(Int64))
                                {
                                    break;
                                }

                                IntPtr ptr;
                                // read the run-length integer
                                l_lRunLength = 0;
                                unsafe
                                {
                                    ptr = new IntPtr(&l_lRunLength);
                                }
                                System.Runtime.InteropServices.Marshal.Copy(p_bytFileEntry, Convert.ToInt32(l_ulAttributeOffset), ptr, Convert.ToInt32(bytLengthFieldSize));

                                //calculate the starting address of the next range of bytes to process/read
                                l_ulAttributeOffset = l_ulAttributeOffset + bytLengthFieldSize;

                                if (bytOffsetFieldSize == 0)
                                {
                                    // A run with no offset field is sparse.
                                    DataRun l_objSparseRun = new DataRun();
                                    // Its length still counts toward the file, as clusters × bytes
                                    // per sector × sectors per cluster, so WriteData can emit that
                                    // many zeros.
                                    l_objSparseRun.m_lSizeinBytes = (l_lRunLength * Convert.ToInt64(BitConverter.ToUInt16(m_BootSector.BytesperSector, 0))) * m_BootSector.SectorsperCluster;
                                    l_objSparseRun.m_bSparse = true;
                                    l_objDataRuns.Add(l_objSparseRun);
                                }
                                else
                                {
                                    // read  the run-offset integer
                                    byte[] abyDataRunOffset = new byte[bytOffsetFieldSize];

                                    uint uiRunOffset = 0;
                                    unsafe
                                    {
                                        ptr = new IntPtr(&uiRunOffset);
                                    }
                                    // At most four offset bytes go into uiRunOffset, and the whole
                                    // field is also copied into abyDataRunOffset so its top byte
                                    // can be tested for sign.
                                    System.Runtime.InteropServices.Marshal.Copy(p_bytFileEntry, Convert.ToInt32(l_ulAttributeOffset), ptr, Math.Min(Convert.ToInt32(bytOffsetFieldSize), sizeof(uint)));

                                    unsafe
                                    {
                                        fixed (byte* fixedLoc = abyDataRunOffset)
                                        {
                                            ptr = new IntPtr(fixedLoc);
                                            System.Runtime.InteropServices.Marshal.Copy(p_bytFileEntry, Convert.ToInt32(l_ulAttributeOffset), ptr, Convert.ToInt32(bytOffsetFieldSize));
                                        }
                                    }                                    

                                    //calculate the starting address of the next range of bytes to process
                                    l_ulAttributeOffset = l_ulAttributeOffset + bytOffsetFieldSize;

                                    // A set high bit in the last, most significant offset byte
                                    // marks a negative offset; CalculateNegDataRunOffset rewrites
                                    // uiRunOffset from the bytes, and the result is subtracted
                                    // from the running cluster instead of added.
                                    if (abyDataRunOffset[bytOffsetFieldSize - 1] > 0x7F)
                                    {
                                        CalculateNegDataRunOffset(ref abyDataRunOffset, ref uiRunOffset);
                                        l_uiRunCluster = l_uiRunCluster - uiRunOffset;

                                    }

                                    else
                                    {
                                        l_uiRunCluster = l_uiRunCluster + uiRunOffset;
                                    }


                                    DataRun l_objDataRun = new DataRun();

                                    // Example: 16 clusters with 512 bytes per sector and 8 sectors
                                    // per cluster give 65,536 bytes; a running cluster of 4,096 in
                                    // a partition at sector 2,048 starts at sector 34,816.
                                    l_objDataRun.m_lSizeinBytes = (l_lRunLength * Convert.ToInt64(BitConverter.ToUInt16(m_BootSector.BytesperSector, 0))) * m_BootSector.SectorsperCluster;

                                    l_objDataRun.m_uiOffsetInSectors = (l_uiRunCluster * m_BootSector.SectorsperCluster) + m_objPartitionMetaData.m_uiOffsetInSectors;

                                    l_objDataRuns.Add(l_objDataRun);
                                }
                            }

                            if (l_objDataRuns.Count > 0)
                            {
                                Int64 l_lDataRunSize = 0;

                                // All runs but the last are summed, sparse runs included, and the
                                // last run's size becomes what remains of the bytes to export,
                                // dropping the slack at the end of the final cluster. For example,
                                // runs of 4,096 and 8,192 bytes with 10,000 to export leave the
                                // last run at 5,904.
                                for (int v_iCounter = 0; v_iCounter < l_objDataRuns.Count - 1; v_iCounter++)
                                {
                                    l_lDataRunSize = l_lDataRunSize + ((DataRun) l_objDataRuns[v_iCounter]).m_lSizeinBytes;
                                }



                                Int64 l_iSizeToWrite = l_iSizeLeft - l_lDataRunSize;

                                ((DataRun) l_objDataRuns[l_objDataRuns.Count - 1]).m_lSizeinBytes = l_iSizeToWrite;
                            }

                            // The result of WriteData is returned directly; an empty run list
                            // still creates and closes an empty file there.
                            return WriteData(ref p_strTargetFilePath, ref p_objFileMetaData, ref l_objDataRuns, ref l_objExportFile);

                        }

                        // Only the first $DATA attribute is exported.
                        break;
                    }

                    l_ulAttributeOffset += l_objAttrib.uiFullLength; // advance to next attrib
                    l_usAttributeCount++;
                    if (l_usAttributeCount > 15)
                        break;
                }
                return true;
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ReadMFTFileEntry() -> " + ex.Message);
                return false;
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Creates the export file and copies each DataRun to it in list order. Sparse runs are
        /// written as zero buffers. Other runs are found in the image by mapping the run's start
        /// sector to a VHD block; they are then read within that block or, when a run passes the
        /// block end, block by block using each following block number's table entry. A stop
        /// request ends the copy early with the file closed and true returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool WriteData(ref string p_strTargetFilePath, ref FileMetaData p_objFileMetaData, ref ArrayList p_objNTFSMultipleDataRuns, ref ExportFileManager p_objExportFile)
        {
            int l_iSize = -1;
            UInt32 l_uiBlockIndex = 0;
            Int64 l_lPosition = -1;
            Int64 l_lRunSize = -1;

            UInt32 l_uiBlockSize = 0;

            int l_iReadSize = BUFFER_SIZE;
            int l_iResult = -1;
            byte[] l_bytData = null;

            //Sum of Block Size Read from Data Runs
            Int64 l_iTotalSize = 0;
            Int64 l_iRelPos = 0;
            Int64 l_iAblPos = 0;




            try
            {

                p_objExportFile = new ExportFileManager(ref p_strTargetFilePath, ref p_objFileMetaData.m_strName);

                if (!p_objExportFile.OpenFile())
                {
                    return false;
                }

                // The block size decides whether a run fits in its starting block.
                GetBlockSizeInBytes(out l_uiBlockSize);

                //Get All Datarun Structures
                for (int v_Counter = 0; v_Counter < p_objNTFSMultipleDataRuns.Count; v_Counter++)
                {
                    // IsSave is checked per run and again on each pass of the block-crossing loop,
                    // so a stop takes effect without finishing a long run.
                    if (!m_objVHDMgr.IsSave())
                    {
                        break;
                    }

                    UpdateTime();

                    DataRun l_objDataRun = (DataRun) p_objNTFSMultipleDataRuns[v_Counter];

                    l_lRunSize = l_objDataRun.m_lSizeinBytes;

                    // A sparse run holds no clusters and is written as zeros.
                    if (l_objDataRun.m_bSparse)
                    {
                        // Zeros go out BUFFER_SIZE bytes at a time; with a 4,096-byte buffer, a
                        // 10,000-byte sparse run is written as 4,096, 4,096 and 1,808 bytes.
                        for (Int64 l_lLeft = l_lRunSize; l_lLeft > 0; l_lLeft -= BUFFER_SIZE)
                        {
                            l_bytData = new byte[Math.Min(l_lLeft, BUFFER_SIZE)];
                            p_objExportFile.WriteData(ref l_bytData);
                        }
                        continue;
                    }

                    // m_DataOffset is overwritten with this run's start; l_iAblPos keeps the
                    // block's offset from the table and l_iRelPos the run's first byte within it,
                    // scaled by the boot sector's bytes per sector.
                    m_DataOffset = getBlockIndex(l_objDataRun.m_uiOffsetInSectors);

                    l_uiBlockIndex = m_DataOffset.m_uiBlockNumber;

                    //Get The l_lOffset From The Blockallocation Table
                    l_lPosition = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber);

                    l_iAblPos = l_lPosition;

                    l_iRelPos = l_lPosition + Convert.ToInt64(BitConverter.ToInt16(m_BootSector.BytesperSector, 0)) * m_DataOffset.m_uiSectorInBlock;

                    //Total sum of the Sectors Read From The Storage Device,**If It is greater Than It Should Be The Last Sector To Read
                    l_iTotalSize = 0;

                    //Complete Block To Read From Device Stream...
                    if ((l_iAblPos + l_uiBlockSize) >= (l_iRelPos + l_lRunSize))
                    {

                        // The run ends inside its starting block. Up to BUFFER_SIZE it is read in
                        // one call; larger runs are read in pieces, each advancing by the bytes
                        // returned, until the run is done, a read returns nothing, or the position
                        // passes the image's size.
                        if (l_lRunSize <= BUFFER_SIZE)
                        {

                            l_iReadSize = Convert.ToInt32(l_lRunSize);



                            // A start beyond the image's size ends the whole copy, not just this
                            // run.
                            if (l_iRelPos > GetFileSize())
                            {
                                break;
                            }

                            l_iResult = ReadData(out l_bytData, ref l_iRelPos, ref l_iReadSize);

                            l_iTotalSize += l_iResult;

                            if (l_iResult >= 0)
                            {
                                p_objExportFile.WriteData(ref l_bytData);
                            }
                        }
                        else
                        {
                            // A run larger than the buffer is read a buffer at a time.
                            while (l_iTotalSize < l_lRunSize && l_iRelPos <= GetFileSize())
                            {
                                // Each piece is the smaller of what the run still needs and
                                // BUFFER_SIZE; e.g. a 9,000-byte run with a 4,096-byte buffer
                                // reads 4,096, 4,096 and 808 bytes.
                                l_iReadSize = Convert.ToInt32(Math.Min(l_lRunSize - l_iTotalSize, BUFFER_SIZE));

                                l_iResult = ReadData(out l_bytData, ref l_iRelPos, ref l_iReadSize);

                                if (l_iResult <= 0)
                                {
                                    break;
                                }

                                p_objExportFile.WriteData(ref l_bytData);

                                l_iTotalSize += l_iResult;

                                l_iRelPos += l_iResult;
                            }
                        }

                    }

                    //Incomplete Block
                    else
                    {

                        // The run crosses the block end. First the rest of the current block is
                        // read, then the next block's table offset is used; if what remains fits
                        // in a block it is read and the loop ends, otherwise the next pass reads
                        // that whole block. Example: with a 2,097,152-byte block, a 300,000-byte
                        // run starting 2,000,000 bytes in reads 97,152 bytes, then the remaining
                        // 202,848 from the next block.
                        do
                        {
                            if (!m_objVHDMgr.IsSave())
                            {
                                break;
                            }
                            l_iSize = Convert.ToInt32((l_iAblPos + l_uiBlockSize) - l_iRelPos);

                            if (l_iRelPos > GetFileSize())
                            {
                                break;
                            }

                            l_iResult = ReadData(out l_bytData, ref l_iRelPos, ref l_iSize);

                            l_iTotalSize += l_iResult;

                            // When the read to the block end already reaches the run's size, it is
                            // not written here; the step after the loop reads just the run's share
                            // instead.
                            if (l_iTotalSize >= l_lRunSize)
                            {

                                break;
                            }

                            if (l_iResult >= 0)
                            {
                                p_objExportFile.WriteData(ref l_bytData);
                            }

                            //We Have Read An Incomplete Block,Reading The NextBlock
                            l_uiBlockIndex = l_uiBlockIndex + 1;

                            // The next piece is taken from the block numbered one higher, starting
                            // at its table offset.
                            l_iAblPos = ReadOffsetFromBlockAllocationTable(l_uiBlockIndex);

                            l_iRelPos = l_iAblPos;

                            l_iSize = Convert.ToInt32(l_lRunSize - l_iTotalSize);

                            if (l_iSize <= l_uiBlockSize)
                            {

                                if (l_iRelPos > GetFileSize())
                                {
                                    break;
                                }

                                l_iResult = ReadData(out l_bytData, ref l_iRelPos, ref l_iSize);

                                l_iTotalSize += l_iResult;

                                if (l_iResult >= 0)
                                {
                                    p_objExportFile.WriteData(ref l_bytData);
                                }

                                break;

                            }

                        }
                        while (l_iTotalSize < l_lRunSize);

                        // The last read's count is taken back out, and only the bytes the run
                        // still needs are read from l_iRelPos and written. For example, a
                        // 10,000-byte run whose last read took the total from 8,000 to 12,000 gets
                        // 2,000 bytes.
                        if (l_iTotalSize > l_lRunSize)
                        {
                            l_iTotalSize = l_iTotalSize - l_iResult;

                            l_iSize = Convert.ToInt32(l_lRunSize - l_iTotalSize);

                            l_iResult = ReadData(out l_bytData, ref l_iRelPos, ref l_iSize);

                            if (l_iResult >= 0)
                            {
                                p_objExportFile.WriteData(ref l_bytData);
                            }
                        }

                    }



                }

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
                // The finally closes the export file on every exit, including a failed open and
                // exceptions, and also after the normal close above.
                p_objExportFile?.CloseFile();
            }
        }
    }
}
