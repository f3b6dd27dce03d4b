using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Client.QPY.Forms;
using JalnoVan.Properties;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The 工具 menu's forms: 设置 stores its fields in the settings, 网络监测 pings the web server's host.
    /// </summary>
    public class ToolsTests
    {
        private static Control Find(Form form, string name)
        {
            return form.Controls.Find(name, true)[0];
        }

        private static void Click(Form form, string item)
        {
            Ui.Invoke(() => ((ToolStrip)Find(form, "tsTools")).Items[item].PerformClick());
        }

        /// <summary>
        /// Shows the form on the UI thread, runs the test, then closes it and puts the settings back
        /// (saved too, as 保存 may have saved them).
        /// </summary>
        private static void WithForm(Func<Form> create, Action<Form> test)
        {
            string printer = Settings.Default.PrinterName, server = Settings.Default.WebServer;
            Form form = Ui.Invoke(() => { Form f = create(); f.Show(); return f; });
            try
            {
                test(form);
            }
            finally
            {
                Ui.Invoke(() => form.Close());
                Settings.Default.PrinterName = printer;
                Settings.Default.WebServer = server;
                Settings.Default.Save();
            }
        }

        [Fact]
        public void SaveStoresTheFieldsInTheSettingsFile()
        {
            WithForm(() => new FrmSettings(), form =>
            {
                Assert.Equal(Settings.Default.WebServer, Ui.Invoke(() => Find(form, "WebServer").Text));
                Ui.Invoke(() =>
                {
                    Find(form, "PrinterName").Text = "PDF2";
                    Find(form, "WebServer").Text = "http://localhost:18081";
                });
                Click(form, "tsbSave");
                Settings.Default.Reload();
                Assert.Equal("PDF2", Settings.Default.PrinterName);
                Assert.Equal("http://localhost:18081", Settings.Default.WebServer);
            });
        }

        [Fact]
        public void BarCodeToolStartsOnceAndASecondStartIsRefused()
        {
            JalnoVan.FrmMain main = Ui.Invoke(() => new JalnoVan.FrmMain());
            try
            {
                JalnoVanHost.Click(main, "工具", "条码打印工具");
                Assert.True(Ui.WaitFor(() => Process.GetProcessesByName("BarCode").Length == 1));
                Assert.Equal("亲,打印工具已在运行,不能再次开启！", Ui.CloseMessageBox(() => JalnoVanHost.Click(main, "工具", "条码打印工具")));
                Assert.Single(Process.GetProcessesByName("BarCode"));
            }
            finally
            {
                // BarCode waits for its window, BarCodeWindow.exe under mono; ending the window ends both.
                Process.Start("pkill", "-f BarCodeWindow.exe").WaitForExit();
                Ui.WaitFor(() => Process.GetProcessesByName("BarCode").Length == 0);
                Ui.Invoke(() => main.Dispose());
            }
        }

        // A host name whose first label starts with '-' is no host name to glibc, which then asks no
        // DNS server (checked with strace), /etc/hosts lacks it, and .invalid never resolves (RFC 6761).
        [Theory]
        [InlineData("http://127.0.0.1:18080", "来自 127.0.0.1 的回复")]
        [InlineData("http://-no-such-host.invalid:18080", "Ping -no-such-host.invalid 失败")]
        public void PingShowsALinePerReplyOrFailureUntilStopped(string server, string line)
        {
            WithForm(() => { Settings.Default.WebServer = server; return new FrmPing(); }, form =>
            {
                Func<string> text = () => Ui.Invoke(() => Find(form, "rtbMessage").Text);
                Click(form, "tsbStart");
                Assert.True(Ui.WaitFor(() => text().Split('\n').Count(l => l.Contains(line)) >= 2), text());
                Click(form, "tsbCancel");
                Assert.True(Ui.WaitFor(() => text().Contains("已停止")), text());
            });
        }
    }
}
