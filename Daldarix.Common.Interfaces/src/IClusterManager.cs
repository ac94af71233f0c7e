/*
 * Connects to a cluster by address and port with a GPU render flag, reports status changes and
 * hands out a disposable renderer.
 */
using System;

namespace Daldarix.Common.Interfaces
{
    public interface IClusterManager : IDisposable
    {
        ClusterStatus Status { get; }
        event EventHandler<EventArgs> StatusChanged;
        bool Connect(string address, int port, bool gpuRender);
        IDisposable GetRenderer();
        void Disconnect();
    }
}
