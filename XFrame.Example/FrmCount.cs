using System.Threading;
using XFrame.Data;
using XFrame.Win.Arrange;
using XFrame.Win.Forms;

namespace XFrame.Example
{
    /// <summary>
    /// Counts to 20, a step each half second, until 停止 is pressed.
    /// </summary>
    public class FrmCount : BaseArrangeForm
    {
        private readonly CountArrange m_arrange = new CountArrange();

        protected override ArrangeBase CurrentArrange
        {
            get { return m_arrange; }
        }

        private class CountArrange : ArrangeBase
        {
            protected override void Arrange()
            {
                // State is checked before each step, so a stop takes effect after the current 500
                // ms sleep. A full run takes about 10 s.
                for (int i = 1; i <= 20 && State == ArrangeState.Start; i++)
                {
                    JMessages messages = new JMessages();
                    messages.Add("第 " + i + " 步");
                    OnArranged(messages);
                    Thread.Sleep(500);
                }
            }
        }
    }
}
