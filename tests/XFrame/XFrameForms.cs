using System;
using System.Threading;
using System.Windows.Forms;
using XFrame.Data;
using XFrame.Win.Arrange;
using XFrame.Win.Controls;
using XFrame.Win.Forms;

namespace Tests
{
    public class XRecord
    {
        public string Name { get; set; }
        public string Active { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }

    /// <summary>
    /// An item form as programs write them: OnRead and OnSubmit move an XRecord through _iop.
    /// </summary>
    public class XItemForm : BaseItemForm
    {
        public XRecord Record = new XRecord();
        public TextBox Box = new TextBox();
        public CheckBox Check = new CheckBox();
        public DatePeriod Period = new DatePeriod();

        public XItemForm()
        {
            Add(Box, new IOProperty("Name", ""));
            Add(Check, new IOProperty("Active", "") { CheckedValue = "1", UncheckedValue = "0" });
            Add(Period, new IOProperty("From,To", ""));
        }

        private void Add(Control control, IOProperty property)
        {
            pnlMainContainer.Controls.Add(control);
            _iop.SetIOProperty(control, property);
        }

        public IOProvider Iop { get { return _iop; } }
        public Panel Fields { get { return pnlMainContainer; } }
        public void Press(string item) { tsTools.Items[item].PerformClick(); }

        protected override bool OnRead()
        {
            _iop.SetValues(pnlMainContainer, Record);
            return true;
        }

        protected override bool OnSubmit()
        {
            _iop.GetValues(pnlMainContainer, Record);
            return true;
        }
    }

    /// <summary>
    /// Reports a step every 20 ms until stopped.
    /// </summary>
    public class XArrangeForm : BaseArrangeForm
    {
        private readonly StepArrange m_arrange = new StepArrange();

        protected override ArrangeBase CurrentArrange { get { return m_arrange; } }
        public ToolStripItem Item(string name) { return tsTools.Items[name]; }
        public string Messages { get { return pnlMainContainer.Controls[0].Text; } }

        private class StepArrange : ArrangeBase
        {
            protected override void Arrange()
            {
                for (int i = 1; State == ArrangeState.Start; i++)
                {
                    JMessages messages = new JMessages();
                    messages.Add("step " + i);
                    OnArranged(messages);
                    Thread.Sleep(20);
                }
            }
        }
    }
}
