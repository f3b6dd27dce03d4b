/*
 * Drives remote printing and payment notices from end to end. A test sends the web page's action
 * through a JalnoVanHost, then publishes on the broker with a hand-written STOMP exchange, as the
 * web server would. It then checks the host's log, the printed PDF, the notice window and the
 * played WAV. The print queue is named from a random rid and this machine's first MAC address,
 * while the payment topic uses the rid alone. The last two tests call RemotePrinter.PrintListen
 * directly and check its refusal messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Client.QPY.Cmd;
using Client.QPY.Forms;
using JalnoVan;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Remote printing and payment notices that the web page starts, through the ActiveMQ broker on
    /// 127.0.0.1:61613.
    /// </summary>
    public class RemoteMqTests
    {
        private const string Broker = "tcp://127.0.0.1:61613";
        /// <summary>
        /// This is computed once per class; the queue name and the MAC refusal test both depend on
        /// it.
        /// </summary>
        private static readonly string Mac = new MacHelper().GetFirstMacAddress();

        private static string Datas(int rid, string host, string macs)
        {
            // The rid travels base64-encoded in "r", for example 123456 becomes "MTIzNDU2"; host
            // and macs are inserted without escaping, so they must hold no quotes.
            string r = Convert.ToBase64String(Encoding.UTF8.GetBytes(rid.ToString()));
            return "{\"r\":\"" + r + "\",\"h\":\"" + host + "\",\"u\":\"\",\"p\":\"\",\"macs\":\"" + macs + "\"}";
        }

        /// <summary>
        /// Sends a message the way the web server does, over STOMP, and waits for the broker's receipt.
        /// </summary>
        private static void StompSend(string destination, string body)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", 61613))
            {
                client.ReceiveTimeout = 10000;
                NetworkStream stream = client.GetStream();
                // CONNECT and SEND go out in one write, each frame ended by a NUL byte; the
                // receipt header makes the broker answer RECEIPT once the SEND is handled.
                byte[] frames = Encoding.UTF8.GetBytes("CONNECT\naccept-version:1.2\nhost:localhost\n\n\0SEND\ndestination:"
                    + destination + "\nreceipt:sent\n\n" + body + "\0");
                stream.Write(frames, 0, frames.Length);
                string replies = "";
                byte[] buffer = new byte[1024];
                // Reading continues until RECEIPT appears anywhere in the replies, after
                // CONNECTED. A read of 0 means the broker closed the connection, and the 10-second
                // ReceiveTimeout makes a silent broker throw instead of hanging.
                while (!replies.Contains("RECEIPT"))
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    Assert.True(n > 0, "the broker closed the connection: " + replies);
                    replies += Encoding.UTF8.GetString(buffer, 0, n);
                }
            }
        }

        private static void Send(JalnoVanHost host, string action, string datas)
        {
            // The anonymous object serialises to {"action":...,"datas":...}, so the JSON in datas
            // is escaped as a string.
            host.Client.Send(JsonConvert.SerializeObject(new { action, datas }));
        }

        [Fact]
        public void RemotePrintJobReachesThePrinterThroughARenewedConnection()
        {
            // A random rid keeps queues and topics apart between runs.
            int rid = new Random().Next(100000, 999999);
            string queue = "print_" + rid + "_" + Mac;
            using (JalnoVanHost host = new JalnoVanHost())
            {
                try
                {
                    Send(host, "remoteprinter", Datas(rid, Broker, ""));
                    // The second identical request must find the existing connection and log that
                    // no reconnection is needed.
                    Send(host, "remoteprinter", Datas(rid, Broker, ""));
                    Assert.True(Ui.WaitFor(() => host.Log.Contains("远程主机打印已连接，不需要重连->" + queue)), host.Log);
                    Assert.Contains("远程主机打印连接创建成功->" + queue, host.Log);
                    host.Click("文件", "显示远程监听");
                    host.Click("帮助", "远程主机重连");
                    // A subscription listed as normal with 连接次数 1 and then 2 shows that the
                    // reconnect menu renewed it; the job sent next proves that the renewed
                    // subscription still delivers.
                    Assert.True(Ui.WaitFor(() => host.Log.Contains("订阅头:" + queue + ",状态:正常,连接次数:1")
                        && host.Log.Contains("订阅头:" + queue + ",状态:正常,连接次数:2")), host.Log);
                    string text = "remote job " + rid;
                    StompSend("/queue/" + queue, "远程小票\n" + text);
                    Assert.Contains(text, PrintTests.PdfText(text));
                }
                finally
                {
                    RemoteConnection connection;
                    // The connection kept in RemotePrinter.cons under the queue name is closed
                    // even when an assertion fails, so it does not outlive the test.
                    if (RemotePrinter.cons.TryGetValue(queue, out connection))
                    {
                        connection.Conn.CloseConnection();
                    }
                }
            }
        }

        [Fact]
        public void PaymentNoticeShowsAndSpeaksUntilClosed()
        {
            int rid = new Random().Next(100000, 999999);
            string played = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".wav");
            // This is set before the host starts; the test treats the file at this path as the
            // sound that was played.
            Environment.SetEnvironmentVariable("JALNOVAN_WAVE_OUT", played);
            using (StandInServer server = new StandInServer())
            using (JalnoVanHost host = new JalnoVanHost())
            {
                Send(host, "payment_notification", Datas(rid, Broker, ""));
                Assert.True(Ui.WaitFor(() => host.Log.Contains("收款通知连接创建成功->pay_" + rid)), host.Log);
                StompSend("/topic/pay_" + rid, "收款100元&_&收款一百元&_&" + server.Url);
                FrmNotifyForm notice = null;
                // Open forms are searched through Ui.Invoke, and polling continues until a visible
                // FrmNotifyForm appears.
                Assert.True(Ui.WaitFor(() => (notice = Ui.Invoke(() => Application.OpenForms.OfType<FrmNotifyForm>().FirstOrDefault(f => f.Visible))) != null, 20000));
                Assert.Equal("收款100元", Ui.Invoke(() => notice.ShowMessage));
                // A canonical WAV header is 44 bytes, so anything longer holds audio.
                Assert.True(new FileInfo(played).Length > 44);
                // The file is deleted so that the check below can tell whether anything was played
                // after the close.
                File.Delete(played);
                Ui.Invoke(() => notice.CloseWin());

                Send(host, "close_payment_notification", "1");
                // The host must still answer "success" to a further action before the next payment
                // is published.
                Assert.Equal("success", host.Send("{\"action\":\"other\",\"datas\":\"1\"}"));
                StompSend("/topic/pay_" + rid, "收款200元&_&收款二百元&_&" + server.Url);
                Thread.Sleep(2000);
                // After two seconds, neither the old notice may be visible nor a new WAV written.
                Assert.False(Ui.Invoke(() => notice.Visible) || File.Exists(played));
            }
        }

        [Fact]
        public void RemotePrinterRefusesAnEmptyHost()
        {
            Assert.Equal("服务器地址不存在", new RemotePrinter().PrintListen(Datas(7, "", "")));
        }

        [Fact]
        public void RemotePrinterRefusesAMachineNotInTheMacList()
        {
            // Whichever of the two fixed values differs from this machine's MAC is used, so the
            // list never contains it.
            string macs = Mac == "001122334455" ? "0A0B0C0D0E0F" : "001122334455";
            Assert.Equal("此MAC地址不是打印主机->" + Mac, new RemotePrinter().PrintListen(Datas(7, Broker, macs)));
        }
    }
}
