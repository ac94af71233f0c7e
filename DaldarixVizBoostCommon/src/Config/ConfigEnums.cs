namespace Daldarix.VizBoost.Common.Config
{
    public static class ConfigEnums
    {
        /// <summary>
        /// How the Iray cluster finds its members: not at all, by UDP multicast, by TCP with the
        /// explicit host list, or by TCP with discovery.
        /// </summary>
        public enum IrayClusterDiscoveryMode
        {
            None,
            Udp,
            Tcp,
            TcpWithDiscovery
        }
    }
}
