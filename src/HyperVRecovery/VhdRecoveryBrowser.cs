/*
 * Declares a class, derived from HelperBaseClass, that holds only fields: untyped collections, a
 * VHD footer, partition metadata, a VHDManager and two Windows Forms tree nodes.
 */
using TORTEZA.PrinoVex.Recovery.HyperVEngine;
using static TORTEZA.PrinoVex.Recovery.HyperVEngine.VHDCommonStructures;
using System.Windows.Forms;
using System.Collections;

namespace HyperVRecovery
{
    internal class VhdRecoveryBrowser : HelperBaseClass
    {
        private int itemCount;
        /// <summary>
        /// Non-generic collections hold object, so reads need casts.
        /// </summary>
        protected System.Collections.ArrayList DiscoveredItems;
        protected VHD_FOOTER Footer;
        protected System.Collections.Hashtable EntryTable;
        protected System.Collections.Hashtable LookupTable;
        protected System.Collections.Queue PendingQueue;
        protected PartitionMetaData PartitionInfo;
        private VHDManager vhdManager;
        private TreeNode rootNode;
        private TreeNode currentNode;
    }
}
