/*
 * Opens and tracks message-queue subscriptions through which remote print jobs reach this machine,
 * one per decrypted id and local MAC address. PrintListen parses a JSON request and builds a key.
 * Under LockObj it keeps a live connection, or stores a new RemoteConnection in a static
 * dictionary that all RemotePrinter instances share, replacing any dead one. Each RemoteConnection
 * subscribes as soon as it is built and passes every message to RemotePrinter.OnReceive, which
 * reports it and hands it to the Printer. ShowConnections and RestConn walk the same dictionary to
 * report or rebuild connections, and status text goes out through OnReceiveEvent.
 */
using System;
using Client.QPY.Cmd;
using Newtonsoft.Json.Linq;
using QPYun.MQ.ActiveMQ;
using QPYun.MQ.IThirdPartyMQ;
using QPYun.MQ.IThirdPartyMQ.Model;
using System.Collections.Generic;
using XFrame.Data;
using XFrame.Util;

namespace JalnoVan
{
    /// <summary>
    /// 远程打印机listener
    /// </summary>
    public class RemotePrinter
    {
        /// <summary>
        /// Serialises PrintListen so two calls for the same store and address cannot both find no
        /// entry and each open a connection, and guards the loops over cons against its changes.
        /// </summary>
        private static readonly object LockObj = new object();
        /// <summary>
        /// One Printer shared by every RemotePrinter instance; every received job is passed to it.
        /// </summary>
        private static readonly Printer _printer = new Printer();
        /// <summary>
        /// Static, so all instances see the same connections; keys have the form
        /// print_&lt;id&gt;_&lt;MAC&gt;.
        /// </summary>
        public static Dictionary<string, RemoteConnection> cons;
        /// <summary>
        /// Receives every status line produced through ShowMessage; with no subscriber those lines
        /// are dropped.
        /// </summary>
        public event Action<string> OnReceiveEvent;

        public RemotePrinter()
        {
            // Only the first instance creates the dictionary; later instances reuse the existing
            // connections.
            if (cons == null)
            {
                cons = new Dictionary<string, RemoteConnection>();
            }
        }

        #region 远程打印机
        /// <summary>
        /// 远程打印机监听服务
        /// </summary>
        public string PrintListen(string jsonDatas)
        {
            try
            {
                // Fields read from the request: r is passed through Coder.Decrypt and converted to
                // an int, h becomes the host, u the user name, p the password, and macs an
                // optional MAC list.
                var json = JObject.Parse(jsonDatas);
                int rid = Coder.Decrypt(json.Value<string>("r")).ToInt();
                string localMac = new MacHelper().GetFirstMacAddress();
                // For id 7 the key is print_7_ followed by the first local MAC, so the same id on
                // another machine gets its own entry and queue name.
                string con = "print_" + rid + "_" + localMac;
                lock (LockObj)
                {
                    // A live connection for this key is left untouched; a dead one is closed and
                    // replaced below by overwriting the dictionary entry.
                    if (cons.ContainsKey(con) && cons[con].IsStart)
                    {
                        return "远程主机打印已连接，不需要重连->" + con;
                    }
                    if (cons.ContainsKey(con) && !cons[con].IsStart)
                    {
                        JLogger.Current.Debug("远程主机打印服务器连接已断开！->" + con);
                        // Closed before it is replaced, so it cannot reconnect in the background.
                        cons[con].Conn.CloseConnection();
                    }

                    var host = json.Value<string>("h").IfNull();
                    var name = json.Value<string>("u").IfNull();
                    var pwd = json.Value<string>("p").IfNull();
                    var macs = json.Value<string>("macs").IfNull();

                    if (string.IsNullOrEmpty(host))
                    {
                        return "服务器地址不存在";
                    }

                    // An empty macs value skips this check; otherwise the uppercase local MAC must
                    // appear as a substring of macs, or no connection is made.
                    if (!string.IsNullOrEmpty(macs))
                    {
                        if (macs.IndexOf(localMac.ToUpper()) < 0)
                        {
                            return "此MAC地址不是打印主机->" + localMac;
                        }
                    }

                    // The constructor connects and subscribes immediately, so any connection
                    // failure is thrown here and reported by the catch below. The receiver is
                    // handed in so messages arriving right after connecting reach the printer.
                    var newCon = new RemoteConnection(con, host, name, pwd, OnReceive);
                    // The indexer either adds the key or overwrites the dead entry closed above.
                    cons[con] = newCon;
                    JLogger.Current.Debug("远程主机打印发起服务器连接！->" + con + ",clientId:" + newCon.ClientId);
                }

                // Reached only once the new entry is stored; the early returns inside the lock
                // report a reused connection or rejected input instead.
                return "远程主机打印连接创建成功->" + con;
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so the caller only sees the failure text
                // below.
                JLogger.Current.Error("RemotePrinter.PrintListen", e);
            }
            return "-->远程主机打印监听启动失败";
        }

