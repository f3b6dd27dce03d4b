/*
 * Drives the main window's WebSocket service the way the web page does, through JalnoVanHost, and
 * checks its replies, the login state it keeps from a heartbeat, how it handles unknown and
 * malformed messages, its closing rule and its second port. Each test makes its own host and
 * disposes it at the end, so the next test can listen again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Client.QPY.Cmd;
using Xunit;

namespace Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Base64 of the UTF-8 bytes. The heartbeat's rid and cid carry their numbers this way, so
        /// Encode("12") ends up as rentId 12.
        /// </summary>
        private static string Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Reads a private instance field by name. With a wrong name, GetField returns null and the
        /// GetValue call throws.
        /// </summary>
        private static object Field(JalnoVan.FrmMain form, string name)
        {
            return typeof(JalnoVan.FrmMain).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void AnswersTheWebPage()
        {
            using (JalnoVanHost host = new JalnoVanHost())
            {
                Assert.Equal(new MacHelper().GetFirstMacAddress(), host.Send("{\"action\":\"mac\",\"datas\":\"1\"}"));
                // A heartbeat gets no reply, so a null from the one-second wait is the pass. The
                // field checks below show the heartbeat was handled.
                Assert.Null(host.Send("{\"action\":\"heartbeat\",\"datas\":\"1\",\"xid\":\"5\",\"rid\":\"" + Encode("12")
                    + "\",\"cid\":\"" + Encode("34") + "\",\"uid\":\"7\",\"tt\":\"tok\"}", 1000));
                Assert.Equal(12, Field(host.Form, "rentId"));
                Assert.Equal(34, Field(host.Form, "chainId"));
                Assert.Equal("tok", Field(host.Form, "token"));
                // Any other action that has datas is answered "success". Without datas there is no
                // answer at all, as the next null shows.
                Assert.Equal("success", host.Send("{\"action\":\"nosuch\",\"datas\":\"1\"}"));
                Assert.Null(host.Send("{\"action\":\"nosuch\"}", 1000));
                host.Client.Send("{bad");
                Assert.True(Ui.WaitFor(() => host.Log.Contains("{bad") && host.Log.Contains("Unexpected end while parsing")), host.Log);
                // Only this machine reaches the service, not other hosts through its LAN address.
                Assert.ThrowsAny<SocketException>(() => new TcpClient(MacHelper.GetFirstIPAddress(), host.Port).Close());
            }
        }

        [Fact]
        public void ClosingMinimisesOnlyWhenTheUserCloses()
        {
            Ui.Invoke(() =>
            {
                using (JalnoVan.FrmMain form = new JalnoVan.FrmMain())
                {
                    // Form.OnFormClosing is virtual, so invoking it through the base type runs
                    // FrmMain's override once for each close reason.
                    MethodInfo closing = typeof(Form).GetMethod("OnFormClosing", BindingFlags.NonPublic | BindingFlags.Instance);
                    FormClosingEventArgs user = new FormClosingEventArgs(CloseReason.UserClosing, false);
                    FormClosingEventArgs restart = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
                    closing.Invoke(form, new object[] { user });
                    closing.Invoke(form, new object[] { restart });
                    Assert.True(user.Cancel);
                    Assert.False(restart.Cancel);
                }
            });
        }

        [Fact]
        public void FallsBackTo26660WhenTaken()
        {
            // Holding 16660 on every interface forces the window onto 26660. The finally block
            // frees the port even when an assertion fails.
            TcpListener taken = new TcpListener(IPAddress.Any, 16660);
            taken.Start();
            try
            {
                using (JalnoVanHost host = new JalnoVanHost())
                {
                    Assert.Equal(26660, host.Port);
                    Assert.Equal("success", host.Send("{\"action\":\"x\",\"datas\":\"1\"}"));
                }
            }
            finally
            {
                taken.Stop();
            }
        }
    }
}
