/*
 * Checks whether a port number is among the local TCP or UDP listeners.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace JalnoVan
{
    public enum PortType
    {
        TCP,
        UDP
    }

    public class PortHelper
    {
        /// <summary>
        /// 本机是否已有程序在该端口监听
        /// </summary>
        public bool portInUse(int port, PortType type)
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] endPoints = type == PortType.TCP ? properties.GetActiveTcpListeners() : properties.GetActiveUdpListeners();
            // Only the port is compared, across every local address; the TCP list holds listening
            // sockets, not established connections.
            return endPoints.Any(p => p.Port == port);
        }
    }
}
