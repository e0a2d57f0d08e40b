/*
 * Connects a ClientWebSocket to one address, and a background thread reads whole messages, decodes
 * them as UTF-8 and raises Message for each. Open blocks until the connection succeeds or fails,
 * and it can be called again after Close, each time creating a fresh socket and cancellation
 * source. Close cancels first, so the ending thread does not report Broken.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;

namespace JalnoVan
{
    /// <summary>
    /// 监听一个推送地址：连接后每条文本消息交给Message，连接断开时报告Broken
    /// </summary>
    public class SocketListener
    {
        private ClientWebSocket _socket;
        private CancellationTokenSource _cancel;

        public SocketListener(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
        public event Action<string> Message;
        public event Action<string> Broken;

        public string State
        {
            // Gives the WebSocketState name, such as "Open", or "未连接" before Open and after Close.
            get { return _socket == null ? "未连接" : _socket.State.ToString(); }
        }

        /// <returns>连接状态："地址：已连接"或"地址：连接失败 原因"</returns>
        public string Open()
        {
            try
            {
                _cancel = new CancellationTokenSource();
                _socket = new ClientWebSocket();
                // No timeout is set, so Wait blocks until the connect completes or fails; failures
                // arrive wrapped, which is why the catch uses InnerException.
                _socket.ConnectAsync(new Uri(Url), _cancel.Token).Wait(_cancel.Token);
                // The thread gets its own copies of the socket and token, so a later Open or Close
                // that replaces the fields does not switch it to another socket.
                ClientWebSocket socket = _socket;
                CancellationToken token = _cancel.Token;
                new Thread(() => Receive(socket, token)) { IsBackground = true }.Start();
                return Url + "：已连接";
            }
            catch (Exception ex)
            {
                // For example, a refused connection returns the address, "：连接失败 " and the inner
                // exception's message.
                return Url + "：连接失败 " + (ex.InnerException ?? ex).Message;
            }
        }

        public void Close()
        {
            if (_socket == null)
            {
                return;
            }
            // Cancelling before Dispose makes the pending read fail with the token already
            // cancelled, so the catch in Receive stays silent.
            _cancel.Cancel();
            _socket.Dispose();
            _socket = null;
        }

        private void Receive(ClientWebSocket socket, CancellationToken token)
        {
            // Messages longer than the 8 KB buffer arrive over several reads and are collected in
            // the MemoryStream until EndOfMessage, so a 20 KB message takes at least three reads.
            byte[] buffer = new byte[8192];
            try
            {
                while (true)
                {
                    using (MemoryStream text = new MemoryStream())
                    {
                        WebSocketReceiveResult result;
                        do
                        {
                            result = socket.ReceiveAsync(new ArraySegment<byte>(buffer), token).Result;
                            text.Write(buffer, 0, result.Count);
                        } while (!result.EndOfMessage);
                        // A close frame leaves the loop through the outer catch, which reports
                        // Broken unless Close was called.
                        if (result.MessageType == WebSocketMessageType.Close)
                        {
                            throw new WebSocketException("连接已关闭");
                        }
                        // Handler exceptions are logged and the loop goes on, so one bad message
                        // does not drop the connection.
                        try
                        {
                            Message?.Invoke(Encoding.UTF8.GetString(text.ToArray()));
                        }
                        catch (Exception ex)
                        {
                            XFrame.Data.JLogger.Current.Error("[推送消息处理]" + Url + " " + ex.Message, ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exit not caused by Close, such as a network error or a server close, raises
                // Broken with the inner exception's message when there is one.
                if (!token.IsCancellationRequested)
                {
                    Broken?.Invoke((ex.InnerException ?? ex).Message);
                }
            }
        }
    }
}
