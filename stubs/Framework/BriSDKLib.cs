// Stand-in for the CC301 phone box SDK (a device; not rebuilt). Opened with a window handle, it sends that
// window the events of a call read from a text file (environment variable CC301_EVENTS, else the setting
// CC301EventFile) as BRI_EVENT_MESSAGE messages whose lParam points at a TBriEvent_Data. One event a line:
// "<event type> <channel> [data] [result]"; lines starting with # are skipped. Numeric values are our own.
// Recording writes a WAV file of silence as long as the recording lasted.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using NAudio.Wave;

namespace Client.BELROBEX.CC301
{
    public class BriSDKLib
    {
        public enum msgNotify
        {
            DEV_STATUS_CHANGE = 0x0400 + 101,
            BRI_EVENT_MESSAGE = 0x0400 + 102
        }

        public enum EBriResultInfo
        {
            BDTR_OTHER_TERMIANTED = 90
        }

        public enum EBriChannelStatus
        {
            ECSTATUS_DEVICE_ERROR = 1
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TBriEvent_Data
        {
            public int lEventType;
            public int uChannelID;
            public int lResult;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] szData;
        }

        private static readonly Dictionary<int, KeyValuePair<WaveFileWriter, DateTime>> _records = new Dictionary<int, KeyValuePair<WaveFileWriter, DateTime>>();
        private static readonly List<IntPtr> _sent = new List<IntPtr>();
        private static int _open;

        /// <summary>Opens the device for the window; returns 1.</summary>
        public static int QNV_OpenDevice(int handle)
        {
            int generation = Interlocked.Increment(ref _open);
            string file = Environment.GetEnvironmentVariable("CC301_EVENTS") ?? ConfigurationManager.AppSettings["CC301EventFile"];
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
            {
                string[] lines = File.ReadAllLines(file);
                new Thread(() =>
                {
                    foreach (string line in lines)
                    {
                        string[] f = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (f.Length < 2 || f[0].StartsWith("#"))
                        {
                            continue;
                        }
                        Thread.Sleep(300);
                        if (generation != _open)
                        {
                            return;
                        }
                        Post(handle, f);
                    }
                }) { IsBackground = true }.Start();
            }
            return 1;
        }

        public static void QNV_CloseDevice()
        {
            Interlocked.Increment(ref _open);
            lock (_sent)
            {
                _sent.ForEach(Marshal.FreeHGlobal);
                _sent.Clear();
            }
        }

        private static void Post(int handle, string[] f)
        {
            var data = new TBriEvent_Data { lEventType = int.Parse(f[0]), uChannelID = int.Parse(f[1]), szData = new byte[64] };
            if (f.Length > 2)
            {
                Encoding.ASCII.GetBytes(f[2], 0, Math.Min(f[2].Length, 63), data.szData, 0);
            }
            if (f.Length > 3)
            {
                data.lResult = int.Parse(f[3]);
            }
            IntPtr p = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TBriEvent_Data)));
            Marshal.StructureToPtr(data, p, false);
            lock (_sent)
            {
                _sent.Add(p);
            }
            // Mono's Windows Forms has no user32; its internal XplatUI posts to a window.
            Type xplat = typeof(System.Windows.Forms.Form).Assembly.GetType("System.Windows.Forms.XplatUI");
            Type msg = typeof(System.Windows.Forms.Form).Assembly.GetType("System.Windows.Forms.Msg");
            xplat.GetMethod("PostMessage", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null)
                .Invoke(null, new object[] { (IntPtr)handle, Enum.ToObject(msg, (int)msgNotify.BRI_EVENT_MESSAGE), IntPtr.Zero, p });
        }

        /// <summary>Starts recording a channel to a WAV file; returns the record handle (&gt; 0).</summary>
        public static int QNV_RecordFile(int channel, string file)
        {
            lock (_records)
            {
                int handle = _records.Count + 1;
                while (_records.ContainsKey(handle))
                {
                    handle++;
                }
                _records[handle] = new KeyValuePair<WaveFileWriter, DateTime>(new WaveFileWriter(file, new WaveFormat(8000, 16, 1)), DateTime.Now);
                return handle;
            }
        }

        public static int QNV_RecordFileStop(int channel, int handle)
        {
            lock (_records)
            {
                KeyValuePair<WaveFileWriter, DateTime> r;
                if (!_records.TryGetValue(handle, out r))
                {
                    return 0;
                }
                _records.Remove(handle);
                int bytes = (int)(DateTime.Now - r.Value).TotalSeconds * r.Key.WaveFormat.AverageBytesPerSecond;
                r.Key.Write(new byte[bytes], 0, bytes);
                r.Key.Dispose();
                return 1;
            }
        }
    }
}
