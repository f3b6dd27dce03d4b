using System;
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
            Connection = new Apache.NMS.ActiveMQ.Connection(new Uri(host), user, pwd, clientId);
            Connection.Start();
        }

        public Apache.NMS.ActiveMQ.Connection Connection { get; private set; }

        public bool IsStart
        {
            get { return Connection.IsStarted; }
        }

        public void ListenTopic(string topic, Func<QueueMessage, bool> onMessage)
        {
            string destination = string.IsNullOrEmpty(topic) ? "/queue/" + _queueName : "/topic/" + topic;
            Connection.Subscribe(destination, body => onMessage(new QueueMessage { Msg = body }));
        }

        public void CloseConnection()
        {
            Connection.Close();
        }
    }
}
