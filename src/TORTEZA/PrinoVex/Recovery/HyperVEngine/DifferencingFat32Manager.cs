/*
 * Empty serializable subclass of DifferencingVHD; its constructor adds nothing, so building one
 * only runs HelperBaseClass's parameterless setup.
 */
using System;
using System.Windows.Forms;
using System.Security.AccessControl;

using TORTEZA.PrinoVex.Recovery.HyperVEngine;

namespace TORTEZA.PrinoVex.Recovery.HyperVEngine
{
    [Serializable]
    class DifferencingFat32Manager : DifferencingVHD
    {
        public DifferencingFat32Manager()
        {
           
        }
    }
}
