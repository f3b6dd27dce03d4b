using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Client.QPY.Cmd
{
    /// <summary>
    /// The first working network card of this machine that is not a loopback.
    /// </summary>
    public class MacHelper
    {
        private static NetworkInterface FirstInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.OperationalStatus == OperationalStatus.Up
                && n.GetPhysicalAddress().GetAddressBytes().Length > 0);
        }

        /// <returns>Upper-case hex without separators, such as "AABBCCDDEEFF"; "" without a card.</returns>
        public string GetFirstMacAddress()
        {
            NetworkInterface card = FirstInterface();
            return card == null ? "" : card.GetPhysicalAddress().ToString().ToUpper();
        }

        /// <returns>The card's first IPv4 address, or "" without one.</returns>
        public static string GetFirstIPAddress()
        {
            NetworkInterface card = FirstInterface();
            if (card == null)
            {
                return "";
            }
            UnicastIPAddressInformation address = card.GetIPProperties().UnicastAddresses
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return address == null ? "" : address.Address.ToString();
        }
    }
}
