/*
 * Starts BarCode.exe from the program folder and passes it the given arguments joined by single
 * spaces.
 */
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Client.BELROBEX
{
    public class FrmHelper
    {
        /// <summary>
        /// 启动程序目录下的条码打印工具BarCode.exe
        /// </summary>
        public static void OpenPrinterProcess(string[] args)
        {
            // The arguments are joined without quoting, so an argument that contains a space
            // arrives as two.
            Process.Start(Path.Combine(Application.StartupPath, "BarCode.exe"), string.Join(" ", args));
        }
    }
}
