using System;
using System.Threading;
using XFrame.Data;

namespace XFrame.Win.Arrange
{
    public enum ArrangeState
    {
        None,
        Start,
        Stop
    }

    public class ArrangeEventArgs : EventArgs
    {
        public ArrangeEventArgs(JMessages messages)
        {
            Messages = messages;
        }

        public JMessages Messages { get; private set; }
    }

    public delegate void ArrangeEventHandle(object sender, ArrangeEventArgs e);

    public delegate void ArrangeUIInvoke(ArrangeBase arrange, JMessages messages);

    /// <summary>
    /// A job that runs off the UI thread. The subclass's Arrange reports through OnArranged and
    /// ends when State turns to Stop; the last report comes with State back at None, so the job
    /// can be started again.
    /// </summary>
    public abstract class ArrangeBase
    {
        public ArrangeState State { get; set; }

        public ArrangeEventHandle Arranged;

        public void Start()
        {
            State = ArrangeState.Start;
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Run()
        {
            JMessages last = new JMessages();
            try
            {
                Arrange();
                last.Add(State == ArrangeState.Stop ? "已停止" : "已完成");
            }
            catch (Exception ex)
            {
                last.Add(ex.Message);
            }
            State = ArrangeState.None;
            OnArranged(last);
        }

        /// <summary>
        /// The work; it checks State for Stop between steps.
        /// </summary>
        protected abstract void Arrange();

        protected void OnArranged(JMessages messages)
        {
            ArrangeEventHandle handler = Arranged;
            if (handler != null)
            {
                handler(this, new ArrangeEventArgs(messages));
            }
        }
    }
}
