using System.Linq;
using System.Net.NetworkInformation;

namespace Client.QPY.Cmd
{
    public enum PortType
    {
        TCP,
        UDP
    }

    public class PortHelper
    {
        /// <summary>
        /// Whether a listener of this machine already holds the port.
        /// </summary>
        public bool portInUse(int port, PortType type)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            var listeners = type == PortType.TCP ? properties.GetActiveTcpListeners() : properties.GetActiveUdpListeners();
            return listeners.Any(endPoint => endPoint.Port == port);
        }
    }
}
