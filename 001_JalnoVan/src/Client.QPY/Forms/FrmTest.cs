using System.Windows.Forms;
namespace Client.QPY.Forms
{
    // SKELETON: to be written (issue 4)
    public class FrmTest : Form
    {
        public string JsonDatas { get; set; }
    }
}
