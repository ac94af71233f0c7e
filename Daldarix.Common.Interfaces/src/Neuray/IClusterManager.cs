/*
 * Factory for cluster connections. It returns an IVcaCluster from an address and credentials, or a
 * plain ICluster from an address and token.
 */
using System;

namespace Daldarix.Common.Interfaces.Neuray
{
    public interface IClusterManager : IDisposable
    {
        IVcaCluster CreateVcaConnection(string address, string username, string password);
        ICluster CreateBridgeConnection(string address, string token);
    }
}
