using System.Windows.Forms;

namespace Client.QPY.Forms
{
    /// <summary>
    /// 本地调试: takes a message such as {"action":"print","datas":"..."} to print here.
    /// </summary>
    public class FrmTest : Form
    {
        private readonly TextBox txtJson;

        public FrmTest()
        {
            txtJson = new TextBox { Name = "txtJson", Multiline = true, AcceptsReturn = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
            Button btnOk = new Button { Name = "btnOk", Text = "确定", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button btnCancel = new Button { Name = "btnCancel", Text = "取消", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            buttons.Controls.Add(btnOk);
            // Cancel is added last, so it docks rightmost, with OK to its left.
            buttons.Controls.Add(btnCancel);
            // Fill must be added before the Bottom panel. The control added last docks first, so
            // the panel takes its strip and the box fills the rest.
            Controls.Add(txtJson);
            Controls.Add(buttons);
            // JsonDatas is set only on OK. Cancel or closing the window leaves it as it was (null
            // on a new form).
            btnOk.Click += (s, e) => JsonDatas = txtJson.Text;
            CancelButton = btnCancel;
            Text = "本地调试";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(480, 240);
            txtJson.Text = "{\"action\":\"print\",\"datas\":\"\"}";
        }

        /// <summary>
        /// The message entered, once OK is pressed.
        /// </summary>
        public string JsonDatas { get; set; }
    }
}
