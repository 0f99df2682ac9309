using System;
using System.IO;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// Reads byte ranges of the image file; every reader class shares one instance.
    /// </summary>
    public class CMemoryMappedFile : IDisposable
    {
        /// <summary>
        /// Size of the block that Read returns.
        /// </summary>
        private const int BLOCK_SIZE = 1048576;

        public FileStream _fs;

        public CMemoryMappedFile(string p_strFilePath, string p_strMapName)
        {
            _fs = new FileStream(p_strFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// Reads up to p_iSize bytes at p_lOffset; the buffer holds exactly the bytes read, which
        /// is fewer at the end of the file. p_lFileOffset gives the offset read from.
        /// </summary>
        public int ReadData(out byte[] p_bytDataBuffer, long p_lOffset, int p_iSize, out long p_lFileOffset)
        {
            p_lFileOffset = p_lOffset;
            p_bytDataBuffer = new byte[0];
            if (p_lOffset < 0 || p_iSize <= 0)
            {
                return 0;
            }
            lock (this)
            {
                if (p_lOffset >= _fs.Length)
                {
                    return 0;
                }
                byte[] bytBuffer = new byte[Math.Min(p_iSize, _fs.Length - p_lOffset)];
                _fs.Seek(p_lOffset, SeekOrigin.Begin);
                int iRead = 0;
                int iCount;
                while (iRead < bytBuffer.Length && (iCount = _fs.Read(bytBuffer, iRead, bytBuffer.Length - iRead)) > 0)
                {
                    iRead += iCount;
                }
                if (iRead < bytBuffer.Length)
                {
                    Array.Resize(ref bytBuffer, iRead);
                }
                p_bytDataBuffer = bytBuffer;
                return iRead;
            }
        }

        /// <summary>
        /// Reads the next block of the image from p_lOffset.
        /// </summary>
        public int Read(out byte[] p_bytDataBuffer, long p_lOffset, out long p_lFileOffset)
        {
            return ReadData(out p_bytDataBuffer, p_lOffset, BLOCK_SIZE, out p_lFileOffset);
        }

        public void Dispose()
        {
            _fs.Close();
        }
    }
}
