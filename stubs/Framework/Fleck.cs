// Stand-in for the Fleck WebSocket server (not served by any registry): the members FrmMain calls, handed on to websocket-sharp.
using System;
using System.Collections.Generic;
using System.Net;
using WebSocketSharp.Server;

namespace Fleck
{
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<Exception> OnError { get; set; }
        Action<string> OnMessage { get; set; }
        IWebSocketConnectionInfo ConnectionInfo { get; }
        void Send(string message);
        void Close();
    }

    public interface IWebSocketConnectionInfo
    {
        IDictionary<string, string> Cookies { get; }
    }

    /// <summary>Socket options; websocket-sharp owns its listener, so NoDelay is kept as the server's wish.</summary>
    public class ListenerSocketOptions
    {
        public bool NoDelay { get; set; }
    }

    public class WebSocketServer : IDisposable
    {
        private readonly WebSocketSharp.Server.WebSocketServer _server;

        /// <summary>
        /// In this stub supportDualStack is ignored and the server is always opened without TLS.
        /// Fleck uses the flag to open a dual-mode IPv6 socket, and it accepts wss locations.
        /// </summary>
        public WebSocketServer(string location, bool supportDualStack = true)
        {
            Uri uri = new Uri(location);
            _server = new WebSocketSharp.Server.WebSocketServer(IPAddress.Parse(uri.Host), uri.Port, false);
        }

        /// <summary>
        /// This stub keeps the value but never reads it. Fleck, when it is set, starts listening
        /// again after a listen error.
        /// </summary>
        public bool RestartAfterListenError { get; set; }
        public ListenerSocketOptions ListenerSocket { get; } = new ListenerSocketOptions();

        public void Start(Action<IWebSocketConnection> config)
        {
            _server.AddWebSocketService("/", () => new Connection(config));
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
        }

        private class Connection : WebSocketBehavior, IWebSocketConnection, IWebSocketConnectionInfo
        {
            public Connection(Action<IWebSocketConnection> config)
            {
                IgnoreExtensions = true;
                config(this);
            }

            Action IWebSocketConnection.OnOpen { get; set; }
            Action IWebSocketConnection.OnClose { get; set; }
            Action<Exception> IWebSocketConnection.OnError { get; set; }
            Action<string> IWebSocketConnection.OnMessage { get; set; }
            public IWebSocketConnectionInfo ConnectionInfo { get { return this; } }

            public IDictionary<string, string> Cookies
            {
                get
                {
                    var cookies = new Dictionary<string, string>();
                    foreach (WebSocketSharp.Net.Cookie c in Context.CookieCollection)
                    {
                        cookies[c.Name] = c.Value;
                    }
                    return cookies;
                }
            }

            private IWebSocketConnection Me { get { return this; } }

            protected override void OnOpen() { Me.OnOpen?.Invoke(); }
            protected override void OnClose(WebSocketSharp.CloseEventArgs e) { Me.OnClose?.Invoke(); }
            protected override void OnError(WebSocketSharp.ErrorEventArgs e) { Me.OnError?.Invoke(e.Exception ?? new Exception(e.Message)); }
            protected override void OnMessage(WebSocketSharp.MessageEventArgs e) { Me.OnMessage?.Invoke(e.Data); }

            public new void Send(string message)
            {
                base.Send(message);
            }

            public void Close()
            {
                Context.WebSocket.Close();
            }
        }
    }
}
