using System;
using System.Runtime.InteropServices;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    [Serializable]
    public class VHDCommonStructures
    {
        /// <summary>
        /// Compared with the first 8 bytes of VHD_FOOTER.COOKIE as ASCII. The footer is the last
        /// 512 bytes of the image, and dynamic and differencing images also keep a copy at offset
        /// 0.
        /// </summary>
        public const string COOKIE = "conectix";

        /// <summary>
        /// Size in bytes of one FAT short directory entry.
        /// </summary>
        public const int FAT32_SHORT_ENTRY_SIZE = 32;

        /// <summary>
        /// Bits of the attribute byte of a FAT directory entry; LONG_FILE_NAME is the combination
        /// that marks a long-name entry.
        /// </summary>
        public enum FILE_ATTRIBUTES
        {
            READ_ONLY = 0x01,
            HIDDEN = 0x02,
            SYSTEM = 0x04,
            VOLUME_LABEL = 0x08,
            SUB_DIRECTORY = 0x10,
            ARCHIEVE = 0x20,
            DEVICE = 0x40,
            RESERVED = 0x80,
            LONG_FILE_NAME = 0x0F
        }

        /// <summary>
        /// Values match the big-endian DISK_TYPE field of the footer. For example, bytes 00 00 00
        /// 03 give 3, which is DynamicVHD. Reverse the bytes before casting on a little-endian
        /// machine.
        /// </summary>
        public enum FILE_TYPE
        {
            Nil = 0,
            FixedVHD = 2,
            DynamicVHD = 3,
            DifferencingVHD = 4
        }

        /// <summary>
        /// Holds the MBR type byte from PARTITIONENTRY.m_bytPARTITION_TYPE. Casting an unlisted
        /// byte gives an unnamed enum value rather than an exception, so callers must handle values
        /// outside this list.
        /// </summary>
        public enum PARTITION_TYPE
        {
            NUL = 0x00,//empty partition.
            NTFS = 0x07,//Partition Type is NTFS.
            FAT32_WITH_CHS = 0x0B,//Partition Type is FAT32x with CHS addressing.
            FAT32X_WITH_LBA = 0x0C,//Partition Type is FAT32x with LBA addressing.
            FAT16_DOS3_1 = 0x04,//Type is FAT16 
            FAT16_WITH_LBA = 0x06,//Type is FAT16W
            FAT16_WITH_CHS = 0x0E,//Type is FAT16W
            EXTENDED_WITH_CHS = 0x05,//Type is Extended with CHS
            EXTENDED_WITH_LBA = 0x0F,//Type is Extended with LBA
            FAT12_WITH_LBA = 0x01,//Type is FAT12

        }

        /// <summary>
        /// Bit flags from NTFS file name and standard information attributes. Test them with
        /// bitwise AND, because several can be set at once.
        /// </summary>
        public enum FILE_FLAGS
        {
            READ_ONLY = 0x00000001,
            HIDDEN = 0x00000002,
            SYSTEM = 0x00000004,
            SYSTEM_ = 0x00000006,
            ARCHIVE = 0x00000020,
            DEVICE = 0x00000040,
            NORMAL = 0x00000080,
            TEMPORARY = 0x00000100,
            SPARSE = 0x00000200,
            REPARSE_POINT = 0x00000400,
            COMPRESSED = 0x00000800,
            OFFLINE = 0x00001000,
            NOT_CONTENT_INDEX = 0x00002000,
            ENCRYPTED = 0x00004000,
            DIRECTORY = 0x10000000,
            INDEX_VIEW = 0x20000000
        }

        /// <summary>
        /// Both views start at the same byte, directly after the 16-byte NTFS_ATTRIBUTE header.
        /// Only the view chosen by bytNonResFlag (0 resident, 1 non-resident) holds meaningful
        /// data.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct ATTR
        {
            [FieldOffset(0)] public RESIDENT resident;
            [FieldOffset(0)] public NONRESIDENT non_resident;
        }

        /// <summary>
        /// Pack = 1 keeps the layout byte-for-byte with the on-disk value of the file name
        /// attribute.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct ATTR_FILENAME
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint uiMftParentDir;      // Parent directory of file (MFT index)....
            [MarshalAs(UnmanagedType.U4)]
            public uint uiunused;             // some unknown info .....
            [MarshalAs(UnmanagedType.U8)]
            public Int64 lCreate;           // Creation and modification times of file
            [MarshalAs(UnmanagedType.U8)]
            public Int64 lModify;           // Creation and modification times of file
            [MarshalAs(UnmanagedType.U8)]
            public Int64 lModfil;           // File last modification time
            [MarshalAs(UnmanagedType.U8)]
            public Int64 lAccess;           // Last read time
            [MarshalAs(UnmanagedType.U8)]
            public Int64 lAllocated;        // Allocated size of file in bytes
            [MarshalAs(UnmanagedType.U8)]
            public Int64 lRealSize;         // Real size of file in bytes
            [MarshalAs(UnmanagedType.U4)]
            public uint uiFlags;             // Flags describing the file
            [MarshalAs(UnmanagedType.U4)]
            public uint uiEAsReparsTag;      // Used by EAs and Reparse

            /// <summary>
            /// The name is UTF-16, so it takes twice this many bytes. For example, 12 characters
            /// use 24 bytes of bytFilename. The 512-byte buffer holds the 255-character maximum
            /// (510 bytes).
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte bytFileNameLength;      // Filename length in characters
            [MarshalAs(UnmanagedType.U1)]
            public byte bytFileNameType;        // File namespace, 0x02= alternative(short version of name:8.3) 01=main name,  03 complete name, eg, 12345678.323
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
            public byte[] bytFilename;
        }

        /// <summary>
        /// Every field is already 4- or 8-byte aligned, so Pack = 4 adds no padding and the struct
        /// is 40 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct ATTR_STANDARD
        {
            [MarshalAs(UnmanagedType.U8)]
            public UInt64 lCreate;           // Creation and modification times of file
            [MarshalAs(UnmanagedType.U8)]
            public UInt64 lModify;           // Creation and modification times of file
            [MarshalAs(UnmanagedType.U8)]
            public UInt64 lModfil;           // File last modification time
            [MarshalAs(UnmanagedType.U8)]
            public UInt64 lAccess;           // Last read time
            [MarshalAs(UnmanagedType.U4)]
            public uint uiFATAttributes;       // DOS file permissions
            [MarshalAs(UnmanagedType.U4)]
            public uint uiReserved1;           // Reserved for use by Windows NT.
        }
        /// <summary>
        /// No StructLayout is given, so the default sequential layout applies. Every multi-byte
        /// field already sits on its natural boundary (ReservedSectorCount at 14, fat32TotalSectors
        /// at 32), and the struct spans the 62 bytes through FileSystemType.
        /// </summary>
        [Serializable]
        public struct FAT16_BOOT_SECTOR
        {
            
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Byte[] JumpInstruction;          // 3-byte instruction to run on startup, usually JMP
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte [] Signature;                     // OEM ID/version (8 bytes)
            /// <summary>
            /// Little-endian. For example, bytes 00 02 give 512.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte [] BytesPerSector;                    // Bytes Per Logical Sector
            public Byte SectorsPerCluster;               // Logical Sectors Per Cluster
            public UInt16 ReservedSectorCount;            // Usually 4; This is also known as the "starting sector"
            public Byte NumberOfFATS;                    // Number Of FATs on Media, usually set to 2
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte [] RootEntryCount;                  // Maximum Number Of Root Directory Entries, usually set to 512
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte [] TotalSectors;                    // Number Of Logical Sectors, value for < 32MB Drive.  Numbers Larger than 0xFFFF handled by ullBigSectors.
            public Byte MediaFlag;                       // F0 = 1.44MB Floppy 3.5".  F8 = Fixed (non-removable) disk (Note oddity)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte [] SectorsPerFAT;                     // Logical Sectors Per FAT -- 9 in 1.44MB Floppy
            /// <summary>
            /// These 8 bytes cover sectors per track, head count and hidden sectors, which this
            /// reader skips.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte [] Unused1;                        // Unused by DOS
            /// <summary>
            /// 32-bit sector count, used when the 16-bit TotalSectors is zero.
            /// </summary>
            public uint   fat32TotalSectors;

            public Byte DriveNumber;                     // 0x80 = fixed disk; 0x00 = floppy (0x01 for other removable disks??)
            public Byte ReservedByte;                    // Reserved (used by Windows NT).  Code that formats FAT volumes should always set this byte to 0.
            public Byte BootSignature;                   // Extended BPB Signature (0x29)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte [] VolumeId;                        // Volume ID (serial number)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public Byte [] VolumeLabel;                    // eg, NO Name
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte [] FileSystemType;                 // FileSystem Type, eg, FAT16, FAT12 

        }

        /// <summary>
        /// Offsets follow the FAT32 boot sector: TotalSectors at 32, SectorsPerFAT at 36,
        /// RootDirectoryCluster at 44 and VolumeFileSystem at 82. The struct ends at byte 90.
        /// Changing any array size shifts every later field.
        /// </summary>
        [Serializable]
		public struct FAT32_BOOT_SECTOR
		{
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Byte[] JumpInstruction;          // 3-byte instruction to run on startup, usually JMP
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] Signature;                     // OEM ID/version (8 bytes)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] BytesPerSector;                    // Bytes Per Logical Sector
            public Byte SectorsPerCluster;               // Logical Sectors Per Cluster
            public UInt16 ReservedSectorCount;            // Usually 4; This is also known as the "starting sector"
            public Byte NumberOfFATS;                    // Number Of FATs on Media, usually set to 2
            /// <summary>
            /// These 15 bytes span the root entry count, the 16-bit sector count, the media byte,
            /// the 16-bit FAT size, geometry and hidden sectors, none of which FAT32 needs here.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15)]
            public Byte[] Unused1;                        // Unused by FAT32
            public uint TotalSectors;
            public uint SectorsPerFAT; 
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] Flags;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] Version;
            /// <summary>
            /// Little-endian cluster number where the root directory chain starts.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] RootDirectoryCluster;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] FileSystemInfoSector;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] MirrorBootSector;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public Byte[] ReservedSector;
            public Byte BIOSDrive;
            public Byte Unused2;
            public Byte ExtBootSignature;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] VolumeSerial;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
            public Byte[] VolumeLable;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] VolumeFileSystem;

		}

        /// <summary>
        /// Each long entry carries 13 UTF-16 characters of the name: 5 in the first part, 6 in the
        /// second and 2 in the third.
        /// </summary>
        public struct FATLongEntry
        {
            /// <summary>
            /// The low bits give the entry's position in the name, and entries are stored on disk
            /// in reverse order.
            /// </summary>
            public Byte SequenceNumber;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
            public Byte[] FileNameFirstPart;
            public Byte Attribute;
            public Byte Unused1;
            public Byte SNFChecksum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public Byte[] FileNameSecondPart;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] Unused2;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] FileNameThirdPart;
        }

        /// <summary>
        /// 32-byte short directory entry. All fields fall on their natural boundaries, so the
        /// default layout adds no padding.
        /// </summary>
        public struct FATShortEntry{
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] FileName;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Byte[] FileExtension;
            public Byte FileAttributes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] Reserved;
            public UInt16 CreateTime;
            public UInt16 CreateDate;
            public UInt16 LastAccessDate;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] HighBit;
            public UInt16 ModifyTime;
            public UInt16 ModifyDate;
            public UInt16 Location;
            public uint SizeOfFile;
        };

        /// <summary>
        /// The MBR holds exactly four 16-byte entries, starting at byte 446 of sector 0.
        /// </summary>
        public struct MBR_STRUCTURE_PARTITION_TBL
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public PARTITIONENTRY[] m_partition;
        }

        /// <summary>
        /// 16 bytes: 1+1+2+1+1+2+4+4. The CHS fields are packed values. The partition is located by
        /// m_uiPartitionOffest.
        /// </summary>
        public struct PARTITIONENTRY
        {
            //Object which holds the type as well as the start and end positions of a partition, along with LBA partition number.
            public byte m_bytCurrentState;               //Bootable flag of a partition
            public byte m_bytBegOfPartition;             //Start of partition
            public UInt16 m_usBegOfPartSector;             //Start sector of partition
            public byte m_bytPARTITION_TYPE;             //Partition's FileSystem type
            public byte m_bytEndOfPartition;             //End of partition
            public UInt16 m_usEndOfPartSector;             //End sector of partition
            /// <summary>
            /// In sectors, not bytes. For example, 2048 × 512 = 1048576 bytes from the disk start.
            /// </summary>
            public uint m_uiPartitionOffest;        //Partition Offset in terms of sectors
            public uint m_uiPartitionSize;          // Number of sectors taken by Partition

        }

        /// <summary>
        /// 48 bytes that follow the 16-byte attribute header, making a 64-byte non-resident header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct NONRESIDENT
        {
            [MarshalAs(UnmanagedType.U8)]
            public UInt64 lStartVCN;          // Starting VCN, this will normally be 0, but for huge attributes can be greater
            [MarshalAs(UnmanagedType.U8)]
            public UInt64 lEndVCN;            // Ending VCN, this is normally the number of clusters - 1
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usDatarunOffset;      // Offset of the data runs
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usCompressionSize;    // Compression size of attribute, usually 0 (uncompressed)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] bytuchPadding;      // Unused bytes
            [MarshalAs(UnmanagedType.U8)]
            public UInt64 ulAllocSize;        // Allocated size of the attribute, in bytes (multiple of cluster size)
            [MarshalAs(UnmanagedType.U8)]
            public UInt64 ulRealSize;         // Real (uncompressed) size of the attribute, in bytes
            [MarshalAs(UnmanagedType.U8)]
            public UInt64 ulStreamSize;       // Data stream size of the attribute, in bytes
        }

        /// <summary>
        /// 8 bytes that follow the 16-byte attribute header.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct RESIDENT
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint uiLength;           // Length of the attribute data
            /// <summary>
            /// Measured from the start of the attribute, so the value begins at the attribute start
            /// plus this offset.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usAttrOffset;     // Offset of the attribute data
            [MarshalAs(UnmanagedType.U1)]
            public byte bytIndexedTag;      // Indexed flag
            [MarshalAs(UnmanagedType.U1)]
            public byte bytPadding;         // Padding
        }

        /// <summary>
        /// The common 16-byte header of every attribute. The next attribute starts uiFullLength
        /// bytes after this one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct NTFS_ATTRIBUTE
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint uiType;           // Should never be -1
            [MarshalAs(UnmanagedType.U4)]
            public uint uiFullLength;     // 16-byte aligned
            [MarshalAs(UnmanagedType.U1)]
            public byte bytNonResFlag;    // 00h resident, 01h non-resident
            [MarshalAs(UnmanagedType.U1)]
            public byte bytNameLength;    // Length of attribute name
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usNameOffset;     // Always 18h for resident attributes (begin of structure)
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usFlags;          // Flags: 0x0001 compressed, 0x4000 encrypted, 0x8000 sparse

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usID;             // Unique ID of this attribute
        }

        /// <summary>
        /// Default sequential layout. TotalSectors falls at offset 40, MFTStartCluster at 48 and
        /// ClustersperFRS at 64, all naturally aligned.
        /// </summary>
        [Serializable]
        public struct NTFS_BOOT_SETCOR
        {
            //x86 jump instruction (usually to 0x54 in bootstrap section)
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Byte[] JUMP_INSTR;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] OEM_STRING;				// NTFS signature: "NTFS    "
            /// <summary>
            /// Little-endian. Bytes 00 02 give 512.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] BytesperSector;				// Number of bytes in a sector
            public Byte SectorsperCluster;			// Number of Sectors in a cluster
            public UInt16 ReservedSectors;				// Number of sectors before first FAT
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
            public Byte[] Reserved1;					// Unused ("must be 0")
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public Byte[] Unknown1;                // zeroes (like "always 00 00 00 00" or so)
            public Byte MediaDescriptor;    			// Media Descriptor
            public UInt16 Reserved2;					// Unused ("must be 0")
            public UInt16 SectorsperTrack;			// For interrupt 0x13 (if ever)
            public UInt16 NumberofHeads;				// For interrupt 0x13 (if ever)
            public uint HiddenSectors;				// Like the field in the FAT32 boot sector
            public uint Unknown2;					// zeroes
            public uint Unknown3;					// "80 00 80 00"
            public UInt64 TotalSectors;				// Total number of sectors in the volume
            /// <summary>
            /// Byte offset = cluster × SectorsperCluster × bytes per sector. For example, 786432 ×
            /// 8 × 512 = 3221225472.
            /// </summary>
            public UInt64 MFTStartCluster;			// Logical Cluster Number of $MFT === KEY STructure
            public UInt64 MFTMirrStartCluster;		// Logical Cluster Number of $MFTmirr
            /// <summary>
            /// Only the low byte is used, read as signed. A positive value counts clusters. A
            /// negative value n means 2^-n bytes: 0xF6 is -10, which gives 1024 bytes.
            /// </summary>
            public uint ClustersperFRS;	// File record size (or BPIR: Log2 of Big Index Record size)
            public uint ClustersperIndex;// Number of blocks for one index buffer
            public UInt64 VolumeSerialNumber;
            public uint CRC;							// Sector0 checksum
        }

        /// <summary>
        /// Before the attributes are parsed, the last two bytes of each 512-byte sector of the
        /// record must be restored from the array at usFixupOffset, because on disk they hold
        /// usFixupPattern.
        /// </summary>
        public struct NTFS_MFT_FILE
        {
            // FILE structure
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public char[] szSignature;    // "FILE"
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usFixupOffset;    // Array of update sequence numbers
            /// <summary>
            /// One entry plus one per sector. For example, a 1024-byte record gives 3.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usFixupSize;      // Size in words of Update Sequence Number & Array
            [MarshalAs(UnmanagedType.U8)]
            public Int64 lLogSeqNumber;   // $LogFile Sequence Number (LSN)
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usSequence;       // Sequence number
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usHardLinks;      // Hard link count
            /// <summary>
            /// Measured from the start of the record. The first NTFS_ATTRIBUTE is read here.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usAttribOffset;   // Offset of the first Attribute
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usFlags;          // Flags: 0x0000 = Deleted File, 0x0001 = In use, 0x0002 = Directory file, 0x0004 = LongFileName... 
            [MarshalAs(UnmanagedType.U4)]
            public uint uiRecLength;      // Real size of the FILE record
            [MarshalAs(UnmanagedType.U4)]
            public uint uiAllLength;      // Allocated size of the FILE record

            [MarshalAs(UnmanagedType.U8)]
            public Int64 lBaseMftRec;     // Master File Table (0? in base records, else reference to base record)
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 wNextAttrID;      // ID for next Attribute
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 usFixupPattern;   // Fixup pattern - used to overlap sector boundaries
            [MarshalAs(UnmanagedType.U4)]
            public uint uiMFTRecNumber;	// This is actually the MFT record number
        }

        /// <summary>
        /// 512 bytes in all (8+4+4+8+4+4+4+4+8+8+4+4+4+16+1+427). Multi-byte values are big-endian
        /// and are kept as raw bytes, so reverse them before converting on a little-endian machine.
        /// </summary>
        [Serializable]
        public struct VHD_FOOTER
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] COOKIE;                  // "conectix"
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] FEATURES;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] FILE_FORMAT_VERSION;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] DATA_OFFSET;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] TIME_STAMP;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] CREATOR_APPLICATION;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] CREATOR_VERSION;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] CREATOR_HOST_OS;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] ORIGINAL_SIZE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] CURRENT_SIZE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] DISK_GEOMETRY;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] DISK_TYPE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public Byte[] CHECKSUM;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public Byte[] UNIQUE_ID;
            public Byte SAVED_STATE;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 427)]
            public Byte[] RESERVED;
        }

    }

    /// <summary>
    /// One contiguous stretch of file data, given as a byte length and a start position in sectors.
    /// </summary>
    public class DataRun
    {
        internal Int64 m_lSizeinBytes;
        /// <summary>
        /// A uint sector offset reaches at most 2^32 sectors, which is 2 TiB with 512-byte sectors.
        /// </summary>
        internal uint m_uiOffsetInSectors;
        /// <summary>
        /// A sparse run has no clusters on the disk and reads as zeros.
        /// </summary>
        internal bool m_bSparse;
        public DataRun()
        {
            m_lSizeinBytes = 0;
            m_uiOffsetInSectors = 0;
        }
    }

}
