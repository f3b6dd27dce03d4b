using System;
using System.Windows.Forms;
using XFrame.Util;
using XFrame.Win;
using XFrame.Win.Forms;

namespace XFrame.Example
{
    /// <summary>
    /// Starts XFrame's main window; its left bar holds the menus of Config/Menu.config.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            // FrmMain makes the App current as it builds.
            App app = new App();
            JLogger.Current.Info("示例程序启动");
            Application.Run(new FrmMain(app));
        }
    }
}
