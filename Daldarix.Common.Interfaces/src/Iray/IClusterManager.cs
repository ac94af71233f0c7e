using System;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// A manager class that creates <see cref="IVcaCluster"/>instances which represent NVIDIA Cluster Appliance hardware.
    /// </summary>
    public interface IClusterManager : IDisposable
    {    
        /// <summary>
        /// Creates a connection with the VCA cluster manager at address. The username and password must match the username
        /// and password for connection to the VCA.
        /// </summary>
        IVcaCluster CreateVcaConnection(string address, string username, string password);
        /// <summary>
        /// Creates a connection to a cluster managed by Daldarix Boost Bridge.
        /// </summary>
        ICluster CreateBridgeConnection(string address, string token);
    }
}
