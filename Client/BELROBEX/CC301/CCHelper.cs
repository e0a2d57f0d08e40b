/*
 * Wraps the phone box library: it opens or closes the device bound to a window handle, starts and
 * stops recording a channel to a file, and turns ASCII byte buffers into strings. The handle that
 * StartRecordFile returns must be passed back to StopRecordFile for the same channel.
 */
using System.Text;
using System.Windows.Forms;

namespace Client.BELROBEX.CC301
{
    /// <summary>
    /// CC301电话盒子操作
    /// </summary>
    public class CCHelper
    {
        /// <summary>
        /// 录音目录（程序目录下的sound，由CCBll.CheckStore与录音时创建）
        /// </summary>
        public static string DirectorySound
        {
            // Built from the executable's folder, not the current working directory.
            get { return Application.StartupPath + "\\sound"; }
        }

        /// <summary>
        /// 打开或关闭设备，设备事件发送到该窗口
        /// </summary>
        public static void monitorPhoneOpt(bool open, int handle)
        {
            if (open)
            {
                BriSDKLib.QNV_OpenDevice(handle);
            }
            else
            {
                BriSDKLib.QNV_CloseDevice();
            }
            XFrame.Data.JLogger.Current.Info(open ? "【录音盒子】打开设备" : "【录音盒子】关闭设备");
        }

        public static void StartRecordFile(int channel, string file, ref int handle)
        {
            // The recording handle comes back through ref, and the caller keeps it for
            // StopRecordFile.
            handle = BriSDKLib.QNV_RecordFile(channel, file);
        }

        public static void StopRecordFile(int channel, int handle)
        {
            BriSDKLib.QNV_RecordFileStop(channel, handle);
        }

        public static string FromASCIIByteArray(byte[] characters)
        {
            // A null array gives an empty string; zero bytes are not trimmed and remain as '\0'
            // characters.
            return Encoding.ASCII.GetString(characters ?? new byte[0]);
        }
    }
}
