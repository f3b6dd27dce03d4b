using System;
using System.Windows.Forms;
using XFrame.Json;
using XFrame.Util;
using XFrame.Win.Controls;
using XFrame.Win.Forms;

namespace XFrame.Example
{
    /// <summary>
    /// The record that FrmRecord edits.
    /// </summary>
    public class Record
    {
        public string Name { get; set; }
        public string Active { get; set; }
        public DateTime From { get; set; }
        public DateTime To { get; set; }
    }

    /// <summary>
    /// Edits one Record through _iop: a TextBox, a CheckBox ("1"/"0") and a DatePeriod ("From,To").
    /// </summary>
    public class FrmRecord : BaseItemForm
    {
        /// <summary>
        /// This is static, so edits outlive the form and show up in the next FrmRecord opened in
        /// the process.
        /// </summary>
        private static readonly Record _record = new Record { Name = "示例", Active = "1", From = DateTime.Today.AddDays(-7), To = DateTime.Today };
        private readonly Label lblSaved = new Label();

        public FrmRecord()
        {
            Add("名称", new TextBox(), new IOProperty("Name", "名称"));
            // Active holds "1" or "0".
            Add("启用", new CheckBox(), new IOProperty("Active", "启用") { CheckedValue = "1", UncheckedValue = "0" });
            // The two comma-separated names bind one control to two properties, From and To.
            Add("期间", new DatePeriod(), new IOProperty("From,To", "期间"));
            Add("", lblSaved, new IOProperty());
            lblSaved.AutoSize = true;
        }

        private void Add(string title, Control control, IOProperty property)
        {
            // Each Add puts two controls, a label and a field, so Count / 2 is the row index. For
            // example, the third field (Count 4) goes at 16 + 2 * 32 = 80.
            int top = 16 + pnlMainContainer.Controls.Count / 2 * 32;
            pnlMainContainer.Controls.Add(new Label { Text = title, Left = 16, Top = top + 4, Width = 60 });
            control.Left = 80;
            control.Top = top;
            pnlMainContainer.Controls.Add(control);
            _iop.SetIOProperty(control, property);
        }

        protected override bool OnRead()
        {
            _iop.SetValues(pnlMainContainer, _record);
            return true;
        }

        protected override bool OnSubmit()
        {
            _iop.GetValues(pnlMainContainer, _record);
            lblSaved.Text = "已保存：" + JsonUtil.ObjectToJson(_record);
            JLogger.Current.Info(lblSaved.Text);
            return true;
        }
    }
}
