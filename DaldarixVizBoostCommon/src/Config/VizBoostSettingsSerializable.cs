namespace Daldarix.VizBoost.Common.Config
{
    /// <summary>
    /// The cluster settings as the web UI reads and writes them; the discovery mode is the
    /// lowercase name of a ConfigEnums.IrayClusterDiscoveryMode member and the explicit hosts are
    /// one text.
    /// </summary>
    public class VizBoostSettingsSerializable
    {
        public int BridgePort { get; set; }

        public string ClusterDiscoveryMode { get; set; }

        public string ClusterRemoteAddress { get; set; }

        public string ClusterRemoteAddressTcp { get; set; }

        public int ClusterLocalInterfacePort { get; set; }

        public string ClusterTcpExplicitHosts { get; set; }

        public string ClusterName { get; set; }
    }
}
