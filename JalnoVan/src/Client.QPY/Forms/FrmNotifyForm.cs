using System.Drawing;
using System.Windows.Forms;
using JalnoVan;

namespace Client.QPY.Forms
{
    /// <summary>
    /// 收款通知: a small borderless window at the screen's lower right, kept for the next notice.
    /// </summary>
    public class FrmNotifyForm : Form
    {
        private readonly Label lblMessage;

        public FrmNotifyForm()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Size = new Size(300, 150);
            BackColor = Color.White;
            lblMessage = new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter,
                Font = new Font(Font.FontFamily, 14, FontStyle.Bold)
            };
            Color blue = Color.FromArgb(0, 102, 204);
            GradientPanel title = new GradientPanel(blue, Color.FromArgb(102, 178, 255))
            {
                // The title label takes the panel's colour as its background: the gradient's start.
                BackColor = blue,
                Dock = DockStyle.Top,
                Height = 30,
                Title = "收款通知"
            };
            title.CloseButtonClicked += (sender, e) => CloseWin();
            // The title is added last so that it docks first, above the message.
            Controls.Add(lblMessage);
            Controls.Add(title);
        }

        /// <summary>
        /// The notice's text.
        /// </summary>
        public string ShowMessage
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        public void ShowWin()
        {
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(area.Right - Width, area.Bottom - Height);
            Show();
        }

        /// <summary>
        /// Hides the window; FrmMain shows the same one again for the next notice.
        /// </summary>
        public void CloseWin()
        {
            Hide();
        }
    }
}
