/*
 * Shows a warning message box with an OK button, taking the caption before the text.
 */
using System.Windows.Forms;

namespace TORTEZA.PrinoVex.Gadgets
{
    public static class Util
    {
        public static void ShowAlert(string p_strCaption, string p_strText)
        {
            MessageBox.Show(p_strText, p_strCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
