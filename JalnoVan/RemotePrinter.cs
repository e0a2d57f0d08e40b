/*
 * Keeps one SocketListener per remote address. Each pushed message is treated as print-job JSON,
 * printed locally by Printer with source "remote" and mode 0, and the result is reported through
 * OnReceiveEvent. Listeners are only ever added, so ShowConnections and RestConn act on every
 * address passed to PrintListen so far.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace JalnoVan
{
    /// <summary>
    /// 远程主机打印监听：收到的打印任务由本机打印
    /// </summary>
    public class RemotePrinter
    {
        private readonly Printer _printer = new Printer();
        private readonly List<SocketListener> _listeners = new List<SocketListener>();

        public event Action<string> OnReceiveEvent;

        /// <param name="datas">远程主机地址，多个以逗号分隔</param>
        public string PrintListen(string datas)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string url in datas.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // After trimming, the comparison is on exact text, so a difference in case or a
                // trailing slash counts as a new address.
                if (_listeners.Exists(l => l.Url == url.Trim()))
                {
                    sb.Append(url.Trim() + "：已在监听；");
                    continue;
                }
                SocketListener listener = new SocketListener(url.Trim());
                // This runs on the listener's receive thread, so printing a job holds back further
                // messages from the same address until it finishes.
                listener.Message += job => Report("远程打印：" + listener.Url + " " + _printer.ClientInfo(job, "remote", 0));
                listener.Broken += error => Report("远程主机连接断开：" + listener.Url + " " + error);
                // The listener is kept even when Open fails, so RestConn tries that address again.
                _listeners.Add(listener);
                sb.Append(listener.Open() + "；");
            }
            return sb.ToString();
        }

        public void ShowConnections()
        {
            foreach (SocketListener listener in _listeners)
            {
                Report("远程监听：" + listener.Url + " " + listener.State);
            }
        }

        public void RestConn()
        {
            if (_listeners.Count == 0)
            {
                Report("远程主机打印监听未启动");
            }
            foreach (SocketListener listener in _listeners)
            {
                // Close followed by Open reuses the same listener and its handlers but creates a
                // new socket and receive thread.
                listener.Close();
                Report(listener.Open() + "；");
            }
        }

        private void Report(string msg)
        {
            OnReceiveEvent?.Invoke(msg);
        }
    }
}
