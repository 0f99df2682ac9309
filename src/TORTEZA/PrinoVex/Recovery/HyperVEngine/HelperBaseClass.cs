/*
 * Shared base for image readers such as PartitionManager: it keeps the image path, an optional
 * scan type and a CMemoryMappedFile, and offers the byte-level helpers subclasses need. A subclass
 * gets the mapping either from a constructor or by calling OpenFile, which needs the path set and
 * disposes any previous mapping first. ReadData then reads through that mapping, so it cannot work
 * until one of those has happened. The other helpers are self-contained conversions: UTF-16 names,
 * hex strings, packed FAT date and time, signed data-run offsets, fixed sector fix-ups, byte
 * reversal and relative parent paths. All instances share one static log4net logger, and every
 * constructor sets sector size 512, entry size 1024 and a 10 MB buffer size.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.AccessControl;

using log4net;


namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    [SerializableAttribute]
    public class HelperBaseClass
    {
        protected UInt16 MFT_FILE_SIZE;         //File Entry Size in Bytes
        protected int BUFFER_SIZE;              //10 MB
        /// <summary>
        /// Bytes per sector; PartitionManager multiplies sector counts by it and reads one sector
        /// of this size per partition table.
        /// </summary>
        protected UInt16 SECTOR_SIZE;

        /// <summary>
        /// Path of the image; GetFileSize, OpenFile and GetCurrentDirectoryPath treat null or empty
        /// as having no file.
        /// </summary>
        protected string m_strVHDFilePath;
        protected String m_strScanFileType;

        /// <summary>
        /// Set by a constructor or by OpenFile; ReadData dereferences it with no null check, so one
        /// of those must run before any read.
        /// </summary>
        protected CMemoryMappedFile m_objCMemoryMappedFile;
        /// <summary>
        /// One logger for every instance in the hierarchy, assigned once in the static constructor.
        /// </summary>
        static protected log4net.ILog m_objLogFile;

        static HelperBaseClass()
        {
            m_objLogFile = log4net.LogManager.GetLogger("");
        }

        public HelperBaseClass()
        {
            this.MFT_FILE_SIZE = 1024;
            this.BUFFER_SIZE = 10485760;
            this.SECTOR_SIZE = 512;
            m_strVHDFilePath = null;
            m_strScanFileType = null;
            m_objCMemoryMappedFile = null;

            // Each constructor reloads log4net configuration from the application's configuration
            // file, so this repeats for every instance created.
            log4net.Config.XmlConfigurator.Configure();
        }

        public HelperBaseClass(string p_strVHDFilePath, CMemoryMappedFile p_objCMemoryMappedFile)
        {
            this.MFT_FILE_SIZE = 1024;
            this.BUFFER_SIZE = 10485760;
            this.SECTOR_SIZE = 512;
            m_strVHDFilePath = null;
            m_strScanFileType = null;
            m_objCMemoryMappedFile = null;
            // An already-open mapping is taken as is; CloseFile or OpenFile on this instance will
            // dispose it, even if other objects still hold it.
            m_objCMemoryMappedFile = p_objCMemoryMappedFile;
            m_strVHDFilePath = p_strVHDFilePath;
            log4net.Config.XmlConfigurator.Configure();
        }

        public HelperBaseClass(string p_strVHDFilePath, CMemoryMappedFile p_objCMemoryMappedFile, string p_strScanFileType)
        {
            this.MFT_FILE_SIZE = 1024;
            this.BUFFER_SIZE = 10485760;
            this.SECTOR_SIZE = 512;
            m_strVHDFilePath = null;
            m_strScanFileType = null;
            m_objCMemoryMappedFile = null;
            m_objCMemoryMappedFile = p_objCMemoryMappedFile;
            m_strVHDFilePath = p_strVHDFilePath;
            m_strScanFileType = p_strScanFileType;
            log4net.Config.XmlConfigurator.Configure();
        }

        public HelperBaseClass(string p_strVHDFilePath)
        {
            this.MFT_FILE_SIZE = 1024;
            this.BUFFER_SIZE = 10485760;
            this.SECTOR_SIZE = 512;
            m_strVHDFilePath = null;
            m_strScanFileType = null;
            m_objCMemoryMappedFile = null;

            log4net.Config.XmlConfigurator.Configure();
            // Only the path is kept here, so OpenFile must be called before ReadData.
            m_strVHDFilePath = p_strVHDFilePath;
        }

        public HelperBaseClass(string p_strVHDFilePath, string p_strScanFileType)
        {
            this.MFT_FILE_SIZE = 1024;
            this.BUFFER_SIZE = 10485760;
            this.SECTOR_SIZE = 512;
            m_strVHDFilePath = null;
            m_strScanFileType = null;
            m_objCMemoryMappedFile = null;

            log4net.Config.XmlConfigurator.Configure();
            m_strVHDFilePath = p_strVHDFilePath;
            m_strScanFileType = p_strScanFileType;
        }
        public string GetFileName()
        {
            return m_strVHDFilePath;
        }
        /// <summary>
        /// Returns the image length in bytes, or -1 when the path is null, empty, not an existing
        /// file, or the lookup throws; -1 is the only failure value.
        /// </summary>
        protected Int64 GetFileSize()
        {
            Int64 iFileSize = 0;
            try
            {
                if (m_strVHDFilePath == null)
                {
                    return -1;
                }
                else if (!m_strVHDFilePath.Equals(string.Empty))
                {
                    if (File.Exists(m_strVHDFilePath))
                    {
                        //GET THE FILE SIZE
                        FileInfo objFileInfo = new FileInfo(m_strVHDFilePath);
                        iFileSize = objFileInfo.Length;
                        return iFileSize;
                    }
                    else
                        return -1;
                }
                else
                    return -1;
            }
            catch (Exception objException)
            {
                m_objLogFile.Error("HelperBaseClass : GetFileSize()-> " + objException.Message);
                return -1;
            }
        }

        /// <summary>
        /// Opens a new mapping over the image after disposing any current one. It returns true even
        /// when the path is null, empty or not found, leaving the mapping as it was; false comes
        /// only from an exception, after an alert and a log entry.
        /// </summary>
        public bool OpenFile()
        {
            try
            {
                if (m_strVHDFilePath != null)
                {
                    if (!m_strVHDFilePath.Equals(string.Empty))
                    {
                        if (File.Exists(m_strVHDFilePath))
                        {
                            this.CloseFile();
                            m_objCMemoryMappedFile = new CMemoryMappedFile(m_strVHDFilePath, null);
                        }
                    }
                }
            }
            catch (System.IO.FileNotFoundException exNoFile)
            {
                // FileNotFoundException derives from IOException, so this catch must stay ahead of
                // the IOException one to be reached.
                PrinoVex.Gadgets.Util.ShowAlert("PrinoVex Hyper-V Recovery 2.0", "File not found at specified location.");
                m_objLogFile.Error("HelperBaseClass : OpenFile()->" + exNoFile.Message + "\n" + exNoFile.StackTrace);
                return false;
            }
            catch (System.IO.IOException e)
            {
                PrinoVex.Gadgets.Util.ShowAlert("PrinoVex Hyper-V Recovery 2.0", "File is using by another process.");
                m_objLogFile.Error("HelperBaseClass : OpenFile()->" + e.Message + "\n" + e.StackTrace);
                return false;
            }
            catch (Exception exNoPermission)
            {
                // Any other exception, whatever its cause, is reported to the user as a permission
                // problem.
                PrinoVex.Gadgets.Util.ShowAlert("PrinoVex Hyper-V Recovery 2.0", "You don't have permission to access the file.");
                m_objLogFile.Error("HelperBaseClass : OpenFile()->" + exNoPermission.Message + "\n" + exNoPermission.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Passes the refs on by value, so they come back unchanged, and drops the file offset the
        /// mapping reports; callers treat a result above zero as a successful read.
        /// </summary>
        protected int ReadData(out byte[] p_bytDataBuffer, ref long p_lOffset, ref int p_iSize)
        {
            long lFileOffset = 0;
            return m_objCMemoryMappedFile.ReadData(out p_bytDataBuffer, p_lOffset, p_iSize, out lFileOffset);
        }

        /// <summary>
        /// Returns true when there is a mapping object to dispose and false when the field is null.
        /// </summary>
        public bool CloseFile()
        {
            if (m_objCMemoryMappedFile != null)
            {
                m_objCMemoryMappedFile.Dispose();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Decodes the first p_ilength bytes as UTF-16 little-endian, so the length is in bytes:
        /// {0x41, 0, 0x42, 0} with 4 gives "AB". A buffer shorter than p_ilength gives an empty
        /// string, as does any exception, which is logged.
        /// </summary>
        protected string UnicodeToString(ref byte[] p_bytBuffer, int p_ilength)
        {
            try
            {
                string objFilePath = string.Empty;
                if (p_bytBuffer.Length >= p_ilength)
                {
                    objFilePath = System.Text.Encoding.Unicode.GetString(p_bytBuffer, 0, p_ilength);
                }
                return objFilePath;
            }
            catch (Exception exObj)
            {
                m_objLogFile.Error("HelperBaseClass : UnicodeToString() -> " + exObj.Message);
            }
            return "";
        }

        /// <summary>
        /// Rewrites p_FileName in place: every character Path.GetInvalidPathChars lists, plus '?',
        /// '$' and '~', becomes '_', and outer whitespace is trimmed, so "a?b$ " becomes "a_b_". It
        /// always returns true; a failure such as a null name is only logged.
        /// </summary>
        protected bool removeInvalidChar(ref string p_FileName)
        {
            try
            {
                bool bFirstPass = true;
                char[] invalidPathChars = System.IO.Path.GetInvalidPathChars();
                char chQuestionMark = '?';

                foreach (char ch in invalidPathChars)
                {
                    p_FileName = p_FileName.Replace(ch, '_');

                    if (bFirstPass)
                    {
                        bFirstPass = false;
                        // Done once, on the first pass, because '?' must not reach a file name
                        // even though the invalid-path list need not include it.
                        p_FileName = p_FileName.Replace(chQuestionMark, '_');
                    }
                }

                // Trimming follows replacement, so a name made only of invalid characters stays as
                // underscores rather than becoming empty.
                p_FileName = p_FileName.Trim();

                p_FileName = p_FileName.Replace('$', '_');
                p_FileName = p_FileName.Replace('~', '_');
            }
            catch (Exception exObj)
            {
                m_objLogFile.Error("HelperBaseClass : removeInvalidChar() -> " + exObj.Message);
            }
            return true;
        }

        /// <summary>
        /// Turns each pair of hex digits into one byte, so "0A1F" gives {0x0A, 0x1F}. There is no
        /// catch: an odd length makes the last Substring throw and a non-hex pair makes Convert
        /// throw, both reaching the caller.
        /// </summary>
        protected byte[] StringToByteArray(string p_strhexString)
        {
            int iLength = p_strhexString.Length;
            byte[] bytData = new byte[iLength / 2];

            for (int iIndex = 0; iIndex < iLength; iIndex += 2)
                bytData[iIndex / 2] = Convert.ToByte(p_strhexString.Substring(iIndex, 2), 16);

            return bytData;
        }

        /// <summary>
        /// Unpacks FAT-style date and time words: date bits 15-9 are years after 1980, 8-5 the
        /// month and 4-0 the day; time bits 15-11 are hours, 10-5 minutes and 4-0 two-second units.
        /// Date 0x4A21 gives year field 37, month 1, day 1, and time 0x6005 gives 12:00:10.
        /// </summary>
        protected DateTime GetDateTime(UInt32 p_uiDate, UInt32 p_uiTime)
        {

            UInt16 iYear = 0, iMonth = 0, iDay = 0;
            UInt16 iHour = 0, iMin = 0, iSec = 0;
            DateTime objDateTime = new DateTime();

            try
            {
                iYear = (UInt16)(p_uiDate >> 9);
                iYear = (UInt16)(iYear + 1980);

                // Casting to UInt16 after the left shift drops the bits above the month, so the
                // right shift leaves only bits 8-5; the day, minute and second fields use the same
                // trick.
                iMonth = (UInt16)(p_uiDate << 7);
                iMonth = (UInt16)(iMonth >> 12);

                iDay = (UInt16)(p_uiDate << 11);
                iDay = (UInt16)(iDay >> 11);

                iHour = (UInt16)(p_uiTime >> 11);

                iMin = (UInt16)(p_uiTime << 5);
                iMin = (UInt16)(iMin >> 10);

                iSec = (UInt16)(p_uiTime << 11);
                iSec = (UInt16)(iSec >> 11);
                iSec *= 2;

                // A field out of range, such as the month 0 of an all-zero date word, makes this
                // throw; the catch logs it and the method returns default(DateTime).
                objDateTime = new DateTime(iYear, iMonth, iDay, iHour, iMin, iSec, 0);
            }
            catch (Exception exObj)
            {
                m_objLogFile.Error("HelperBaseClass : GetDateTime() ->  " + exObj.Message);
                m_objLogFile.Error(exObj.StackTrace);
            }

            return objDateTime;
        }

        /// <summary>
        /// Negates p_uiOffset in two's complement and keeps only as many low bytes as p_bOffset
        /// has, giving the size of a negative offset of that width: with 2 bytes, 0xFFF0 becomes
        /// 0xFFFF0010 and is masked to 0x0010, that is 16.
        /// </summary>
        protected bool CalculateNegDataRunOffset(ref byte[] p_bOffset, ref UInt32 p_uiOffset)
        {
            byte[] bytMask = new byte[8];
            try
            {
                //2's Complement conversion

                //Step 1: left pad the byte data from input with 0
                for (int iCount = 0; iCount < 8; iCount++)
                {
                    bytMask[iCount] = 0x00;
                }

                //invert the input value using bit inversion
                p_uiOffset = (~(p_uiOffset)) + 1;

                for (int iCounter = 0; iCounter < p_bOffset.Length; iCounter++)
                {
                    //mask bytes set to FF for the length of the input
                    bytMask[iCounter] = 0xFF;
                }

                // The mask is read as a UInt32 from its first four bytes, so widths of four to
                // eight bytes keep all 32 bits; more than eight bytes overruns the mask array,
                // which the catch turns into false.
                p_uiOffset = p_uiOffset & BitConverter.ToUInt32(bytMask, 0);
                return true;
            }
            catch (Exception exObj)
            {
                m_objLogFile.Error("HelperBaseClass : CalculateNegDataRunOffset()-> " + exObj.Message + "\n" + exObj.StackTrace);
                return false;
            }

        }

        /// <summary>
        /// Reads a data run's offset field: p_iLength bytes at p_lOffset, little-endian and
        /// signed. A field of no bytes gives 0.
        /// </summary>
        protected static long ReadDataRunOffset(byte[] p_bytRecord, long p_lOffset, int p_iLength)
        {
            // The top byte is read as sbyte so its sign fills every higher bit; bytes {0x10, 0xFF}
            // start at -1 and become (-1 << 8) | 0x10 = -240.
            long lRunOffset = p_iLength > 0 ? (sbyte)p_bytRecord[p_lOffset + p_iLength - 1] : 0;
            for (int i = p_iLength - 2; i >= 0; i--)
            {
                lRunOffset = (lRunOffset << 8) | p_bytRecord[p_lOffset + i];
            }
            return lRunOffset;
        }

        /// <summary>
        /// Puts the saved original bytes, read from offsets 0x32-0x33 and 0x34-0x35, back over
        /// the last two bytes of each 512-byte sector of a 1024-byte entry.
        /// </summary>
        protected bool RemoveSeqNoFromDataBuffer(ref byte[] p_bytFileEntry)
        {
            // A buffer that is not exactly MFT_FILE_SIZE bytes is left untouched and gives false;
            // the positions written below are fixed, so they fit only a 512-byte sector and a
            // 1024-byte entry.
            if (p_bytFileEntry.Length != MFT_FILE_SIZE)
            {
                return false;
            }
            else
            {
                p_bytFileEntry[510] = p_bytFileEntry[0x32];
                p_bytFileEntry[511] = p_bytFileEntry[0x33];
                p_bytFileEntry[1022] = p_bytFileEntry[0x34];
                p_bytFileEntry[1023] = p_bytFileEntry[0x35];
                return true;
            }
        }

        /// <summary>
        /// Reverses the array in place and returns that same array, so the caller's array changes
        /// too; {1, 2, 3} becomes {3, 2, 1}, with the middle byte of an odd length left where it
        /// is.
        /// </summary>
        protected static byte[] ReverseBytes(byte[] inArray)
        {
            byte temp;
            Int32 highIndex = inArray.Length - 1;

            for (int i = 0; i < inArray.Length / 2; i++)
            {
                temp = inArray[i];
                inArray[i] = inArray[highIndex];
                inArray[highIndex] = temp;
                highIndex -= 1;
            }

            return inArray;
        }

        /// <summary>
        /// Resolves a path starting with "." against the image's folder: image "C:\\vm\\a.vhd" and
        /// ".\\b.vhd" give "C:\\vm\\b.vhd", and "..\\b.vhd" gives "C:\\b.vhd". Any other path gives an
        /// empty string, not the input.
        /// </summary>
        protected string GetCurrentDirectoryPath(string p_strFilePath)
        {
            string strPath = string.Empty;

            try
            {
                // Null means a missing input or a caught failure, while an empty string means the
                // path did not start with '.'.
                if (string.IsNullOrEmpty(m_strVHDFilePath) || string.IsNullOrEmpty(p_strFilePath))
                {
                    return null;
                }

                if (p_strFilePath.StartsWith("."))
                {
                    // When the image path has no backslash the folder part stays empty, and the
                    // result is just the remainder, such as "\b.vhd".
                    int iPos = m_strVHDFilePath.LastIndexOf("\\");
                    if (iPos != -1)
                    {
                        strPath = m_strVHDFilePath.Substring(0, iPos);
                    }

                    // A ".." prefix goes one folder up from the image's folder.
                    if (p_strFilePath.StartsWith("..") && (iPos = strPath.LastIndexOf("\\")) != -1)
                    {
                        strPath = strPath.Substring(0, iPos);
                        // Dropping one leading dot turns "..\b.vhd" into ".\b.vhd", so the step
                        // below handles both prefixes alike.
                        p_strFilePath = p_strFilePath.Substring(1);
                    }
                    // Everything after the first dot is appended, so the backslash that follows it
                    // becomes the separator: ".\b.vhd" adds "\b.vhd".
                    iPos = p_strFilePath.IndexOf(".");
                    if (iPos != -1)
                    {
                        strPath += p_strFilePath.Substring(iPos + 1, p_strFilePath.Length - iPos - 1);
                    }
                }
                return strPath;
            }
            catch (Exception exObj)
            {
                m_objLogFile.Error("HelperBaseClass : GetCurrentDirectoryPath() -> " + exObj.Message + "\n" + exObj.StackTrace);
                return null;
            }
        }
    }
}
