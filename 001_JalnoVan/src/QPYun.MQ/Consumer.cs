using System;
using QPYun.MQ.IThirdPartyMQ;
using QPYun.MQ.IThirdPartyMQ.Model;
namespace QPYun.MQ.ActiveMQ
{
    // SKELETON: to be written (issue 5)
    public class Consumer : IConsumer
    {
        public Consumer(string host, string user, string pwd, string clientId, string queueName) { throw new System.NotImplementedException(); }
        public Apache.NMS.ActiveMQ.Connection Connection { get; private set; }
        public bool IsStart { get { throw new System.NotImplementedException(); } }
        public void ListenTopic(string topic, Func<QueueMessage, bool> onMessage) { throw new System.NotImplementedException(); }
        public void CloseConnection() { throw new System.NotImplementedException(); }
    }
}
