/*
 * Reads a dynamic VHD image and rebuilds what it holds: the footer's data offset leads to the
 * dynamic disk header, the header leads to the block allocation table (BAT), and BAT index 0 leads
 * to the MBR, whose entries and EBR chain become PartitionMetaData objects. getBlockIndex and
 * ReadOffsetFromBlockAllocationTable turn a virtual-disk sector into a file offset, and
 * GetSectorOnDisk does the reverse. ReadMFTFileEntry turns NTFS records into tree nodes and file
 * rows sent to VHDManager. Entries whose parent folder is not known yet wait in a queue until
 * GetAllOrphans places them. The header must be read first, and CreateMachineNode and
 * CreateOrphanNode must run before records are read.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TORTEZA.PrinoVex.Recovery.HyperVEngine;
namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    #region DynamicVHD
    /// <summary>
    /// Class declared for all major functionality for the Dynamic VHD parsing code for the MBR,EBR,vHd header.All the VHD related code goes here.
    /// This file would be used for Both Standalone VHD recovery code as well as the VMDK Code.
    /// </summary>
    [Serializable]
    public class DynamicVHD : HelperBaseClass
    {
        /// <summary>
        /// Counts every non-extended entry ReadAllPartitions accepts; the running value names each
        /// one, so the first becomes "Partition 1". Only the constructors set it back to 0.
        /// </summary>
        private Int32 m_iPartitionCnt;
        /// <summary>
        /// PartitionMetaData objects in the order ReadAllPartitions finds them, depth first through
        /// the EBR chain. The default constructor leaves it null. The copying constructor takes the
        /// same list instance, not a copy.
        /// </summary>
        protected ArrayList m_AllPartitions;
       


        /// <summary>
        /// Footer given by the caller; its multi-byte fields are read here as big-endian.
        /// DATA_OFFSET locates the dynamic disk header, and DISK_TYPE must read 3 before the header
        /// is read.
        /// </summary>
        protected VHDCommonStructures.VHD_FOOTER m_VHDFooter;

        /// <summary>
        /// Filled only by ReadDynamicDiskHeader, or carried over by the copying constructor. Its
        /// byte arrays are null until then. GetBlockSizeInBytes, getBlockIndex and both BAT readers
        /// need GetAllPartitions or ReadDynamicDiskHeaderForDeepScan to have succeeded first.
        /// </summary>
        protected DynamicDiskHeader m_DynamicDiskHeader;
        /// <summary>
        /// Block number and sector-in-block last computed by ReadAllPartitions for an EBR or
        /// partition start. Each step overwrites it, so after a walk it holds only the last value.
        /// </summary>
        public DATAOFFSET m_DataOffset;
        /// <summary>
        /// Filled by ReadAllPartitionSectorsFromBlockAllocationTable. Each key is a BAT entry index
        /// as a decimal string, and its value is the raw entry, the block's start in sectors.
        /// Entries of four 0xFF bytes are left out, so a missing key means nothing was stored for
        /// that block.
        /// </summary>
        protected Hashtable m_objBlockAllocationTable;

        /// <summary>
        /// Owner that gets progress, timing, tree and file-row updates and answers IsScan and
        /// IsSave. Its m_objFilesTable supplies the table name used in every NodeData and the Rows
        /// that file entries go into.
        /// </summary>
        protected VHDManager m_objVHDMgr;

        /// <summary>
        /// Maps a folder's sequence number string to its TreeNode once the node has been passed to
        /// the manager. Extra roots and re-seen folders use composite keys: "$ROOT" + m_iRootCount
        /// + sequence. A file or folder is attached only when its parent's key is here; otherwise
        /// it waits in m_objOrphanBufferQueue.
        /// </summary>
        protected Hashtable m_objDIRMapSeqToPath;

        /// <summary>
        /// Holds TreeObject entries (a folder node plus its parent sequence) and FileMetaData
        /// entries whose parent was not yet in the map. GetAllOrphans drains it after the scan.
        /// RemoveParentFromQueue rebuilds it, keeping the order of everything it does not take out.
        /// </summary>
        protected Queue m_objOrphanBufferQueue;

        /// <summary>
        /// Set only by the copying constructor, to the partition the new instance works on.
        /// </summary>
        protected PartitionMetaData m_objPartitionMetaData;


        /// <summary>
        /// Top of the tree, made by CreateMachineNode. CreateOrphanNode and the first "." root
        /// folder are attached under it, so it must exist before either runs.
        /// </summary>
        private TreeNode m_objMachineNode;
        /// <summary>
        /// Made by CreateOrphanNode. GetAllOrphans reads its NodeData sequence number as the parent
        /// for ancestors with none and for placeholder folders, so it must exist before
        /// GetAllOrphans runs.
        /// </summary>
        private TreeNode m_objLostFolders;

        /// <summary>
        /// Starts at 1 and rises each time a "." folder is attached as an extra root. While it is
        /// above 1, children of sequence "5" go under the newest "$ROOT{m_iRootCount-1}5" node
        /// instead of the node keyed "5".
        /// </summary>
        private Int32 m_iRootCount;

        /// <summary>
        /// Partition-table sectors already read, keyed by their file offset as a boxed Int64.
        /// GetAllPartitions replaces it before each walk. NonSerialized keeps it out of binary
        /// serialization of the instance.
        /// </summary>
        [NonSerialized]
        private Hashtable m_objVisitedPartitionTableOffsets;

        /// <summary>
        /// This is the internal class structure used for getting the Block Index to search in the BAT and get the corresponding offset for it.
        /// </summary>
        public struct DATAOFFSET
        {
            /// <summary>
            /// Index into the BAT: the virtual-disk sector divided by the block size in sectors.
            /// </summary>
            public uint m_uiBlockNumber;
            /// <summary>
            /// Remainder of that division. Times SECTOR_SIZE, it is the byte distance past the
            /// block's data start.
            /// </summary>
            public uint m_uiSectorInBlock;
        }

        /// <summary>
        /// This is the internal structure to define the disk header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
        protected struct DynamicDiskHeader
        {
            /// <summary>
            /// This is sig for Dynamic disk.it will be "cxsparse".
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] COOKIE;

            /// <summary>
            /// This will be set to 0xFFFFF in all version of Virtual PC
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] DATA_OFFSET;

            /// <summary>
            /// absolute byte offset of the start of the BAT(Block Allocation Table)
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] TABLE_OFFSET;

            /// <summary>
            ///  This is the version for the current vhd header.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] HEADER_VERSION;

            /// <summary>
            /// This field shows number of entries in BAT.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] MAX_TABLE_ENTRIES;

            /// <summary>
            /// This is the block size in bytes. Default is 200000h(2MB).
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] BLOCK_SIZE;

            /// <summary>
            /// One's comp of sum of bys in the header
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] CHECKSUM;
        }//End of structure DynamicDiskHeader

        /// <summary>
        /// Only the counters are set; m_AllPartitions, the map, the queue and m_objVHDMgr stay
        /// null. An instance made this way needs those assigned before the partition or tree
        /// methods are used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DynamicVHD()
        {
            m_iPartitionCnt = 0;
            m_AllPartitions = null;
            m_iRootCount = 1;
            m_iPartitionCnt = 0;
        }

        /// <summary>
        /// Passes the file path, the memory-mapped file and the manager's scan type to
        /// HelperBaseClass, from which ReadData, SECTOR_SIZE, BUFFER_SIZE, MFT_FILE_SIZE and
        /// m_objLogFile are inherited. The header, BAT table and visited set stay unset until
        /// GetAllPartitions or ReadDynamicDiskHeaderForDeepScan runs.
        /// </summary>
        public DynamicVHD(VHDManager p_objVHDMgr, ref VHDCommonStructures.VHD_FOOTER p_VHDFooter, ref string p_strVHDFilePath, ref CMemoryMappedFile p_objCMemoryMappedFile)
            : base(p_strVHDFilePath, p_objCMemoryMappedFile, p_objVHDMgr.m_scanSelectedScanType)
        {
            m_iPartitionCnt = 0;
            m_iRootCount = 1;
            // Each instance gets a fresh list, map and queue here. The copying constructor then
            // replaces the list with the reader's.
            m_AllPartitions = new ArrayList();
            m_VHDFooter = p_VHDFooter;
            m_objVHDMgr = p_objVHDMgr;
            m_objDIRMapSeqToPath = new Hashtable();
            m_objOrphanBufferQueue = new Queue();
        }

        /// <summary>
        /// Makes a partition manager from a reader: it shares the reader's image and VHDManager,
        /// carries over the dynamic disk header, block allocation table and partitions read, and
        /// starts with an empty tree.
        /// </summary>
        protected DynamicVHD(ref DynamicVHD p_objDynamicVHD, ref PartitionMetaData p_objPartitionMetaData)
            : this(p_objDynamicVHD.m_objVHDMgr, ref p_objDynamicVHD.m_VHDFooter, ref p_objDynamicVHD.m_strVHDFilePath, ref p_objDynamicVHD.m_objCMemoryMappedFile)
        {
            // The partition list and BAT table are shared by reference with the source, so entries
            // added through either instance show in both. The map and queue stay the new, empty
            // ones from the chained constructor.
            m_AllPartitions = p_objDynamicVHD.m_AllPartitions;
            m_DynamicDiskHeader = p_objDynamicVHD.m_DynamicDiskHeader;
            m_objBlockAllocationTable = p_objDynamicVHD.m_objBlockAllocationTable;
            m_objPartitionMetaData = p_objPartitionMetaData;
        }

        /// <summary>
        /// This function is used to check whether the Scan Process is Running.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsScan()
        {
            // The BAT reader, ReadMFTFileEntry and GetAllOrphans poll this and stop early once it
            // returns false.
            return m_objVHDMgr.IsScan();
        }

        /// <summary>
        /// This function is used to check whether the save Process is Running.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsSave()
        {
            return m_objVHDMgr.IsSave();
        }

        /// <summary>
        /// This function is used to update the time after a certain iteration.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateTime()
        {
            // Called once per BAT entry and once per buffer read, so a long table makes many calls
            // to the manager.
            m_objVHDMgr.UpdateTime();
        }

        /// <summary>
        /// This function is used to update the progress bar.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UpdateProgress(Int32 p_iPercentage)
        {
            m_objVHDMgr.UpdateProgress(p_iPercentage);
        }

        /// <summary>
        /// This function is used to create the Machine root node.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool CreateMachineNode()
        {
            try
            {
                // Text and Name are both the local computer's name. The NodeData pairs it with the
                // files table name and marks it not deleted. The same node is passed as both child
                // and parent to UpdateFolderDetails. Any exception is logged and returns false.
                m_objMachineNode = new TreeNode(Environment.MachineName);
                m_objMachineNode.Name = Environment.MachineName;

                NodeData objNodeData = new NodeData();
                objNodeData.setNodeData(Environment.MachineName, m_objVHDMgr.m_objFilesTable.TableName, false);

                m_objMachineNode.Tag = objNodeData;

                ParamsForProgress objParaForProgress = new ParamsForProgress(null, m_objMachineNode, m_objMachineNode);
                m_objVHDMgr.UpdateFolderDetails(objParaForProgress);

                return true;
            }
            catch (Exception objException)
            {

                m_objLogFile.Error("DynamicVHD : CreateMachineNode() ->" + objException.Message);
                return false;
            }
        }

        /// <summary>
        /// This function is used to create a orphan node in the treeview.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool CreateOrphanNode()
        {
            try
            {
                // Must follow CreateMachineNode, whose node is passed as the parent in
                // ParamsForProgress below.
                m_objLostFolders = new TreeNode("LostFolders");
                m_objLostFolders.Name = "LostFolders";

                NodeData objNodeData = new NodeData();
                objNodeData.setNodeData("LostFolders", m_objVHDMgr.m_objFilesTable.TableName, false);

                m_objLostFolders.Tag = objNodeData;

                ParamsForProgress objParaForProgress = new ParamsForProgress(null, m_objLostFolders, m_objMachineNode);
                m_objVHDMgr.UpdateFolderDetails(objParaForProgress);

                // Registering the node under its NodeData sequence number lets entries whose
                // parent is that number attach to it. On a second call Hashtable.Add throws for
                // the existing key, and the catch returns false.
                m_objDIRMapSeqToPath.Add(objNodeData.m_strSeqNo, m_objLostFolders);

                return true;
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : CreateMachineNode() ->" + objException.Message);
                return false;
            }
        }


        /// <summary>
        /// This function is used to read the Dynamic Disk Header.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadDynamicDiskHeader()
        {
            // Reads one sector at the file offset held in the footer's DATA_OFFSET and lays it
            // over DynamicDiskHeader. Only the first 40 bytes are used: three eight-byte arrays,
            // then four four-byte arrays.
            byte[] bytDataOffset = new byte[8];
            int iReturnValue = 0;
            int iSize = Convert.ToInt32(SECTOR_SIZE);
            Byte[] bytBuffer = new Byte[iSize];

            Int64 iOffsetOfDiskSig = 0;

            /// <summary>
            /// Store the value for the data offset read from the footer buffer.
            /// </summary>
            bytDataOffset[7] = m_VHDFooter.DATA_OFFSET[0];
            bytDataOffset[6] = m_VHDFooter.DATA_OFFSET[1];
            bytDataOffset[5] = m_VHDFooter.DATA_OFFSET[2];
            bytDataOffset[4] = m_VHDFooter.DATA_OFFSET[3];
            bytDataOffset[3] = m_VHDFooter.DATA_OFFSET[4];
            bytDataOffset[2] = m_VHDFooter.DATA_OFFSET[5];
            bytDataOffset[1] = m_VHDFooter.DATA_OFFSET[6];
            bytDataOffset[0] = m_VHDFooter.DATA_OFFSET[7];

            try
            {
                // The footer bytes were copied in reverse above, turning the big-endian field into
                // the order BitConverter reads on a little-endian host. Example: stored bytes 00
                // 00 00 00 00 00 02 00 give offset 512.
                iOffsetOfDiskSig = System.BitConverter.ToInt64(bytDataOffset, 0);

                // A result of 0 or less leaves m_DynamicDiskHeader as it was, and the method
                // returns false.
                iReturnValue = ReadData(out bytBuffer, ref iOffsetOfDiskSig, ref iSize);
                if (iReturnValue > 0)
                {
                    m_DynamicDiskHeader = new DynamicDiskHeader();

                    // The buffer is pinned so PtrToStructure can read it at a fixed address, and
                    // the handle is freed right after. An exception from the read or the
                    // conversion is logged and returns false.
                    GCHandle handle = GCHandle.Alloc(bytBuffer, GCHandleType.Pinned);
                    IntPtr rBuff = handle.AddrOfPinnedObject();

                    m_DynamicDiskHeader = (DynamicDiskHeader)Marshal.PtrToStructure(rBuff, typeof(DynamicDiskHeader));
                    handle.Free();
                }
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : ReadDynamicDiskHeader()-> " + objException);
                iOffsetOfDiskSig = 0;
                return false;
            }
            return iReturnValue > 0;
        }//End for function ReadDynamicDiskHeader().

        /// <summary>
        /// This function is used to get the block size in bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool GetBlockSizeInBytes(out uint p_uiBlockSizeInBytes)
        {
            // Reverses the four big-endian BLOCK_SIZE bytes: stored 00 20 00 00 gives 0x200000,
            // that is 2 MB. A zero field gives 0, and getBlockIndex catches the division by zero
            // that follows.
            p_uiBlockSizeInBytes = 0;
            byte[] bytBlockSize = new byte[4];

            bytBlockSize[3] = m_DynamicDiskHeader.BLOCK_SIZE[0];
            bytBlockSize[2] = m_DynamicDiskHeader.BLOCK_SIZE[1];
            bytBlockSize[1] = m_DynamicDiskHeader.BLOCK_SIZE[2];
            bytBlockSize[0] = m_DynamicDiskHeader.BLOCK_SIZE[3];
            try
            {

                p_uiBlockSizeInBytes = System.BitConverter.ToUInt32(bytBlockSize, 0);
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicFat32Manager : GetBlockSizeInBytes() -> " + objException.Message + "\n" + objException.StackTrace);
                p_uiBlockSizeInBytes = 0;
                return false;
            }
            return true;
        }//End of function GetBlockSizeInBytes.

        /// <summary>
        /// This function is used to read all the Partition Sectors from the Block Allocation Table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadAllPartitionSectorsFromBlockAllocationTable(ref long p_lStartBlockOffset, ref long p_lEndBlockOffset, ref long p_lBATOffset)
        {
            // Both offsets are byte positions inside the BAT area of the file. lIndexToGo is the
            // start's distance from the BAT, so (lIndexToGo + bytes consumed) / 4 is the index of
            // the entry under the cursor. Example: BAT at 1536 and start at 1544 give lIndexToGo
            // 8, so the first entry is stored under key "2". The caller's start variable is
            // advanced in place, by ref.
            long lIndexToGo = p_lStartBlockOffset - p_lBATOffset;

            Int32 iBAT;
            Int32 iReadCount = 0;
            // If start is not below end, the loop never runs and the method returns true with an
            // empty table.
            Int32 iBytesRead = -1;
            int iBufferSize = Convert.ToInt32(BUFFER_SIZE);
            uint uiBATValueForReading = 0;
            byte[] bytBATValueForReading = new byte[4];
            byte[] bytBuffer;

            try
            {
                // A new table replaces any earlier one, so after each call it holds only the range
                // just read.
                m_objBlockAllocationTable = new Hashtable();
                while (p_lStartBlockOffset < p_lEndBlockOffset)
                {
                    /// <summary>
                    /// Update the time to the percentage bar.
                    /// </summary>
                    UpdateTime();
                    if (!IsScan())
                    {
                        return false;
                    }
                    iBAT = 0;
                    // Reads up to BUFFER_SIZE bytes at the cursor. The inner loop walks them four
                    // bytes at a time until the buffer or the range runs out. A read of 0 or fewer
                    // bytes ends the method with false.
                    iBytesRead = ReadData(out bytBuffer, ref p_lStartBlockOffset, ref iBufferSize);
                    if (iBytesRead >= 0)
                    {
                        while (iBAT < iBytesRead && p_lStartBlockOffset < p_lEndBlockOffset)
                        {
                            UpdateTime();
                            if (!IsScan())
                            {
                                return false;
                            }
                            /// <summary>
                            /// Start reading byte by manipulating it in integer for the BATValue
                            /// </summary>
                            bytBATValueForReading[3] = bytBuffer[iBAT];
                            bytBATValueForReading[2] = bytBuffer[iBAT + 1];
                            bytBATValueForReading[1] = bytBuffer[iBAT + 2];
                            bytBATValueForReading[0] = bytBuffer[iBAT + 3];

                            try
                            {
                                // An entry of four 0xFF bytes is not stored, so only entries
                                // holding a sector offset reach the table.
                                if (bytBATValueForReading[3] != 0xff || bytBATValueForReading[2] != 0xff || bytBATValueForReading[1] != 0xff || bytBATValueForReading[0] != 0xff)
                                {
                                    uiBATValueForReading = System.BitConverter.ToUInt32(bytBATValueForReading, 0);
                                    // The key is the entry index as a decimal string, and the
                                    // value is the entry read big-endian (bytes 00 00 10 03 give
                                    // 0x1003). Hashtable.Add throws on a repeated key; the inner
                                    // catch logs it and the walk goes on.
                                    m_objBlockAllocationTable.Add((Convert.ToInt64((lIndexToGo + iReadCount + iBAT) / 4)).ToString(), uiBATValueForReading);
                                }
                            }
                            catch (Exception objException)
                            {
                                m_objLogFile.Error("DynamicVHD : ReadAllPartitionSectorsFromBlockAllocationTable()->" + objException.Message);
                            }

                            // Cursor and buffer index move together, so the next ReadData starts
                            // where this buffer was left.
                            p_lStartBlockOffset += 4;
                            iBAT += 4;
                        }//End of While Loop
                        iReadCount += iBytesRead;
                    }//End of If Loop
                    if (iBytesRead <= 0)
                    {
                        return false;
                    }
                }//End of While
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : ReadAllPartitionSectorsFromBlockAllocationTable()->" + objException.Message);
                return false;
            }
            return true;
        }//End of function ReadAllPartitionSectorsFromBlockAllocationTable
        /// <summary>
        /// This function is used to get all the Partitions from the Block Allocation Table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool GetAllPartitionSectorsFromBlockAllocationTable(ref uint p_uiOffsetInSectors, uint p_uiTotalSectors)
        {
            // Turns a range of virtual-disk sectors into the byte range of the BAT entries that
            // cover it, then loads those entries into m_objBlockAllocationTable.
            // p_uiOffsetInSectors is taken by ref but not changed.
            Int64 lstartblockindex = -1;
            Int64 lendblockindex = -1;
            Int64 ltableoffset = -1;
            Int64 lNumOfBlocksAllocated = 0;

            byte[] bytTableOffset = new byte[8];
            byte[] bytBATValue = new byte[4];

            /// <summary>
            /// Table Offset is the offset that gives the BAT Offset. Store this in the long Integer for the calculation.
            /// </summary>
            bytTableOffset[7] = m_DynamicDiskHeader.TABLE_OFFSET[0];
            bytTableOffset[6] = m_DynamicDiskHeader.TABLE_OFFSET[1];
            bytTableOffset[5] = m_DynamicDiskHeader.TABLE_OFFSET[2];
            bytTableOffset[4] = m_DynamicDiskHeader.TABLE_OFFSET[3];
            bytTableOffset[3] = m_DynamicDiskHeader.TABLE_OFFSET[4];
            bytTableOffset[2] = m_DynamicDiskHeader.TABLE_OFFSET[5];
            bytTableOffset[1] = m_DynamicDiskHeader.TABLE_OFFSET[6];
            bytTableOffset[0] = m_DynamicDiskHeader.TABLE_OFFSET[7];

            /// <summary>
            /// Convert the table offset from the bytes to Int64.
            /// </summary>
            try
            {
                // TABLE_OFFSET, reversed above from big-endian, is the absolute file offset of the
                // BAT's first entry.
                ltableoffset = System.BitConverter.ToInt64(bytTableOffset, 0);
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : ReadAllPartitionSectorsFromBlockAllocationTable()-> " + objException.Message);
                return false;
            }

            /// <summary>
            /// After reading the Table Offset extract the number of table entries. Store this is Unsigned Integer31,iOffSet = 32..The range gives the max. 10 digit no. possible<unsigned integer>
            /// </summary>
            bytBATValue[3] = m_DynamicDiskHeader.MAX_TABLE_ENTRIES[0];
            bytBATValue[2] = m_DynamicDiskHeader.MAX_TABLE_ENTRIES[1];
            bytBATValue[1] = m_DynamicDiskHeader.MAX_TABLE_ENTRIES[2];
            bytBATValue[0] = m_DynamicDiskHeader.MAX_TABLE_ENTRIES[3];
            /// <summary>
            /// Convert the BAT value from the bytes to Int64
            /// </summary>
            try
            {
                // MAX_TABLE_ENTRIES, reversed the same way, is the number of four-byte entries in
                // the BAT.
                lNumOfBlocksAllocated = System.BitConverter.ToUInt32(bytBATValue, 0);
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : ReadAllPartitionSectorsFromBlockAllocationTable()-> " + objException.Message);
                return false;
            }

            DATAOFFSET objBlockMan;
            DATAOFFSET objEndBlockMan;
            try
            {
                /// <summary>
                /// To Start with the Block Number using this function which gives the Block Number to start and the offset wrt block in terms of sectors give the offset to use in the given Block.<c>getBlockIndex</c>
                /// </summary>
                objBlockMan = getBlockIndex(p_uiOffsetInSectors);
                // Each entry is four bytes, so block n's entry sits at table offset + 4n. The end
                // offset adds 4 more so the last block's own entry is read. Example: 4096 sectors
                // per block, BAT at 1536, and a range from sector 0 of 8192 sectors give blocks 0
                // and 2, so bytes 1536 to 1548 and entries 0 to 2 are read.
                lstartblockindex = (Int64)(objBlockMan.m_uiBlockNumber) * 4 + Convert.ToInt64(ltableoffset);/*Calculate the Offset of the Block Number in the BAT*/

                /// <summary>
                /// To Start with the Block Number using this function which gives the Block Number to start and the offset wrt block in terms of sectors give the offset to use in the given Block.<c>getBlockIndex</c>
                /// </summary>
                objEndBlockMan = getBlockIndex(p_uiOffsetInSectors + p_uiTotalSectors);
                /// <summary>
                /// Getthe offset to which the x.. reading of the BAT entry needs to be done and keep the file stream pointer at that location<c>p_uiOffsetInSectors</c>
                /// </summary>
                lendblockindex = (Int64)(objEndBlockMan.m_uiBlockNumber) * 4 + Convert.ToInt64(ltableoffset) + 4;
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : ReadAllPartitionSectorsFromBlockAllocationTable()-> " + objException.Message);
                return false;
            }
            // A start or end block number above the entry count ends the call with false before
            // anything is read.
            if ((lNumOfBlocksAllocated < objBlockMan.m_uiBlockNumber) || (lNumOfBlocksAllocated < objEndBlockMan.m_uiBlockNumber))
            {
                return false;
            }

            /// <summary>
            /// This function reads all the partition sectors from the block allocation table.
            /// </summary>
            ReadAllPartitionSectorsFromBlockAllocationTable(ref lstartblockindex, ref lendblockindex, ref ltableoffset);
            // True is returned once the read has been run; the read's own result is not passed on.
            // Callers see what was loaded only through m_objBlockAllocationTable.
            return true;
        }//End of function ReadAllPartitionSectorsFromBlockAllocationTable

        /// <summary>
        /// This function is used to get the Block Index from the Sector Number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DATAOFFSET getBlockIndex(uint p_uiRawSectorNo)
        {
            // GetBlockSizeInBytes is called on every call, and its result divided by SECTOR_SIZE
            // gives sectors per block.
            UInt32 uiBlockSizeInSectors = 0;
            DATAOFFSET objDataOffSet = new DATAOFFSET();
            /// <summary>
            /// Everytime this function is called we need to call the function GetBlock size in bytes since we are reading serually.
            /// This can be optimized by just reading the values and storing them in the member variable for a given VHD file but
            /// again would need to be optimized for random reads.
            /// </summary>
            try
            {
                GetBlockSizeInBytes(out uiBlockSizeInSectors);
                // Example: with 512-byte sectors, a 2 MB block holds 4096 sectors, so raw sector
                // 10000 gives block 2 and sector 1808 in that block. A block size below
                // SECTOR_SIZE gives 0 here, the division then throws, and the catch returns block
                // 0, sector 0.
                uiBlockSizeInSectors = uiBlockSizeInSectors / SECTOR_SIZE;

                /// <summary>
                /// The block Number is got by dividing the Sector to be found by the Blocksize in Sectors.
                /// </summary>
                objDataOffSet.m_uiBlockNumber = (uint)Math.Floor((decimal)(p_uiRawSectorNo / uiBlockSizeInSectors));

                /// <summary>
                /// The sector in block is calculated by doing a Modulo which gives the mod and hence the value in the sector wrt to the block so that we can give an
                /// offset for reading the sector in that block when used in conjuction of the Block Number got above.
                /// </summary>
                objDataOffSet.m_uiSectorInBlock = p_uiRawSectorNo % uiBlockSizeInSectors;
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : getBlockIndexFromBlockAllocationTable()-> " + objException.Message);
                objDataOffSet.m_uiBlockNumber = 0;
                objDataOffSet.m_uiSectorInBlock = 0;
            }
            return objDataOffSet;
        }//End of function getBlockIndex

        /// <summary>
        /// This function is used to read the Offset from the Block Allocation Table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public long ReadOffsetFromBlockAllocationTable(uint p_uiBATIndex)
        {
            // Gives the file offset where the data of block p_uiBATIndex starts. It returns -1
            // when the index is not below MAX_TABLE_ENTRIES, or when a conversion or the read
            // throws.
            byte[] bytBATEntry = new Byte[4];
            Byte[] bytBuffer = null;

            Int32 iSize = Convert.ToInt32(SECTOR_SIZE);
            Int32 iBytesRead = 0;

            byte[] bytTableOffset = new byte[8];
            long lOffset = -1;
            byte[] bytBATValue = new byte[4];
            uint uiBATValue = 0;

            /// <summary>
            /// Table Offset is the offset that gives the BAT Offset.Start Get the Offset for the Offset.
            /// </summary>
            bytTableOffset[7] = m_DynamicDiskHeader.TABLE_OFFSET[0];
            bytTableOffset[6] = m_DynamicDiskHeader.TABLE_OFFSET[1];
            bytTableOffset[5] = m_DynamicDiskHeader.TABLE_OFFSET[2];
            bytTableOffset[4] = m_DynamicDiskHeader.TABLE_OFFSET[3];
            bytTableOffset[3] = m_DynamicDiskHeader.TABLE_OFFSET[4];
            bytTableOffset[2] = m_DynamicDiskHeader.TABLE_OFFSET[5];
            bytTableOffset[1] = m_DynamicDiskHeader.TABLE_OFFSET[6];
            bytTableOffset[0] = m_DynamicDiskHeader.TABLE_OFFSET[7];

            try
            {
                lOffset = System.BitConverter.ToInt64(bytTableOffset, 0);
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : ReadOffsetFromBlockAllocationTable()-> " + objException.Message);
                return -1;
            }

            /// <summary>
            /// After reading the Table Offset extract the number of table entries.Store this is Unsigned Integer31,iOffSet = 32..
            /// The range gives the max. 10 digit no. possible<unsigned integer>
            /// </summary>
            bytBATValue[3] = m_DynamicDiskHeader.MAX_TABLE_ENTRIES[0];
            bytBATValue[2] = m_DynamicDiskHeader.MAX_TABLE_ENTRIES[1];
            bytBATValue[1] = m_DynamicDiskHeader.MAX_TABLE_ENTRIES[2];
            bytBATValue[0] = m_DynamicDiskHeader.MAX_TABLE_ENTRIES[3];
            /// <summary>
            /// Convert the BAT value from the bytes to Int64. 
            /// </summary>
            try
            {
                uiBATValue = System.BitConverter.ToUInt32(bytBATValue, 0);
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : ReadOffsetFromBlockAllocationTable()-> " + objException.Message);
                return -1;
            }

            // The bound check comes before any read, so GetSectorOnDisk can count indexes up from
            // 0 and stop at the first -1.
            if (p_uiBATIndex < uiBATValue)
            {
                p_uiBATIndex *= 4;
                // Entry address is BAT offset + 4 × index, so index 2 with the BAT at 1536 is read
                // at 1544.
                lOffset += Convert.ToInt64(p_uiBATIndex);

                /// <summary>
                /// Read the offset value and get the offset for that Block Pointer index.
                /// </summary>
                try
                {
                    iBytesRead = ReadData(out bytBuffer, ref lOffset, ref iSize);
                    if (iBytesRead > 0)
                    {
                        bytBATEntry[3] = bytBuffer[0];
                        bytBATEntry[2] = bytBuffer[1];
                        bytBATEntry[1] = bytBuffer[2];
                        bytBATEntry[0] = bytBuffer[3];
                        // The entry is a sector number stored big-endian. Times SECTOR_SIZE it
                        // gives the block's byte offset, and one more SECTOR_SIZE steps past the
                        // sector that precedes the block's data. Example: entry 0x1003 (4099) with
                        // 512-byte sectors gives 4099 × 512 + 512 = 2,099,200.
                        lOffset = System.BitConverter.ToUInt32(bytBATEntry, 0) * (long)SECTOR_SIZE + SECTOR_SIZE;
                    }
                }
                catch (Exception objException)
                {
                    m_objLogFile.Error("DynamicVHD : ReadOffsetFromBlockAllocationTable()-> " + objException.Message);
                    return -1;
                }
                return lOffset;
            }
            else
            {
                return -1;
            }
        }//end for the function ReadOffsetFromBlockAllocationTable.

        /// <summary>
        /// This function is used to get the sector on the disk that an offset in the VHD file holds, from the block whose data holds it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint GetSectorOnDisk(long p_lOffsetInFile)
        {
            // Works back from a file offset to a virtual-disk sector. It asks
            // ReadOffsetFromBlockAllocationTable for each block's data start, from index 0 up,
            // until one block spans p_lOffsetInFile. Each step reads the file, so the cost grows
            // with the index of the matching block.
            uint uiBlockSizeInBytes = 0;
            long lBlockOffset = -1;
            GetBlockSizeInBytes(out uiBlockSizeInBytes);
            for (uint uiBATIndex = 0; (lBlockOffset = ReadOffsetFromBlockAllocationTable(uiBATIndex)) != -1; uiBATIndex++)
            {
                if (p_lOffsetInFile >= lBlockOffset && p_lOffsetInFile < lBlockOffset + uiBlockSizeInBytes)
                {
                    // Result is index × sectors per block + sectors into the block. Example: with
                    // 4096 sectors per block and block 3 starting at offset D, offset D + 1024
                    // with 512-byte sectors gives 3 × 4096 + 2 = 12290.
                    return (uint)(uiBATIndex * (long)(uiBlockSizeInBytes / SECTOR_SIZE) + (p_lOffsetInFile - lBlockOffset) / SECTOR_SIZE);
                }
            }
            // When no listed block holds the offset, the file offset divided by SECTOR_SIZE is
            // returned instead.
            return (uint)(p_lOffsetInFile / SECTOR_SIZE);
        }//End of function GetSectorOnDisk.

        /// <summary>
        /// This function is used to read all the partitions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ReadAllPartitions(long p_lOffset, bool p_bFirstEBRAccessFlag, uint p_SectorCountForFirstEBR, uint p_uiOffsetForExtended)
        {
            // Reads one MBR or EBR sector at file offset p_lOffset and walks its four 16-byte
            // entries. p_SectorCountForFirstEBR is the virtual-disk sector of the first EBR (0 in
            // the first call). p_uiOffsetForExtended is the current EBR's distance from it.
            // p_bFirstEBRAccessFlag tells whether the first EBR has been reached.
            int prim_partition;
            int iSize = Convert.ToInt32(SECTOR_SIZE);
            Byte[] bytBuffer = null;
            PartitionMetaData objPartitionMetaData = null;

            /// <summary>
            /// Each partition table sector is read only once, so a chain of EBRs that points back to itself ends here.
            /// </summary>
            if (m_objVisitedPartitionTableOffsets == null)
            {
                m_objVisitedPartitionTableOffsets = new Hashtable();
            }
            // Returning false stops only this branch; the calling loop ignores the result and goes
            // on with its next entry.
            if (m_objVisitedPartitionTableOffsets.Contains(p_lOffset))
            {
                return false;
            }
            m_objVisitedPartitionTableOffsets.Add(p_lOffset, null);

            try
            {
                /// <summary>
                /// Read the Data from the Offset value of the Sector Size.Check whether the reading is not error if so return false.
                /// </summary>
                int iBytesRead = ReadData(out bytBuffer, ref p_lOffset, ref iSize);
                if (iBytesRead > 0)
                {
                    VHDCommonStructures.MBR_STRUCTURE_PARTITION_TBL tblpartition = new VHDCommonStructures.MBR_STRUCTURE_PARTITION_TBL();

                    GCHandle handle = GCHandle.Alloc(bytBuffer, GCHandleType.Pinned);
                    IntPtr rBuff = handle.AddrOfPinnedObject();

                    /// <summary>
                    /// ExtendedBoot is valid from offset 446 to offset 510. This will support upto 4 patition. If more partition, we need to traverse to linked list to 4 partition.
                    /// Total size = 4(size of partition) * 16 (each partition takes 16 byte) = 64.
                    /// </summary>
                    Marshal.Copy(bytBuffer, 446, rBuff, 64);
                    // The Marshal.Copy above moves the 64-byte table from offset 446 to the start
                    // of the same pinned buffer, so PtrToStructure reads it from the buffer's
                    // address.
                    tblpartition = (VHDCommonStructures.MBR_STRUCTURE_PARTITION_TBL)Marshal.PtrToStructure(rBuff, typeof(VHDCommonStructures.MBR_STRUCTURE_PARTITION_TBL));
                    handle.Free();

                    /// <summary>
                    /// From the tblPartition read the first four bytes as Partition Info 1 .. 4th..
                    /// </summary>
                    for (prim_partition = 0; prim_partition < 4; prim_partition++)
                    {
                        // The first entry with type, offset and size all zero ends the loop, so
                        // entries after an empty slot in the same table are not read.
                        if (tblpartition.m_partition[prim_partition].m_bytPARTITION_TYPE == 0 && tblpartition.m_partition[prim_partition].m_uiPartitionOffest == 0 && tblpartition.m_partition[prim_partition].m_uiPartitionSize == 0)
                        {
                            break;
                        }
                        if ((tblpartition.m_partition[prim_partition].m_bytPARTITION_TYPE == (byte)VHDCommonStructures.PARTITION_TYPE.EXTENDED_WITH_CHS) || (tblpartition.m_partition[prim_partition] .m_bytPARTITION_TYPE  == (byte)VHDCommonStructures.PARTITION_TYPE.EXTENDED_WITH_LBA))  // an extended partition can also be of type 0Fh
                        {
                            // A logical partition's offset is relative to its own EBR, which lies
                            // this far past the first EBR (0 for the first EBR itself).
                            uint uiOffsetForExtended = tblpartition.m_partition[prim_partition].m_uiPartitionOffest;
                            /// <summary>
                            /// This is the first Time We are reading the EXTENDED Boot..
                            /// </summary>
                            if (!p_bFirstEBRAccessFlag)
                            {
                                // First extended entry met: its offset is added to
                                // p_SectorCountForFirstEBR to give the first EBR's sector, which
                                // later links and logical partitions are measured from. Example:
                                // an MBR entry offset of 2048 puts the first EBR at sector 2048,
                                // read with uiOffsetForExtended 0.
                                uiOffsetForExtended = 0;
                                /// <summary>
                                /// This gives the offset of all extended boot records..must be added with the offset of the 
                                /// first extended boot record.
                                /// </summary>
                                p_SectorCountForFirstEBR = Convert.ToUInt32(tblpartition.m_partition[prim_partition].m_uiPartitionOffest) + p_SectorCountForFirstEBR;
                                // The sector is split into block and sector-in-block. The block's
                                // data offset plus sectorInBlock × SECTOR_SIZE is the EBR's byte
                                // offset in the file.
                                m_DataOffset = getBlockIndex(Convert.ToUInt32(p_SectorCountForFirstEBR));
                                p_lOffset = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber) + ((Convert.ToInt64(m_DataOffset.m_uiSectorInBlock) * Convert.ToInt64(SECTOR_SIZE)));
                                // From here on, further extended entries in this call's loop are
                                // treated as links measured from the first EBR.
                                p_bFirstEBRAccessFlag = true;
                            }
                            else
                            {
                                /// <summary>
                                /// This gives the offset of all extended boot records..must be added with the offset of the first extended boot record.
                                /// </summary>
                                m_DataOffset = getBlockIndex(Convert.ToUInt32(tblpartition.m_partition[prim_partition].m_uiPartitionOffest) + p_SectorCountForFirstEBR);
                                // A later link's offset counts from the first EBR. Example: offset
                                // 100000 after a first EBR at 2048 points to sector 102048, and
                                // the recursion gets uiOffsetForExtended 100000.
                                p_lOffset = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber) + ((Convert.ToInt64(m_DataOffset.m_uiSectorInBlock) * Convert.ToInt64(SECTOR_SIZE)));
                            }
                            /// <summary>
                            /// Do Recursive call for other EBR.
                            /// </summary>
                            ReadAllPartitions(p_lOffset, p_bFirstEBRAccessFlag, p_SectorCountForFirstEBR, uiOffsetForExtended);
                        }//End of Extended Boot Record.
                        else
                        {
                            // Count the Total number of Partition
                            m_iPartitionCnt++;

                            {
                                // Every non-extended entry, whatever its type byte, becomes a
                                // PartitionMetaData named from the counter just raised.
                                objPartitionMetaData = new PartitionMetaData();
                                objPartitionMetaData.m_PARTITION_TYPE = (VHDCommonStructures.PARTITION_TYPE)tblpartition.m_partition[prim_partition].m_bytPARTITION_TYPE;
                                objPartitionMetaData.m_uiOffsetInSectors = tblpartition.m_partition[prim_partition].m_uiPartitionOffest;
                                objPartitionMetaData.m_uiTotalSizeInSectors = tblpartition.m_partition[prim_partition].m_uiPartitionSize;
                                objPartitionMetaData.m_lOffsetInBytes = objPartitionMetaData.m_uiOffsetInSectors * (long)SECTOR_SIZE;

                                // The start sector is the entry's offset plus the first EBR's
                                // sector plus the current EBR's distance from it. Example: a
                                // logical entry offset of 63 in the EBR at 102048 (2048 + 100000)
                                // gives sector 102111. In the first call both additions are passed
                                // as 0.
                                m_DataOffset = getBlockIndex((Convert.ToUInt32(tblpartition.m_partition[prim_partition].m_uiPartitionOffest + p_SectorCountForFirstEBR + p_uiOffsetForExtended)));
                                p_lOffset = ReadOffsetFromBlockAllocationTable(m_DataOffset.m_uiBlockNumber) + ((Convert.ToInt64(m_DataOffset.m_uiSectorInBlock) * Convert.ToInt64(SECTOR_SIZE)));

                                // These assignments replace the values set above. The sector
                                // offset becomes the one computed with both additions, and
                                // m_lOffsetInBytes becomes the file offset from the BAT rather
                                // than sector × SECTOR_SIZE.
                                objPartitionMetaData.m_uiOffsetInSectors = tblpartition.m_partition[prim_partition].m_uiPartitionOffest + p_SectorCountForFirstEBR + p_uiOffsetForExtended;
                                objPartitionMetaData.m_uiTotalSizeInSectors = tblpartition.m_partition[prim_partition].m_uiPartitionSize;
                                objPartitionMetaData.m_lOffsetInBytes = p_lOffset;
                                objPartitionMetaData.m_lTotalSizeInBytes = Convert.ToInt64(tblpartition.m_partition[prim_partition].m_uiPartitionSize) * Convert.ToInt64(SECTOR_SIZE);
                                objPartitionMetaData.m_lActualSizeInBytes = Convert.ToInt64(tblpartition.m_partition[prim_partition].m_uiPartitionSize) * Convert.ToInt64(SECTOR_SIZE);
                                // The boot sector at that file offset can replace the table's type
                                // byte. The finder returns what the sector shows, or the table's
                                // type when nothing matches or the read fails.
                                objPartitionMetaData.m_PARTITION_TYPE = PartitionTypeFinderFromBootSector(p_lOffset, SECTOR_SIZE, objPartitionMetaData.m_PARTITION_TYPE);
                                objPartitionMetaData.m_strPartitionName = String.Concat("Partition ", m_iPartitionCnt);

                                m_AllPartitions.Add(objPartitionMetaData);
                            }
                        }//End of else
                    }//End of For Loop
                }//End of If
            }//End of try
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : ReadAllPartitions()->" + objException);
                return false;
            }
            return true;
        }//End of Function ReadAllPartitions

        /// <summary>
        /// This is the function used to read the first boot sector for the disk.
        /// It is called whenever the exact type of the file type for a partition is to be found for a partition otherwise normally an actual
        /// read of the boot sector is called in case of FAT16/FAT32 for normal partitions or NTFS in that case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VHDCommonStructures.PARTITION_TYPE PartitionTypeFinderFromBootSector(long p_loffset, int p_Size, VHDCommonStructures.PARTITION_TYPE p_oldPartitionType)
        {
            // Reads p_Size bytes at p_loffset and compares the name at bytes 3 onward. "NTFS"
            // needs bytes 3 to 6. Each FAT name needs bytes 3 to 10 and a zero at byte 11.
            byte[] buffer = null;
            int size = 0;
            VHDCommonStructures.PARTITION_TYPE newPartitionType = p_oldPartitionType;
            try
            {
                size = ReadData(out buffer, ref p_loffset, ref p_Size);
                if (size > 0)
                {
                    /// <summary>
                    /// If the type is NTFS set the partition type to NTFS.
                    /// </summary>
                    if ((buffer[3] == 'N') && (buffer[4] == 'T') && (buffer[5] == 'F') && (buffer[6] == 'S'))
                    {
                        newPartitionType = VHDCommonStructures.PARTITION_TYPE.NTFS;
                    }//End of if Loop
                    else
                        if ((buffer[3] == 'M') && (buffer[4] == 'S') && (buffer[5] == 'D') && (buffer[6] == 'O') && (buffer[7] == 'S') && (buffer[8] == '5') && (buffer[9] == '.') && (buffer[10] == '0') && (buffer[11] == 0))
                        {
                            // Each FAT name found starts from FAT32_WITH_CHS, which
                            // FATPartitionTypeFinder then narrows using the boot sector's
                            // file-system label.
                            newPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS;
                            newPartitionType = FATPartitionTypeFinder(ref buffer, newPartitionType);
                        }//End of if Loop
                        else if ((buffer[3] == 'P') && (buffer[4] == 'K') && (buffer[5] == 'W') && (buffer[6] == 'I') && (buffer[7] == 'N') && (buffer[8] == '4') && (buffer[9] == '.') && (buffer[10] == '1') && (buffer[11] == 0))
                        {
                            newPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS;
                            newPartitionType = FATPartitionTypeFinder(ref buffer, newPartitionType);
                        }//End of if Loop
                        else if ((buffer[3] == 'M') && (buffer[4] == 'S') && (buffer[5] == 'W') && (buffer[6] == 'I') && (buffer[7] == 'N') && (buffer[8] == '4') && (buffer[9] == '.') && (buffer[10] == '1') && (buffer[11] == 0))
                        {
                            newPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS;
                            newPartitionType = FATPartitionTypeFinder(ref buffer, newPartitionType);
                        }
                }//End of If Loop for reading from the offset successfully
                else
                {
                    // A failed read keeps the caller's type.
                    m_objLogFile.Error("InSide PartitionManager : PartitionTypeFinderFromBootSector()   Error In Reading The Boot Sector");
                    return p_oldPartitionType;
                }
                if (newPartitionType == p_oldPartitionType)
                {
                    newPartitionType = p_oldPartitionType;
                }
                else
                {
                    return newPartitionType;
                }

            }
            catch (Exception objException)
            {
                // newPartitionType is returned after the catch, so an exception after a match
                // still returns the type found so far.
                m_objLogFile.Error("Inside PartitionManager : PartitionTypeFinderFromBootSector()" + objException.Message + objException.StackTrace);
            }
            return newPartitionType;
        }//End of function PartitionTypeFinderFromBootSector.

        /// <summary>
        /// This function is used to find the Type whether FAT12 or FAT16 or FAT32 with CHS mapping or FAT32 with LBA mapping.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public VHDCommonStructures.PARTITION_TYPE FATPartitionTypeFinder(ref byte[] p_byteBootSector, VHDCommonStructures.PARTITION_TYPE p_FATOldPartitionType)
        {
            // Reads the label first through the FAT32 boot-sector layout, and reads the FAT16
            // layout's label only when that is not "FAT32". "FAT16" gives FAT16_WITH_LBA; any
            // other text, even blank, gives FAT12_WITH_LBA. On an exception the type already set,
            // at first the one passed in, is returned.
            VHDCommonStructures.FAT32_BOOT_SECTOR objBootSector;
            VHDCommonStructures.FAT16_BOOT_SECTOR objBootSector16;
            VHDCommonStructures.PARTITION_TYPE newPartitionType = p_FATOldPartitionType;
            String strFileSystem = String.Empty;
            try
            {
                objBootSector = new VHDCommonStructures.FAT32_BOOT_SECTOR();
                GCHandle Hnd = GCHandle.Alloc(p_byteBootSector, GCHandleType.Pinned);
                IntPtr rBuf = Hnd.AddrOfPinnedObject();
                //Copy buf into  P_FAT32_BOOT_SECTOR
                Marshal.Copy(p_byteBootSector, 0, rBuf, 84);
                objBootSector = (VHDCommonStructures.FAT32_BOOT_SECTOR)Marshal.PtrToStructure(rBuf, typeof(VHDCommonStructures.FAT32_BOOT_SECTOR));
                Hnd.Free();
                // After ASCII decoding, Trim strips surrounding whitespace, so a space-padded
                // "FAT32   " compares equal.
                strFileSystem = (new ASCIIEncoding()).GetString(objBootSector.VolumeFileSystem);
                strFileSystem = strFileSystem.Trim();
                /// <summary>
                /// Check whether the partition is of type FAT32 with CHS parameters.
                /// </summary>
                if (strFileSystem.Equals("FAT32"))
                {
                    newPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT32_WITH_CHS;
                }
                else
                {
                    objBootSector16 = new VHDCommonStructures.FAT16_BOOT_SECTOR();
                    Hnd = GCHandle.Alloc(p_byteBootSector, GCHandleType.Pinned);
                    rBuf = Hnd.AddrOfPinnedObject();
                    //Copy buf into  P_FAT16_BOOT_SECTOR
                    Marshal.Copy(p_byteBootSector, 0, rBuf, 84);
                    objBootSector16 = (VHDCommonStructures.FAT16_BOOT_SECTOR)Marshal.PtrToStructure(rBuf, typeof(VHDCommonStructures.FAT16_BOOT_SECTOR));
                    Hnd.Free();
                    strFileSystem = (new ASCIIEncoding()).GetString(objBootSector16.FileSystemType);
                    strFileSystem = strFileSystem.Trim();
                    /// <summary>
                    /// Check whether the partition is of type FAT16 with LBA parameters.
                    /// </summary>
                    if (strFileSystem.Equals("FAT16"))
                    {
                        newPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT16_WITH_LBA;
                    }
                    else
                    {
                        newPartitionType = VHDCommonStructures.PARTITION_TYPE.FAT12_WITH_LBA;
                    }
                }
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("In PartitionManager : FATPartitionTypeFinder " + objException.Message + objException.StackTrace);
            }

            return newPartitionType;
        }//End of function FATPartitionTypeFinder.


        /// <summary>
        /// This function is used to GET the array fir the partition details under all volume file system.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ArrayList GetPartitions()
        {
            // Returns the live list, not a copy. It stays empty until GetAllPartitions has walked
            // the tables, and is null for an instance from the default constructor.
            return m_AllPartitions;
        }

        /// <summary>
        /// This function is used Get all the partition from the Block Allocation Table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetAllPartitions()
        {
            // Order of work: the footer must name a dynamic disk, a file path must be set, the
            // dynamic disk header is read, block 0's data offset is found through the BAT, and the
            // MBR there is walked.
            Int64 lOffset = 0;
            Int32 iSize = Convert.ToInt32(SECTOR_SIZE);
            // DISK_TYPE is big-endian, so bytes 00 00 00 03 are the value 3. Any other value
            // returns false before anything is read.
            try
            {
                /// <summary>
                /// Checking ..If not Dynamic Disk return..
                /// </summary>
                if (!((m_VHDFooter.DISK_TYPE[3] == 0x3) && (m_VHDFooter.DISK_TYPE[2] == 0x0) && (m_VHDFooter.DISK_TYPE[1] == 0x0) && (m_VHDFooter.DISK_TYPE[0] == 0x0)))
                {
                    return false;
                }
                if (m_strVHDFilePath == null)
                {
                    return false;
                }
                if (m_strVHDFilePath.Equals(String.Empty))
                {
                    return false;
                }
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("In DynmicVHD : GetAllPartitions()" + objException.Message + objException.StackTrace);
                return false;
            }

            /// <summary>
            /// If the Dynamic Header Offset could not be read...Return false...
            /// </summary>
            if (ReadDynamicDiskHeader())
            {
                // Virtual sector 0, the MBR, lies at the start of block 0's data, so BAT index 0
                // gives its file offset. A result of -1 skips the walk, but the method still
                // returns true because the header was read.
                if ((lOffset = ReadOffsetFromBlockAllocationTable(0)) != -1)
                {
                    /// <summary>
                    /// Get the First Partition from the block allocation table.
                    /// </summary>
                    m_objVisitedPartitionTableOffsets = new Hashtable();
                    // A fresh visited set lets a later call walk the tables again. m_AllPartitions
                    // and m_iPartitionCnt are not reset, so partitions found are added after any
                    // already listed.
                    ReadAllPartitions(lOffset, false, 0, 0);
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// This function is written to read all the data in case of deep scan analysis for recovery of the vhd files.This function is
        /// different from the ReadAllPartitions and is called specifically for deep scan analysis.
        /// This function is used to read only the dynamic disk header.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ReadDynamicDiskHeaderForDeepScan()
        {
            // Makes the same checks as GetAllPartitions but stops once the header is read, so the
            // BAT lookups work without walking the partition tables.
            try
            {
                if (!((m_VHDFooter.DISK_TYPE[3] == 0x3) && (m_VHDFooter.DISK_TYPE[2] == 0x0) && (m_VHDFooter.DISK_TYPE[1] == 0x0) && (m_VHDFooter.DISK_TYPE[0] == 0x0)))
                {
                    return false;
                }
                if (m_strVHDFilePath == null)
                {
                    return false;
                }
                if (m_strVHDFilePath.Equals(String.Empty))
                {
                    return false;
                }
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("In DynmicVHD : GetAllPartitions()" + objException.Message + objException.StackTrace);
                return false;
            }

            /// <summary>
            /// If the Dynamic Header Offset could not be read..Return false  else true.
            /// </summary>
            if (ReadDynamicDiskHeader())
            {
                return true;
            }
            return false;
        }

        #region Update the table of node in NTFS base files

        /// <summary>
        /// This function is used to update all the details for the File in the Table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool UpdateFileEntry(ref FileMetaData p_objFILE)
        {
            // Entries flagged SYSTEM or SYSTEM_ are dropped and return false. Every other entry
            // returns true, whether it became a row now or was queued.
            if (p_objFILE.m_FILEFLAG == VHDCommonStructures.FILE_FLAGS.SYSTEM || p_objFILE.m_FILEFLAG == VHDCommonStructures.FILE_FLAGS.SYSTEM_)
            {
                return false;
            }
            else if (m_objDIRMapSeqToPath.Contains(p_objFILE.m_strParentSeqNo))
            {
                DataRowCollection drcUpdater = m_objVHDMgr.m_objFilesTable.Rows;
                // The 14 values must follow the column order of m_objFilesTable; GetAllOrphans
                // adds its rows in the same order.
                drcUpdater.Add(new object[] 
                {
                    p_objFILE.m_strName,
                    p_objFILE.m_strType,
                    p_objFILE.m_lAllocationSize,
                    p_objFILE.m_lRealSize,
                    p_objFILE.m_Created,
                    p_objFILE.m_Modified,
                    p_objFILE.m_Accessed,
                    p_objFILE.m_bIsDeleted,
                    p_objFILE.m_FILEFLAG,
                    p_objFILE.m_uiRootDIRSectorNo,
                    p_objFILE.m_lFileEntryOffsetOrClusterNo,
                    p_objFILE.m_PARTITION_TYPE,
                    p_objFILE.m_strSeqNo,
                    p_objFILE.m_strParentSeqNo
                });
                ParamsForProgress objParaForProgress = new ParamsForProgress(p_objFILE.m_strName, null, null);
                m_objVHDMgr.UpdateFile(objParaForProgress);
                return true;
            }
            else
            {
                //add it to m_objOrphanBufferQueue
                m_objOrphanBufferQueue.Enqueue(p_objFILE);
            }
            return true;
        }

        /// <summary>
        /// This function is used to update all the details for the Folder in the Table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool UpdateFolderEntry(ref String p_strFolderName, ref String p_strSeqNo, ref String p_strParentSeqNo, ref Boolean p_bdeletedflag)
        {
            TreeNode objChildTreeNode = null;
            TreeObject objTreeObject = null;
            NodeData objNodeData = null;
            TreeNode objParentNode = null;
            NodeData objParentNodeData = null;
            // Attaches a folder node under its parent, found by sequence number in
            // m_objDIRMapSeqToPath, and tells the manager. When the parent is not known yet, the
            // node is queued as a TreeObject. An empty name returns false, and exceptions are
            // logged and return false.
            if (p_strFolderName.Equals(String.Empty))
            {
                return false;
            }
            else
            {
                try
                {
                    // The name is passed by ref, so any change removeInvalidChar makes also
                    // reaches the caller's string.
                    removeInvalidChar(ref p_strFolderName);
                    // for a disk image where seqnumber=5 i.e root folder name is .
                    if (p_strFolderName.Equals("."))
                    {
                        // The first "." seen while the map is empty becomes the main root, named
                        // after the files table. The map also counts the LostFolders entry once
                        // CreateOrphanNode has run, so after that every "." goes to the "$ROOT"
                        // branch below.
                        if (m_objDIRMapSeqToPath.Count == 0)
                        {
                            objChildTreeNode = new TreeNode(m_objVHDMgr.m_objFilesTable.TableName);
                            objChildTreeNode.Name = ".";
                            objNodeData = new NodeData();
                            objNodeData.setNodeData(p_strSeqNo, m_objVHDMgr.m_objFilesTable.TableName, false);
                            objChildTreeNode.Tag = objNodeData;
                            objTreeObject = new TreeObject(p_strParentSeqNo, ref objChildTreeNode);
                            if (!(m_objDIRMapSeqToPath.Contains(p_strSeqNo)))
                            {
                                m_objDIRMapSeqToPath.Add(p_strSeqNo, objChildTreeNode);
                                // For the root, own and parent sequence are normally both "5", so
                                // this lookup finds the node just added. Its deleted flag is
                                // copied, but the node is attached under the machine node.
                                objParentNode = (TreeNode)m_objDIRMapSeqToPath[p_strParentSeqNo];
                                objParentNodeData = (NodeData)objParentNode.Tag;
                                if (objParentNodeData.m_bisDeleted)
                                {
                                    objNodeData = (NodeData)objChildTreeNode.Tag;
                                    objNodeData.m_bisDeleted = true;
                                    objChildTreeNode.Tag = objNodeData;
                                }
                                ParamsForProgress objParaForProgress = new ParamsForProgress(null, objChildTreeNode, m_objMachineNode);
                                m_objVHDMgr.UpdateFolderDetails(objParaForProgress);
                            }
                            else
                            {
                                m_objOrphanBufferQueue.Enqueue(objTreeObject);
                            }
                        }
                        else
                        {
                            // A later "." becomes an extra root keyed "$ROOT" + m_iRootCount +
                            // sequence, so m_iRootCount 1 with sequence "5" gives "$ROOT15".
                            // m_iRootCount is raised only after the node is attached.
                            objChildTreeNode = new TreeNode(String.Concat("$ROOT", m_iRootCount, p_strSeqNo));
                            objChildTreeNode.Name = String.Concat("$ROOT", m_iRootCount, p_strSeqNo);
                            objNodeData = new NodeData();
                            objNodeData.setNodeData(String.Concat("$ROOT", m_iRootCount, p_strSeqNo), m_objVHDMgr.m_objFilesTable.TableName, false);
                            objChildTreeNode.Tag = objNodeData;
                            objTreeObject = new TreeObject(p_strParentSeqNo, ref objChildTreeNode);
                            if (m_objDIRMapSeqToPath.Contains(p_strParentSeqNo))
                            {
                                m_objDIRMapSeqToPath.Add(String.Concat("$ROOT", m_iRootCount, p_strSeqNo), objChildTreeNode);
                                objParentNode = (TreeNode)m_objDIRMapSeqToPath[p_strParentSeqNo];
                                objParentNodeData = (NodeData)objParentNode.Tag;
                                if (objParentNodeData.m_bisDeleted)
                                {
                                    objNodeData = (NodeData)objChildTreeNode.Tag;
                                    objNodeData.m_bisDeleted = true;
                                    objChildTreeNode.Tag = objNodeData;
                                }
                                ParamsForProgress objParaForProgress = new ParamsForProgress(null, objChildTreeNode, objParentNode);
                                m_objVHDMgr.UpdateFolderDetails(objParaForProgress);
                                m_iRootCount++;
                            }
                        }
                    }// if(p_lFolderInfo.folder_name.Equals(".")) 
                    else
                    {
                        objChildTreeNode = new TreeNode(p_strFolderName);
                        objChildTreeNode.Name = p_strFolderName;
                        objNodeData = new NodeData();

                        objNodeData.setNodeData(p_strSeqNo, m_objVHDMgr.m_objFilesTable.TableName, p_bdeletedflag);
                        objChildTreeNode.Tag = objNodeData;

                        objTreeObject = new TreeObject(p_strParentSeqNo, ref objChildTreeNode);
                        // Parent known: a new sequence is added and attached here; a sequence seen
                        // before is handled further down, according to its name.
                        if (m_objDIRMapSeqToPath.Contains(p_strParentSeqNo))
                        {
                            if (!(m_objDIRMapSeqToPath.Contains(p_strSeqNo)))
                            {
                                m_objDIRMapSeqToPath.Add(p_strSeqNo, objChildTreeNode);
                                // With extra roots present, a child of "5" goes under the newest
                                // extra root. Example: once "$ROOT15" is added, m_iRootCount is 2,
                                // so the parent key becomes "$ROOT15".
                                if (m_iRootCount > 1)
                                {
                                    if (p_strParentSeqNo.Equals("5"))
                                    {
                                        objParentNode = (TreeNode)m_objDIRMapSeqToPath[String.Concat("$ROOT", (m_iRootCount - 1), p_strParentSeqNo)];
                                        objParentNodeData = (NodeData)objParentNode.Tag;
                                    }
                                    else
                                    {
                                        objParentNode = (TreeNode)m_objDIRMapSeqToPath[p_strParentSeqNo];
                                        objParentNodeData = (NodeData)objParentNode.Tag;
                                    }
                                }
                                else
                                {
                                    objParentNode = (TreeNode)m_objDIRMapSeqToPath[p_strParentSeqNo];
                                    objParentNodeData = (NodeData)objParentNode.Tag;
                                }

                                // A deleted parent marks the child deleted too, so deletion passes
                                // down as folders are attached.
                                if (objParentNodeData.m_bisDeleted)
                                {
                                    objNodeData = (NodeData)objChildTreeNode.Tag;

                                    objNodeData.m_bisDeleted = true;
                                    objChildTreeNode.Tag = objNodeData;
                                }

                                ParamsForProgress objParaForProgress = new ParamsForProgress(null, objChildTreeNode, objParentNode);
                                m_objVHDMgr.UpdateFolderDetails(objParaForProgress);
                            }
                            else
                            {
                                // Same sequence seen again with the same name. With extra roots
                                // present, the node is keyed "$ROOT{m_iRootCount-1}" + sequence
                                // and attached under the matching "$ROOT" parent key, leaving the
                                // earlier entry for that sequence in place. With no extra roots it
                                // is queued instead.
                                if (((TreeNode)m_objDIRMapSeqToPath[p_strSeqNo]).Name.Equals(p_strFolderName))
                                {
                                    if (m_iRootCount > 1)
                                    {
                                        if (p_strParentSeqNo.Equals("5"))
                                        {
                                            objParentNode = (TreeNode)m_objDIRMapSeqToPath[String.Concat("$ROOT", (m_iRootCount - 1), p_strParentSeqNo)];
                                            objParentNodeData = (NodeData)objParentNode.Tag;

                                            objNodeData = new NodeData();
                                            objNodeData.setNodeData((String.Concat("$ROOT", (m_iRootCount - 1), p_strSeqNo)), m_objVHDMgr.m_objFilesTable.TableName, p_bdeletedflag);
                                            objChildTreeNode.Tag = objNodeData;


                                            if (!(m_objDIRMapSeqToPath.Contains(String.Concat("$ROOT", (m_iRootCount - 1), p_strSeqNo))))
                                                m_objDIRMapSeqToPath.Add(String.Concat("$ROOT", (m_iRootCount - 1), p_strSeqNo), objChildTreeNode);
                                        }
                                        else
                                        {
                                            objParentNode = (TreeNode)m_objDIRMapSeqToPath[String.Concat("$ROOT", (m_iRootCount - 1), p_strParentSeqNo)];
                                            objParentNodeData = (NodeData)objParentNode.Tag;

                                            objNodeData = new NodeData();
                                            objNodeData.setNodeData((String.Concat("$ROOT", (m_iRootCount - 1), p_strSeqNo)), m_objVHDMgr.m_objFilesTable.TableName, p_bdeletedflag);
                                            objChildTreeNode.Tag = objNodeData;

                                            if (!(m_objDIRMapSeqToPath.Contains(String.Concat("$ROOT", (m_iRootCount - 1), p_strSeqNo))))
                                                m_objDIRMapSeqToPath.Add(String.Concat("$ROOT", (m_iRootCount - 1), p_strSeqNo), objChildTreeNode);
                                        }
                                        if (objParentNodeData.m_bisDeleted)
                                        {
                                            objNodeData = (NodeData)objChildTreeNode.Tag;

                                            objNodeData.m_bisDeleted = true;
                                            objChildTreeNode.Tag = objNodeData;
                                        }

                                        ParamsForProgress objParaForProgress = new ParamsForProgress(null, objChildTreeNode, objParentNode);
                                        m_objVHDMgr.UpdateFolderDetails(objParaForProgress);
                                    }
                                    else
                                    {
                                        m_objOrphanBufferQueue.Enqueue(objTreeObject);
                                    }
                                }
                                else
                                {
                                    // A different name under a known sequence replaces the map
                                    // entry, so later children of that sequence attach to this
                                    // newest node.
                                    m_objDIRMapSeqToPath[p_strSeqNo] = objChildTreeNode;
                                    objParentNode = (TreeNode)m_objDIRMapSeqToPath[p_strParentSeqNo];
                                    objParentNodeData = (NodeData)objParentNode.Tag;
                                    if (objParentNodeData.m_bisDeleted)
                                    {
                                        objNodeData = (NodeData)objChildTreeNode.Tag;
                                        objNodeData.m_bisDeleted = true;
                                        objChildTreeNode.Tag = objNodeData;
                                    }

                                    ParamsForProgress objParaForProgress = new ParamsForProgress(null, objChildTreeNode, (TreeNode)m_objDIRMapSeqToPath[p_strParentSeqNo]);
                                    m_objVHDMgr.UpdateFolderDetails(objParaForProgress);
                                }
                            }
                        }
                        else
                        {
                            m_objOrphanBufferQueue.Enqueue(objTreeObject); // Since, parent is not yet there, hence Put this node to bufferqueue.
                        }
                    }
                }
                catch (Exception objException)
                {
                    m_objLogFile.Error("DynamicNTFSManager : UpdateFolderEntry() -> " + objException.Message);
                    return false;
                }
                return true;
            }
        }//End of function UpdateFolderEntry.

        /// <summary>
        /// This function is used to read the MFT File Entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool ReadMFTFileEntry(ref byte[] p_bytFileEntry, long p_lFileEntryOffset)
        {
            // Returns false only when the scan has stopped, or when the record is not
            // MFT_FILE_SIZE bytes after RemoveSeqNoFromDataBuffer. Every other path returns true,
            // including parse errors and records with no usable name.
            if (!IsScan())
            {
                return false;
            }
            m_objLogFile.Error("DynamicVHD : ReadMFTFileEntry() -> READING THE FILE ENTRY");

            // RemoveSeqNoFromDataBuffer gets the array by ref and runs before any field is read;
            // the length check below sees the array it leaves.
            RemoveSeqNoFromDataBuffer(ref p_bytFileEntry);

            if (p_bytFileEntry.Length != MFT_FILE_SIZE)
            {
                return false;
            }
            try
            {
                String sFolderName = null, sParentSeqNo = null;
                String sSeqNo = string.Empty;
                UInt16 usFileAttributeCount = 0;
                Boolean bMFTFileEntryIsDeleted;
                uint uiAttrOffset = 0;
                uint uiFileNameAttrOffset;
                Boolean bFolderInfo = false;
                FileMetaData objFILE = null;
                VHDCommonStructures.NTFS_MFT_FILE objMFT;

                objMFT = new VHDCommonStructures.NTFS_MFT_FILE();
                GCHandle Hnd = GCHandle.Alloc(p_bytFileEntry, GCHandleType.Pinned);
                IntPtr rBuf = Hnd.AddrOfPinnedObject();
                //Copy p_bytFileEntry into P_NTFS_MFT_FILE
                Marshal.Copy(p_bytFileEntry, 0, rBuf, 84);
                // The record header is read from the array's start; the Marshal.Copy above copies
                // its first 84 bytes onto themselves.
                objMFT = (VHDCommonStructures.NTFS_MFT_FILE)Marshal.PtrToStructure(rBuf, typeof(VHDCommonStructures.NTFS_MFT_FILE));
                Hnd.Free();

                // Bit 0 of usFlags clear marks the entry deleted, and set marks it present. The
                // value goes to both folder and file handling.
                bMFTFileEntryIsDeleted = Convert.ToBoolean(objMFT.usFlags & 0x0001) ? false : true;
                uiAttrOffset = objMFT.usAttribOffset;
                // The walk starts at usAttribOffset and steps by each attribute's uiFullLength. It
                // needs a full 64-byte header inside the record, stops at a type or length of
                // 0x400 or more, and stops after 16 attributes.
                while (uiAttrOffset + 64 <= MFT_FILE_SIZE)
                {
                    m_objLogFile.Error("DynamicVHD : ReadMFTFileEntry() -> READING THE FILE NTFS_ATTRIBUTE");
                    VHDCommonStructures.NTFS_ATTRIBUTE objAttrib = new VHDCommonStructures.NTFS_ATTRIBUTE();
                    VHDCommonStructures.RESIDENT objResident = new VHDCommonStructures.RESIDENT();
                    VHDCommonStructures.NONRESIDENT objNonResident = new VHDCommonStructures.NONRESIDENT();

                    uint uiOffSet = 0;
                    uiOffSet = uiAttrOffset + 16;

                    Hnd = GCHandle.Alloc(p_bytFileEntry, GCHandleType.Pinned);
                    rBuf = Hnd.AddrOfPinnedObject();
                    //Copy p_bytFileEntry into NTFS_ATTRIBUTE objMFT
                    Marshal.Copy(p_bytFileEntry, (int)uiAttrOffset, rBuf, 64);
                    // Marshal.Copy moves the 64 header bytes at uiAttrOffset to the pinned array's
                    // start, where PtrToStructure reads them. The resident, non-resident and
                    // file-name reads below use the same move, so the first bytes of
                    // p_bytFileEntry are rewritten as the walk goes.
                    objAttrib = (VHDCommonStructures.NTFS_ATTRIBUTE)Marshal.PtrToStructure(rBuf, typeof(VHDCommonStructures.NTFS_ATTRIBUTE));
                    Hnd.Free();

                    // A zero non-resident flag reads RESIDENT (8 bytes) from 16 bytes into the
                    // attribute; otherwise NONRESIDENT (48 bytes) is read from the same place. A
                    // failure is logged and leaves the default structure.
                    if (objAttrib.bytNonResFlag == 0)
                    {
                        try
                        {
                            Hnd = GCHandle.Alloc(p_bytFileEntry, GCHandleType.Pinned);
                            rBuf = Hnd.AddrOfPinnedObject();
                            //Copy p_bytFileEntry into RESIDENT objMFT
                            Marshal.Copy(p_bytFileEntry, (int)uiOffSet, rBuf, 8);
                            objResident = (VHDCommonStructures.RESIDENT)Marshal.PtrToStructure(rBuf, typeof(VHDCommonStructures.RESIDENT));
                            Hnd.Free();
                        }
                        catch (Exception objException)
                        {
                            m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + objException.Message + "\n" + objException.StackTrace);
                        }
                    }
                    else
                    {
                        try
                        {
                            Hnd = GCHandle.Alloc(p_bytFileEntry, GCHandleType.Pinned);
                            rBuf = Hnd.AddrOfPinnedObject();
                            //Copy p_bytFileEntry into NONRESIDENT objMFT
                            Marshal.Copy(p_bytFileEntry, (int)uiOffSet, rBuf, 48);
                            objNonResident = (VHDCommonStructures.NONRESIDENT)Marshal.PtrToStructure(rBuf, typeof(VHDCommonStructures.NONRESIDENT));
                            Hnd.Free();

                        }
                        catch (Exception objException)
                        {
                            m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + objException.Message + "\n" + objException.StackTrace);
                        }
                    }
                    m_objLogFile.Error("DynamicVHD : ReadMFTFileEntry() -> READING THE FILE NTFS_ATTRIBUTE SUCCESSFULLY");
                    // A type or length of 0x400 or more ends the walk before the type is checked.
                    if ((objAttrib.uiType >= 0x400) || (objAttrib.uiFullLength >= 0x400))
                    {
                        break;
                    }
                    //Semantic code..Attribute code for the file has value for 48 for the file name..
                    if (objAttrib.uiType == 0x30)
                    {
                        // Keeps the attribute's start so the byte at start + uiFullLength can be
                        // checked for a following 0x30 name attribute.
                        uiFileNameAttrOffset = uiAttrOffset;
                        VHDCommonStructures.ATTR_FILENAME objATTR_FILENAME = new VHDCommonStructures.ATTR_FILENAME();
                        /// <summary>
                        /// Offset is increment by 24<<---64 Bit Type(inidcates the default value), Type(for the specific function), Full Length, NonResFlag(Not a Resident, prsent in another disk drive), NameLength(no. of unicode character for the file name),
                        ///                           Name Position(posn in the Directory(0)), Additional Flags, Case Map Name(map to the upper case), Sequence Number, Resident Attribute Flag,Padding,Modified Time, Access Time, Create  Time(64 bit).
                        ///                           >more fields for the directory see the help for the directory<***>
                        /// </summary>
                        uiAttrOffset += 24;
                        // After the 24-byte step, the name length is byte 64 of the file-name
                        // body. The copy takes the fixed 66 bytes plus two bytes per UTF-16
                        // character, so a 5-character name copies 76 bytes.
                        int iFileNameLength = p_bytFileEntry[uiAttrOffset + 64];

                        Hnd = GCHandle.Alloc(p_bytFileEntry, GCHandleType.Pinned);
                        rBuf = Hnd.AddrOfPinnedObject();

                        /// <summary>
                        /// Copies the buf into  P_ATTR_FILENAME objMFT.
                        /// </summary>
                        Marshal.Copy(p_bytFileEntry, (int)uiAttrOffset, rBuf, 66 + (iFileNameLength * 2));
                        objATTR_FILENAME = (VHDCommonStructures.ATTR_FILENAME)Marshal.PtrToStructure(rBuf, typeof(VHDCommonStructures.ATTR_FILENAME));
                        Hnd.Free();

                        // Flag bit 0x10000000 in uiFlags sends the entry to UpdateFolderEntry;
                        // without it the entry is handled as a file.
                        if (Convert.ToBoolean((objATTR_FILENAME.uiFlags) & 0x10000000))
                        {
                            uiFileNameAttrOffset += objAttrib.uiFullLength;

                            // Only the low byte of the next attribute's type is compared with
                            // 0x30. If the next attribute is not a name, this one is used. If it
                            // is, this one is used only when its name type is not 2, and otherwise
                            // the next name gets its turn.
                            if (p_bytFileEntry[uiFileNameAttrOffset] != 0x30)
                            {
                                if (objATTR_FILENAME.bytFileNameLength == 0)
                                {
                                    break;
                                }

                                // The folder goes out with the MFT record number as its sequence
                                // and uiMftParentDir as its parent. The method returns at once, so
                                // later attributes of a folder record are never read.
                                sFolderName = UnicodeToString(ref objATTR_FILENAME.bytFilename, (byte)(objATTR_FILENAME.bytFileNameLength * 2));
                                sSeqNo = objMFT.uiMFTRecNumber.ToString();
                                sParentSeqNo = objATTR_FILENAME.uiMftParentDir.ToString();

                                UpdateFolderEntry(ref sFolderName, ref sSeqNo, ref sParentSeqNo, ref bMFTFileEntryIsDeleted);
                                return true;
                            }
                            else
                            {
                                if (objATTR_FILENAME.bytFileNameType != 2)
                                {
                                    if (objATTR_FILENAME.bytFileNameLength == 0)
                                    {
                                        break;
                                    }

                                    sFolderName = UnicodeToString(ref objATTR_FILENAME.bytFilename, (byte)(objATTR_FILENAME.bytFileNameLength * 2));

                                    sSeqNo = objMFT.uiMFTRecNumber.ToString();
                                    sParentSeqNo = objATTR_FILENAME.uiMftParentDir.ToString();

                                    UpdateFolderEntry(ref sFolderName, ref sSeqNo, ref sParentSeqNo, ref bMFTFileEntryIsDeleted);
                                    return true;
                                }
                            }
                        }
                        else
                        {
                            // A file keeps one name: the first whose type is not 2 and that is
                            // followed by another name, or else the last name. Example: a type 1
                            // name then a type 2 name keeps the first; a type 2 then a type 1
                            // keeps the second. The row is written only if a 0x80 attribute comes
                            // after.
                            uiFileNameAttrOffset += objAttrib.uiFullLength;

                            if (objATTR_FILENAME.bytFileNameLength == 0)
                            {
                                break;
                            }
                            if (p_bytFileEntry[uiFileNameAttrOffset] != 0x30)
                            {

                                if (!bFolderInfo)
                                {
                                    objFILE = new FileMetaData();
                                    objFILE.m_strName = UnicodeToString(ref objATTR_FILENAME.bytFilename, (byte)(objATTR_FILENAME.bytFileNameLength * 2));
                                    /// <summary>
                                    /// Remove the invalid characters from the file name..
                                    /// </summary>
                                    removeInvalidChar(ref objFILE.m_strName);

                                    // The type is the text after the last '.': "a.tar.gz" gives
                                    // "gz", and a name with no '.' gives an empty type.
                                    Int32 iIndex = objFILE.m_strName.LastIndexOf('.');
                                    if (iIndex != -1)
                                    {
                                        try
                                        {
                                            objFILE.m_strType = objFILE.m_strName.Substring(iIndex + 1, objFILE.m_strName.Length - iIndex - 1);

                                        }
                                        catch (Exception objException)
                                        {
                                            m_objLogFile.Error("DynamicVHD : ReadMFTFileEntry() -> " + objException.Message);
                                            objFILE.m_strType = "";
                                        }
                                    }
                                    else
                                    {
                                        objFILE.m_strType = "";
                                    }

                                    objFILE.m_strSeqNo = objMFT.uiMFTRecNumber.ToString();
                                    objFILE.m_strParentSeqNo = objATTR_FILENAME.uiMftParentDir.ToString();
                                    objFILE.m_bIsDeleted = bMFTFileEntryIsDeleted;

                                    // uiFlags is cast to FILE_FLAGS unchanged; UpdateFileEntry
                                    // later drops SYSTEM and SYSTEM_ values.
                                    objFILE.m_FILEFLAG = (VHDCommonStructures.FILE_FLAGS)(Int32)objATTR_FILENAME.uiFlags;

                                    objFILE.m_PARTITION_TYPE = VHDCommonStructures.PARTITION_TYPE.NTFS;

                                    // FromFileTime converts each stamp to local time and throws
                                    // for values out of range. The outer catch then logs it, the
                                    // walk ends, and no row is written.
                                    objFILE.m_Accessed = DateTime.FromFileTime(objATTR_FILENAME.lAccess);
                                    objFILE.m_Created = DateTime.FromFileTime(objATTR_FILENAME.lCreate);
                                    objFILE.m_Modified = DateTime.FromFileTime(objATTR_FILENAME.lModify);
                                    objFILE.m_lFileEntryOffsetOrClusterNo = p_lFileEntryOffset;
                                }
                            }
                            else
                            {

                                if (objATTR_FILENAME.bytFileNameType != 2)
                                {
                                    if (objATTR_FILENAME.bytFileNameLength == 0)
                                    {
                                        break;
                                    }

                                    objFILE = new FileMetaData();
                                    objFILE.m_strName = UnicodeToString(ref objATTR_FILENAME.bytFilename, (byte)(objATTR_FILENAME.bytFileNameLength * 2));

                                    /// <summary>
                                    /// Remove the invalid characters from the file name..
                                    /// </summary>
                                    removeInvalidChar(ref objFILE.m_strName);

                                    Int32 iIndex = objFILE.m_strName.LastIndexOf('.');
                                    if (iIndex != -1)
                                    {
                                        try
                                        {
                                            objFILE.m_strType = objFILE.m_strName.Substring(iIndex + 1, objFILE.m_strName.Length - iIndex - 1);

                                        }
                                        catch (Exception objException)
                                        {
                                            m_objLogFile.Error("DynamicVHD : ReadMFTFileEntry() -> " + objException.Message);
                                            objFILE.m_strType = "";
                                        }
                                    }
                                    else
                                    {
                                        objFILE.m_strType = "";
                                    }

                                    objFILE.m_strSeqNo = objMFT.uiMFTRecNumber.ToString();
                                    objFILE.m_strParentSeqNo = objATTR_FILENAME.uiMftParentDir.ToString();
                                    objFILE.m_bIsDeleted = bMFTFileEntryIsDeleted;

                                    objFILE.m_FILEFLAG = (VHDCommonStructures.FILE_FLAGS)(Int32)objATTR_FILENAME.uiFlags;

                                    objFILE.m_PARTITION_TYPE = VHDCommonStructures.PARTITION_TYPE.NTFS;

                                    objFILE.m_Accessed = DateTime.FromFileTime(objATTR_FILENAME.lAccess);
                                    objFILE.m_Created = DateTime.FromFileTime(objATTR_FILENAME.lCreate);
                                    objFILE.m_Modified = DateTime.FromFileTime(objATTR_FILENAME.lModify);
                                    objFILE.m_lFileEntryOffsetOrClusterNo = p_lFileEntryOffset;

                                    // Marks that a name was taken, so a later name attribute with
                                    // no name after it is skipped.
                                    bFolderInfo = true;
                                }
                            }
                        }
                        // Undoes the 24-byte step, so the advance below starts from the attribute
                        // header.
                        uiAttrOffset -= 24;
                    }
                    /// <summary>
                    /// Type value of 128 indicates the Data Flag.
                    /// </summary>
                    else if (objAttrib.uiType == 0x80)
                    {
                        // The data attribute supplies the sizes. A resident one uses uiLength for
                        // both real and allocated size. A non-resident one uses ulRealSize and
                        // ulAllocSize, and a value above Int64.MaxValue becomes -1. A data
                        // attribute met before any name attribute is passed over.
                        if (objFILE != null)
                        {
                            if (objAttrib.bytNonResFlag == 0)
                            {
                                objFILE.m_lRealSize = objResident.uiLength;
                                objFILE.m_lAllocationSize = objResident.uiLength;
                            }
                            else
                            {
                                try
                                {
                                    objFILE.m_lRealSize = Convert.ToInt64(objNonResident.ulRealSize);
                                }
                                catch (Exception objException)
                                {
                                    m_objLogFile.Error("DynamicVHD : ReadMFTFileEntry() ->" + objException.Message + "\n" + objException.StackTrace);
                                    objFILE.m_lRealSize = -1;
                                }
                                try
                                {
                                    objFILE.m_lAllocationSize = Convert.ToInt64(objNonResident.ulAllocSize);
                                }
                                catch (Exception objException)
                                {
                                    m_objLogFile.Error("DynamicVHD : ReadMFTFileEntry() ->" + objException.Message + "\n" + objException.StackTrace);
                                    objFILE.m_lAllocationSize = -1;
                                }
                            }
                            if (objFILE != null)
                            {
                                UpdateFileEntry(ref objFILE);
                                return true;
                            }
                        }
                    }
                    // A uiFullLength of 0 leaves the offset where it is; the 16-attribute limit
                    // below still ends the loop.
                    uiAttrOffset += objAttrib.uiFullLength;
                    usFileAttributeCount++;

                    if (usFileAttributeCount > 15)
                    {
                        break;
                    }
                }
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : ReadMFTFileEntry() -> " + objException.Message);
            }
            return true;
        }//End of function ReadMFTFileEntry.
        #endregion

        /// <summary>
        /// This function is for getting the orphan dir for the object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private TreeObject RemoveParentFromQueue(ref String p_objParentSeqNo)
        {
            // Drains the whole queue once, taking out the TreeObject whose child node's sequence
            // equals p_objParentSeqNo and moving everything else to a new queue in the same order.
            // If several match, the one nearest the back is returned and none stays queued. It
            // returns null when nothing matches or on an exception.
            try
            {
                TreeObject objTreeObject = null;
                Queue objTempQueue = new Queue();
                while (m_objOrphanBufferQueue.Count > 0)
                {
                    object objEntry = m_objOrphanBufferQueue.Dequeue();
                    // Entries are told apart by whether their type name contains "TreeObject" or
                    // "FileMetaData"; anything else is not carried over.
                    if (objEntry.GetType().ToString().Contains("TreeObject"))
                    {
                        TreeObject treeObject = (TreeObject)objEntry;
                        if (((NodeData)treeObject.m_objChildTreeNode.Tag).m_strSeqNo.Equals(p_objParentSeqNo))
                        {
                            objTreeObject = treeObject;
                        }
                        else
                        {
                            objTempQueue.Enqueue(objEntry);
                        }
                    }
                    else if (objEntry.GetType().ToString().Contains("FileMetaData"))
                    {
                        objTempQueue.Enqueue(objEntry);
                    }
                }

                // The field is replaced rather than refilled; GetAllOrphans reads
                // m_objOrphanBufferQueue afresh on every turn, so it sees the rebuilt queue.
                m_objOrphanBufferQueue = objTempQueue;
                objTempQueue = null;

                return objTreeObject;
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("DynamicVHD : CheckParentIsPresentInQueue() -> " + objException.Message + "\n" + objException.StackTrace);
                return null;
            }
        }// End of function RemoveParentFromQueue.

        /// <summary>
        /// This function is used to get all the orphan dir.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected bool GetAllOrphans()
        {
            // Runs after the scan until the queue is empty or IsScan turns false. An entry whose
            // parent is known is attached. Otherwise its chain of queued ancestors is pulled out,
            // and any ancestor with a known parent is attached. The rest go back on the queue
            // ahead of the entry, and a placeholder under LostFolders stands in when no ancestor
            // could be placed.
            while (m_objOrphanBufferQueue.Count > 0)
            {
                if (!IsScan())
                {
                    break;
                }
                // Entries that cannot be placed are enqueued again at the back, so the queue is
                // worked through in rounds.
                object objEntry = m_objOrphanBufferQueue.Dequeue();


                if (objEntry.GetType().ToString().Contains("TreeObject"))
                {
                    TreeObject objTreeObject = (TreeObject)objEntry;
                    // Hashtable's indexer returns null for a missing key, so this is the check for
                    // whether the parent is known.
                    if (m_objDIRMapSeqToPath[objTreeObject.m_strParentSeqNo] != null)
                    {
                        TreeNode objDestinationTreeNode = (TreeNode)m_objDIRMapSeqToPath[objTreeObject.m_strParentSeqNo];
                        NodeData objNodeData = (NodeData)objTreeObject.m_objChildTreeNode.Tag;

                        ParamsForProgress objParaForProgress = new ParamsForProgress(null, objTreeObject.m_objChildTreeNode, objDestinationTreeNode);
                        m_objVHDMgr.UpdateFolderDetails(objParaForProgress);

                        // Registering the child lets later entries that name it as parent attach
                        // directly; an existing key keeps its earlier node.
                        if (!(m_objDIRMapSeqToPath.Contains(objNodeData.m_strSeqNo)))
                        {
                            m_objDIRMapSeqToPath.Add(objNodeData.m_strSeqNo, objTreeObject.m_objChildTreeNode);
                        }
                    }
                    else
                    {
                        // Example: folder A has parent 40, 40 is queued with parent 30, and 30 is
                        // known nowhere. 40 is pulled and pushed, the climb moves to 30, finds
                        // nothing and stops. Then 40, the placeholder "Folder30" and A are queued
                        // in that order. On later rounds the placeholder attaches under
                        // LostFolders, then 40 under it, then A.
                        bool bParentCheckFlag = false;
                        TreeObject objOldTreeObject = null;
                        TreeObject objTempTreeObject = null;
                        Stack objRemovedParents = new Stack();
                        String strParSeqNo = objTreeObject.m_strParentSeqNo;

                        while (true)
                        {
                            // After an ancestor is attached, strParSeqNo stays the same, so the
                            // next lookup finds nothing and the climb ends.
                            objTempTreeObject = RemoveParentFromQueue(ref strParSeqNo);
                            if ((objTempTreeObject != null) && !(objTempTreeObject.Equals(objOldTreeObject)))
                            {

                                if (m_objDIRMapSeqToPath[objTempTreeObject.m_strParentSeqNo] != null)
                                {
                                    bParentCheckFlag = true;
                                    TreeNode objDestinationTreeNode = (TreeNode)m_objDIRMapSeqToPath[objTempTreeObject.m_strParentSeqNo];
                                    NodeData objNodeData = (NodeData)objTempTreeObject.m_objChildTreeNode.Tag;

                                    ParamsForProgress objParaForProgress = new ParamsForProgress(null, objTempTreeObject.m_objChildTreeNode, objDestinationTreeNode);
                                    m_objVHDMgr.UpdateFolderDetails(objParaForProgress);

                                    if (!(m_objDIRMapSeqToPath.Contains(objNodeData.m_strSeqNo)))
                                    {
                                        m_objDIRMapSeqToPath.Add(objNodeData.m_strSeqNo, objTempTreeObject.m_objChildTreeNode);
                                    }

                                    continue;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(objTempTreeObject.m_strParentSeqNo))
                                    {
                                        // An ancestor with no parent sequence is given
                                        // LostFolders' sequence, so it can attach there on a later
                                        // round.
                                        objTempTreeObject.m_strParentSeqNo = ((NodeData)m_objLostFolders.Tag).m_strSeqNo;
                                    }
                                    objRemovedParents.Push(objTempTreeObject);
                                    objOldTreeObject = objTempTreeObject;
                                    strParSeqNo = objTempTreeObject.m_strParentSeqNo;
                                    continue;
                                }
                            }
                            else
                            {

                                break;
                            }
                        } //End of while to search for the orphan parent
                        // Every ancestor taken out of the queue goes back in, the one nearest a
                        // known folder first.
                        while (objRemovedParents.Count > 0)
                        {
                            m_objOrphanBufferQueue.Enqueue(objRemovedParents.Pop());
                        }

                        // If any ancestor was attached, the entry goes back to be tried again now
                        // that its chain is shorter.
                        if (bParentCheckFlag)
                        {
                            m_objOrphanBufferQueue.Enqueue(objTreeObject);
                        }
                        else
                        {
                            // The placeholder stands for the topmost missing parent; an ancestor
                            // moved under LostFolders needs none.
                            if (m_objDIRMapSeqToPath[strParSeqNo] == null)
                            {
                                // The placeholder is named "Folder" plus the missing sequence and
                                // is marked deleted through setNodeData's third argument, the same
                                // flag deleted folders carry.
                                TreeNode objNode = new TreeNode(String.Concat("Folder", strParSeqNo));
                                NodeData objNodeData = new NodeData();
                                objNodeData.setNodeData(strParSeqNo, m_objVHDMgr.m_objFilesTable.TableName, true);
                                objNode.Tag = objNodeData;

                                TreeObject objTreeObjectForParent = new TreeObject(((NodeData)m_objLostFolders.Tag).m_strSeqNo, ref objNode);

                                m_objOrphanBufferQueue.Enqueue(objTreeObjectForParent);
                            }
                            m_objOrphanBufferQueue.Enqueue(objTreeObject);
                        }
                    }
                }
                else if (objEntry.GetType().ToString().Contains("FileMetaData"))
                {
                    FileMetaData objFileMetaData = (FileMetaData)objEntry;

                    // A file whose parent is now known becomes a row with the same column order as
                    // in UpdateFileEntry.
                    if (m_objDIRMapSeqToPath.Contains(objFileMetaData.m_strParentSeqNo))
                    {
                        DataRowCollection drcUpdater = m_objVHDMgr.m_objFilesTable.Rows;
                        drcUpdater.Add(new object[] 
						{
							objFileMetaData.m_strName, objFileMetaData.m_strType, objFileMetaData.m_lAllocationSize,
							objFileMetaData.m_lRealSize, objFileMetaData.m_Created, objFileMetaData.m_Modified ,
							objFileMetaData.m_Accessed, objFileMetaData.m_bIsDeleted, objFileMetaData.m_FILEFLAG, objFileMetaData.m_uiRootDIRSectorNo,
							objFileMetaData.m_lFileEntryOffsetOrClusterNo, objFileMetaData.m_PARTITION_TYPE,objFileMetaData.m_strSeqNo, objFileMetaData.m_strParentSeqNo
					});

                        ParamsForProgress objParaForProgress = new ParamsForProgress(objFileMetaData.m_strName, null, null);
                        m_objVHDMgr.UpdateFile(objParaForProgress);
                    }
                    else
                    {
                        bool bParentCheckFlag = false;
                        TreeObject objOldTreeObject = null;
                        TreeObject objTempTreeObject = null;
                        Stack objRemovedParents = new Stack();
                        String strParSeqNo = objFileMetaData.m_strParentSeqNo;

                        while (true)
                        {
                            objTempTreeObject = RemoveParentFromQueue(ref strParSeqNo);
                            if ((objTempTreeObject != null) && !(objTempTreeObject.Equals(objOldTreeObject)))
                            {
                                // In this branch any ancestor found, attached or pushed back, sets
                                // bParentCheckFlag. A placeholder is therefore made only when the
                                // file's own parent was not queued at all.
                                bParentCheckFlag = true;
                                if (m_objDIRMapSeqToPath[objTempTreeObject.m_strParentSeqNo] != null)
                                {
                                    TreeNode objDestinationTreeNode = (TreeNode)m_objDIRMapSeqToPath[objTempTreeObject.m_strParentSeqNo];
                                    NodeData objNodeData = (NodeData)objTempTreeObject.m_objChildTreeNode.Tag;

                                    ParamsForProgress objParaForProgress = new ParamsForProgress(null, objTempTreeObject.m_objChildTreeNode, objDestinationTreeNode);
                                    m_objVHDMgr.UpdateFolderDetails(objParaForProgress);

                                    if (!(m_objDIRMapSeqToPath.Contains(objNodeData.m_strSeqNo)))
                                    {
                                        m_objDIRMapSeqToPath.Add(objNodeData.m_strSeqNo, objTempTreeObject.m_objChildTreeNode);
                                    }

                                    continue;
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(objTempTreeObject.m_strParentSeqNo))
                                    {
                                        objTempTreeObject.m_strParentSeqNo = ((NodeData)m_objLostFolders.Tag).m_strSeqNo;
                                    }
                                    objRemovedParents.Push(objTempTreeObject);
                                    objOldTreeObject = objTempTreeObject;
                                    strParSeqNo = objTempTreeObject.m_strParentSeqNo;
                                    continue;
                                }
                            }
                            else
                            {

                                break;
                            }
                        } //End of while to search for the orphan parent
                        // Every ancestor taken out of the queue goes back in, the one nearest a
                        // known folder first.
                        while (objRemovedParents.Count > 0)
                        {
                            m_objOrphanBufferQueue.Enqueue(objRemovedParents.Pop());
                        }

                        if (bParentCheckFlag)
                        {
                            m_objOrphanBufferQueue.Enqueue(objFileMetaData);
                        }
                        else
                        {
                            // The placeholder takes the file's parent sequence, is marked deleted
                            // and goes under LostFolders. The file is queued behind it so it can
                            // attach once the placeholder has.
                            TreeNode objNode = new TreeNode(String.Concat("Folder", objFileMetaData.m_strParentSeqNo));
                            NodeData objNodeData = new NodeData();
                            objNodeData.setNodeData(objFileMetaData.m_strParentSeqNo, m_objVHDMgr.m_objFilesTable.TableName, true);
                            objNode.Tag = objNodeData;

                            TreeObject objTreeObject = new TreeObject(((NodeData)m_objLostFolders.Tag).m_strSeqNo, ref objNode);

                            m_objOrphanBufferQueue.Enqueue(objTreeObject);
                            m_objOrphanBufferQueue.Enqueue(objFileMetaData);
                        }
                    }
                }
            }

            // Always true. When the scan stops, the entries not yet placed stay in the queue.
            return true;
        }
    }//ClassDynamicVHD.
    #endregion
}
