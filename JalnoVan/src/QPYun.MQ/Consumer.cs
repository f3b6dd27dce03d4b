using System;
using Apache.NMS;
using QPYun.MQ.IThirdPartyMQ;
using QPYun.MQ.IThirdPartyMQ.Model;

namespace QPYun.MQ.ActiveMQ
{
    /// <summary>
    /// A listener on an ActiveMQ broker, connected as soon as it is made.
    /// </summary>
    public class Consumer : IConsumer
    {
        private readonly string _queueName;

        /// <param name="host">The broker, as tcp://host:port.</param>
        /// <param name="queueName">The queue ListenTopic listens on when given no topic.</param>
        public Consumer(string host, string user, string pwd, string clientId, string queueName)
        {
            _queueName = queueName;
            Connection = new Apache.NMS.ActiveMQ.ConnectionFactory(host).CreateConnection(user, pwd);
            Connection.ClientId = clientId;
            Connection.Start();
        }

        public IConnection Connection { get; private set; }

        public bool IsStart
        {
            get { return Connection.IsStarted; }
        }

        public void ListenTopic(string topic, Func<QueueMessage, bool> onMessage)
        {
            ISession session = Connection.CreateSession();
            IDestination destination = string.IsNullOrEmpty(topic) ? (IDestination)session.GetQueue(_queueName) : session.GetTopic(topic);
            session.CreateConsumer(destination).Listener += message => onMessage(new QueueMessage { Msg = ((ITextMessage)message).Text });
        }

        public void CloseConnection()
        {
            Connection.Close();
        }
    }
}
