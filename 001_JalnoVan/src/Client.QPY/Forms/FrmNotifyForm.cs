using System.Windows.Forms;
namespace Client.QPY.Forms
{
    // SKELETON: to be written (issue 5)
    public class FrmNotifyForm : Form
    {
        public string ShowMessage { get; set; }
        public void ShowWin() { throw new System.NotImplementedException(); }
        public void CloseWin() { throw new System.NotImplementedException(); }
    }
}
