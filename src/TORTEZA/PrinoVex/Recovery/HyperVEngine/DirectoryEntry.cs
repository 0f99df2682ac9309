namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// One folder met during a FAT directory walk.
    /// </summary>
    public class DirectoryEntry
    {
        public string m_strName;
        public string m_strSeqNo;
        public string m_strParentSeqNo;
        public bool m_bisDeleted;
        public long m_lStartOffsetInBytes;
        public long m_lRootDIROffset;
        public uint m_uiClusterNo;
        public uint m_uiRawSectorNo;
    }
}
