/*
 * Shows two checkable date pickers side by side and turns each into a DateTime, so callers read
 * and write MinDate and MaxDate and never touch the pickers. Values read back are cut to the day,
 * and an unchecked picker reads as the unset date.
 */
using System;
using System.Windows.Forms;
using XFrame.Util;

namespace XFrame.Win.Controls
{
    /// <summary>
    /// Two dates, from and to; a date whose box is unchecked is unset and reads as
    /// Define.MIN_DATETIME.
    /// </summary>
    public class DatePeriod : UserControl
    {
        private readonly DateTimePicker m_min = new DateTimePicker();
        private readonly DateTimePicker m_max = new DateTimePicker();

        public DatePeriod()
        {
            Label label = new Label();
            label.Text = "至";
            label.AutoSize = true;
            label.Dock = DockStyle.Left;
            foreach (DateTimePicker picker in new[] { m_min, m_max })
            {
                picker.ShowCheckBox = true;
                picker.Checked = false;
                picker.Format = DateTimePickerFormat.Short;
                picker.Width = 110;
                picker.Dock = DockStyle.Left;
            }
            // Each child docks left, so the last one added sits leftmost: adding max, label, then
            // min shows min, label, max from left to right.
            Controls.Add(m_max);
            Controls.Add(label);
            Controls.Add(m_min);
            Height = m_min.Height;
            Width = 240;
        }

        public DateTime MinDate
        {
            get { return Get(m_min); }
            set { Set(m_min, value); }
        }

        public DateTime MaxDate
        {
            get { return Get(m_max); }
            set { Set(m_max, value); }
        }

        private static DateTime Get(DateTimePicker picker)
        {
            return picker.Checked ? picker.Value.Date : Define.MIN_DATETIME;
        }

        private static void Set(DateTimePicker picker, DateTime value)
        {
            // Define.MIN_DATETIME unchecks the picker and leaves its old Value alone; Get reads
            // Checked first, so that old Value never comes back.
            picker.Checked = _v.IsNotNull(value);
            if (picker.Checked)
            {
                picker.Value = value;
            }
        }
    }
}
