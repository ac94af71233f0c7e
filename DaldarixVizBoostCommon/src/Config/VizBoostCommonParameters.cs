using Daldarix.Common.Base.Net;

namespace Daldarix.VizBoost.Common.Config
{
    public static class VizBoostCommonParameters
    {
        /// <summary>
        /// First port the web UI tries when Settings.BoostWebUiPort is not set.
        /// </summary>
        public const int VizBoostWebUiHttpPort = 8090;

        /// <summary>
        /// The broadcast discovery ports of Daldarix.Common.Base.Net: clients listen on the
        /// receiver port, the service on the service port.
        /// </summary>
        public const int UdpBroadcastDiscoveryReceiverPort = DiscoveryProtocol.DiscoveryPortListeners;

        public const int UdpBroadcastDiscoveryServicePort = DiscoveryProtocol.DiscoveryPortServers;
    }
}
