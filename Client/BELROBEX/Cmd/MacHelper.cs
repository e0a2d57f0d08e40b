/*
 * Picks the first network adapter that is up, is not loopback and has a 6-byte physical address.
 * It reports that adapter's MAC as dash-separated hex or its first IPv4 address, and returns an
 * empty string when no adapter qualifies.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Client.BELROBEX.Cmd
{
    public class MacHelper
    {
        private static NetworkInterface FirstAdapter()
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && n.OperationalStatus == OperationalStatus.Up && n.GetPhysicalAddress().GetAddressBytes().Length == 6);
        }

        /// <summary>
        /// 首个网卡的MAC地址（如 00-11-22-33-44-55），没有时为空
        /// </summary>
        public string GetFirstMacAddress()
        {
            NetworkInterface n = FirstAdapter();
            // Each byte becomes two uppercase hex digits, so 0x0A gives "0A".
            return n == null ? string.Empty : string.Join("-", n.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// 首个网卡的IPv4地址，没有时为空
        /// </summary>
        public static string GetFirstIPAddress()
        {
            NetworkInterface n = FirstAdapter();
            // Only the first IPv4 unicast address is taken; IPv6 addresses are skipped.
            var ip = n == null ? null : n.GetIPProperties().UnicastAddresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            return ip == null ? string.Empty : ip.Address.ToString();
        }
    }
}
