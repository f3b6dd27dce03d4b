using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using JalnoVan.Properties;
using XFrame.Win.Controls;

namespace Client.QPY.Forms
{
    /// <summary>
    /// 设置: the receipt printer and the web server address, bound to the settings by name.
    /// </summary>
    public class FrmSettings : XFrame.Win.Forms.BaseItemForm
    {
        private readonly ComboBox cbbPrinter = new ComboBox();
        private readonly TextBox txtWebServer = new TextBox();
        private readonly Label lblStatus = new Label();

        public FrmSettings()
        {
            this.Text = "设置";
            this.ClientSize = new Size(460, 150);
            this.StartPosition = FormStartPosition.CenterScreen;
            // The name must equal the settings property, because _iop binds the field to it by
            // that name.
            AddField("打印机(空为默认)", cbbPrinter, "PrinterName", 20);
            AddField("服务器地址", txtWebServer, "WebServer", 55);
            lblStatus.SetBounds(130, 90, 300, 20);
            this.pnlMainContainer.Controls.Add(lblStatus);
        }

        private void AddField(string title, Control control, string name, int top)
        {
            Label label = new Label();
            label.Text = title;
            // The label sits 3 px lower so its text lines up with the text of the field.
            label.SetBounds(10, top + 3, 120, 20);
            control.Name = name;
            control.SetBounds(130, top, 300, 20);
            this._iop.SetIOProperty(control, new IOProperty(name, title));
            this.pnlMainContainer.Controls.Add(label);
            this.pnlMainContainer.Controls.Add(control);
        }

        protected override bool OnRead()
        {
            // Clearing comes first because OnRead may run again, and each run would otherwise add
            // every printer once more. The list is filled before SetValues, so a saved name can
            // match an item.
            cbbPrinter.Items.Clear();
            foreach (string printer in PrinterSettings.InstalledPrinters)
            {
                cbbPrinter.Items.Add(printer);
            }
            this._iop.SetValues(this.pnlMainContainer, Settings.Default);
            return true;
        }

        /// <summary>
        /// Stores the fields in the settings and saves them to the user's settings file.
        /// </summary>
        protected override bool OnSubmit()
        {
            this._iop.GetValues(this.pnlMainContainer, Settings.Default);
            // FrmPing reads WebServer only when a run starts, so a running check keeps the old
            // address.
            Settings.Default.Save();
            lblStatus.Text = "已保存 " + DateTime.Now.ToString("HH:mm:ss");
            return true;
        }
    }
}
