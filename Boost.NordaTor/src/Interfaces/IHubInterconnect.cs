using System;
using System.ComponentModel;

using Boost.Common;

namespace Boost.NordaTor.Interfaces
{
    /// <summary>
    /// Defines the contract for interconnectivity in the Hub.
    /// </summary>
    public interface IHubInterconnect : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets the cluster connection status.
        /// </summary>
        ClusterConnectionStatus ClusterConnectionStatus { get; }

        /// <summary>
        /// The gpuRender flag selects GPU rendering for the named render.
        /// </summary>
        void SendLaunchMessage(string renderName, bool gpuRender);

        /// <summary>
        /// The connection id identifies the client whose render request is refused.
        /// </summary>
        void SendRejectRenderMessage(string connectionId);

        void CleanUpRenderer();

        void CancelRender();

        /// <summary>
        /// Reports whether this interconnect may now be disposed.
        /// </summary>
        bool CanDispose();
    }
}
