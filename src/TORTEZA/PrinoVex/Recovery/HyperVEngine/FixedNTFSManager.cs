/*
 * Recovers files from an NTFS partition inside a fixed VHD. It reads the partition's boot sector
 * to learn the sector and cluster geometry and where the $MFT starts. It then scans for MFT file
 * records in one of two ways: the quick scan follows the $MFT's own data runs, and the advanced
 * scan reads the whole partition sector by sector. Each record it finds goes to ReadMFTEntry, and
 * afterwards orphans are gathered. Save later re-reads one record at its stored offset and writes
 * that file's $DATA content to disk. It does this from the resident bytes or by walking the data
 * runs cluster by cluster. All offsets passed to ReadData are absolute byte offsets into the disk
 * image.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using static TORTEZA.PrinoVex.Recovery.HyperVEngine.VHDCommonStructures;
using System.Data;
using System.Windows.Forms;
namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// An NTFS reader over a fixed VHD. It relies on the partition metadata, VHD path and ReadData
    /// inherited from FixedVHD. Every scan and save goes through m_BootSector, so readBootSector
    /// must run before any cluster or sector arithmetic.
    /// </summary>
    [Serializable]
    class FixedNTFSManager:FixedVHD
    {
        private long m_lFileSize;
        /// <summary>
        /// Boot sector of the partition, filled by readBootSector. BytesperSector is a two-byte
        /// array read with BitConverter, and SectorsperCluster and MFTStartCluster come from here.
        /// Until the first read succeeds it holds default values, so every size derived from it is
        /// zero.
        /// </summary>
        private NTFS_BOOT_SETCOR m_BootSector;

        /// <summary>
        /// Hands both objects to FixedVHD. The base passes them in the opposite order, so they are
        /// received by reference there.
        /// </summary>
        public FixedNTFSManager(ref PartitionMetaData p_objPartitionMetaData, ref FixedVHD p_objFixedVHD)
            : base(ref p_objFixedVHD, ref p_objPartitionMetaData)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddColumns(ref DataTable p_objFileTable)
        {

            p_objFileTable.Columns.Add("m_strName");
            p_objFileTable.Columns.Add("m_strType");
            p_objFileTable.Columns.Add("m_lAllocationSize");
            p_objFileTable.Columns.Add("m_lRealSize");
            p_objFileTable.Columns.Add("m_Created");
            p_objFileTable.Columns.Add("m_Modified");
            p_objFileTable.Columns.Add("m_Accessed");
            p_objFileTable.Columns.Add("m_bIsDeleted");
            p_objFileTable.Columns.Add("m_FILEFLAG", typeof(FILE_FLAGS));
            p_objFileTable.Columns.Add("m_lPartitionBootSectorOffset");
            p_objFileTable.Columns.Add("m_lFileEntryOffset");
            p_objFileTable.Columns.Add("m_m_PARTITION_TYPE", typeof(PARTITION_TYPE));
            p_objFileTable.Columns.Add("m_uiSeqNo");
            p_objFileTable.Columns.Add("m_uiParentSeqNo");
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void readBootSector()
        {

            int iBytesRead = 0;
            int datalenth = SECTOR_SIZE;
            byte[] abydataBuffer = new byte[datalenth];
            try
            {
                
                iBytesRead = ReadData(out abydataBuffer, ref  m_objPartitionMetaData.m_lOffsetInBytes, ref datalenth);
                if (iBytesRead >= 0)
                {
                    System.Runtime.InteropServices.GCHandle gch;
                    System.IntPtr pBufferData;
                    
                    m_BootSector = new NTFS_BOOT_SETCOR();
                    // The buffer is pinned so that its address stays fixed while PtrToStructure
                    // reads from it; the handle is freed straight after.
                    gch = GCHandle.Alloc(abydataBuffer, GCHandleType.Pinned);
                    pBufferData = gch.AddrOfPinnedObject();
                    Marshal.Copy(abydataBuffer, 0, pBufferData, 84);
                    m_BootSector = (NTFS_BOOT_SETCOR)Marshal.PtrToStructure(pBufferData, typeof(NTFS_BOOT_SETCOR));
                    gch.Free();
                    HelperBaseClass.m_objLogFile.Error("In FixedNTFSMAnager : ReadBootSector \nBytes Per Sector" + m_BootSector.BytesperSector + "\nSector Per Cluster " + m_BootSector.ClustersperFRS + "\nStart MFT" + m_BootSector.MFTStartCluster + "\n");
                }

            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : readBootSector()->", ex);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public  void ScanPartition(bool p_bQuickScanTypeFlag)
        {
            try
            {
                
                if (m_objPartitionMetaData != null && m_strVHDFilePath != null && !m_strVHDFilePath.Equals(string.Empty))
                {

                    // The boot sector is loaded before either scanner, because both use its
                    // geometry through m_BootSector.
                    readBootSector();
                    if (p_bQuickScanTypeFlag)
                    {
                        if (DoWorkQuickScanner())
                            HelperBaseClass.m_objLogFile.Info("Scanning Completed");
                        else
                            HelperBaseClass.m_objLogFile.Info(" Scanning  Fail");
                    }
                    else
                    {

                        if (DoWorkAdvanceScanner())
                            HelperBaseClass.m_objLogFile.Info("Scanning Completed");
                        else
                            HelperBaseClass.m_objLogFile.Info(" Scanning  FAil");
                    }
                }
            }
            catch (Exception ex)
            {
                 
                HelperBaseClass.m_objLogFile.Error("In FixedNTFSMAnager : ScanPartition(BOOL p_bQuickScanTypeFlag)-->" + ex.Message);
            }
        }
        #region QUICK SCAN
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool DoWorkQuickScanner()
        {
            long l_MFTStartOffset = 0;
            int lClusterSize = 0;
            byte[] abydataBuffer = null;
            byte[] abyMFTPart = null;
            long l_lSizefPartition = 0;
            long l_lTotalbyteRead = 0;
            long l_lDataCounter = 0;
            long l_lTotalbyteCount = 0;
            int uiProgress = 0;
            int i_Bytesread = 0;
            int datalenth = 65536;
            long loffset =  m_objPartitionMetaData.m_lOffsetInBytes;
            try
            {
                readBootSector();
                // Cluster size in bytes is bytes per sector times sectors per cluster. For
                // example, 512 × 8 = 4096.
                lClusterSize = System.Convert.ToInt32(System.BitConverter.ToUInt16(m_BootSector.BytesperSector, 0) * (uint)m_BootSector.SectorsperCluster);
               
                // The $MFT's absolute start is the partition offset plus the $MFT start cluster
                // times the cluster size. For example, 1048576 + 786432 × 4096 = 3222274048.
                l_MFTStartOffset = m_objPartitionMetaData.m_lOffsetInBytes + (long)(m_BootSector.MFTStartCluster * (System.Convert.ToUInt64(lClusterSize)));
                
                loffset = l_MFTStartOffset;

                HelperBaseClass.m_objLogFile.Error("In FixedNTFSManager : DOWorkQuiCkScannerCLUSTER SIZE -->" + lClusterSize.ToString() + "\nMFTSTART SIZE -->" + l_MFTStartOffset.ToString() + "\n");
                // Reads a 64 KiB block starting at the $MFT. The first record in it is the $MFT's
                // own entry, which is copied out at offset 0 below.
                i_Bytesread = ReadData(out abydataBuffer, ref  l_MFTStartOffset, ref datalenth);
                // DECODE $MFT file entry
                abyMFTPart = new byte[MFT_FILE_SIZE];
                Array.Copy(abydataBuffer, l_lDataCounter, abyMFTPart, 0, MFT_FILE_SIZE);
                 
                ArrayList objMFTRuns = new ArrayList();
                // Collects the $MFT's data runs and their total size in bytes. Each run's start is
                // already an absolute sector number, because the partition's sector offset was
                // added when the run was decoded.
                ReadSizeOfMFTEntry(ref abyMFTPart,0,ref l_lSizefPartition, objMFTRuns);
                l_lTotalbyteRead = l_lSizefPartition;
                int iMFTRun = 0;
                // The end of the current run is taken from the first run's size. If no runs were
                // decoded it falls back to the total, which is then zero. In that case the first
                // loop pass finds loffset at the end, finds no further run, and the scan stops
                // without reading any record.
                long lMFTRunEnd = l_MFTStartOffset + (objMFTRuns.Count > 0 ? ((DataRun)objMFTRuns[0]).m_lSizeinBytes : l_lTotalbyteRead);
                HelperBaseClass.m_objLogFile.Error("In FixedNTFSManager : DOWorkQuiCkScannerSIZE OF PARTOTION -->" + l_lTotalbyteRead.ToString() + "\n");

                // Progress starts at 3. The loop only reports values strictly between 3 and 99, so
                // the start and the final 100 are set outside it.
                UpdateProgress(3);
                l_lTotalbyteCount = l_lTotalbyteCount + i_Bytesread;
                CreateMachineNode();
                while (true)
                {
                    // Progress is measured against the partition's end offset from the start of
                    // the disk, not the partition's size. For example, a 1 GiB partition at 1 GiB
                    // reports 50 at its first byte.
                    uiProgress = System.Convert.ToInt32(loffset * 100/ (m_objPartitionMetaData.m_lOffsetInBytes + m_objPartitionMetaData.m_lActualSizeInBytes));
                    if (uiProgress > 3 && uiProgress < 99)
                    {
                        UpdateProgress(uiProgress);
                    }
                    // IsScan is polled once per step, so a stop request takes effect before the
                    // next sector or record is examined.
                    if (!IsScan())
                    {
                        break;
                    }

                    //REACH END OF PARTITION
                    if (!(loffset < m_objPartitionMetaData.m_lOffsetInBytes + m_objPartitionMetaData.m_lActualSizeInBytes))
                    { break; }
                    ///REACH END OF A $MFT RUN: GO ON AT THE NEXT RUN, OR END
                    if (!(loffset < lMFTRunEnd))
                    {
                        // Moving to the next run uses that run's absolute sector start times bytes
                        // per sector. When no run is left the loop ends, even if the partition
                        // goes on.
                        if (++iMFTRun >= objMFTRuns.Count)
                        { break; }
                        loffset = ((DataRun)objMFTRuns[iMFTRun]).m_uiOffsetInSectors * Convert.ToInt64(BitConverter.ToInt16(m_BootSector.BytesperSector, 0));
                        lMFTRunEnd = loffset + ((DataRun)objMFTRuns[iMFTRun]).m_lSizeinBytes;
                        // Setting the counter to the bytes held forces the buffer-reload branch on
                        // the next pass, so the first block of the new run is read at the new
                        // loffset.
                        l_lDataCounter = i_Bytesread;
                        continue;
                    }
                    //REACH END OF READ DATA BUFFER, LOAD NEW DATA 
                    if (l_lDataCounter >= i_Bytesread)
                    {
                        l_lDataCounter = 0;
                        // A new 64 KiB block is read at loffset, and the counter restarts at the
                        // block's first byte. This keeps loffset and l_lDataCounter pointing at
                        // the same byte.
                        i_Bytesread = ReadData(out abydataBuffer, ref loffset, ref datalenth);
                        l_lTotalbyteCount= l_lTotalbyteCount +i_Bytesread;
                    }
                    

                        // These are the four signature bytes that open an MFT file record. Any
                        // sector that does not start with them is skipped whole.
                        if (abydataBuffer[l_lDataCounter] == 0x46 && abydataBuffer[l_lDataCounter + 1] == 0x49 && abydataBuffer[l_lDataCounter + 2] == 0x4C && abydataBuffer[l_lDataCounter + 3] == 0x45)
                        {
                            //  File entry located here
                            if ((l_lDataCounter + MFT_FILE_SIZE) <= i_Bytesread)
                            {
                                abyMFTPart = new byte[MFT_FILE_SIZE];
                                Array.Copy(abydataBuffer, l_lDataCounter, abyMFTPart, 0, MFT_FILE_SIZE);
                                // loffset is still the record's first byte here, because it is
                                // advanced only afterwards; ReadMFTEntry gets the record's
                                // absolute offset.
                                ReadMFTEntry(ref abyMFTPart, loffset);
                            }
                            // After a record, both cursors move one whole record; otherwise they
                            // move one sector. The two must stay in step.
                            l_lDataCounter = l_lDataCounter + MFT_FILE_SIZE;
                            loffset = loffset + MFT_FILE_SIZE;
                        }
                        else
                        {
                            l_lDataCounter = l_lDataCounter + SECTOR_SIZE;
                            loffset = loffset + SECTOR_SIZE;
                        }
                        continue;
                    

                }
                // Orphan handling runs after every loop exit, whether the loop ended at the
                // partition end, at the last $MFT run or on a stop request.
                CreateOrphanNode();
                GetAllOrphans();
                UpdateProgress(100);
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedNTFSManager : DOWorkQuiCkScanner" + ex.Message);
            }
           return true;
        }
        #endregion QUICK SCAN
        #region ADVANCED  SCAN
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool DoWorkAdvanceScanner()
        {
            int i_Bytesread = 0;
            byte[] abydataBuffer = null;
            long loffset = m_objPartitionMetaData.m_lOffsetInBytes;
            long l_lTotalbyteCount = 0;
            long l_lDataCounter = 0;
            int datalenth = 65536;
            int uiProgress = 0;
          
            try
            {

                // The sweep begins one sector before the partition start when there is room. The
                // same loop therefore starts on the sector just ahead of the boot sector.
                if (loffset >= SECTOR_SIZE)
                {
                    loffset -= SECTOR_SIZE;
                }
                i_Bytesread = ReadData(out abydataBuffer, ref  loffset, ref datalenth);
                l_lTotalbyteCount = l_lTotalbyteCount + i_Bytesread;
 
                CreateMachineNode();

                UpdateProgress(3);
                while (true)
                {
                    // This uses the same disk-relative progress formula as the quick scan. Here
                    // only values from 4 to 97 are reported from inside the loop.
                    uiProgress = System.Convert.ToInt32(loffset *100 /(m_objPartitionMetaData.m_lOffsetInBytes + m_objPartitionMetaData.m_lActualSizeInBytes));
                    if (uiProgress > 3 && uiProgress < 98)
                    {
                        UpdateProgress(uiProgress);
                    }
                    if (!IsScan())
                    {
                        break;
                    }
                    //REACH END OF PARTITION
                    if (!(loffset < m_objPartitionMetaData.m_lActualSizeInBytes + m_objPartitionMetaData.m_lOffsetInBytes))
                    { break; }
                    //REACH END OF READ DATA BUFFER, LOAD NEW DATA 
                    if (l_lDataCounter >= i_Bytesread)
                    {
                        l_lDataCounter = 0;
                        i_Bytesread = ReadData(out abydataBuffer, ref loffset, ref datalenth);
                        l_lTotalbyteCount = l_lTotalbyteCount + i_Bytesread;
                    }
                    // This match needs a fifth byte after the four signature bytes, which the
                    // quick scan does not check. A blind sweep therefore accepts fewer chance
                    // matches.
                    if (abydataBuffer[l_lDataCounter] == 0x46 && abydataBuffer[l_lDataCounter + 1] == 0x49 && abydataBuffer[l_lDataCounter + 2] == 0x4C && abydataBuffer[l_lDataCounter + 3] == 0x45 && abydataBuffer[l_lDataCounter + 4] == 0x30)
                    {
                         //  File entry located here
                        if ((l_lDataCounter + MFT_FILE_SIZE) <= i_Bytesread)
                        {
                            byte[] abyMFTPart = new byte[MFT_FILE_SIZE];
                            Array.Copy(abydataBuffer, l_lDataCounter, abyMFTPart, 0, MFT_FILE_SIZE);
                            // loffset is the record's own absolute offset, because both cursors
                            // advance only after the call.
                            ReadMFTEntry(ref abyMFTPart, loffset);
                        }
                        l_lDataCounter = l_lDataCounter + MFT_FILE_SIZE;
                        loffset = loffset + MFT_FILE_SIZE;
                    }
                    else
                    {
                        l_lDataCounter = l_lDataCounter + SECTOR_SIZE;
                        loffset = loffset + SECTOR_SIZE;
                    }
                    continue;

                }
                CreateOrphanNode();
                GetAllOrphans();
                UpdateProgress(100);
                

            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : DoWorkAdvanceScanner()-->" + ex.Message);

            }
            
            return true;
        }

        #endregion  ADVANCED SCAN
        #region Save

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Save(ref FileMetaData p_objFileMetaData, ref string p_strTargetFilePath)
        {
            

            byte[] abydataBuffer = null;
            long l_lReadOffSet = p_objFileMetaData.m_lFileEntryOffsetOrClusterNo;
            int i_uiDataLen = MFT_FILE_SIZE;
            int iRetVal = 0;

            try
            {
                if (p_objFileMetaData.m_FILEFLAG == FILE_FLAGS.SYSTEM_)
                {
                    return false;
                }
                iRetVal = ReadData(out abydataBuffer, ref l_lReadOffSet, ref i_uiDataLen);
                RemoveSeqNoFromDataBuffer(ref abydataBuffer);
                return TraverseMFTFileEntry(ref p_objFileMetaData, ref p_strTargetFilePath, ref abydataBuffer);

            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("In FixedNTFSMAnager : Save()-->" + ex.Message);

                return false;
            }
            finally
            {
            }
          
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        unsafe private bool ReadSizeOfMFTEntry(ref byte[] f_bytDataBuffer,long p_lFileEntryOffset,ref long p_sizeofPartition, ArrayList p_objMFTRuns)
        {
            long l_lRunCluster = 0;
            ArrayList pobjArrayList = new ArrayList();
            System.Runtime.InteropServices.GCHandle gch;
            System.IntPtr pBufferData;
            string strFileName = string.Empty;
            UInt16 u_iFileNameLen = 0;
            bool bDeleted = false;
            uint i_uiOffset = 0;
            long l_lTotal = 0;
            try
            {
                HelperBaseClass.m_objLogFile.Error("FIxedNTFSManager : ReadMFTFileEntry() -> STARTED READING THE SIZE OF MFT");
                NTFS_MFT_FILE objMFTFile = new NTFS_MFT_FILE();
                gch = GCHandle.Alloc(f_bytDataBuffer, GCHandleType.Pinned);
                pBufferData = gch.AddrOfPinnedObject();
                Marshal.Copy(f_bytDataBuffer, 0, pBufferData, 84);
                objMFTFile = (NTFS_MFT_FILE)Marshal.PtrToStructure(pBufferData, typeof(NTFS_MFT_FILE));
                gch.Free();
                //Is deleted or Not
                bDeleted = !(Convert.ToBoolean((objMFTFile.usFlags) & 0x01));
                i_uiOffset = objMFTFile.usAttribOffset;
                while (true)
                {
                    // Out of marker..
                    if (!(i_uiOffset + 64 <= MFT_FILE_SIZE))
                    {
                        break;
                    }
                    NTFS_ATTRIBUTE objAttrib = new NTFS_ATTRIBUTE();
                    RESIDENT objResidentAttribute = new RESIDENT();
                    NONRESIDENT objNonResAttribute = new NONRESIDENT();
                    uint uiOffset = 0x00;
                    //Copy attribute header 
                    gch = GCHandle.Alloc(f_bytDataBuffer, GCHandleType.Pinned);
                    pBufferData = gch.AddrOfPinnedObject();
                    Marshal.Copy(f_bytDataBuffer, (int)i_uiOffset, pBufferData, 64);
                    objAttrib = (NTFS_ATTRIBUTE)Marshal.PtrToStructure(pBufferData, typeof(NTFS_ATTRIBUTE));
                    gch.Free();
                    // The resident or non-resident part of the header starts 16 bytes into the
                    // attribute, after the common fields.
                    uiOffset = i_uiOffset + 16;
                    //attribute resident/nonresident attribute
                    if (objAttrib.bytNonResFlag == 0)
                    {
                        try
                        {
                            gch = GCHandle.Alloc(f_bytDataBuffer, GCHandleType.Pinned);
                            pBufferData = gch.AddrOfPinnedObject();
                            Marshal.Copy(f_bytDataBuffer, (int)uiOffset, pBufferData, 08);
                            objResidentAttribute = (RESIDENT)Marshal.PtrToStructure(pBufferData, typeof(RESIDENT));
                            gch.Free();
                        }
                        catch (Exception exc)
                        {
                            HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + exc.Message + "\n" + exc.StackTrace);
                        }

                    }
                    else
                    {
                        try
                        {
                            gch = GCHandle.Alloc(f_bytDataBuffer, GCHandleType.Pinned);
                            pBufferData = gch.AddrOfPinnedObject();
                            Marshal.Copy(f_bytDataBuffer, (int)uiOffset, pBufferData, 48);
                            objNonResAttribute = (NONRESIDENT)Marshal.PtrToStructure(pBufferData, typeof(NONRESIDENT));
                            gch.Free();
                        }
                        catch (Exception exc)
                        {
                            HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + exc.Message + "\n" + exc.StackTrace);
                        }
                    }
                    // A type or full length of 1024 or more is taken as the end of the attribute
                    // list or as garbage, and stops the walk.
                    if (objAttrib.uiType >= 1024 || objAttrib.uiFullLength >= 1024)
                    {
                        break;
                    }
                    //DATA Attribute add
                    if (objAttrib.uiType == 0x80)
                    {
                        if (objAttrib.bytNonResFlag == 0)
                        {
                            try
                            {
                                long l_lResByAttrOffset = p_lFileEntryOffset + i_uiOffset + objResidentAttribute.usAttrOffset;
                                int i_NewDatalenth = Convert.ToInt32(objResidentAttribute.uiLength);
                            }
                            catch (Exception exc)
                            {
                                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + exc.Message + "\n" + exc.StackTrace);
                            }

                        }
                        else
                        {
                            byte bytRunHeader = 0;
                            byte bytLengthFieldSize = 0;
                            byte bytOffsetFieldSize = 0;
                            ArrayList objNTFSMultipleDataRunsentry = new ArrayList();
                            long lEntryLength = 0;

                            // The run list starts at usDatarunOffset, counted from the attribute's
                            // start. From here i_uiOffset walks the run bytes instead of the
                            // attributes.
                            i_uiOffset += objNonResAttribute.usDatarunOffset;
                            while (true)
                            {

                                bytRunHeader = f_bytDataBuffer[i_uiOffset];
                                HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + bytRunHeader.ToString());
                                i_uiOffset++;
                                // A zero header byte ends the run list.
                                if (!Convert.ToBoolean(bytRunHeader))
                                {
                                    break;
                                }
                                // The low nibble gives the byte count of the length field, and the
                                // high nibble gives the byte count of the offset field. For
                                // example, header 0x21 followed by 10 00 04 means 16 clusters
                                // starting 0x0400 = 1024 clusters on.
                                bytLengthFieldSize = Convert.ToByte(bytRunHeader & 0xF);
                                bytOffsetFieldSize = Convert.ToByte((bytRunHeader & 0xF0) >> 4);

                                //Data Length Attribute field value.
                                lEntryLength = 0;
                                pBufferData = new System.IntPtr(&lEntryLength);
                                // The length field is little-endian and is copied into the low
                                // bytes of a zeroed long. At most eight bytes are copied.
                                Marshal.Copy(f_bytDataBuffer, Convert.ToInt32(i_uiOffset), pBufferData, Math.Min(Convert.ToInt32(bytLengthFieldSize), sizeof(long)));
                                l_lTotal += lEntryLength;
                                // The offset field is signed and counts from the previous run;
                                // each run is kept, so that a fragmented $MFT is read whole.
                                l_lRunCluster += ReadDataRunOffset(f_bytDataBuffer, i_uiOffset + bytLengthFieldSize, bytOffsetFieldSize);
                                DataRun objMFTRun = new DataRun();
                                // Run size in bytes is clusters × bytes per sector × sectors per
                                // cluster. For example, 16 × 512 × 8 = 65536.
                                objMFTRun.m_lSizeinBytes = lEntryLength * Convert.ToInt64(BitConverter.ToUInt16(m_BootSector.BytesperSector, 0)) * m_BootSector.SectorsperCluster;
                                // The start sector is made absolute by adding the partition's
                                // first sector. For example, cluster 1000 with 8 sectors per
                                // cluster and the partition at sector 2048 gives 10048.
                                objMFTRun.m_uiOffsetInSectors = (uint)(l_lRunCluster * m_BootSector.SectorsperCluster + m_objPartitionMetaData.m_uiOffsetInSectors);
                                p_objMFTRuns.Add(objMFTRun);
                                // Skip the length and offset fields
                                i_uiOffset += bytLengthFieldSize;
                                i_uiOffset += bytOffsetFieldSize;
                                continue;
                            }
                            // The offset has moved past the runs, so the walk ends at the $DATA
                            // attribute, whose runs are all it needs.
                            break;
                        }
                    }
                    // Move reading pointer to next attribute..
                    i_uiOffset += objAttrib.uiFullLength;
                    // Max attribute prune to 15.
                    u_iFileNameLen++;
                    // A counter bounds the walk to sixteen attributes, so a record with broken
                    // lengths cannot loop forever.
                    if (u_iFileNameLen > 0x0F)
                    {
                        break;
                    }
                    continue;
                }

                // The summed cluster counts are turned into bytes with the same geometry as each
                // run.
                l_lTotal = l_lTotal * Convert.ToInt64(BitConverter.ToUInt16(m_BootSector.BytesperSector, 0)) * m_BootSector.SectorsperCluster;
                p_sizeofPartition = l_lTotal;
                return true;
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ReadMFTFileEntry() -> " + ex.Message);
                return false;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        unsafe private bool TraverseMFTFileEntry(ref FileMetaData p_objFileMetaData, ref string p_strTargetFilePath, ref byte[] p_bytFileEntry)
        {

            ArrayList pobjArrayList = new ArrayList();
            ExportFileManager pobjExportFile = null;
            // A buffer shorter than one record cannot be parsed, and is rejected before any header
            // is mapped.
            if (p_bytFileEntry.Length < MFT_FILE_SIZE)
            {
                return false;
            }
            System.Runtime.InteropServices.GCHandle gch;
            System.IntPtr pBufferData;
            string strFileName = string.Empty;
            UInt16 u_iFileNameLen = 0;
            bool bDeleted = false;
            uint i_uiOffset = 0;
            try
            {

                NTFS_MFT_FILE objMFTFile = new NTFS_MFT_FILE();
                gch = GCHandle.Alloc(p_bytFileEntry, GCHandleType.Pinned);
                pBufferData = gch.AddrOfPinnedObject();
                Marshal.Copy(p_bytFileEntry, 0, pBufferData, 84);
                objMFTFile = (NTFS_MFT_FILE)Marshal.PtrToStructure(pBufferData, typeof(NTFS_MFT_FILE));
                gch.Free();
                //Is deleted or Not
                bDeleted = !(Convert.ToBoolean((objMFTFile.usFlags) & 0x01));
                i_uiOffset = objMFTFile.usAttribOffset;
                // Reads file record attribute until End of file Record
                while (true)
                {
                    // Out of marker..
                    if (!(i_uiOffset + 64 <= MFT_FILE_SIZE))
                    {
                        break;
                    }
                    NTFS_ATTRIBUTE objAttrib = new NTFS_ATTRIBUTE();
                    RESIDENT objResidentAttribute = new RESIDENT();
                    NONRESIDENT objNonResAttribute = new NONRESIDENT();
                    //Copy attribute header 
                    gch = GCHandle.Alloc(p_bytFileEntry, GCHandleType.Pinned);
                    pBufferData = gch.AddrOfPinnedObject();
                    Marshal.Copy(p_bytFileEntry, (int)i_uiOffset, pBufferData, 64);
                    objAttrib = (NTFS_ATTRIBUTE)Marshal.PtrToStructure(pBufferData, typeof(NTFS_ATTRIBUTE));
                    gch.Free();

                    uint uiOffset = 0x00;
                    uiOffset = i_uiOffset + 16;
                    //attribute resident/nonresident attribute
                    if (objAttrib.bytNonResFlag == 0)
                    {
                        try
                        {
                            gch = GCHandle.Alloc(p_bytFileEntry, GCHandleType.Pinned);
                            pBufferData = gch.AddrOfPinnedObject();
                            Marshal.Copy(p_bytFileEntry, (int)uiOffset, pBufferData, 08);
                            objResidentAttribute = (RESIDENT)Marshal.PtrToStructure(pBufferData, typeof(RESIDENT));
                            gch.Free();
                        }
                        catch (Exception exc)
                        {
                            HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + exc.Message + "\n" + exc.StackTrace);
                        }

                    }
                    else
                    {
                        try
                        {
                            gch = GCHandle.Alloc(p_bytFileEntry, GCHandleType.Pinned);
                            pBufferData = gch.AddrOfPinnedObject();
                            Marshal.Copy(p_bytFileEntry, (int)uiOffset, pBufferData, 48);
                            objNonResAttribute = (NONRESIDENT)Marshal.PtrToStructure(pBufferData, typeof(NONRESIDENT));
                            gch.Free();
                        }
                        catch (Exception exc)
                        {
                            HelperBaseClass.m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + exc.Message + "\n" + exc.StackTrace);
                        }
                    }
                    // This applies the same garbage bounds as ReadSizeOfMFTEntry. A type or length
                    // of 1024 or more ends the walk with true and nothing exported.
                    if (objAttrib.uiType >= 1024 || objAttrib.uiFullLength >= 1024)
                    {
                        break;
                    }
                    //DATA Attribute add
                    if (objAttrib.uiType == 0x80)
                    {
                        if (objAttrib.bytNonResFlag == 0)
                        {
                            try
                            {
                                // Resident data is taken from the record, whose sector ends
                                // have their original bytes back.
                                int i_NewDatalenth = Convert.ToInt32(objResidentAttribute.uiLength);
                                byte[] buffResident = new byte[i_NewDatalenth];
                                Array.Copy(p_bytFileEntry, i_uiOffset + objResidentAttribute.usAttrOffset, buffResident, 0, i_NewDatalenth);
                                int iRetVal = i_NewDatalenth;
                                // A resident $DATA of zero length creates no file, and the method
                                // still returns true.
                                if (iRetVal > 0)
                                {
                                    pobjExportFile = new ExportFileManager(ref p_strTargetFilePath, ref p_objFileMetaData.m_strName);
                                    if (!pobjExportFile.OpenFile())
                                        return false;
                                    pobjExportFile.WriteData(ref buffResident);
                                    pobjExportFile.CloseFile();
                                }
                            }
                            catch (Exception exc)
                            {
                                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ReadFileData()-> " + exc.Message + "\n" + exc.StackTrace);
                            }

                        }
                        else
                        {
                            byte bytRunHeader = 0;
                            byte bytLengthFieldSize = 0;
                            byte bytOffsetFieldSize = 0;
                            ArrayList objNTFSMultipleDataRunsentry = new ArrayList();
                            Int64 l_lRunLength = 0;
                            UInt32 uiDataCurrent = 0u;
                            UInt32 uiDataprevious = 0u;

                            i_uiOffset += objNonResAttribute.usDatarunOffset;
                            while (true)
                            {

                                bytRunHeader = p_bytFileEntry[i_uiOffset];
                                i_uiOffset++;
                                if (!Convert.ToBoolean(bytRunHeader))
                                {
                                    break;
                                }
                                bytLengthFieldSize = Convert.ToByte(bytRunHeader & 0xF);
                                bytOffsetFieldSize = Convert.ToByte((bytRunHeader & 0xF0) >> 4);

                                //Data Length Attribute field value.
                                l_lRunLength = 0;
                                pBufferData = new System.IntPtr(&l_lRunLength);
                                Marshal.Copy(p_bytFileEntry, Convert.ToInt32(i_uiOffset), pBufferData, Math.Min(Convert.ToInt32(bytLengthFieldSize), sizeof(long)));
                                // Move past the length field
                                i_uiOffset += bytLengthFieldSize;
                                // When the offset field has zero bytes, the run has no clusters on
                                // disk. Its byte size is kept so WriteFileData can fill it with
                                // zeros.
                                if (bytOffsetFieldSize == 0)
                                {
                                    // A run with no offset field is sparse.
                                    DataRun objSparseRun = new DataRun();
                                    objSparseRun.m_lSizeinBytes = l_lRunLength * Convert.ToInt64(BitConverter.ToUInt16(m_BootSector.BytesperSector, 0)) * m_BootSector.SectorsperCluster;
                                    objSparseRun.m_bSparse = true;
                                    objNTFSMultipleDataRunsentry.Add(objSparseRun);
                                }
                                else
                                {
                                     //Data Offset Attribute value (this is a signed attribute)
                                    byte[] abyDataRunOffset = new Byte[bytOffsetFieldSize];
                                    uiDataCurrent = 0u;
                                    pBufferData = new System.IntPtr(&uiDataCurrent);
                                    // Up to four little-endian bytes of the offset field go into
                                    // uiDataCurrent. The full field is also copied into
                                    // abyDataRunOffset so that its top byte can be tested for
                                    // sign.
                                    Marshal.Copy(p_bytFileEntry, Convert.ToInt32(i_uiOffset), pBufferData, Math.Min(Convert.ToInt32(bytOffsetFieldSize), sizeof(uint)));

                                    // store partially read attribute field 2
                                    fixed (byte* p = &abyDataRunOffset[0])
                                    {
                                        System.IntPtr ptr = new System.IntPtr(p);
                                        System.Runtime.InteropServices.Marshal.Copy(p_bytFileEntry, Convert.ToInt32(i_uiOffset), ptr, Convert.ToInt32(bytOffsetFieldSize));
                                    }
                                    //Modify read offset for byte FILED 2 
                                    i_uiOffset += bytOffsetFieldSize;
                                    // A set top bit in the highest offset byte marks a backward
                                    // move. In that case the value left in uiDataCurrent by
                                    // CalculateNegDataRunOffset is subtracted from the running
                                    // cluster instead of added.
                                    if (abyDataRunOffset[bytOffsetFieldSize - 1] > 0x7f)
                                    {
                                        CalculateNegDataRunOffset(ref abyDataRunOffset, ref uiDataCurrent);
                                        uiDataprevious -= uiDataCurrent;
                                    }
                                    else
                                    {
                                        uiDataprevious += uiDataCurrent;
                                    }
                                    DataRun objDataRun = new DataRun();
                                    objDataRun.m_lSizeinBytes = l_lRunLength * Convert.ToInt64(BitConverter.ToUInt16(m_BootSector.BytesperSector, 0)) * m_BootSector.SectorsperCluster;
                                    // The running cluster number is made an absolute sector just
                                    // as in ReadSizeOfMFTEntry: cluster × sectors per cluster +
                                    // the partition's first sector.
                                    objDataRun.m_uiOffsetInSectors = uiDataprevious * m_BootSector.SectorsperCluster + m_objPartitionMetaData.m_uiOffsetInSectors;
                                    objNTFSMultipleDataRunsentry.Add(objDataRun);
                                }
                                continue;
                            }
                            if (objNTFSMultipleDataRunsentry.Count > 0)
                            {
                                Int64 lEarlierRunsSize = 0;
                                for (int i = 0; i < objNTFSMultipleDataRunsentry.Count - 1; i++)
                                {
                                    lEarlierRunsSize += ((DataRun)objNTFSMultipleDataRunsentry[i]).m_lSizeinBytes;
                                }
                                // The last run is cut to what remains of the file's real size
                                // after the earlier runs. For example, real size 10000 after runs
                                // of 4096 and 4096 leaves 1808 bytes. This stops cluster slack
                                // from being written.
                                Int64 lLastRunSize = p_objFileMetaData.m_lRealSize - lEarlierRunsSize;
                                ((DataRun)objNTFSMultipleDataRunsentry[objNTFSMultipleDataRunsentry.Count - 1]).m_lSizeinBytes = lLastRunSize;
                            }
                            //Load file 
                            if (!WriteFileData(ref p_strTargetFilePath, ref p_objFileMetaData, 
                                ref objNTFSMultipleDataRunsentry, ref pobjExportFile))
                            {
                                return false;
                            }
                        }
                        // The walk ends after the first $DATA attribute, whether resident or not.
                        // Later data attributes in the record are never exported.
                        break;
                    }
                    // Move reading pointer to next attribute..
                    i_uiOffset += objAttrib.uiFullLength;
                    // Max attribute prune to 15.
                    u_iFileNameLen++;
                    if (u_iFileNameLen > 0x0F)
                    {
                        break;
                    }
                    continue;
                }
                return true;
            }
            catch (Exception ex)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : ReadMFTFileEntry() -> " + ex.Message);
                return false;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool WriteFileData(ref string p_strTargetFilePath, ref FileMetaData p_objFileMetaData, ref ArrayList p_objNTFSMultipleDataRuns, ref ExportFileManager p_objExportFile)
        {

            //Write content
            long l_lCurrentOffset = -1;
            long l_lBytetToRead = -1;
            uint uiOffset = 0x0;
            int iCurrentSizeToRead = 0;
            int iBytesRead = -1;
            byte[] abydataBuffer = null;
            long l_lStartOffset = 0;
            long lwrite = 0;
            long lEntirelength = 0;
           
            int iNoOfClustersInDataRun;
            try
            {
                p_objExportFile = new ExportFileManager(ref p_strTargetFilePath, ref p_objFileMetaData.m_strName);
                if (!p_objExportFile.OpenFile())
                {
                    return false;
                }
                for (iNoOfClustersInDataRun = 0; iNoOfClustersInDataRun < p_objNTFSMultipleDataRuns.Count; iNoOfClustersInDataRun++)
                {

                    DataRun objCurrentDataRun = (DataRun)p_objNTFSMultipleDataRuns[iNoOfClustersInDataRun];
                    l_lBytetToRead = objCurrentDataRun.m_lSizeinBytes;
                    lwrite += l_lBytetToRead;
                    // The run's absolute byte offset is its start sector times bytes per sector.
                    l_lCurrentOffset = objCurrentDataRun.m_uiOffsetInSectors * Convert.ToInt64(BitConverter.ToInt16(m_BootSector.BytesperSector, 0));
                    if (p_objNTFSMultipleDataRuns.Count == 1)
                    {
                        // With a single run, the file's real size is read instead of the run's
                        // cluster-rounded size. For example, a 10000-byte file in a 12288-byte run
                        // copies 10000 bytes.
                        l_lBytetToRead = p_objFileMetaData.m_lRealSize;
                    }
                    else if ((iNoOfClustersInDataRun == p_objNTFSMultipleDataRuns.Count))
                    {
                        // For multiple clusters(in multi data run) file handle
                        l_lBytetToRead = p_objFileMetaData.m_lRealSize - (lwrite - l_lBytetToRead);
                    }
                    // The run is read a buffer at a time; a sparse run is written as zeros.
                    while (l_lBytetToRead > 0)
                    {
                        // Each chunk is the smaller of the bytes left in the run and BUFFER_SIZE,
                        // so the last chunk of a run is shorter.
                        iCurrentSizeToRead = Convert.ToInt32(Math.Min(l_lBytetToRead, BUFFER_SIZE));
                        if (objCurrentDataRun.m_bSparse)
                        {
                            abydataBuffer = new byte[iCurrentSizeToRead];
                            iBytesRead = iCurrentSizeToRead;
                        }
                        else
                        {
                            //Flush the cluster data to Disk File
                            iBytesRead = ReadData(out abydataBuffer, ref  l_lCurrentOffset, ref iCurrentSizeToRead);
                        }
                        // A zero or negative read ends only the current run. The loop goes on with
                        // the next run, and the method still returns true.
                        if (iBytesRead <= 0)
                        {
                            break;
                        }
                        p_objExportFile.WriteData(ref abydataBuffer);
                        // Both the read position and the remaining count move by the bytes
                        // actually returned, so a short read is continued from where it stopped.
                        l_lCurrentOffset += iBytesRead;
                        l_lBytetToRead -= iBytesRead;
                    }
                }
                p_objExportFile.CloseFile();
                return true;
            }
            catch (Exception exc)
            {
                HelperBaseClass.m_objLogFile.Error("DynamicNTFSManager : WriteData()-> " + exc.Message + "\n" + exc.StackTrace);
                return false;
            }
            finally
            {
                // The finally block closes the export file on every path out of the method,
                // including an exception after the file was opened.
                p_objExportFile?.CloseFile();
            }

        } 
        #endregion Save
    }
}
