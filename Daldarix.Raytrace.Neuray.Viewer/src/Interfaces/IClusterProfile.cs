/*
 * Describes a cluster rendering connection profile as read-write properties: name, address and
 * login, render and transmission modes, requested node count, streaming limits, and client and
 * server version strings.
 */
namespace Daldarix.Raytrace.Neuray.Viewer.Interfaces
{
    public interface IClusterProfile
    {
        string ClusterName { get; set; }
        string Address { get; set; }
        string Username { get; set; }
        string Password { get; set; }
        bool IsVcaCluster { get; set; }

        Common.Interfaces.Neuray.ClusterRenderMode ClusterRenderMode { get; set; }
        Common.Interfaces.Neuray.ClusterTransmissionFormat ClusterTransmissionFormat { get; set; }
        Common.Interfaces.Neuray.ClusterTransmissionMode ClusterTransmissionMode { get; set; }
        int RequestedNodes { get; set; }

        // internal
        float StreamingBitrate { get; set; }
        /// <summary>
        /// These streaming values sit under an internal marker, yet as interface members they are
        /// as public as every other property here.
        /// </summary>
        int MaximumFrameRate { get; set; }
        float Latency { get; set; }

        string ClientVersionInfo { get; set; }
        string ServerVersionInfo { get; set; }
    }
}
