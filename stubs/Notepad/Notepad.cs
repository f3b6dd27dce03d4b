// Stand-in for Windows' notepad.exe, which XFrame's FrmMain runs on a chosen config or log file:
// a window that shows the text of the file named by its command line.
using System;
using System.IO;
using System.Windows.Forms;

namespace Notepad
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // Like notepad, the whole command line is the file name, spaces and all.
            string file = string.Join(" ", args).Trim('"');
            TextBox box = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
            box.Text = File.Exists(file) ? File.ReadAllText(file) : "找不到文件 " + file;
            Form form = new Form { Text = Path.GetFileName(file) + " - 记事本", Width = 640, Height = 480 };
            form.Controls.Add(box);
            form.Shown += delegate { box.Select(0, 0); };
            Application.Run(form);
        }
    }
}
