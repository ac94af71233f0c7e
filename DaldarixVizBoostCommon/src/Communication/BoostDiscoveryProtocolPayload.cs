namespace Daldarix.VizBoost.Common.Communication
{
    /// <summary>
    /// What a VizBoost service answers to a broadcast discovery query, XML serialized.
    /// </summary>
    public class BoostDiscoveryProtocolPayload
    {
        public int BoostPort { get; set; }

        public string ClusterNameLocal { get; set; }

        public string ClusterHeadHostname { get; set; }

        public string LocalHostname { get; set; }
    }
}
