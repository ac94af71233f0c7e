/*
 * Connection state that the cluster and cluster manager report through their Status properties.
 */
namespace Daldarix.Common.Interfaces
{
    public enum ClusterStatus
    {
        NotConnected,
        Connected,
        Error
    }
}
