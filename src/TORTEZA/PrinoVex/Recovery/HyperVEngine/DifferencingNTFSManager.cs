/*
 * Empty serializable subclass of DifferencingVHD whose constructor adds nothing to the base setup.
 */
using System;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    [Serializable]
    class DifferencingNTFSManager : DifferencingVHD
    {
        public DifferencingNTFSManager()
        {
        }
    }
}
