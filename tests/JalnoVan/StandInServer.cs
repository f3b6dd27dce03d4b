using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Tests
{
    /// <summary>
    /// The speech and web server stand-in (stubs/Server) on a free 127.0.0.1 port with a data
    /// folder of its own, which knows the login rent 5, chain 6, user 7, token "tok".
    /// JalnoVan's WebServer setting points at it while it runs.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        public readonly string Url;
        public readonly string Data = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
        private readonly Process m_process;

        public StandInServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            Directory.CreateDirectory(Data);
            File.WriteAllText(Path.Combine(Data, "users.txt"), "5,6,7,tok\n");
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/Server/bin/Debug/StubServer.exe"));
            m_process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + Data + "\"") { UseShellExecute = false });
            Ui.WaitFor(() =>
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            });
            JalnoVan.Properties.Settings.Default.WebServer = Url;
        }

        /// <summary>
        /// The call records kept so far, one a line.
        /// </summary>
        public string Calls
        {
            get
            {
                string file = Path.Combine(Data, "calls.txt");
                return File.Exists(file) ? File.ReadAllText(file) : "";
            }
        }

        public void Dispose()
        {
            JalnoVan.Properties.Settings.Default.Reload();
            m_process.Kill();
            m_process.WaitForExit();
            Directory.Delete(Data, true);
        }
    }
}
