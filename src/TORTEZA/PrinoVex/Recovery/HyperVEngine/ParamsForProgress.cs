using System.Windows.Forms;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// What the FileFound and FolderFound events hand on: a file name, or a folder node and the
    /// node it goes under.
    /// </summary>
    public class ParamsForProgress
    {
        public string m_strFileName;
        public TreeNode m_objChildNode;
        public TreeNode m_objParentNode;

        public ParamsForProgress(string p_strFileName, TreeNode p_objChildNode, TreeNode p_objParentNode)
        {
            m_strFileName = p_strFileName;
            m_objChildNode = p_objChildNode;
            m_objParentNode = p_objParentNode;
        }
    }
}
