using System.Net;
using System.Net.Sockets;
using Client.QPY.Cmd;
using Xunit;

namespace Tests
{
    public class ServiceTests
    {
        [Fact]
        public void AnswersTheWebPage()
        {
            using (JalnoVanHost host = new JalnoVanHost())
            {
                Assert.Equal(new MacHelper().GetFirstMacAddress(), host.Send("{\"action\":\"mac\",\"datas\":\"1\"}"));
                Assert.Equal("success", host.Send("{\"action\":\"nosuch\",\"datas\":\"1\"}"));
                Assert.True(Ui.WaitFor(() => host.Log.Contains("nosuch")));
            }
        }

        [Fact]
        public void FallsBackTo26660WhenTaken()
        {
            TcpListener taken = new TcpListener(IPAddress.Loopback, 16660);
            taken.Start();
            try
            {
                using (JalnoVanHost host = new JalnoVanHost(26660))
                {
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
