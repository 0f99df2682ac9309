/*
 * Builds the list of partitions of a disk image by reading a partition table sector at a given
 * offset, recording each supported primary or logical entry and recursing into the chain of
 * extended boot records. For each recorded entry it reads the partition's first sector to refine
 * the type from the MBR byte into NTFS or a FAT variant. Results go into the public
 * m_AllPartitions list and names come from m_PartNo; both live as long as the object, while a set
 * of visited table offsets, cleared on each top-level call, stops a looping chain. Reads go
 * through the inherited ReadData, so the mapping passed to the constructor must be open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

using TORTEZA.PrinoVex.Recovery.HyperVEngine;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// This is use to identifies the valid and all partition from a Fixed Type VHD.
    /// </summary>
    public class PartitionManager : HelperBaseClass
    {
        #region Private Membes

        /// <summary>
        /// Count of partitions recorded so far; it is the number in each "PartitionN" name and is
        /// never reset.
        /// </summary>
        private int m_PartNo;

        /// <summary>
        /// Offsets of the partition tables already read in the current scan
        /// </summary>
        private HashSet<long> m_VisitedTableOffsets;

        #endregion

        #region public Members

        /// <summary>
        /// All Valid and Partitions stored in this arraylist
        /// </summary>
        public ArrayList m_AllPartitions;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_strVHDFilePath"></param>
        /// <param name="p_objMemMappedFile"></param>
        public PartitionManager(string p_strVHDFilePath, CMemoryMappedFile p_objMemMappedFile)
            : base(p_strVHDFilePath, p_objMemMappedFile)
        {
            m_PartNo = 1;
            m_AllPartitions = null;
            m_AllPartitions = new ArrayList();
            // This overwrites the 1 set above, so numbering starts from 0 and the first recorded
            // partition is named "Partition1".
            m_PartNo = 0;
            m_VisitedTableOffsets = new HashSet<long>();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a list of all the partitions for the provided Fixed VHD passed in by the user.
        /// </summary>
        /// <param name="p_lOffset">File offset to read data from</param>
        /// <param name="f_bFirstEBRFoundFlag">Boolean value to indicate if EBR is found or not</param>
        /// <param name="f_lFirstEBROffset">File offset for EBR</param>
        /// <returns></returns>
        public ArrayList ReadAllPartitions(ref long p_lOffset, bool f_bFirstEBRFoundFlag, long f_lFirstEBROffset)
        {
            // Results build up in m_AllPartitions across calls, so a second top-level scan appends
            // to the entries of the first; the return value is always that same list.
            int iReadStatus = 0;
            int iSize = SECTOR_SIZE;
            byte[] bytBuffer = new byte[iSize];
            PartitionMetaData objParMetaData = null;
            long lOffSet = 0;
            VHDCommonStructures.MBR_STRUCTURE_PARTITION_TBL objMbrPartTable;

            try
            {
                // Only a top-level call, with the flag false, forgets earlier tables; recursive
                // calls share the set, so a chain pointing back to a table already read ends
                // there.
                if (!f_bFirstEBRFoundFlag)
                {
                    m_VisitedTableOffsets.Clear();
                }
                m_VisitedTableOffsets.Add(p_lOffset);

                // Reads one sector; a result of zero or less adds no entries and the list is
                // returned unchanged.
                iReadStatus = ReadData(out bytBuffer, ref p_lOffset, ref iSize);
                if (iReadStatus > 0)
                {
                    objMbrPartTable = new VHDCommonStructures.MBR_STRUCTURE_PARTITION_TBL();
                    // The four 16-byte entries at offset 446 are copied over the start of the
                    // pinned buffer and the structure is read from there, so the buffer's first 64
                    // bytes no longer hold the sector's own data.
                    GCHandle Handle_Bytes_To_Struct = GCHandle.Alloc(bytBuffer, GCHandleType.Pinned);
                    IntPtr TempIntPtr = Handle_Bytes_To_Struct.AddrOfPinnedObject();
                    Marshal.Copy(bytBuffer, 446, TempIntPtr, 64);
                    objMbrPartTable = (VHDCommonStructures.MBR_STRUCTURE_PARTITION_TBL)Marshal.PtrToStructure(TempIntPtr,
                                                    typeof(VHDCommonStructures.MBR_STRUCTURE_PARTITION_TBL));
                    Handle_Bytes_To_Struct.Free();

                    //For-Loop executed four times as there are 4 partitions in the MBR Table
                    for (int iCnt = 0; iCnt < 4; iCnt++)
                    {
                        //If Found No Partition
                        if ((0 == objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE)
                            && (0 == objMbrPartTable.m_partition[iCnt].m_uiPartitionOffest)
                            && (0 == objMbrPartTable.m_partition[iCnt].m_uiPartitionSize))
                        {
                            // An entry whose type, start and size are all zero ends the table, so
                            // no entry after it is read.
                            break;
                        }

                        // Check in MBR for Extended Partitions
                        if ((byte)VHDCommonStructures.PARTITION_TYPE.EXTENDED_WITH_CHS == objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE
                            || (byte)VHDCommonStructures.PARTITION_TYPE.EXTENDED_WITH_LBA == objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE)
                        {
                            // In the MBR an extended entry's start is relative to this table and
                            // fixes the first EBR; every link found later counts from that first
                            // EBR. With the MBR at 0 and a start of 2048, the first EBR is at
                            // 1048576 bytes, and a link of 4096 in it points to 1048576 + 2097152
                            // = 3145728.
                            if (!f_bFirstEBRFoundFlag)
                            {
                                lOffSet = p_lOffset + (objMbrPartTable.m_partition[iCnt].m_uiPartitionOffest * (long)SECTOR_SIZE);
                                f_lFirstEBROffset = lOffSet;
                                // Setting the flag here also makes any later extended entry in
                                // this same table count from the first EBR.
                                f_bFirstEBRFoundFlag = true;
                            }
                            else
                            {
                                lOffSet = f_lFirstEBROffset + (objMbrPartTable.m_partition[iCnt].m_uiPartitionOffest * (long)SECTOR_SIZE);
                            }
                            // A table offset already in the set is logged and skipped rather than
                            // recursed into, which keeps a circular chain from recursing without
                            // end.
                            if (m_VisitedTableOffsets.Contains(lOffSet))
                            {
                                m_objLogFile.Error("PartitionManager : ReadAllPartitions()-> Partition table at offset " + lOffSet + " already read");
                                continue;
                            }
                            // The returned list is ignored because the recursive call adds to the
                            // same m_AllPartitions.
                            ReadAllPartitions(ref lOffSet, f_bFirstEBRFoundFlag, f_lFirstEBROffset);
                        }
                        else
                        {
                            objParMetaData = new PartitionMetaData();

                            // The MBR type byte is cast straight to the enum; a byte with no named
                            // value still passes the cast and is skipped by the check below.
                            objParMetaData.m_PARTITION_TYPE =  (VHDCommonStructures.PARTITION_TYPE)objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE;

                            if (((byte)VHDCommonStructures.PARTITION_TYPE.EXTENDED_WITH_CHS != objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE) &&
                                ((byte)VHDCommonStructures.PARTITION_TYPE.EXTENDED_WITH_LBA != objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE) &&
                                ((byte)VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_CHS != objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE) &&
                                ((byte)VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_LBA != objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE) &&
                                ((byte)VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS != objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE) &&
                                ((byte)VHDCommonStructures.PARTITION_TYPE.FAT32X_WITH_LBA != objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE) &&
                                ((byte)VHDCommonStructures.PARTITION_TYPE.NTFS != objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE) &&
                                ((byte)VHDCommonStructures.PARTITION_TYPE.FAT12_WITH_LBA != objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE) &&
                                ((byte)VHDCommonStructures.PARTITION_TYPE.FAT16_DOS3_1 != objMbrPartTable.m_partition[iCnt].m_bytPARTITION_TYPE))
                            {
                                // An unsupported type is passed over, and the later entries in
                                // this table are still read.
                                continue;
                            }
                            // Counted only after the type check, so skipped entries leave no gap
                            // in the names.
                            m_PartNo++;

                            //Each element of the arraylist should contain ->  Partition Offset, Size of partion, Partition name and FirstDataEntryBlockOffset.
                            //Convert the Logical offset we got for the MBR into Physical offset.   
                            objParMetaData.m_uiOffsetInSectors = (uint)(p_lOffset / SECTOR_SIZE) + objMbrPartTable.m_partition[iCnt].m_uiPartitionOffest;
                            objParMetaData.m_uiTotalSizeInSectors = objMbrPartTable.m_partition[iCnt].m_uiPartitionSize;

                            //These are in bytes.
                            objParMetaData.m_lOffsetInBytes = p_lOffset + (objMbrPartTable.m_partition[iCnt].m_uiPartitionOffest * (long)SECTOR_SIZE);

                            //Find The Type Of The Partition
                            objParMetaData.m_PARTITION_TYPE = PartitionTypeFinderFromBootSector(objParMetaData.m_lOffsetInBytes, SECTOR_SIZE, objParMetaData.m_PARTITION_TYPE);

                            // The table's offset plus the partition length in bytes: with the
                            // table at 1048576 and 204800 sectors, 1048576 + 204800 * 512 =
                            // 105906176.
                            objParMetaData.m_lTotalSizeInBytes = p_lOffset + (objMbrPartTable.m_partition[iCnt].m_uiPartitionSize * (long)SECTOR_SIZE);

                            // The partition length alone: 204800 sectors give 104857600 bytes.
                            objParMetaData.m_lActualSizeInBytes = objMbrPartTable.m_partition[iCnt].m_uiPartitionSize * (long)SECTOR_SIZE;

                            objParMetaData.m_strPartitionName = "Partition" + m_PartNo;

                            m_AllPartitions.Add(objParMetaData);
                        }
                    }
                }
            }
            catch (Exception objException)
            {
                // An exception ends only this table's loop; it is logged and the entries gathered
                // so far, including any from nested tables, are returned.
                m_objLogFile.Error("PartitionManager : ReadAllPartitions()->" + objException);
            }
            return m_AllPartitions;
        }

        /// <summary>
        /// Reads p_Size bytes at the partition start and compares the OEM name field from byte 3
        /// onward against fixed byte patterns: one pattern gives NTFS, three give a FAT type
        /// refined by FATPartitionTypeFinder, and any other content keeps p_oldPartitionType.
        /// </summary>
        public VHDCommonStructures.PARTITION_TYPE PartitionTypeFinderFromBootSector(long p_loffset, int p_Size, VHDCommonStructures.PARTITION_TYPE p_oldPartitionType)
        {
            byte[] byteBootSector = null;
            int iBytesRead = 0;
            VHDCommonStructures.PARTITION_TYPE curPartitionType = p_oldPartitionType;
            try
            {
                // Callers pass one sector; every index tested below lies within the first 12
                // bytes.
                iBytesRead = ReadData(out byteBootSector, ref p_loffset, ref p_Size);

                if (iBytesRead > 0)
                {
                    if ((byteBootSector[3] == 0x4E) && (byteBootSector[4] == 0x54) && (byteBootSector[5] == 0x46) && (byteBootSector[6] == 0x53))
                    {
                        curPartitionType = VHDCommonStructures.PARTITION_TYPE.NTFS;
                    }
                    else if
                      (
                        //FAT32 xp
                        (byteBootSector[3] == 0x4D) && (byteBootSector[4] == 0x53) && (byteBootSector[5] == 0x44) && (byteBootSector[6] == 0x4F) && (byteBootSector[7] == 0x53) && (byteBootSector[8] == 0x35) && (byteBootSector[9] == 0x2E) && (byteBootSector[10] == 0x30) && (byteBootSector[11] == 0x00)
                        //FAT32 windows 7
                        || (byteBootSector[3] == 0x50) && (byteBootSector[4] == 0x4B) && (byteBootSector[5] == 0x57) && (byteBootSector[6] == 0x49) && (byteBootSector[7] == 0x4E) && (byteBootSector[8] == 0x34) && (byteBootSector[9] == 0x2E) && (byteBootSector[10] == 0x31) && (byteBootSector[11] == 0x00)
                        //FAT32 window Vista
                        || (byteBootSector[3] == 0x4D) && (byteBootSector[4] == 0x53) && (byteBootSector[5] == 0x57) && (byteBootSector[6] == 0x49) && (byteBootSector[7] == 0x4E) && (byteBootSector[8] == 0x34) && (byteBootSector[9] == 0x2E) && (byteBootSector[10] == 0x31) && (byteBootSector[11] == 0x00)
                      )
                    {
                        // FAT32_WITH_CHS is only a starting value; FATPartitionTypeFinder replaces
                        // it based on the file system label.
                        curPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS;
                        curPartitionType = FATPartitionTypeFinder(ref byteBootSector, curPartitionType);
                    }
                }
                else
                {
                    m_objLogFile.Error("InSide PartitionManager : PartitionTypeFinderFromBootSector()   Error In Reading The Boot Sector");
                    return p_oldPartitionType;
                }
                // Both branches give the same result, so the method returns curPartitionType either
                // way.
                if (curPartitionType == p_oldPartitionType)
                {
                    curPartitionType = p_oldPartitionType;
                }
                else
                {
                    return curPartitionType;
                }

            }
            catch (Exception objException)
            {
                // After an exception the method returns the type set before it, which is
                // p_oldPartitionType unless a pattern had matched.
                m_objLogFile.Error("Inside PartitionManager : PartitionTypeFinderFromBootSector()" + objException.Message + objException.StackTrace);
            }
            return curPartitionType;
        }

        /// <summary>
        /// This method will identify the Partition type from the Boot Sector .
        /// </summary>
        /// <param name="p_byteBootSector">Boot Sector data as a byte array</param>
        /// <param name="p_FATOldPartitionType">The input is passed in as a FAT Partition type.</param>
        /// <returns></returns>
        public VHDCommonStructures.PARTITION_TYPE FATPartitionTypeFinder(ref byte[] p_byteBootSector, VHDCommonStructures.PARTITION_TYPE p_FATOldPartitionType)
        {
            // Reads the boot sector first as a FAT32 layout and then, if that label does not
            // match, as a FAT16 layout; an exact "FAT32" gives FAT32_WITH_CHS, an exact "FAT16"
            // gives FAT16_WITH_LBA, and every other label gives FAT12_WITH_LBA.
            VHDCommonStructures.FAT32_BOOT_SECTOR pFAT32MetaData;
            VHDCommonStructures.FAT16_BOOT_SECTOR pFAT16MetaData;

            VHDCommonStructures.PARTITION_TYPE curPartitionType = p_FATOldPartitionType;
            string strFileSysType = string.Empty;
            try
            {
                pFAT32MetaData = new VHDCommonStructures.FAT32_BOOT_SECTOR();

                GCHandle handle = GCHandle.Alloc(p_byteBootSector, GCHandleType.Pinned);
                IntPtr iPtr = handle.AddrOfPinnedObject();
                // The buffer must hold at least 84 bytes, or this throws and the input type is
                // returned.
                Marshal.Copy(p_byteBootSector, 0, iPtr, 84);

                pFAT32MetaData = (VHDCommonStructures.FAT32_BOOT_SECTOR)Marshal.PtrToStructure(iPtr,
                (typeof(VHDCommonStructures.FAT32_BOOT_SECTOR)));

                handle.Free();

                strFileSysType = new System.Text.ASCIIEncoding().GetString(pFAT32MetaData.VolumeFileSystem);
                // Trim strips the space padding around the label, so "FAT32   " compares equal;
                // zero-byte padding is not whitespace and would make the compare fail.
                strFileSysType = strFileSysType.Trim();

                if (strFileSysType.Equals("FAT32"))
                {
                    curPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS;
                }
                else
                {
                    //Find out if special type fs is there
                    pFAT16MetaData = new VHDCommonStructures.FAT16_BOOT_SECTOR();

                    //Copy from Buffer to Structure
                    handle = GCHandle.Alloc(p_byteBootSector, GCHandleType.Pinned);
                    iPtr = handle.AddrOfPinnedObject();
                    Marshal.Copy(p_byteBootSector, 0, iPtr, 84);

                    pFAT16MetaData = (VHDCommonStructures.FAT16_BOOT_SECTOR)Marshal.PtrToStructure(iPtr,
                                                        (typeof(VHDCommonStructures.FAT16_BOOT_SECTOR)));

                    handle.Free();

                    strFileSysType = new System.Text.ASCIIEncoding().GetString(pFAT16MetaData.FileSystemType);
                    strFileSysType = strFileSysType.Trim();

                    if (strFileSysType.Equals("FAT16"))
                    {
                        curPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_LBA;
                    }
                    else
                    {
                        curPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT12_WITH_LBA;
                    }
                }
            }
            catch (Exception exObj)
            {
                // On an exception the type already set is returned, which is the input unless the
                // FAT32 check had already matched.
                m_objLogFile.Error("In PartitionManager : FATPartitionTypeFinder " + exObj.Message + exObj.StackTrace);
            }

            return curPartitionType;
        }

        #endregion
    }
}
