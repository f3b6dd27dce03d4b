using System;
using QPYun.MQ.IThirdPartyMQ.Model;

namespace QPYun.MQ.IThirdPartyMQ
{
    /// <summary>
    /// A listener on one broker connection.
    /// </summary>
    public interface IConsumer
    {
        /// <summary>
        /// False once the connection is closed or lost.
        /// </summary>
        bool IsStart { get; }

        /// <summary>
        /// Hands each message to onMessage: from the topic, or from the consumer's queue when the
        /// topic is empty.
        /// </summary>
        void ListenTopic(string topic, Func<QueueMessage, bool> onMessage);

        void CloseConnection();
    }
}

namespace QPYun.MQ.IThirdPartyMQ.Model
{
    public class QueueMessage
    {
        public string Msg { get; set; }
    }
}
