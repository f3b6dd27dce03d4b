/*
 * Gives forms one pair of calls for moving values in and out of controls. Check states become
 * "Y"/"N", and SetValue reads those back, so values round-trip.
 */
using System.Windows.Forms;
using XFrame.Util;
using XFrame.Win.Controls;
using XFrame.Win.IO4UI;

namespace XFrame.Win.Util
{
    /// <summary>
    /// The value of a control: a DatePeriod through IO4DatePeriod, a CheckBox or RadioButton as
    /// "Y"/"N", any other control by its Text.
    /// </summary>
    public static class IOUtil
    {
        public static object GetValue(Control control)
        {
            if (control is DatePeriod)
            {
                return IO4DatePeriod.Instance.GetValue((DatePeriod)control);
            }
            if (control is CheckBox)
            {
                return ((CheckBox)control).Checked ? "Y" : "N";
            }
            if (control is RadioButton)
            {
                return ((RadioButton)control).Checked ? "Y" : "N";
            }
            return control.Text;
        }

        public static void SetValue(Control control, object value)
        {
            string text = _c.IfNull(value);
            // "Y" in either case or "1" checks the box; anything else, including the "" that null
            // becomes, unchecks it, so GetValue's "N" reads back as unchecked.
            bool check = text.ToUpper() == "Y" || text == "1";
            if (control is DatePeriod)
            {
                // The DatePeriod gets the raw value, not its text, and IO4DatePeriod converts it.
                IO4DatePeriod.Instance.SetValue((DatePeriod)control, value);
            }
            else if (control is CheckBox)
            {
                ((CheckBox)control).Checked = check;
            }
            else if (control is RadioButton)
            {
                ((RadioButton)control).Checked = check;
            }
            else
            {
                control.Text = text;
            }
        }
    }
}
