/*
 * Connection state read through ICluster.Status; its default value is NotConnected.
 */
namespace Daldarix.Common.Interfaces.Neuray
{
    public enum ClusterStatus
    {
        NotConnected,
        Connected,
        Error
    }
}
