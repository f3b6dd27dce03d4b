using System.Drawing;
using System.Windows.Forms;

namespace XFrame.Win
{
    /// <summary>
    /// The running application: its main window, colors, login form and tray icon. FrmMain reads
    /// the current one while it builds: FrmMain(app) makes app current first, the parameterless
    /// FrmMain needs SetCurrent before it.
    /// </summary>
    public class App
    {
        private static App m_current;

        /// <summary>
        /// The icon every BaseForm takes when set.
        /// </summary>
        public static Icon Icon { get; set; }

        public static T Current<T>() where T : App
        {
            return m_current as T;
        }

        public static void SetCurrent(App app)
        {
            m_current = app;
        }

        public App()
        {
            FromBackColor = SystemColors.Control;
        }

        public Form MainForm { get; set; }

        public Color FromBackColor { get; set; }

        public Form LoginForm { get; set; }

        public bool IsLogined { get; set; }

        public NotifyIcon NotifyIcon { get; set; }
    }
}
