/*
 * Writes bytes to one file, named by a folder and a file name. OpenFile creates the file or
 * empties an existing one, WriteData appends whole arrays in the order of the calls, and CloseFile
 * ends the write. OpenFile must have returned true before WriteData is called.
 */
using System;
using System.IO;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// Writes one recovered file into the target folder.
    /// </summary>
    public class ExportFileManager
    {
        private string m_strFilePath;
        private FileStream m_objFileStream;

        public ExportFileManager(ref string p_strTargetFolder, ref string p_strFileName)
        {
            m_strFilePath = Path.Combine(p_strTargetFolder, p_strFileName);
        }

        public bool OpenFile()
        {
            try
            {
                m_objFileStream = new FileStream(m_strFilePath, FileMode.Create, FileAccess.Write);
                return true;
            }
            catch (Exception)
            {
                // Any failure to create the file gives false instead of an exception, such as a
                // folder that does not exist or a path that is refused.
                return false;
            }
        }

        public void WriteData(ref byte[] p_bytData)
        {
            m_objFileStream.Write(p_bytData, 0, p_bytData.Length);
        }

        public void CloseFile()
        {
            if (m_objFileStream != null)
            {
                m_objFileStream.Close();
                // Setting the field to null means a second CloseFile call does nothing.
                m_objFileStream = null;
            }
        }
    }
}
