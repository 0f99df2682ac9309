using System.Windows.Forms;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// A folder node waiting for its parent node.
    /// </summary>
    public class TreeObject
    {
        public string m_strParentSeqNo;
        public TreeNode m_objChildTreeNode;

        public TreeObject(string p_strParentSeqNo, ref TreeNode p_objChildTreeNode)
        {
            m_strParentSeqNo = p_strParentSeqNo;
            m_objChildTreeNode = p_objChildTreeNode;
        }
    }
}
