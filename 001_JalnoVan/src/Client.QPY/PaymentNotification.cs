using System;
namespace Client.QPY
{
    // SKELETON: to be written (issue 5)
    public class PaymentNotification
    {
        public event Action<string> OnReceiveEvent;
        public string Listen(string datas) { throw new System.NotImplementedException(); }
        public void StopListen() { throw new System.NotImplementedException(); }
    }
}
