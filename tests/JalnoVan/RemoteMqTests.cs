using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Client.QPY;
using Client.QPY.Cmd;
using JalnoVan;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Remote printing and payment notices through the ActiveMQ broker on 127.0.0.1:61613.
    /// </summary>
    public class RemoteMqTests
    {
        private const string Broker = "tcp://127.0.0.1:61613";
        private static readonly string Mac = new MacHelper().GetFirstMacAddress();

        private static string Datas(int rid, string host, string macs)
        {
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
                byte[] frames = Encoding.UTF8.GetBytes("CONNECT\naccept-version:1.2\nhost:localhost\n\n\0SEND\ndestination:"
                    + destination + "\nreceipt:sent\n\n" + body + "\0");
                stream.Write(frames, 0, frames.Length);
                string replies = "";
                byte[] buffer = new byte[1024];
                while (!replies.Contains("RECEIPT"))
                {
                    int n = stream.Read(buffer, 0, buffer.Length);
                    Assert.True(n > 0, "the broker closed the connection: " + replies);
                    replies += Encoding.UTF8.GetString(buffer, 0, n);
                }
            }
        }

        /// <summary>
        /// Waits for a PDF from the CUPS PDF printer, written since the given time, holding the text.
        /// </summary>
        private static bool Printed(DateTime since, string text)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
            return Ui.WaitFor(() => Directory.Exists(folder) && Directory.GetFiles(folder, "*.pdf")
                .Where(f => File.GetLastWriteTime(f) >= since).Any(f =>
                {
                    ProcessStartInfo info = new ProcessStartInfo("pdftotext", "\"" + f + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
                    using (Process pdftotext = Process.Start(info))
                    {
                        return pdftotext.StandardOutput.ReadToEnd().Contains(text);
                    }
                }), 30000);
        }

        [Fact]
        public void RemotePrintJobFromTheBrokerReachesThePrinter()
        {
            int rid = new Random().Next(100000, 999999);
            string queue = "print_" + rid + "_" + Mac;
            DateTime start = DateTime.Now.AddSeconds(-1);
            RemotePrinter printer = new RemotePrinter();
            try
            {
                Assert.Equal("远程主机打印连接创建成功->" + queue, printer.PrintListen(Datas(rid, Broker, "")));
                Assert.Equal("远程主机打印已连接，不需要重连->" + queue, printer.PrintListen(Datas(rid, Broker, "")));
                string text = "remote job " + rid;
                StompSend("/queue/" + queue, "远程小票\n" + text);
                Assert.True(Printed(start, text));
            }
            finally
            {
                RemotePrinter.cons[queue].Conn.CloseConnection();
            }
        }

        [Fact]
        public void PaymentMessageReachesOnReceiveEvent()
        {
            int rid = new Random().Next(100000, 999999);
            BlockingCollection<string> notices = new BlockingCollection<string>();
            PaymentNotification notification = new PaymentNotification();
            notification.OnReceiveEvent += notices.Add;
            try
            {
                Assert.Equal("收款通知连接创建成功->pay_" + rid, notification.Listen(Datas(rid, Broker, "")));
                StompSend("/topic/pay_" + rid, "收款100元&_&收款一百元&_&http://127.0.0.1:1");
                string notice;
                Assert.True(notices.TryTake(out notice, 10000));
                Assert.Equal("收款100元&_&收款一百元&_&http://127.0.0.1:1", notice);
            }
            finally
            {
                notification.StopListen();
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
            string macs = Mac == "001122334455" ? "0A0B0C0D0E0F" : "001122334455";
            Assert.Equal("此MAC地址不是打印主机->" + Mac, new RemotePrinter().PrintListen(Datas(7, Broker, macs)));
        }
    }
}
