// Stand-in for the Apache.NMS ActiveMQ client (Apache.NMS and Apache.NMS.ActiveMQ, not served here):
// only the members that QPYun.MQ's Consumer and RemotePrinter call, under the client's own names. It
// speaks STOMP 1.2 over TCP to the broker (Debian's ActiveMQ opens STOMP on the port given as
// tcp://host:port); sessions acknowledge automatically, as the client's CreateSession() does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Apache.NMS
{
    /// <summary>
    /// Told of an error that broke the connection.
    /// </summary>
    public delegate void ExceptionListener(Exception exception);

    public delegate void MessageListener(IMessage message);

    public interface IConnection
    {
        /// <summary>
        /// Set before Start.
        /// </summary>
        string ClientId { get; set; }

        /// <summary>
        /// True from Start until the connection is closed or lost.
        /// </summary>
        bool IsStarted { get; }

        /// <summary>
        /// Raised once, on the reader thread, when the broker drops the connection.
        /// </summary>
        event ExceptionListener ExceptionListener;

        /// <summary>
        /// Connects and logs in; throws when the broker can't be reached or refuses the login.
        /// </summary>
        void Start();

        ISession CreateSession();

        void Close();
    }

    public interface ISession
    {
        IQueue GetQueue(string name);

        ITopic GetTopic(string name);

        /// <summary>
        /// Returns once the broker stands by the subscription, so that no message sent later is missed.
        /// </summary>
        IMessageConsumer CreateConsumer(IDestination destination);
    }

    public interface IDestination
    {
    }

    public interface IQueue : IDestination
    {
    }

    public interface ITopic : IDestination
    {
    }

    public interface IMessageConsumer
    {
        /// <summary>
        /// Raised on the connection's reader thread for each message; messages that came before a
        /// listener was added are handed to it when it is.
        /// </summary>
        event MessageListener Listener;
    }

    public interface IMessage
    {
    }

    public interface ITextMessage : IMessage
    {
        string Text { get; }
    }
}

namespace Apache.NMS.ActiveMQ
{
    public class ConnectionFactory
    {
        private readonly Uri _brokerUri;

        public ConnectionFactory(string brokerUri)
        {
            _brokerUri = new Uri(brokerUri);
        }

        public IConnection CreateConnection(string userName, string password)
        {
            return new Connection(_brokerUri, userName, password);
        }
    }

    /// <summary>
    /// One connection to a broker; messages of its subscriptions come on its own reader thread.
    /// </summary>
    public class Connection : IConnection
    {
        private readonly Uri _brokerUri;
        private readonly string _userName;
        private readonly string _password;
        private readonly Dictionary<string, MessageConsumer> _consumers = new Dictionary<string, MessageConsumer>();
        private readonly HashSet<string> _receipts = new HashSet<string>();
        private readonly object _writeLock = new object();
        private TcpClient _client;
        private Stream _stream;
        private Stream _input;
        private volatile bool _closed;

        public event ExceptionListener ExceptionListener;

        internal Connection(Uri brokerUri, string userName, string password)
        {
            _brokerUri = brokerUri;
            _userName = userName;
            _password = password;
        }

        public string ClientId { get; set; }

        public bool IsStarted { get; private set; }

        public void Start()
        {
            _client = new TcpClient(_brokerUri.Host, _brokerUri.Port);
            try
            {
                _client.ReceiveTimeout = 10000;
                _stream = _client.GetStream();
                _input = new BufferedStream(_stream);
                Send("CONNECT", "accept-version:1.2", "host:" + _brokerUri.Host, "login:" + _userName,
                    "passcode:" + _password, "client-id:" + ClientId, "heart-beat:0,0");
                Dictionary<string, string> headers;
                string body;
                string command = ReadFrame(out headers, out body);
                if (command != "CONNECTED")
                {
                    string message;
                    headers.TryGetValue("message", out message);
                    throw new IOException("broker refused the connection: " + (message ?? command));
                }
            }
            catch (Exception)
            {
                _client.Close();
                throw;
            }
            _client.ReceiveTimeout = 0;
            IsStarted = true;
            new Thread(Read) { IsBackground = true, Name = "STOMP " + ClientId }.Start();
        }

        public ISession CreateSession()
        {
            return new Session(this);
        }

        /// <summary>
        /// Subscribes to a destination such as /queue/NAME or /topic/NAME and waits for the broker's
        /// receipt.
        /// </summary>
        private IMessageConsumer Subscribe(string destination)
        {
            MessageConsumer consumer = new MessageConsumer();
            string id;
            lock (_consumers)
            {
                id = "sub-" + _consumers.Count;
                _consumers[id] = consumer;
            }
            Send("SUBSCRIBE", "id:" + id, "destination:" + destination, "ack:auto", "receipt:" + id);
            lock (_receipts)
            {
                while (!_receipts.Remove(id))
                {
                    if (!IsStarted || !Monitor.Wait(_receipts, 10000))
                    {
                        throw new IOException("no receipt for the subscription to " + destination);
                    }
                }
            }
            return consumer;
        }

