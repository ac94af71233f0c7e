/*
 * A disposable cluster connection. Connect takes a cap on nodes to reserve and returns a bool,
 * while Status, StatusChanged and LogMessage report its state and log output.
 */
using Daldarix.Common.Base.Renderer;
using System;
using System.Collections.Generic;

namespace Daldarix.Common.Interfaces.Neuray
{
    public interface ICluster : IDisposable
    {
        event EventHandler<EventArgs> StatusChanged;
        event EventHandler<LogEventArgs> LogMessage;
        ClusterStatus Status { get; }
        IEnumerable<IClusterNode> GetNodes();
        bool Connect(int maxNodesToReserve);
        void Disconnect();
    }
}
