using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Principal;

namespace Boost.Common
{
    /// <summary>
    ///     Common operations that can be shared across processes
    /// </summary>
    public static class CommonOperations
    {
        /// <summary>
        ///     Returns the ip address of the local device
        /// </summary>
        /// <returns>Ip address of local device</returns>
        public static string GetIPAddress()
        {
            // Only the first IPv4 address from the host's DNS entry is used, so on a multi-homed
            // machine the result depends on resolver order.
            var host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (var ip in host.AddressList)
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                    return ip.ToString();
            // An empty string means the host has no IPv4 address; callers must treat it as absent,
            // not as a valid address.
            return "";
        }

        /// <summary>
        ///     Gets the device name belonging to the primary network interface
        /// </summary>
        /// <returns>Device name belonging to primary network interface</returns>
        public static string GetPrimaryNetworkInterfaceDevice()
        {
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            // The first interface that is neither loopback nor tunnel is chosen even when it is
            // down; an empty string is returned when none match.
            return networkInterfaces.FirstOrDefault(x => x.NetworkInterfaceType != NetworkInterfaceType.Loopback && x.NetworkInterfaceType != NetworkInterfaceType.Tunnel)?.Name ?? "";
        }

        /// <summary>
        ///     Gets the machine name of the local device
        /// </summary>
        /// <returns>Machine name of local device</returns>
        public static string GetMachineName()
        {
            return Dns.GetHostName();
        }

        /// <summary>
        ///     Gets the user name of the local device
        /// </summary>
        /// <returns>User name of local device</returns>
        public static string GetUserName()
        {
            return WindowsIdentity.GetCurrent().Name;
        }
    }
}
