/*
 * Enables visual styles and runs FrmMain on the message loop until that window closes.
 */
using System;
using System.Windows.Forms;

namespace JalnoVan
{
    public static class Program
    {
        /// <summary>
        /// The single-threaded apartment is required for Windows Forms controls and dialogs.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FrmMain());
        }
    }
}
