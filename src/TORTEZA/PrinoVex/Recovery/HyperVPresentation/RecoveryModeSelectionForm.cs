/*
 * Lets the user choose between the two recovery modes and reports the choice through a public
 * flag. Each button click stores the choice in the flag and sets DialogResult to OK, which closes
 * the form when it is shown modally, so the caller reads the flag after ShowDialog returns. Hover
 * handlers put a longer description in the status label and attach a tooltip, and leave handlers
 * restore the prompt.
 */
using System;
using System.Windows.Forms;

namespace TORTEZA.PrinoVex.Recovery.HyperVPresentation
{
    public partial class RecoveryModeSelectionForm : Form
    {
        /// <summary>
        /// True means quick scan. It starts true, so a form closed without a click still reads as
        /// quick scan, with a DialogResult other than OK.
        /// </summary>
        public bool m_bQuickScanSelectedFlag;

        #region Constructor

        public RecoveryModeSelectionForm()
        {
            m_bQuickScanSelectedFlag = true;
            InitializeComponent();
            // Replaces the caption set by InitializeComponent, so it must run after that call.
            this.Text = Message.CAPTION;
        }

        #endregion

        #region Events

        private void QuickScanButton_Click(object sender, EventArgs e)
        {
            this.m_bQuickScanSelectedFlag = true;
            this.DialogResult = DialogResult.OK;
        }

        private void AdvanceScanButton_Click(object sender, EventArgs e)
        {
            this.m_bQuickScanSelectedFlag = false;
            this.DialogResult = DialogResult.OK;
        }

        #endregion

        #region Private Methods

        private void QuickScanButton_MouseHover(object sender, EventArgs e)
        {
            this.ScanInfoLabel.Text = "Faster recovery of data for minor corruption(s) of VHD file(s).";
            // The tooltip text is the button's Tag string, which the designer sets.
            this.ButtonToolTipStrip.SetToolTip(QuickScanButton, QuickScanButton.Tag.ToString()); 
        }

        private void AdvanceScanButton_MouseHover(object sender, EventArgs e)
        {
            this.ScanInfoLabel.Text = "Recover data for major corruption(s) of VHD file(s).";
            this.ButtonToolTipStrip.SetToolTip(AdvanceScanButton, AdvanceScanButton.Tag.ToString());
        }

        private void RecoveryModeGroupBox_MouseHover(object sender, EventArgs e)
        {
            this.ScanInfoLabel.Text = "Please select the recovery mode.";            
        }

        private void QuickScanButton_MouseLeave(object sender, EventArgs e)
        {
            this.ScanInfoLabel.Text = "Please select the recovery mode.";
            this.QuickScanButton.BackColor = System.Drawing.Color.Transparent;
        }

        private void AdvanceScanButton_MouseLeave(object sender, EventArgs e)
        {
            this.ScanInfoLabel.Text = "Please select the recovery mode.";
            this.AdvanceScanButton.BackColor = System.Drawing.Color.Transparent;
        }

        private void RecoveryModeSelectionForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        #endregion
    }
}