        public void Close()
        {
            if (_closed)
            {
                return;
            }
            _closed = true;
            IsStarted = false;
            try
            {
                Send("DISCONNECT");
            }
            catch (Exception)
            {
                // The broker may be gone already.
            }
            _client.Close();
        }

        private void Read()
        {
            Exception error = null;
            try
            {
                while (true)
                {
                    Dictionary<string, string> headers;
                    string body;
                    string command = ReadFrame(out headers, out body);
                    if (command == "MESSAGE")
                    {
                        MessageConsumer consumer;
                        lock (_consumers)
                        {
                            _consumers.TryGetValue(headers["subscription"], out consumer);
                        }
                        if (consumer != null)
                        {
                            consumer.Dispatch(new TextMessage(body));
                        }
                    }
                    else if (command == "RECEIPT")
                    {
                        lock (_receipts)
                        {
                            _receipts.Add(headers["receipt-id"]);
                            Monitor.PulseAll(_receipts);
                        }
                    }
                    else if (command == "ERROR")
                    {
                        string message;
                        headers.TryGetValue("message", out message);
                        error = new IOException("broker error: " + message + " " + body);
                    }
                }
            }
            catch (Exception e)
            {
                error = error ?? e;
            }
            IsStarted = false;
            lock (_receipts)
            {
                Monitor.PulseAll(_receipts);
            }
            if (_closed)
            {
                return;
            }
            _closed = true;
            _client.Close();
            if (ExceptionListener != null)
            {
                try
                {
                    ExceptionListener(error);
                }
                catch (Exception)
                {
                    // The listener's own failure (a reconnect to a broker still down) ends here.
                }
            }
        }

        private void Send(string command, params string[] headers)
        {
            StringBuilder frame = new StringBuilder(command).Append('\n');
            foreach (string header in headers)
            {
                frame.Append(header).Append('\n');
            }
            byte[] bytes = Encoding.UTF8.GetBytes(frame.Append('\n').Append('\0').ToString());
            lock (_writeLock)
            {
                _stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Reads one frame: command line, headers up to a blank line, then the body up to its
        /// content-length or the NUL that ends it. Header values are kept as sent (escaped), so
        /// an ack id goes back unchanged.
        /// </summary>
        private string ReadFrame(out Dictionary<string, string> headers, out string body)
        {
            string command;
            do
            {
                command = ReadLine();
            }
            while (command.Length == 0);
            headers = new Dictionary<string, string>();
            for (string line = ReadLine(); line.Length > 0; line = ReadLine())
            {
                int colon = line.IndexOf(':');
                string name = line.Substring(0, colon);
                if (!headers.ContainsKey(name))
                {
                    headers[name] = line.Substring(colon + 1);
                }
            }
            MemoryStream content = new MemoryStream();
            string length;
            if (headers.TryGetValue("content-length", out length))
            {
                for (int i = int.Parse(length); i > 0; i--)
                {
                    content.WriteByte((byte)ReadByte());
                }
                ReadByte();
            }
            else
            {
                for (int b = ReadByte(); b != 0; b = ReadByte())
                {
                    content.WriteByte((byte)b);
                }
            }
            body = Encoding.UTF8.GetString(content.ToArray());
            return command;
        }

        private string ReadLine()
        {
            MemoryStream line = new MemoryStream();
            for (int b = ReadByte(); b != '\n'; b = ReadByte())
            {
                line.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
        }

        private int ReadByte()
        {
            int b = _input.ReadByte();
            if (b < 0)
            {
                throw new IOException("the broker closed the connection");
            }
            return b;
        }

        private class Session : ISession
        {
            private readonly Connection _connection;

            public Session(Connection connection)
            {
                _connection = connection;
            }

            public IQueue GetQueue(string name)
            {
                return new Destination("/queue/" + name);
            }

            public ITopic GetTopic(string name)
            {
                return new Destination("/topic/" + name);
            }

            public IMessageConsumer CreateConsumer(IDestination destination)
            {
                return _connection.Subscribe(((Destination)destination).Path);
            }
        }

        private class Destination : IQueue, ITopic
        {
            public readonly string Path;

            public Destination(string path)
            {
                Path = path;
            }
        }

        private class TextMessage : ITextMessage
        {
            public TextMessage(string text)
            {
                Text = text;
            }

            public string Text { get; private set; }
        }

        private class MessageConsumer : IMessageConsumer
        {
            private readonly Queue<IMessage> _pending = new Queue<IMessage>();
            private MessageListener _listener;

            public event MessageListener Listener
            {
                add
                {
                    lock (_pending)
                    {
                        _listener += value;
                        while (_pending.Count > 0)
                        {
                            Deliver(_pending.Dequeue());
                        }
                    }
                }
                remove
                {
                    lock (_pending)
                    {
                        _listener -= value;
                    }
                }
            }

            public void Dispatch(IMessage message)
            {
                lock (_pending)
                {
                    if (_listener == null)
                    {
                        _pending.Enqueue(message);
                    }
                    else
                    {
                        Deliver(message);
                    }
                }
            }

            private void Deliver(IMessage message)
            {
                try
                {
                    _listener(message);
                }
                catch (Exception)
                {
                    // A listener's failure is its own; the connection goes on reading.
                }
            }
        }
    }
}
