/*
 * Reads NTFS master file table records from a fixed VHD image and turns them into a folder tree
 * and a file table held by the shared VHDManager. ReadMFTEntry parses one record and passes a
 * folder to UpdateFolderEntry or a file to UpdateFileEntry. Both attach an entry only when its
 * parent's sequence number is already a key in m_objMapSeqToPath; otherwise they park it in
 * m_BufferedFileFldQueue. GetAllOrphans later drains that queue: it attaches entries whose parents
 * have appeared, climbs chains of queued ancestors, and creates placeholder folders under the
 * LostFolders node for parents never seen. CreateOrphanNode hangs LostFolders from the machine
 * node, and GetAllOrphans reads LostFolders, so CreateMachineNode and then CreateOrphanNode run
 * before the queue is drained. Partitions are found separately through PartitionManager, and the
 * manager's IsScan answer decides whether parsing and draining go on.
 */
#pragma warning disable 1591

#region NameSpaces

using System;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using TORTEZA.PrinoVex.Recovery.HyperVEngine;

#endregion

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// This Contains Methods to recover Data from VHD Files
    /// </summary>
    [Serializable]
    public class FixedVHD : HelperBaseClass
    {
        #region pubic declarations

        /// <summary>
        /// Partitions found by GetAllPartitions through PartitionManager.ReadAllPartitions;
        /// GetPartition hands out this same list, and the second constructor copies the reference
        /// into the new object.
        /// </summary>
        public ArrayList m_AllPartitions;
        /// <summary>
        /// Maps a sequence number string, or a "$ROOT" key built by UpdateFolderEntry, to the
        /// TreeNode attached for it. An entry is attached only once its parent's key is here, and
        /// the indexer gives null for an absent key, which GetAllOrphans uses as its membership
        /// test.
        /// </summary>
        public Hashtable m_objMapSeqToPath;
        /// <summary>
        /// Holds TreeObject folder entries and FileMetaData file entries whose parent is not mapped
        /// yet, in arrival order; RemoveParentFromQueue and GetAllOrphans tell the two kinds apart
        /// by type name.
        /// </summary>
        public Queue m_BufferedFileFldQueue;
        #endregion
        #region protected declarations

        /// <summary>
        /// Set only by the second constructor; the first leaves it null.
        /// </summary>
        protected PartitionMetaData m_objPartitionMetaData;
        /// <summary>
        /// Shared manager that owns the files DataTable, receives every tree and file update and
        /// answers the scan and save checks.
        /// </summary>
        protected VHDManager m_objVHDMgr;

        #endregion

        #region private declarations

        /// <summary>
        /// Top node named after the local machine, set by CreateMachineNode; the first "." root and
        /// the LostFolders node are attached under it.
        /// </summary>
        private TreeNode m_objMachineNode;
        /// <summary>
        /// Holder for entries whose ancestry cannot be resolved; GetAllOrphans reads its NodeData
        /// sequence number as the parent of placeholder folders and of ancestors with no parent
        /// number.
        /// </summary>
        private TreeNode m_objLostFolders;
        /// <summary>
        /// Counts "." roots attached after the first and forms the middle of "$ROOT" keys; the
        /// first root, attached while the map is empty, leaves it at 0.
        /// </summary>
        private int m_iRootCount=0;

        #endregion

        #region Constructor

        /// <summary>
        /// Hands the image path, the memory-mapped file and the manager's scan type to
        /// HelperBaseClass, then starts with an empty map and queue; m_AllPartitions stays null
        /// until GetAllPartitions or the second constructor fills it.
        /// </summary>
        public FixedVHD(VHDManager p_objVHDMgr, string p_strVHDFilePath, ref CMemoryMappedFile p_objCMemoryMappedFile)
            : base(p_strVHDFilePath, p_objCMemoryMappedFile, p_objVHDMgr.m_scanSelectedScanType)
        {
            m_objVHDMgr = p_objVHDMgr;
            m_objMapSeqToPath = new Hashtable();
            m_BufferedFileFldQueue = new Queue();
        }

        /// <summary>
        /// Makes a partition manager from a reader: it shares the reader's image and VHDManager,
        /// carries over the partitions read, and starts with an empty tree.
        /// </summary>
        protected FixedVHD(ref FixedVHD p_objFixedVHD, ref PartitionMetaData p_objPartitionMetaData)
            : this(p_objFixedVHD.m_objVHDMgr, p_objFixedVHD.m_strVHDFilePath, ref p_objFixedVHD.m_objCMemoryMappedFile)
        {
            // Only the reference is copied, so both objects share one partition list.
            m_AllPartitions = p_objFixedVHD.m_AllPartitions;
            m_objPartitionMetaData = p_objPartitionMetaData;
        }

        #endregion

        #region all public methods

        /// <summary>
        /// Answered by the manager; ReadMFTEntry returns false without parsing, and GetAllOrphans
        /// stops draining, once this is false.
        /// </summary>
        public bool IsScan()
        {
            return m_objVHDMgr.IsScan();
        }
        /// <summary>
        /// Answered by the manager as well; no save state is kept here.
        /// </summary>
        public bool IsSave()
        {
            return m_objVHDMgr.IsSave();
        }
        #endregion
        #region all protected methods
        /// <summary>
        /// Forwards to the manager without any local state.
        /// </summary>
        protected void UpdateTime()
        {
            m_objVHDMgr.UpdateTime();
        }
        /// <summary>
        /// The percentage is passed through unchanged; no range is checked here.
        /// </summary>
        protected void UpdateProgress(int p_iPercentage)
        {
            m_objVHDMgr.UpdateProgress(p_iPercentage);
        }
        /// <summary>
        /// Size of the image file in bytes, or -1 when the path is null, empty, names no existing
        /// file, or reading its length throws, in which case the error is logged. A zero-length
        /// file gives 0, distinct from the -1 failure value.
        /// </summary>
        protected virtual Int64 GetFileSize()
        {
            Int64 llSizeInBytes = 0;
            FileInfo objFileInfo;
            try
            {
                if (null == m_strVHDFilePath)
                {
                    return -1;
                }
                if (m_strVHDFilePath.Equals(string.Empty))
                {
                    return -1;
                }
                if (File.Exists(m_strVHDFilePath))
                {
                    objFileInfo = new FileInfo(m_strVHDFilePath);
                    llSizeInBytes = objFileInfo.Length;                    
                    return llSizeInBytes;
                }
                else
                {
                    return -1;
                }
            }
            catch (Exception e)
            {
                m_objLogFile.Error("HelperBaseClass : GetFileSize()-> " + e.Message);
                return -1;
            }

        }

        /// <summary>
        /// Returns the live list, not a copy, so a caller's changes show here too; it is null
        /// before GetAllPartitions runs on this object.
        /// </summary>
        public ArrayList GetPartition()
        {
            return m_AllPartitions;
        }

        /// <summary>
        /// Builds the top node whose text, Name and NodeData first argument are all the machine
        /// name, and hands it to the manager with itself as both node and parent. It is not put
        /// into m_objMapSeqToPath, so no entry can reach it as a parent by sequence number. Any
        /// exception is logged and gives false.
        /// </summary>
        protected bool CreateMachineNode()
        {
            try
            {            
                m_objMachineNode = new TreeNode(System.Environment.MachineName);
                m_objMachineNode.Name = System.Environment.MachineName;

                NodeData objNode = new NodeData();
                objNode.setNodeData(System.Environment.MachineName,m_objVHDMgr.m_objFilesTable.TableName,false);

                m_objMachineNode.Tag = objNode;
                ParamsForProgress objProgressParams = new ParamsForProgress(null,m_objMachineNode,m_objMachineNode);
                m_objVHDMgr.UpdateFolderDetails(objProgressParams);
                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Error("DynamicVHD : CreateMachineNode() ->" + e.Message);
                return false;
            }
        }



        /// <summary>
        /// Attaches one folder, or queues it until its parent is known. An empty name returns false
        /// before anything else; otherwise true is returned unless something throws inside, for
        /// example a cast of a null map lookup, which is logged and gives false. A child of a
        /// deleted parent is marked deleted whatever p_bdeletedflag says.
        /// </summary>
        protected bool UpdateFolderEntry(ref string p_strFolderName, ref string p_strSeqNo, ref string p_strParentSeqNo,bool p_bdeletedflag)
        {
            TreeNode objTreeNode=null;
            TreeObject objTreeChildObject=null;
            NodeData objNode=null;
            TreeNode objParentTreeNode=null;
            NodeData objParentNode=null;
            NodeData objNodeData = null;
            if (p_strFolderName.Equals(string.Empty))
            {
                return false;
            }
            // Cleans the name in place through the ref argument, so the caller's string changes as
            // well.
            removeInvalidChar(ref p_strFolderName);

                try 
		        {
                        // A folder named "." is handled as a volume root; its label comes from the
                        // files table name, not from the entry.
                        if (p_strFolderName.Equals("."))
                        {
                            // First root: the map is empty, so the Contains test below is always
                            // false and the entry is registered at once. The parent lookup that
                            // follows finds a node only when the parent number equals the entry's
                            // own, since that is the one key just added.
                            if( m_objMapSeqToPath.Count==0)
                            {
                                //parent dir
                                objTreeNode = new TreeNode(m_objVHDMgr.m_objFilesTable.TableName);
                                objTreeNode.Name =".";
                                objNode = new NodeData();
                                objNode.setNodeData(p_strSeqNo, m_objVHDMgr.m_objFilesTable.TableName, false);
                                objTreeNode.Tag = objNode;

                                objTreeChildObject = new TreeObject(p_strParentSeqNo, ref objTreeNode);

                                if (!(m_objMapSeqToPath.Contains(p_strSeqNo)))
                                {
                                    m_objMapSeqToPath.Add(p_strSeqNo, objTreeNode);

                                    objParentTreeNode = (TreeNode)m_objMapSeqToPath[p_strParentSeqNo];
                                    objParentNode = (NodeData)objParentTreeNode.Tag;
                                    if (objParentNode.m_bisDeleted)
                                    {
                                        objNodeData = (NodeData)objTreeNode.Tag;
                                        objNodeData.m_bisDeleted = true;
                                        objTreeNode.Tag = objNodeData;
                                    }                                    
                                    // The first root hangs directly under the machine node rather
                                    // than under a mapped parent.
                                    ParamsForProgress objProgressParams = new ParamsForProgress(null, objTreeNode, m_objMachineNode);
                                    m_objVHDMgr.UpdateFolderDetails(objProgressParams);
                                }
                                else
                                {
                                    m_BufferedFileFldQueue.Enqueue(objTreeChildObject);
                                }
                            }
                            else
                            {                                
                                // Later roots are keyed by "$ROOT", the current root count and the
                                // sequence number, so roots with the same number stay apart. For
                                // example, count 0 and number "5" give "$ROOT05", and the root
                                // after it gives "$ROOT15".
                                objTreeNode = new TreeNode("$ROOT" + m_iRootCount+ p_strSeqNo);
                                objTreeNode.Name = "$ROOT" + m_iRootCount + p_strSeqNo;
                                objNode = new NodeData();
                                objNode.setNodeData("$ROOT" + m_iRootCount + p_strSeqNo, m_objVHDMgr.m_objFilesTable.TableName, false);
                                objTreeNode.Tag = objNode;

                                objTreeChildObject = new TreeObject(p_strParentSeqNo, ref objTreeNode);
                                // The root is attached only if its parent number is already
                                // mapped; otherwise it is dropped, not queued, and the count does
                                // not move.
                                if(m_objMapSeqToPath.Contains(p_strParentSeqNo))
                                {
                                    m_objMapSeqToPath.Add("$ROOT" + m_iRootCount + p_strSeqNo, objTreeNode);
                                    objParentTreeNode = (TreeNode)m_objMapSeqToPath[p_strParentSeqNo];
                                    objParentNode = (NodeData)objParentTreeNode.Tag;
                                    if (objParentNode.m_bisDeleted)
                                    {
                                        objNodeData = (NodeData)objTreeNode.Tag;
                                        objNodeData.m_bisDeleted = true;
                                        objTreeNode.Tag = objNodeData;
                                    }
                                    ParamsForProgress objProgressParams = new ParamsForProgress(null, objTreeNode, objParentTreeNode);
                                    m_objVHDMgr.UpdateFolderDetails(objProgressParams);
                                    // Incremented only after an attach, so m_iRootCount - 1 below
                                    // names the root added last.
                                    m_iRootCount++;
                                }
                            }
                        }
                        else
                        {
                            // An ordinary folder: its NodeData carries the caller's deleted flag
                            // unless the parent turns out to be deleted.
                            objTreeNode = new TreeNode(p_strFolderName);
                            objTreeNode.Name = p_strFolderName;
                            objNode = new NodeData();
                            objNode.setNodeData(p_strSeqNo, m_objVHDMgr.m_objFilesTable.TableName,p_bdeletedflag);
                            objTreeNode.Tag = objNode;
                            objTreeChildObject = new TreeObject(p_strParentSeqNo, ref objTreeNode);
                            // Unknown parent: queued as a TreeObject for GetAllOrphans, with
                            // nothing added to the map yet.
                            if (!(m_objMapSeqToPath.Contains(p_strParentSeqNo)))
                            {
                                m_BufferedFileFldQueue.Enqueue(objTreeChildObject);
                            }
                            else
                            {

                                // First time this number is seen: it is mapped under the bare
                                // number, and only the choice of parent depends on the roots.
                                if (!(m_objMapSeqToPath.Contains(p_strSeqNo)))
                                {
                                    m_objMapSeqToPath.Add(p_strSeqNo, objTreeNode);
                                    // With more than one root counted, a parent of "5" means the
                                    // newest root, looked up under its "$ROOT" key; for example,
                                    // with count 2 the parent key is "$ROOT15".
                                    if ((m_iRootCount) > 1)
                                    {
                                        if (p_strParentSeqNo.Equals("5"))
                                        {
                                            objParentTreeNode = (TreeNode)m_objMapSeqToPath["$ROOT" + (m_iRootCount - 1) + p_strParentSeqNo];
                                            objParentNode = (NodeData)objParentTreeNode.Tag;

                                        }
                                        else
                                        {
                                            objParentTreeNode = (TreeNode)m_objMapSeqToPath[p_strParentSeqNo];
                                            objParentNode = (NodeData)objParentTreeNode.Tag;
                                        }
                                    }
                                    else
                                    {
                                        objParentTreeNode = (TreeNode)m_objMapSeqToPath[p_strParentSeqNo];
                                        objParentNode = (NodeData)objParentTreeNode.Tag;
                                    }                                    
                                    // Deletion passes down: a child under a deleted folder is
                                    // marked deleted in its own NodeData.
                                    if (objParentNode.m_bisDeleted)
                                    {
                                        objNodeData = (NodeData)objTreeNode.Tag;
                                        objNodeData.m_bisDeleted = true;
                                        objTreeNode.Tag = objNodeData;
                                    }
                                    ParamsForProgress objProgressParams = new ParamsForProgress(null, objTreeNode, objParentTreeNode);
                                    m_objVHDMgr.UpdateFolderDetails(objProgressParams);
                                }
                                else
                                {
                                    // Number already mapped: when the mapped node has the same
                                    // name, the entry is handled as the same folder reappearing
                                    // under a later root.
                                    if (((TreeNode)m_objMapSeqToPath[p_strSeqNo]).Name.Equals(p_strFolderName))
                                    {
                                        // With more than one root counted, both the node and its
                                        // parent are keyed with the newest root's prefix; count 3,
                                        // number "40" and parent "5" give key "$ROOT240" under
                                        // parent "$ROOT25". The key is added only if absent, but
                                        // the node is attached either way.
                                        if ((m_iRootCount) > 1)
                                        {
                                            if (p_strParentSeqNo.Equals("5"))
                                            {
                                                objParentTreeNode = (TreeNode)m_objMapSeqToPath["$ROOT" + (m_iRootCount - 1) + p_strParentSeqNo];
                                                objParentNode = (NodeData)objParentTreeNode.Tag;
                                                objNode = new NodeData();
                                                objNode.setNodeData("$ROOT" + (m_iRootCount - 1) + p_strSeqNo, m_objVHDMgr.m_objFilesTable.TableName, p_bdeletedflag);
                                                objTreeNode.Tag = objNode;

                                                if (!(m_objMapSeqToPath.Contains("$ROOT" + (m_iRootCount - 1) + p_strSeqNo)))
                                                {
                                                    m_objMapSeqToPath.Add("$ROOT" + (m_iRootCount - 1) + p_strSeqNo, objTreeNode);
                                                }

                                            }
                                            else
                                            {
                                                // Unlike the first-seen case, a parent other than
                                                // "5" is also looked up under the "$ROOT" prefix
                                                // here.
                                                objParentTreeNode = (TreeNode)m_objMapSeqToPath["$ROOT" + (m_iRootCount - 1) + p_strParentSeqNo];
                                                objParentNode = (NodeData)objParentTreeNode.Tag;
                                                objNode = new NodeData();
                                                objNode.setNodeData("$ROOT"+(m_iRootCount-1)+p_strSeqNo, m_objVHDMgr.m_objFilesTable.TableName, p_bdeletedflag);
                                                
                                                objTreeNode.Tag = objNode;
                                                
                                                if (!(m_objMapSeqToPath.Contains("$ROOT" + (m_iRootCount - 1) + p_strSeqNo)))
                                                {
                                                    m_objMapSeqToPath.Add("$ROOT" + (m_iRootCount - 1) + p_strSeqNo, objTreeNode);
                                                }

                                            }

                                            if (objParentNode.m_bisDeleted)
                                            {
                                                objNodeData = (NodeData)objTreeNode.Tag;
                                                objNodeData.m_bisDeleted = true;
                                                objTreeNode.Tag = objNodeData;
                                            }
                                            ParamsForProgress objProgressParams = new ParamsForProgress(null, objTreeNode, objParentTreeNode);
                                            m_objVHDMgr.UpdateFolderDetails(objProgressParams);
                                        }
                                        else
                                        {
                                            // With at most one root counted, a same-named repeat
                                            // is queued instead of attached.
                                            m_BufferedFileFldQueue.Enqueue(objTreeChildObject);
                                        }

                                    }
                                    else
                                    {
                                        // A different name under a known number replaces the
                                        // mapped node, so later children attach to the newest
                                        // folder; its parent is looked up by the bare number.
                                        m_objMapSeqToPath[p_strSeqNo] = objTreeNode;
                                        objParentTreeNode = (TreeNode)m_objMapSeqToPath[p_strParentSeqNo];
                                        objParentNode = (NodeData)objParentTreeNode.Tag;
                                        if (objParentNode.m_bisDeleted)
                                        {
                                            objNodeData = (NodeData)objTreeNode.Tag;
                                            objNodeData.m_bisDeleted = true;
                                            objTreeNode.Tag = objNodeData;
                                        }
                                        ParamsForProgress objProgressParams = new ParamsForProgress(null, objTreeNode, objParentTreeNode);
                                        m_objVHDMgr.UpdateFolderDetails(objProgressParams);
                                    }
                                }

                            }
                        }
		        }
                catch (Exception e)
		        {
                    // An exception ends the call with false after logging; the entry may already
                    // have been added to the map by then.
                    m_objLogFile.Error("DynamicNTFSManager : UpdateFolderEntry() -> " + e.Message);

			        return false;
		        }
            return true;
        }

        /// <summary>
        /// Adds a file row through the manager, or queues the file when its parent folder is not
        /// mapped yet. Entries flagged SYSTEM or SYSTEM_ are rejected with false; every other call
        /// returns true, whether the file was added or queued.
        /// </summary>
        protected bool UpdateFileEntry(ref FileMetaData p_objFILE)
        {
            if ((p_objFILE.m_FILEFLAG == VHDCommonStructures.FILE_FLAGS.SYSTEM) || (p_objFILE.m_FILEFLAG == VHDCommonStructures.FILE_FLAGS.SYSTEM_))
            {
                return false;
            }
            if (m_objMapSeqToPath.Contains(p_objFILE.m_strParentSeqNo))
            {

                // The manager is told the file name before the row is added; the fourteen values
                // are placed positionally, so their order must match the table's columns.
                ParamsForProgress objProgressParams1 = new ParamsForProgress(p_objFILE.m_strName, null, null);
                m_objVHDMgr.UpdateFile(objProgressParams1);
                m_objVHDMgr.m_objFilesTable.Rows.Add(p_objFILE.m_strName, p_objFILE.m_strType,
                                                           p_objFILE.m_lAllocationSize, p_objFILE.m_lRealSize,
                                                           p_objFILE.m_Created, p_objFILE.m_Modified,
                                                           p_objFILE.m_Accessed, p_objFILE.m_bIsDeleted,
                                                           p_objFILE.m_FILEFLAG, p_objFILE.m_uiRootDIRSectorNo,
                                                           p_objFILE.m_lFileEntryOffsetOrClusterNo, p_objFILE.m_PARTITION_TYPE,
                                                           p_objFILE.m_strSeqNo, p_objFILE.m_strParentSeqNo);
            }
            else
            {
                // Queued files are re-checked by GetAllOrphans, which does not filter system flags
                // again because that already happened here.
                m_BufferedFileFldQueue.Enqueue(p_objFILE);
            }
            return true;
        }

        /// <summary>
        /// Method will let us to create a separate node for Orphan/lost Folders 
        /// category in the TreeView.
        /// </summary>
        /// <returns>true/false based on the result</returns>
        protected bool CreateOrphanNode()
        {
            try
            {
                // Attached under m_objMachineNode, so CreateMachineNode must have run first, then
                // mapped under its own NodeData sequence number, the key GetAllOrphans uses as the
                // parent of placeholders.
                m_objLostFolders = new TreeNode("LostFolders");
                m_objLostFolders.Name = "LostFolders";


                NodeData objNode = new NodeData();
                objNode.setNodeData("LostFolders", m_objVHDMgr.m_objFilesTable.TableName, false);

                m_objLostFolders.Tag = objNode;
                ParamsForProgress objProgressParams = new ParamsForProgress(null, m_objLostFolders, m_objMachineNode);
                m_objVHDMgr.UpdateFolderDetails(objProgressParams);

                // Hashtable.Add throws on a duplicate key, so a second call logs and returns false
                // after the node was already sent to the manager.
                m_objMapSeqToPath.Add(objNode.m_strSeqNo, m_objLostFolders);
                return true;
            }
            catch (Exception e)
            {
                m_objLogFile.Error("DynamicVHD : CreateMachineNode() ->" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Method will let us to find "PARENT FOLDER ENTRY" in the Queue, 
        /// once we get an entry it will remove from the Queue and can start insert in DataTables
        /// and TreeView's child node.
        /// </summary>
        /// <param name="p_objParentSeqNo">Parent Seq No to check in the Queue</param>
        /// <returns>"PARENT FOLDER ENTRY"</returns>
        private TreeObject RemoveParentFromQueue(ref string p_objParentSeqNo)
        {
            try
            {
                //Remove the parent entry from file folder buffered queue
                TreeObject objParentObject = null;
                // Rebuilds the queue: every item is dequeued and all but the match are copied, in
                // order, into a new queue that then replaces the field. Each call is one pass over
                // the whole queue.
                Queue objTempQueue = new Queue();
                while (m_BufferedFileFldQueue.Count > 0)
                {
                    var objTemp = m_BufferedFileFldQueue.Dequeue();

                    // Items are told apart by type name; an item matching neither TreeObject nor
                    // FileMetaData is not copied back.
                    if (objTemp.GetType().ToString().Contains("TreeObject"))
                    {
                        var objTreeObj = (TreeObject)objTemp;
                        // Matching is by the child node's NodeData sequence number; if several
                        // match, the last one found is returned and none of them go back into the
                        // queue.
                        if (((NodeData)objTreeObj.m_objChildTreeNode.Tag).m_strSeqNo.Equals(p_objParentSeqNo))
                        {
                            objParentObject = objTreeObj;
                        }
                        else
                        {
                            objTempQueue.Enqueue(objTemp);
                        }
                    }
                    else if(objTemp.GetType().ToString().Contains("FileMetaData"))
                    {
                        objTempQueue.Enqueue(objTemp);
                    }
                }

                m_BufferedFileFldQueue = objTempQueue;
                objTempQueue = null;

                return objParentObject;
            }
            catch (Exception exception)
            {
                // On an exception null is returned, which callers treat the same as no parent
                // found.
                m_objLogFile.Error("DynamicVHD : CheckParentIsPresentInQueue() -> " + exception.Message+"\n"+exception.StackTrace);

                //Set ParentFolder to Return - null;
                return null;
            }
        }

        /// <summary>
        /// Method will let us to retreive all orphan files and folders from the Queue 
        /// and will add to the respective DataTables and TreeView's nodes.
        /// </summary>
        /// <returns>true/false based on the result</returns>
        protected bool GetAllOrphans()
        {
            // Drains the queue until it is empty or the manager stops the scan. Entries that still
            // cannot be placed are queued again, so one call may see the same entry several times.
            // Returns true whenever it returns, including after an early stop.
            while (m_BufferedFileFldQueue.Count > 0)
            {
                if (!IsScan())
                {
                    break;
                }

                // Dequeued before any check, so an entry that cannot be placed must be queued
                // again below or it leaves the queue for good.
                var objTemp = m_BufferedFileFldQueue.Dequeue();

                #region 1)A-FolderEntry
                /*
                 * Check condition for Folder Entry.
                 */
                if (objTemp.GetType().ToString().Contains("TreeObject"))
                {
                    var objTreeObj = (TreeObject)objTemp;

                    // Parent now mapped: the folder is attached and then mapped under its own
                    // number, unless that key already exists.
                    if (m_objMapSeqToPath[objTreeObj.m_strParentSeqNo] != null)
                    {
                        var objParentTreeNode = (TreeNode)m_objMapSeqToPath[objTreeObj.m_strParentSeqNo];
                        var objNodeData = (NodeData)objTreeObj.m_objChildTreeNode.Tag;

                        ParamsForProgress objProgressParamForChildNode = new ParamsForProgress(null, objTreeObj.m_objChildTreeNode, objParentTreeNode);
                        m_objVHDMgr.UpdateFolderDetails(objProgressParamForChildNode);
                        if (!(m_objMapSeqToPath.Contains(objNodeData.m_strSeqNo)))
                        {
                            m_objMapSeqToPath.Add(objNodeData.m_strSeqNo, objTreeObj.m_objChildTreeNode);
                        }
                    }
                    else
                    {
                        // Parent still unknown: climb through queued ancestors, removing each from
                        // the queue, until one hangs from a mapped folder or none is queued. For
                        // example, with folder 40 under queued 30 under queued 20 whose parent 5
                        // is mapped, 30 and then 20 are removed, 20 is attached under 5, 30 goes
                        // back into the queue and 40 follows it.
                        var bParentCheckFlag = false;
                        TreeObject objPrevParent = null;
                        TreeObject objParentObject = null;
                        var objRemovedParents = new Stack();
                        var strParSeqNo = objTreeObj.m_strParentSeqNo;
                        while (true)
                        {
                            //Remove the parent entry from file folder buffered queue
                            objParentObject = RemoveParentFromQueue(ref strParSeqNo);

                            // The climb ends when no queued folder has this number, or when the
                            // same object comes back twice in a row.
                            if (objParentObject == null || objParentObject.Equals(objPrevParent))
                            {
                                break;
                            }
                            if (m_objMapSeqToPath[objParentObject.m_strParentSeqNo] != null)
                            {
                                bParentCheckFlag = true;
                                var objParentTreeNode = (TreeNode)m_objMapSeqToPath[objParentObject.m_strParentSeqNo];
                                var objNodeData = (NodeData)objParentObject.m_objChildTreeNode.Tag;

                                ParamsForProgress objProgressParamForChildNode = new ParamsForProgress(null, objParentObject.m_objChildTreeNode, objParentTreeNode);
                                m_objVHDMgr.UpdateFolderDetails(objProgressParamForChildNode);
                                if (!(m_objMapSeqToPath.Contains(objNodeData.m_strSeqNo)))
                                {
                                    m_objMapSeqToPath.Add(objNodeData.m_strSeqNo, objParentObject.m_objChildTreeNode);
                                }
                                break;
                            }
                            else
                            {
                                // An ancestor with no parent number is pointed at LostFolders, so
                                // the next step finds nothing queued and that ancestor is placed
                                // under LostFolders once re-queued.
                                if (string.IsNullOrEmpty(objParentObject.m_strParentSeqNo))
                                {
                                    objParentObject.m_strParentSeqNo =
                                        ((NodeData)m_objLostFolders.Tag).m_strSeqNo;
                                }
                                objRemovedParents.Push(objParentObject);
                                objPrevParent = objParentObject;
                                strParSeqNo = objParentObject.m_strParentSeqNo;
                            }
                        }
                        // Every ancestor taken out of the queue goes back in, the one nearest a
                        // known folder first, so none of them is lost.
                        while (objRemovedParents.Count > 0)
                        {
                            m_BufferedFileFldQueue.Enqueue(objRemovedParents.Pop());
                        }

                        // With an ancestor attached, the entry goes behind its re-queued ancestors
                        // and is retried on a later pass.
                        if (bParentCheckFlag)
                        {
                            m_BufferedFileFldQueue.Enqueue(objTreeObj);
                        }
                        else
                        {
                            // No ancestor is known, so a deleted placeholder named "Folder" plus
                            // the number of the topmost missing parent is queued under
                            // LostFolders, followed by the entry again. For example, a parent
                            // "1234" gives "Folder1234". Because the entry is queued after the
                            // placeholder, the placeholder is attached first. An ancestor moved
                            // under LostFolders needs none.
                            if (m_objMapSeqToPath[strParSeqNo] == null)
                            {
                                // Only the node text is set here, not Name; the missing number is
                                // passed as the NodeData sequence argument and true as the
                                // argument UpdateFolderEntry fills from its deleted flag.
                                var objTempFolderTreeNode = new TreeNode("Folder" + strParSeqNo);
                                var objNodeData = new NodeData();
                                objNodeData.setNodeData(strParSeqNo, m_objVHDMgr.m_objFilesTable.TableName, true);
                                objTempFolderTreeNode.Tag = objNodeData;


                                var objTempTreeObject = new TreeObject(((NodeData)m_objLostFolders.Tag).m_strSeqNo, ref objTempFolderTreeNode);
                                m_BufferedFileFldQueue.Enqueue(objTempTreeObject);
                            }
                            m_BufferedFileFldQueue.Enqueue(objTreeObj);
                        }
                    }
                }
                    #endregion

                #region 1)B-FileEntry

                else if (objTemp.GetType().ToString().Contains("FileMetaData"))
                {
                    // File entry: same scheme as for folders, except that the row is added before
                    // the manager is told the name.
                    var objFileMetaData = (FileMetaData)objTemp;
                    if (m_objMapSeqToPath.Contains(objFileMetaData.m_strParentSeqNo))
                    {
                        m_objVHDMgr.m_objFilesTable.Rows.Add(objFileMetaData.m_strName, objFileMetaData.m_strType,
                                    objFileMetaData.m_lAllocationSize, objFileMetaData.m_lRealSize,
                                    objFileMetaData.m_Created, objFileMetaData.m_Modified,
                                    objFileMetaData.m_Accessed, objFileMetaData.m_bIsDeleted,
                                    objFileMetaData.m_FILEFLAG, objFileMetaData.m_uiRootDIRSectorNo,
                                    objFileMetaData.m_lFileEntryOffsetOrClusterNo, objFileMetaData.m_PARTITION_TYPE,
                                    objFileMetaData.m_strSeqNo, objFileMetaData.m_strParentSeqNo);

                        ParamsForProgress objProgressParam1 = new ParamsForProgress(objFileMetaData.m_strName, null, null);
                        m_objVHDMgr.UpdateFile(objProgressParam1);
                    }
                    else
                    {
                        // Climbs queued ancestors of the file as above, but here any queued
                        // ancestor sets the flag, even one that cannot be attached yet, so the
                        // file is simply queued again behind it.
                        var bParentCheckFlag = false;
                        TreeObject objPrevParent = null;
                        TreeObject objParentObject = null;
                        var objRemovedParents = new Stack();
                        var strParSeqNo = objFileMetaData.m_strParentSeqNo;
                        while (true)
                        {
                            //Remove the parent entry from file folder buffered queue
                            objParentObject = RemoveParentFromQueue(ref strParSeqNo);

                            if (objParentObject == null || objParentObject.Equals(objPrevParent))
                            {
                                break;
                            }
                            bParentCheckFlag = true;
                            if (m_objMapSeqToPath[objParentObject.m_strParentSeqNo] != null)
                            {
                                var objParentTreeNode = (TreeNode)m_objMapSeqToPath[objParentObject.m_strParentSeqNo];
                                var objNodeData = (NodeData)objParentObject.m_objChildTreeNode.Tag;

                                ParamsForProgress objProgressParamForChildNode = new ParamsForProgress(null, objParentObject.m_objChildTreeNode, objParentTreeNode);
                                m_objVHDMgr.UpdateFolderDetails(objProgressParamForChildNode);
                                if (!(m_objMapSeqToPath.Contains(objNodeData.m_strSeqNo)))
                                {
                                    m_objMapSeqToPath.Add(objNodeData.m_strSeqNo, objParentObject.m_objChildTreeNode);
                                }
                                break;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(objParentObject.m_strParentSeqNo))
                                {
                                    objParentObject.m_strParentSeqNo =
                                        ((NodeData)m_objLostFolders.Tag).m_strSeqNo;
                                }
                                objRemovedParents.Push(objParentObject);
                                objPrevParent = objParentObject;
                                strParSeqNo = objParentObject.m_strParentSeqNo;
                            }
                        }
                        while (objRemovedParents.Count > 0)
                        {
                            m_BufferedFileFldQueue.Enqueue(objRemovedParents.Pop());
                        }
                        if (bParentCheckFlag)
                        {
                            m_BufferedFileFldQueue.Enqueue(objFileMetaData);
                        }
                        else
                        {
                            // No queued ancestor: a placeholder named "Folder" plus the file's
                            // parent number, such as "Folder812" for parent "812", is queued under
                            // LostFolders ahead of the file, so it is attached first. It is built
                            // like the folder-path placeholder.
                            var objTempFolderTreeNode = new TreeNode("Folder" + objFileMetaData.m_strParentSeqNo);

                            var objNodeData = new NodeData();
                            objNodeData.setNodeData(objFileMetaData.m_strParentSeqNo, m_objVHDMgr.m_objFilesTable.TableName, true);
                            objTempFolderTreeNode.Tag = objNodeData;

                            var objTempTreeObject = new TreeObject(((NodeData)m_objLostFolders.Tag).m_strSeqNo, ref objTempFolderTreeNode);
                            m_BufferedFileFldQueue.Enqueue(objTempTreeObject);
                            m_BufferedFileFldQueue.Enqueue(objFileMetaData);
                        }
                    }
                }

                #endregion
            }

            // Reached when the queue is empty or the scan was stopped; anything still queued stays
            // there.
            return true;
        }

        /// <summary>
        /// Method will let us to get All Partitions in the VHD File. 
        /// </summary>
        /// <returns>true/false based on the result</returns>
        public bool GetAllPartitions()
        {
            // Null, empty or missing paths return false before anything is read; otherwise the
            // result is true only when the list holds at least one partition. The offset starts at
            // 0 and goes by reference; its value afterwards is not used here.
            long iNextPartitionOffset = 0;

            if (null == m_strVHDFilePath)
            {
                return false;
            }
            if (m_strVHDFilePath.Equals(string.Empty))
            {
                return false;
            }
            if (File.Exists(m_strVHDFilePath))
            {
                PartitionManager objPartitionManager = new PartitionManager(m_strVHDFilePath,
                                                                 m_objCMemoryMappedFile);

                // The new list replaces any earlier one, so GetPartition returns this result from
                // now on.
                m_AllPartitions = objPartitionManager.ReadAllPartitions(ref iNextPartitionOffset, false, 0);

                if (m_AllPartitions.Count > 0)
                {
                    return true;
                }

                return false;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Parses one MFT record and reports the folder or file it describes, returning true once
        /// it has passed an entry on. It returns false only when scanning has stopped or the
        /// signature is not "FILE"; every other outcome, including logged exceptions, returns true.
        /// The buffer comes by reference and is changed in place.
        /// </summary>
        public bool ReadMFTEntry(ref byte[] f_bytDataBuffer, long p_lFileEntryOffset)
        {
            try
            {
                uint uiAttribOffset = 0;
                uint uiOutOfBoundStep = 0;
                bool bDeletedFile = false;
                FileMetaData objFILE = null;
                int iLoopCount = 0;
                bool bFilenameFlag = false;

                if (!IsScan())
                {
                    return false;
                }

                // Runs before the header is read, since every offset below indexes the buffer as
                // this helper leaves it.
                RemoveSeqNoFromDataBuffer(ref f_bytDataBuffer);
                //MFT file structure
                VHDCommonStructures.NTFS_MFT_FILE lMFTEntry = new VHDCommonStructures.NTFS_MFT_FILE();

                // Each structure is read the same way: the needed bytes are copied onto the start
                // of the pinned buffer and marshalled from there. For the header the source is
                // offset 0, so nothing moves, but later reads overwrite the front of the caller's
                // buffer, so the header must be parsed first.
                var pinningHandle = GCHandle.Alloc(f_bytDataBuffer, GCHandleType.Pinned);
                var ptrPinnedPointer = pinningHandle.AddrOfPinnedObject();
                Marshal.Copy(f_bytDataBuffer, 0, ptrPinnedPointer, 84);
                lMFTEntry = (VHDCommonStructures.NTFS_MFT_FILE)Marshal.PtrToStructure(ptrPinnedPointer, typeof(VHDCommonStructures.NTFS_MFT_FILE));
                pinningHandle.Free();

                //get the signature
                var strSignName = new string(lMFTEntry.szSignature);

                // A record without this four-character signature is rejected with false before any
                // attribute is walked.
                if (!strSignName.Equals("FILE"))
                {
                    return false;
                }

                // Bit 0 of the record flags; entries get its negation as their deleted flag, so a
                // record with bit 0 clear is reported deleted.
                bDeletedFile = Convert.ToBoolean(lMFTEntry.usFlags & 1);

                //get the offset of the attribute
                uiAttribOffset = lMFTEntry.usAttribOffset;
                // Walks at most 15 attributes from the header's first-attribute offset, each pass
                // adding that attribute's full length; the cap also ends the walk if a zero length
                // keeps the offset still.
                do
                {
                    // An attribute is read only while its 64-byte header fits inside
                    // MFT_FILE_SIZE.
                    if (uiAttribOffset + 0x40 > MFT_FILE_SIZE)
                    {
                        break;
                    }

                    VHDCommonStructures.RESIDENT objRes = new VHDCommonStructures.RESIDENT();
                    VHDCommonStructures.NONRESIDENT objNResFile = new VHDCommonStructures.NONRESIDENT();
                    VHDCommonStructures.NTFS_ATTRIBUTE xMFTAttrib = new VHDCommonStructures.NTFS_ATTRIBUTE();
                    VHDCommonStructures.ATTR_FILENAME fileName = new VHDCommonStructures.ATTR_FILENAME();

                    uint uiTempAttribOffset = 0;

                    #region XMFT_ATTRIBUTE
                    /*
                     * Populate NTFS_ATTRIBUTE Structure for the given offset
                     */
                    pinningHandle = GCHandle.Alloc(f_bytDataBuffer, GCHandleType.Pinned);
                    ptrPinnedPointer = pinningHandle.AddrOfPinnedObject();
                    // The 64-byte header at the current offset is copied onto the buffer's first
                    // bytes and marshalled from there.
                    Marshal.Copy(f_bytDataBuffer, (int)uiAttribOffset, ptrPinnedPointer, 64);
                    xMFTAttrib = (VHDCommonStructures.NTFS_ATTRIBUTE)Marshal.PtrToStructure(ptrPinnedPointer, typeof(VHDCommonStructures.NTFS_ATTRIBUTE));
                    pinningHandle.Free();

                    // The resident or non-resident part starts 0x10 bytes into the attribute.
                    uiTempAttribOffset = uiAttribOffset + 0x10;
                    #endregion

                    #region Get RESIDENT/NONRESIDENT
                    // Both forms are read before the type is checked, so for a 0x80 attribute
                    // objRes or objNResFile already holds its sizes; a failed read is logged and
                    // the walk goes on with the empty structure.
                    if (xMFTAttrib.bytNonResFlag == 0)
                    {
                        try
                        {
                            pinningHandle = GCHandle.Alloc(f_bytDataBuffer, GCHandleType.Pinned);
                            ptrPinnedPointer = pinningHandle.AddrOfPinnedObject();
                            Marshal.Copy(f_bytDataBuffer, (int)uiTempAttribOffset, ptrPinnedPointer, 0x8);
                            objRes = (VHDCommonStructures.RESIDENT)Marshal.PtrToStructure(ptrPinnedPointer, typeof(VHDCommonStructures.RESIDENT));
                            pinningHandle.Free();
                        }
                        catch (Exception e)
                        {
                            m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + e.Message + "\n" + e.StackTrace);
                        }
                    }
                    else
                    {
                        try
                        {
                            pinningHandle = GCHandle.Alloc(f_bytDataBuffer, GCHandleType.Pinned);
                            ptrPinnedPointer = pinningHandle.AddrOfPinnedObject();
                            Marshal.Copy(f_bytDataBuffer, (int)uiTempAttribOffset, ptrPinnedPointer, 0x30);
                            objNResFile = (VHDCommonStructures.NONRESIDENT)Marshal.PtrToStructure(ptrPinnedPointer, typeof(VHDCommonStructures.NONRESIDENT));
                            pinningHandle.Free();
                        }
                        catch (Exception exception)
                        {
                            m_objLogFile.Error("FixedNTFSManager : ReadSizeOfMFTEntry()-> " + exception.Message + "\n" + exception.StackTrace);
                        }
                    }
                    #endregion

                    #region Attribute 0x30/0x20/0x80
                    // Types above 1024, or an attribute starting past byte 900, end the walk; only
                    // types 0x30 and 0x80 are acted on, and others are stepped over.
                    if (xMFTAttrib.uiType > 1024 || uiAttribOffset > 900)
                    {
                        break;
                    }
                    else if (xMFTAttrib.uiType == 0x30)//Attribute : 0x30
                    {
                        /*
                         *Datatype to be used : ATTR_FILENAME                    
                         */
                        uiOutOfBoundStep = uiAttribOffset;
                        // Moves to the file-name value, 0x18 bytes into the attribute.
                        uiAttribOffset += 0x18;

                        // The name length byte, 0x40 into the value, is read before the copy
                        // overwrites the buffer front. The copy covers the fixed 0x42 bytes plus
                        // two per UTF-16 character, so a 10-character name copies 0x42 + 20 = 86
                        // bytes.
                        var bytTempChar = f_bytDataBuffer[uiAttribOffset + 0x40];

                        pinningHandle = GCHandle.Alloc(f_bytDataBuffer, GCHandleType.Pinned);
                        ptrPinnedPointer = pinningHandle.AddrOfPinnedObject();
                        Marshal.Copy(f_bytDataBuffer, (int)uiAttribOffset, ptrPinnedPointer, 0x42 + bytTempChar * 2);
                        fileName = (VHDCommonStructures.ATTR_FILENAME)Marshal.PtrToStructure(ptrPinnedPointer, typeof(VHDCommonStructures.ATTR_FILENAME));
                        pinningHandle.Free();

                        // Flag 0x10000000 makes this a folder, passed to UpdateFolderEntry and
                        // ending the call with true, so no later attribute is read.
                        if (Convert.ToBoolean(fileName.uiFlags & 0x10000000))
                        {
                            // Points at the next attribute; if its first byte is not 0x30, this
                            // file-name attribute is the last one and its name is used.
                            uiOutOfBoundStep += xMFTAttrib.uiFullLength;
                            if (f_bytDataBuffer[uiOutOfBoundStep] != 0x30)//out of bound
                            {
                                var strTempName = UnicodeToString(ref fileName.bytFilename, fileName.bytFileNameLength * 2);
                                var strSeqNo = Convert.ToString(lMFTEntry.uiMFTRecNumber);
                                var strParentSeqNo = fileName.uiMftParentDir.ToString();
                                removeInvalidChar(ref strTempName);
                                UpdateFolderEntry(ref strTempName, ref strSeqNo, ref strParentSeqNo, !bDeletedFile);
                                return true;
                            }
                            // When another file-name attribute follows, this one is used unless
                            // its name type is 2; a type-2 name is skipped so the next one is
                            // tried.
                            if (fileName.bytFileNameType != 2)
                            {
                                var strTempName = UnicodeToString(ref fileName.bytFilename, fileName.bytFileNameLength * 2);
                                var strSeqNo = Convert.ToString(lMFTEntry.uiMFTRecNumber);
                                var strParentSeqNo = fileName.uiMftParentDir.ToString();
                                removeInvalidChar(ref strTempName);
                                UpdateFolderEntry(ref strTempName, ref strSeqNo, ref strParentSeqNo, !bDeletedFile);
                                return true;
                            }
                        }
                        else
                        {
                            // File case: the same next-attribute test picks among several
                            // file-name attributes. An earlier one is taken if its name type is
                            // not 2, which sets bFilenameFlag; the last one is taken only if none
                            // was. For example, types 1 then 2 keep the type-1 name, while types 2
                            // then 1 keep the second.
                            uiOutOfBoundStep += xMFTAttrib.uiFullLength;
                            if (f_bytDataBuffer[uiOutOfBoundStep] != 0x30)//out of bound
                            {
                                //Create a new FileMetaData object
                                if (!bFilenameFlag)
                                {
                                    // An empty name ends the walk, so no file is reported for this
                                    // record.
                                    if (fileName.bytFileNameLength == 0)
                                    {
                                        break;
                                    }
                                    objFILE = new FileMetaData();
                                    objFILE.m_strName = UnicodeToString(ref fileName.bytFilename, fileName.bytFileNameLength * 2);
                                    removeInvalidChar(ref objFILE.m_strName);

                                    // The type is the text after the last dot: "report.tar.gz"
                                    // gives "gz", a name ending in a dot gives an empty type, and
                                    // a name without a dot leaves the type unset.
                                    var iDotPos = objFILE.m_strName.LastIndexOf(".");
                                    if (iDotPos != -1)
                                    {
                                        try
                                        {
                                            objFILE.m_strType = objFILE.m_strName.Substring(iDotPos + 1, objFILE.m_strName.Length - iDotPos - 1);
                                        }
                                        catch (Exception lException)
                                        {
                                            m_objLogFile.Error("DynamicNTFSManager : ReadMFTFileEntry() -> " + lException.Message);
                                            objFILE.m_strType = "";
                                        }
                                    }

                                    objFILE.m_strSeqNo = Convert.ToString(lMFTEntry.uiMFTRecNumber);
                                    objFILE.m_strParentSeqNo = Convert.ToString(fileName.uiMftParentDir);
                                    // Stored negated, as for folders: bit 0 clear yields true.
                                    objFILE.m_bIsDeleted = !bDeletedFile;
                                    // The file-name flags are cast whole to FILE_FLAGS;
                                    // UpdateFileEntry later drops SYSTEM and SYSTEM_ values.
                                    objFILE.m_FILEFLAG = (VHDCommonStructures.FILE_FLAGS)fileName.uiFlags;
                                    objFILE.m_PARTITION_TYPE = VHDCommonStructures.PARTITION_TYPE.NTFS;

                                    /*
                                     * Convert file time to DateTime
                                     */
                                    objFILE.m_Accessed = System.DateTime.FromFileTime(fileName.lAccess);
                                    // FromFileTime reads 100-nanosecond intervals since 1601 UTC
                                    // and returns local time; an out-of-range value throws, which
                                    // the outer handler logs.
                                    objFILE.m_Created = System.DateTime.FromFileTime(fileName.lCreate);
                                    objFILE.m_Modified = System.DateTime.FromFileTime(fileName.lModify);
                                    // Sizes from the file-name attribute are provisional; a
                                    // following 0x80 attribute overwrites both.
                                    objFILE.m_lRealSize = fileName.lRealSize;
                                    objFILE.m_lAllocationSize = fileName.lAllocated;

                                    objFILE.m_lFileEntryOffsetOrClusterNo = p_lFileEntryOffset;
                                }
                            }
                            else if (fileName.bytFileNameType != 2)
                            {
                                // Same build as above, but it also sets bFilenameFlag so the last
                                // attribute cannot replace this name.
                                if (fileName.bytFileNameLength == 0)
                                {
                                    break;
                                }
                                objFILE = new FileMetaData();
                                objFILE.m_strName = UnicodeToString(ref fileName.bytFilename, fileName.bytFileNameLength * 2);
                                removeInvalidChar(ref objFILE.m_strName);

                                var iDotPos = objFILE.m_strName.LastIndexOf(".");
                                if (iDotPos != -1)
                                {
                                    try
                                    {
                                        objFILE.m_strType = objFILE.m_strName.Substring(iDotPos + 1, objFILE.m_strName.Length - iDotPos - 1);
                                    }
                                    catch (Exception lException)
                                    {
                                        m_objLogFile.Error("DynamicNTFSManager : ReadMFTFileEntry() -> " + lException.Message);
                                        objFILE.m_strType = "";
                                    }
                                }

                                objFILE.m_strSeqNo = Convert.ToString(lMFTEntry.uiMFTRecNumber);
                                objFILE.m_strParentSeqNo = Convert.ToString(fileName.uiMftParentDir);
                                objFILE.m_bIsDeleted = !bDeletedFile;
                                objFILE.m_FILEFLAG = (VHDCommonStructures.FILE_FLAGS)fileName.uiFlags;
                                objFILE.m_PARTITION_TYPE = VHDCommonStructures.PARTITION_TYPE.NTFS;

                                /*
                                 * Convert file time to DateTime
                                 */
                                objFILE.m_Accessed = System.DateTime.FromFileTime(fileName.lAccess);
                                objFILE.m_Created = System.DateTime.FromFileTime(fileName.lCreate);
                                objFILE.m_Modified = System.DateTime.FromFileTime(fileName.lModify);
                                objFILE.m_lRealSize = fileName.lRealSize;
                                objFILE.m_lAllocationSize = fileName.lAllocated;

                                objFILE.m_lFileEntryOffsetOrClusterNo = p_lFileEntryOffset;
                                bFilenameFlag = true;
                            }
                        }
                        // Undoes the 0x18 step so the full-length addition at the end of the pass
                        // lands on the next attribute.
                        uiAttribOffset -= 0x18;

                    } //end of file name
                    else if (xMFTAttrib.uiType == 0x80)
                    {
                        //attribute 0x80
                        if (objFILE != null)
                        {
                            // Sizes come from the data attribute once a name has been taken: a
                            // resident value gives its length for both sizes, a non-resident one
                            // its real and allocated sizes.
                            if (xMFTAttrib.bytNonResFlag == 0)
                            {
                                //It's a resident file/folder
                                objFILE.m_lRealSize = objRes.uiLength;
                                objFILE.m_lAllocationSize = objRes.uiLength;  //acutual file size
                            }
                            else
                            {
                                try
                                {
                                    // Convert.ToInt64 throws when the value does not fit; the size
                                    // is then logged and set to -1, and the allocated size is
                                    // handled the same way.
                                    objFILE.m_lRealSize = Convert.ToInt64(objNResFile.ulRealSize);
                                }
                                catch (Exception e)
                                {
                                    m_objLogFile.Error("DynamicNTFSManager : ReadMFTFileEntry() ->" + e.Message + "\n" + e.StackTrace);
                                    objFILE.m_lRealSize = -1;
                                }
                                try
                                {
                                    objFILE.m_lAllocationSize = Convert.ToInt64(objNResFile.ulAllocSize); // actual file size
                                }
                                catch (Exception e)
                                {
                                    m_objLogFile.Error("DynamicNTFSManager : ReadMFTFileEntry() ->" + e.Message + "\n" + e.StackTrace);
                                    objFILE.m_lAllocationSize = -1;
                                }
                            }
                            // The first 0x80 attribute after a taken name reports the file and
                            // ends the call; a record whose walk ends before one is reached
                            // reports no file.
                            if (objFILE != null)
                            {
                                UpdateFileEntry(ref objFILE);
                                return true;
                            }
                        }
                    }

                    #endregion
                    // Every pass, including ones for ignored types, advances by the attribute's
                    // own full length.
                    uiAttribOffset += xMFTAttrib.uiFullLength;
                    iLoopCount++;

                } while (iLoopCount < 15);
            }
            catch (Exception e)
            {
                // Exceptions, such as a copy running past the buffer end, are logged and the
                // method still returns true.
                m_objLogFile.Error("FixedNTFSManager : ReadMFTEntry()--> " + e.Message);
                //Supress Exception and Exit
            }
            return true;
        }

        #endregion
    };//End of Class
}
#pragma warning restore 1591
