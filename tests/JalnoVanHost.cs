using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WebSocketSharp;

namespace Tests
{
    /// <summary>
    /// The program's main window, shown on the UI thread so that its Load starts the WebSocket
    /// service, and a WebSocket client of the web page's kind connected to it.
    /// </summary>
    public sealed class JalnoVanHost : IDisposable
    {
        public readonly JalnoVan.FrmMain Form;
        public readonly WebSocket Client;
        public readonly BlockingCollection<string> Replies = new BlockingCollection<string>();
        /// <summary>
        /// The port the window listens on: 16660, or 26660 when that is taken. Under Mono an earlier
        /// window's connection that its server closed first keeps 16660 taken for a minute (TIME_WAIT).
        /// </summary>
        public readonly int Port;

        public JalnoVanHost()
        {
            Form = Ui.Invoke(() =>
            {
                JalnoVan.FrmMain form = new JalnoVan.FrmMain();
                JalnoVan.Program.LoadOnce(form);
                form.Show();
                return form;
            });
            Port = (int)typeof(JalnoVan.FrmMain).GetField("_port", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
            Client = new WebSocket("ws://127.0.0.1:" + Port);
            Client.OnMessage += (s, e) => Replies.Add(e.Data);
            Ui.WaitFor(() =>
            {
                Client.Connect();
                return Client.ReadyState == WebSocketState.Open;
            });
        }

        public string Send(string message, int milliseconds = 10000)
        {
            Client.Send(message);
            string reply;
            return Replies.TryTake(out reply, milliseconds) ? reply : null;
        }

        /// <summary>
        /// The window's log text box.
        /// </summary>
        public string Log
        {
            get { return Ui.Invoke(() => Form.Controls["txtmsg"].Text); }
        }

        /// <summary>
        /// Clicks an item of the window's menu, such as 帮助/远程主机重连.
        /// </summary>
        public void Click(string menu, string item)
        {
            Click(Form, menu, item);
        }

        public static void Click(JalnoVan.FrmMain form, string menu, string item)
        {
            Ui.Invoke(() => form.Menu.MenuItems.Cast<MenuItem>().First(m => m.Text == menu)
                .MenuItems.Cast<MenuItem>().First(m => m.Text == item).PerformClick());
        }

        public void Dispose()
        {
            Ui.Invoke(() => Form.ServerClose());
            Client.Close();
            Ui.Invoke(() => Form.Dispose());
        }
    }
}
