/*
 * Holds one partition's type, place and size, the place and size in both sectors and bytes, plus
 * its name and file type.
 */
namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// One partition of the image.
    /// </summary>
    public class PartitionMetaData
    {
        public VHDCommonStructures.PARTITION_TYPE m_PARTITION_TYPE;
        public long m_lOffsetInBytes;
        public uint m_uiOffsetInSectors;
        public uint m_uiTotalSizeInSectors;
        public long m_lTotalSizeInBytes;
        public long m_lActualSizeInBytes;
        public string m_strPartitionName;
        public string m_strFileType;
    }
}
