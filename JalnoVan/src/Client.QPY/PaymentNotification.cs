using System;
using Client.QPY.Cmd;
using Newtonsoft.Json.Linq;
using QPYun.MQ.ActiveMQ;
using QPYun.MQ.IThirdPartyMQ;
using QPYun.MQ.IThirdPartyMQ.Model;
using XFrame.Util;

namespace Client.QPY
{
    /// <summary>
    /// 收款通知: listens on the store's topic pay_{rid} of the broker.
    /// </summary>
    public class PaymentNotification
    {
        private IConsumer _consumer;

        /// <summary>
        /// Each notice as "text&amp;_&amp;speech text&amp;_&amp;speech server".
        /// </summary>
        public event Action<string> OnReceiveEvent;

        /// <summary>
        /// Connects with the keys r (encoded store id), h (tcp://host:port), u and p.
        /// </summary>
        /// <returns>A line for the log.</returns>
        public string Listen(string datas)
        {
            try
            {
                var json = JObject.Parse(datas);
                string topic = "pay_" + Coder.Decrypt(json.Value<string>("r")).ToInt();
                var host = json.Value<string>("h").IfNull();
                if (string.IsNullOrEmpty(host))
                {
                    return "服务器地址不存在";
                }
                _consumer = new Consumer(host, json.Value<string>("u").IfNull(), json.Value<string>("p").IfNull(),
                    "c" + StringUtil.GetGuidHashCode(), topic);
                _consumer.ListenTopic(topic, OnReceive);
                JLogger.Current.Debug("收款通知发起服务器连接！->" + topic);
                return "收款通知连接创建成功->" + topic;
            }
            catch (Exception e)
            {
                JLogger.Current.Error("PaymentNotification.Listen", e);
            }
            return "-->收款通知监听启动失败";
        }

        public void StopListen()
        {
            if (_consumer != null)
            {
                _consumer.CloseConnection();
            }
        }

        private bool OnReceive(QueueMessage queueMsg)
        {
            JLogger.Current.Debug("收款通知接收-->" + queueMsg.Msg);
            try
            {
                if (OnReceiveEvent != null)
                {
                    OnReceiveEvent(queueMsg.Msg);
                }
            }
            catch (Exception e)
            {
                // The notice was taken; a failure to show or speak it is logged, not redelivered.
                JLogger.Current.Error("PaymentNotification.OnReceive", e);
            }
            return true;
        }
    }
}
