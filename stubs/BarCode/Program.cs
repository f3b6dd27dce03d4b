// Stand-in for the window of BarCode.exe, the maker's separate barcode printing tool that JalnoVan's 条码打印工具 menu
// starts (FrmHelper.OpenPrinterProcess) through launcher.c. It only opens a window listing the arguments it got.
using System;
using System.Windows.Forms;

namespace BarCode
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Form form = new Form();
            form.Text = "条码打印工具";
            form.StartPosition = FormStartPosition.CenterScreen;
            Label lblArgs = new Label();
            lblArgs.Dock = DockStyle.Fill;
            lblArgs.Text = "参数个数: " + args.Length;
            foreach (string arg in args)
            {
                lblArgs.Text += "\r\n[" + arg + "]";
            }
            form.Controls.Add(lblArgs);
            Application.Run(form);
        }
    }
}
