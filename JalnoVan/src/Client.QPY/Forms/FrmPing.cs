using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using JalnoVan.Properties;
using XFrame.Data;
using XFrame.Win.Arrange;

namespace Client.QPY.Forms
{
    /// <summary>
    /// 网络监测: pings the host of the web server address in the settings once a second until 停止.
    /// </summary>
    public class FrmPing : XFrame.Win.Forms.BaseArrangeForm
    {
        private readonly PingArrange m_arrange = new PingArrange();

        public FrmPing()
        {
            this.Text = "网络监测";
            Label lblServer = new Label();
            lblServer.Dock = DockStyle.Fill;
            lblServer.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            lblServer.Text = "服务器地址: " + Settings.Default.WebServer;
            this.pnlExpressiones.Controls.Add(lblServer);
        }

        protected override ArrangeBase CurrentArrange
        {
            get { return m_arrange; }
        }

        private class PingArrange : ArrangeBase
        {
            protected override void Arrange()
            {
                // The host is read once per run, so a server address saved while the check runs
                // takes effect only on the next start. A value that is not an absolute URI throws
                // here, outside the per-ping catch, and ends the run before any ping.
                string host = new Uri(Settings.Default.WebServer).Host;
                using (Ping ping = new Ping())
                {
                    while (State != ArrangeState.Stop)
                    {
                        JMessages messages = new JMessages();
                        try
                        {
                            // A timeout of 1000 ms gives a reply with a non-success status rather
                            // than an exception. Errors such as an unknown host throw, and their
                            // base exception carries the real cause.
                            PingReply reply = ping.Send(host, 1000);
                            messages.Add(reply.Status == IPStatus.Success
                                ? string.Format("来自 {0} 的回复: 时间={1}ms", reply.Address, reply.RoundtripTime)
                                : string.Format("Ping {0} 失败: {1}", host, reply.Status));
                        }
                        catch (Exception ex)
                        {
                            messages.Add(string.Format("Ping {0} 失败: {1}", host, ex.GetBaseException().Message));
                        }
                        OnArranged(messages);
                        // This waits in 100 ms steps, so a stop is noticed within about a tenth of
                        // a second instead of after a full second.
                        for (int i = 0; i < 10 && State != ArrangeState.Stop; i++)
                        {
                            Thread.Sleep(100);
                        }
                    }
                }
            }
        }
    }
}
