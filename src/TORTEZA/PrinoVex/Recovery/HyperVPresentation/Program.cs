/*
 * Runs the main window on an STA thread, handing it the first command-line argument as an image to
 * open, or null.
 */
using System;
using System.Windows.Forms;

namespace TORTEZA.PrinoVex.Recovery.HyperVPresentation
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(args.Length > 0 ? args[0] : null));
        }
    }
}
