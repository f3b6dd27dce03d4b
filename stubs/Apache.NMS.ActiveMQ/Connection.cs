// Stand-in for Apache.NMS.ActiveMQ.Connection, the ActiveMQ client library's connection (not
// served here). It has only what QPYun.MQ's Consumer and RemotePrinter use, and speaks STOMP 1.2
// over TCP to the broker (Debian's ActiveMQ opens STOMP on the port given as tcp://host:port).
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
}

namespace Apache.NMS.ActiveMQ
{
    /// <summary>
    /// One connection to a broker; messages of its subscriptions come on its own reader thread.
    /// </summary>
    public class Connection
    {
        private readonly Uri _brokerUri;
        private readonly string _userName;
        private readonly string _password;
        private readonly Dictionary<string, Func<string, bool>> _listeners = new Dictionary<string, Func<string, bool>>();
        private readonly HashSet<string> _receipts = new HashSet<string>();
        private readonly object _writeLock = new object();
        private TcpClient _client;
        private Stream _stream;
        private Stream _input;
        private volatile bool _closed;

        /// <summary>
        /// Raised on the reader thread when the broker drops the connection. While a listener
        /// throws (its reconnect failed, the broker being still down), it is raised again 2
        /// seconds later.
        /// </summary>
        public event ExceptionListener ExceptionListener;

        public Connection(Uri brokerUri, string userName, string password, string clientId)
        {
            _brokerUri = brokerUri;
            _userName = userName;
            _password = password;
            ClientId = clientId;
        }

        public string ClientId { get; private set; }

        /// <summary>
        /// True from Start until the connection is closed or lost.
        /// </summary>
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Connects and logs in; throws when the broker can't be reached or refuses the login.
        /// </summary>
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

        /// <summary>
        /// Subscribes to a destination such as /queue/NAME or /topic/NAME. Each message body is
        /// handed to the listener; one it returns true for is acknowledged, others (or one it
        /// throws on) are refused (NACK) for the broker to deal with.
        /// </summary>
        public void Subscribe(string destination, Func<string, bool> listener)
        {
            string id;
            lock (_listeners)
            {
                id = "sub-" + _listeners.Count;
                _listeners[id] = listener;
            }
            // The broker's receipt tells that the subscription stands, so that a message sent
            // after Subscribe returns is not missed.
            Send("SUBSCRIBE", "id:" + id, "destination:" + destination, "ack:client-individual", "receipt:" + id);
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
                        Func<string, bool> listener;
                        lock (_listeners)
                        {
                            _listeners.TryGetValue(headers["subscription"], out listener);
                        }
                        bool handled = false;
                        try
                        {
                            handled = listener != null && listener(body);
                        }
                        catch (Exception)
                        {
                            // Not handled: refused below.
                        }
                        Send(handled ? "ACK" : "NACK", "id:" + headers["ack"]);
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
            while (ExceptionListener != null)
            {
                try
                {
                    ExceptionListener(error);
                    return;
                }
                catch (Exception)
                {
                    Thread.Sleep(2000);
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
    }
}
