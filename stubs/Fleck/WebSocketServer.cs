using System;
using System.Collections.Generic;
namespace Fleck
{
    // SKELETON
    public interface IWebSocketConnectionInfo { IDictionary<string, string> Cookies { get; } }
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
    public class ListenerSocket { public bool NoDelay { get; set; } }
    public class WebSocketServer : IDisposable
    {
        public WebSocketServer(string location, bool supportDualStack) { ListenerSocket = new ListenerSocket(); }
        public bool RestartAfterListenError { get; set; }
        public ListenerSocket ListenerSocket { get; private set; }
        public void Start(Action<IWebSocketConnection> config) { throw new System.NotImplementedException(); }
        public void Dispose() { }
    }
}
