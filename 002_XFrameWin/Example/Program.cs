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
            // FrmMain reads the current App while it builds, so it is set first.
            App app = new App();
            App.SetCurrent(app);
            JLogger.Current.Info("示例程序启动");
            Application.Run(new FrmMain(app));
        }
    }
}
