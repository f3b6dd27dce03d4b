// Stand-in for the Fleck WebSocket server library (not served here): the members JalnoVan's FrmMain
// calls, handing the work on to the served websocket-sharp (WebSocketSharp-netstandard).
using System;
using System.Collections.Generic;
using WebSocketSharp;
using WebSocketSharp.Net;
using WebSocketSharp.Server;

namespace Fleck
{
    /// <summary>
    /// What the client sent when it connected.
    /// </summary>
    public interface IWebSocketConnectionInfo
    {
        IDictionary<string, string> Cookies { get; }
    }

    /// <summary>
    /// One client connection; the server's owner sets the handlers in Start's callback.
    /// </summary>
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

    /// <summary>
    /// Options of the listening socket.
    /// </summary>
    public class ListenerSocket
    {
        /// <summary>
        /// Kept for the caller only: websocket-sharp gives no hold on the sockets it accepts.
        /// </summary>
        public bool NoDelay { get; set; }
    }

    /// <summary>
    /// A WebSocket server on a location such as "ws://127.0.0.1:16660" (this machine only).
    /// </summary>
    public class WebSocketServer : IDisposable
    {
        private readonly WebSocketSharp.Server.WebSocketServer _server;

        /// <param name="supportDualStack">Ignored: the server listens on the location's address only.</param>
        public WebSocketServer(string location, bool supportDualStack)
        {
            _server = new WebSocketSharp.Server.WebSocketServer(location);
            ListenerSocket = new ListenerSocket();
        }

        /// <summary>
        /// Kept for the caller only: websocket-sharp has no restart of its listener; it goes on
        /// accepting after a failed handshake.
        /// </summary>
        public bool RestartAfterListenError { get; set; }

        public ListenerSocket ListenerSocket { get; private set; }

        /// <summary>
        /// Starts listening; config is called for every new connection before it opens.
        /// </summary>
        public void Start(Action<IWebSocketConnection> config)
        {
            _server.AddWebSocketService<Connection>("/", c => config(c));
            _server.Start();
        }

        public void Dispose()
        {
            if (_server.IsListening)
            {
                _server.Stop();
            }
        }

        private class Connection : WebSocketBehavior, IWebSocketConnection, IWebSocketConnectionInfo
        {
            private Action _onOpen = () => { };
            private Action _onClose = () => { };
            private Action<Exception> _onError = e => { };
            private Action<string> _onMessage = m => { };

            Action IWebSocketConnection.OnOpen { get { return _onOpen; } set { _onOpen = value; } }
            Action IWebSocketConnection.OnClose { get { return _onClose; } set { _onClose = value; } }
            Action<Exception> IWebSocketConnection.OnError { get { return _onError; } set { _onError = value; } }
            Action<string> IWebSocketConnection.OnMessage { get { return _onMessage; } set { _onMessage = value; } }
            public IWebSocketConnectionInfo ConnectionInfo { get { return this; } }

            public IDictionary<string, string> Cookies
            {
                get
                {
                    Dictionary<string, string> cookies = new Dictionary<string, string>();
                    foreach (Cookie cookie in Context.CookieCollection)
                    {
                        cookies[cookie.Name] = cookie.Value;
                    }
                    return cookies;
                }
            }

            public new void Send(string message)
            {
                base.Send(message);
            }

            public void Close()
            {
                Context.WebSocket.Close();
            }

            protected override void OnOpen()
            {
                _onOpen();
            }

            protected override void OnClose(CloseEventArgs e)
            {
                _onClose();
            }

            protected override void OnError(WebSocketSharp.ErrorEventArgs e)
            {
                _onError(e.Exception ?? new Exception(e.Message));
            }

            protected override void OnMessage(MessageEventArgs e)
            {
                if (e.IsText)
                {
                    _onMessage(e.Data);
                }
            }
        }
    }
}