        /// <summary>
        /// 远程接收打印请求
        /// </summary>
        protected void OnReceive(RemoteConnection sender, string datas)
        {
            try
            {
                // QueueName equals the dictionary key, so the line shows which connection
                // delivered the message.
                ShowMessage("[" + sender.QueueName + "]远程主机接收-->" + datas);
                // Any exception from the Printer is caught and logged here, so it does not
                // propagate back into the connection's receive callback.
                _printer.ClientInfo(datas, "", 0);
            }
            catch (Exception e)
            {
                JLogger.Current.Error("RemotePrinter.OnReceive", e);
            }
        }

        /// <summary>
        /// 显示连接
        /// </summary>
        public void ShowConnections()
        {
            if (cons == null || cons.Count == 0)
            {
                ShowMessage("未建立任何远程监听连接~~~");
                return;
            }

            lock (LockObj)
                foreach (var s in cons.Keys)
                {
                    var con = cons[s];
                    // The state shows as abnormal whenever IsStart is false, which includes a
                    // connection with no consumer.
                    ShowMessage(string.Format("订阅头:{0},状态:{1},连接次数:{2},主机:{3},ClientId:{4}", s, con.IsStart ? "正常" : "异常",
                        con.RestCount, con.Host, con.ClientId));
                }
        }

        /// <summary>
        /// 重连远程打印小票的主机
        /// </summary>
        public void RestConn()
        {
            try
            {
                if (cons == null || cons.Count == 0)
                {
                    ShowMessage("未建立任何远程监听连接~~~");
                    return;
                }

                // Takes LockObj, so PrintListen cannot replace entries while they are reconnected.
                lock (LockObj)
                    foreach (var s in cons.Keys)
                    {
                        var con = cons[s];
                        // Each connection closes its consumer and subscribes again under a new
                        // ClientId, so its RestCount rises by one per call.
                        con.RestConn();
                        ShowMessage(string.Format("订阅头:{0},状态:{1},连接次数:{2},主机:{3},ClientId:{4}", s, con.IsStart ? "正常" : "异常",
                            con.RestCount, con.Host, con.ClientId));
                    }
            }
            catch (Exception e)
            {
                JLogger.Current.Error("RemotePrinter.RestConn", e);
            }
        }
        #endregion

        #region 消息
        private void ShowMessage(string msg)
        {
            if (OnReceiveEvent != null)
            {
                OnReceiveEvent(msg);
            }
        }
        #endregion
    }

    /// <summary>
    /// 远程主机连接
    /// </summary>
    public class RemoteConnection
    {
        /// <summary>
        /// Callback type that receives each message's text together with the connection that
        /// delivered it.
        /// </summary>
        public delegate void ReceivDelegate(RemoteConnection sender, string datas);
        public string QueueName { get; set; }
        public string ClientId { get; set; }
        public string Host { get; set; }
        private string UserName { get; set; }
        private string PassWord { get; set; }
        public ReceivDelegate OnReceivAction;
        public IConsumer Conn { get; set; }

        /// <summary>
        /// 是否启动
        /// </summary>
        public bool IsStart
        {
            get
            {
                // A connection without a consumer counts as not started.
                if (Conn == null)
                    return false;
                return Conn.IsStart;
            }
        }

        /// <summary>
        /// 重连次数
        /// </summary>
        public int RestCount
        {
            // CreateConn increments this on every connection it makes, including the first: 1
            // after construction, 2 after one reconnect.
            get;
            set;
        }

        /// <summary>
        /// Being private, this constructor means an instance can only come from the public one,
        /// which connects immediately.
        /// </summary>
        private RemoteConnection()
        { }

        public RemoteConnection(string queueName, string hostUrl, string userName, string pwd, ReceivDelegate onReceive)
        {
            this.QueueName = queueName;
            this.Host = hostUrl;
            this.UserName = userName;
            this.PassWord = pwd;
            this.OnReceivAction = onReceive;
            CreateConn();
        }

        #region 创建connection
        private void CreateConn()
        {
            // A new ClientId is generated on every call, so each reconnect shows up under a
            // different client id.
            ClientId = "c" + StringUtil.GetGuidHashCode();
            Conn = new Consumer(Host, UserName, PassWord, ClientId, QueueName);
            // The subscription is made before the exception listener is attached on the next line.
            Conn.ListenTopic("", OnReceive);
            (Conn as Consumer).Connection.ExceptionListener += Connection_ExceptionListener;
            RestCount += 1;
        }

        private void Connection_ExceptionListener(Exception exception)
        {
            // Any exception reported by the connection triggers a full close and rebuild, and the
            // rebuild attaches this handler to the new connection.
            RestConn();

            JLogger.Current.Debug("[" + QueueName + "]远程主机打印监听连接因异常关闭后重新连接");
        }

        public void RestConn()
        {
            if (Conn != null)
            {
                // Closed before CreateConn overwrites Conn, because the old consumer reference is
                // lost after that.
                Conn.CloseConnection();
            }
            CreateConn();
        }

        /// <summary>
        /// 接收打印监听
        /// </summary>
        private bool OnReceive(QueueMessage queueMsg)
        {
            var datas = queueMsg.Msg;
            JLogger.Current.Debug("[" + QueueName + "]远程主机打印接收-->" + queueMsg.Msg);
            // With no callback, the message is only logged.
            if (OnReceivAction != null)
            {
                OnReceivAction(this, datas);
            }
            // Returns true whether or not a callback was attached.
            return true;
        }
        #endregion
    }
}
