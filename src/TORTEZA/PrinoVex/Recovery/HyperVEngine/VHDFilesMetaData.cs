/*
 * A plain holder of public string fields, a byte array and a FILE_TYPE describing a VHD file and
 * its parent; the constructor starts every string empty and the type at Nil.
 */
namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    class VHDFilesMetaData
    {
        public string m_strParentVHDFileName;
        public string m_strFilePath;
        public string m_strParentAbsPath;
        public string m_strParentRelPath;
        public byte[] m_bytParentUniqueID;

        public VHDCommonStructures.FILE_TYPE m_ParentVHDType;

        public VHDFilesMetaData()
        {
            m_strParentVHDFileName = string.Empty;
            m_strFilePath = string.Empty;
            m_strParentAbsPath = string.Empty;
            m_strParentRelPath = string.Empty;
            // m_bytParentUniqueID is not set here, so it stays null until assigned.
            m_ParentVHDType = VHDCommonStructures.FILE_TYPE.Nil;
        }
    }
}
