/*
 * Plain data holder with public fields and no behaviour; code that fills it sets each field
 * directly, and unset fields keep defaults: null strings, zero numbers, DateTime.MinValue and
 * false.
 */
using System;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// One file found by a scan; a row of the files table.
    /// </summary>
    public class FileMetaData
    {
        public string m_strName;
        public string m_strType;
        public long m_lAllocationSize;
        public long m_lRealSize;
        public DateTime m_Created;
        public DateTime m_Modified;
        public DateTime m_Accessed;
        public bool m_bIsDeleted;
        public VHDCommonStructures.FILE_FLAGS m_FILEFLAG;
        public uint m_uiRootDIRSectorNo;
        public long m_lFileEntryOffsetOrClusterNo;
        public VHDCommonStructures.PARTITION_TYPE m_PARTITION_TYPE;
        /// <summary>
        /// Kept as a string, as are the sequence numbers in DirectoryEntry and NodeData.
        /// </summary>
        public string m_strSeqNo;
        public string m_strParentSeqNo;
    }
}
