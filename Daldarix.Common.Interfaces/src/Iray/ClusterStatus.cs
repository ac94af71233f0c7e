/*
 * Connection states of a cluster, as exposed by ICluster.Status.
 */
namespace Daldarix.Common.Interfaces.Iray
{
    public enum ClusterStatus
    {         
        NotConnected,
        Connected,
        Error
    }
}
