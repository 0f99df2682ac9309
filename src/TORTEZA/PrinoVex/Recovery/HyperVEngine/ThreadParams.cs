/*
 * Describes one worker's byte range over a memory-mapped file, plus the event it uses to signal
 * completion. The constructor rounds both offsets down to sector boundaries and then makes the end
 * offset inclusive.
 */
namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    class ThreadParams : HelperBaseClass
    {
        public long m_lStartOffset;
        public long m_lEndOffset;
        public CMemoryMappedFile m_cMemoryMappedFile;
        public System.Threading.ManualResetEvent m_DoneEvent;

        public ThreadParams(long p_lStartOffset, long p_lEndOffset, System.Threading.ManualResetEvent p_DoneEvent, CMemoryMappedFile p_cMemoryMappedFile)
        {
            ConvertToMultipleOfSectorSize(ref p_lStartOffset);
            ConvertToMultipleOfSectorSize(ref p_lEndOffset);

            // After rounding, the end becomes the last byte of the preceding sector. For example,
            // an end of 2.5 sectors rounds to 2 sectors, and this step makes it 2 sectors minus
            // one byte.
            p_lEndOffset--;

            m_lStartOffset = p_lStartOffset;
            m_lEndOffset = p_lEndOffset;
            m_DoneEvent = p_DoneEvent;
            m_cMemoryMappedFile = p_cMemoryMappedFile;
        }

         
        /// <summary>
        /// Rounds the offset down to a multiple of SECTOR_SIZE, but leaves any offset smaller than
        /// one sector unchanged. It returns true on every path, and the constructor ignores the
        /// result.
        /// </summary>
        private bool ConvertToMultipleOfSectorSize(ref long p_lOffset)
        {
            long lNoOfSectors = 0;

            long lRemainder = p_lOffset % SECTOR_SIZE;

            if (lRemainder == 0)
            {
                //Already multiple of Sector Size. 
                return true;
            }

            lNoOfSectors = p_lOffset / SECTOR_SIZE;
  
            if (lNoOfSectors == 0)
            {
                p_lOffset = p_lOffset;
            }
            else
            {
                p_lOffset = lNoOfSectors * SECTOR_SIZE;
            }

            return true;

        }
    }
}
