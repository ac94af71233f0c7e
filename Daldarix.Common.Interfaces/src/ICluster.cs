/*
 * Cluster connection contract: a status with a change event, log messages, the current nodes, a
 * Connect that takes a maximum number of nodes to reserve, Disconnect and disposal.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Renderer;

namespace Daldarix.Common.Interfaces
{
    public interface ICluster : IDisposable
    {
        ClusterStatus Status { get; }
        event EventHandler<EventArgs> StatusChanged;
        event EventHandler<LogEventArgs> LogMessage;
        IEnumerable<IClusterNode> GetNodes();
        bool Connect(int maxNodesToReserve);
        void Disconnect();
    }
}
