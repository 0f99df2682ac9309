using System;
using System.Windows.Forms;
using System.IO;
using System.Linq;

using TORTEZA.PrinoVex.Recovery.HyperVEngine;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    /// <summary>
    /// This is use to Recover Deleted File from Fixed type FAT12 VHD
    /// </summary>
    [Serializable]
    class FixedFAT12Manager 
    {
        /// <summary>
        /// This class does not derive from HelperBaseClass and so has none of its reading helpers.
        /// </summary>
        public FixedFAT12Manager()
        {
        }
    }
}
