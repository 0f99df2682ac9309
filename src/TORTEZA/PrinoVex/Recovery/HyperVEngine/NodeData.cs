namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// The Tag of a folder node: its sequence number, the files table it belongs to and whether
    /// it is deleted.
    /// </summary>
    public class NodeData
    {
        public string m_strSeqNo;
        public string m_strTableName;
        public bool m_bisDeleted;

        public void setNodeData(string p_strSeqNo, string p_strTableName, bool p_bisDeleted)
        {
            m_strSeqNo = p_strSeqNo;
            m_strTableName = p_strTableName;
            m_bisDeleted = p_bisDeleted;
        }
    }
}
