using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// A Cluster represents a group of nodes that can be used for distributed rendering. A Cluster defines
    /// the hyper-text-transfer-protocol (HTTP) address, which points to the cluster management server. Clusters
    /// are provided by e.g. the NVIDIA VCA hardware. Clusters are extensible by inheriting from this interface.
    /// </summary>
    public interface ICluster : IDisposable
    {                                  
        /// <summary>
        /// Connection status with the cluster resource manager.
        /// </summary>
        ClusterStatus Status { get; }
        /// <summary>
        /// Changes to the cluster manager connection status.
        /// </summary>
        event EventHandler<EventArgs> StatusChanged;
        /// <summary>
        /// Fires with logging information.
        /// </summary>
        event EventHandler<LogEventArgs> LogMessage;
                        
        /// <summary>
        /// Returns non-reserved available nodes (if in not in 'exclusive' mode)
        /// </summary>
        IEnumerable<IClusterNode> GetNodes();
        /// <summary>
        /// Reserves available nodes for exclusive use and sets Node.Connected on these.
        /// </summary>
        bool Connect(int maxNodesToReserve);
        /// <summary>
        /// Cleans up the platform after use, releasing reserved nodes and resetting Node.Connected.
        /// </summary>
        void Disconnect();        
    }
}
