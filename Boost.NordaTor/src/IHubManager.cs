using System;
using System.ComponentModel;

using Boost.Common;

namespace Boost.NordaTor
{
    /// <summary>
    /// Defines the contract for a Signalr Service for the Cluster.
    /// </summary>
    public interface IHubManager : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Reports whether the hub connection is stale. Reconnect is the member offered to
        /// reestablish it.
        /// </summary>
        bool ConnectionStale { get; }

        bool IsCancelEnabled { get; set; }

        /// <summary>
        /// Gets the current Cluster Connection Status.
        /// </summary>
        ClusterConnectionStatus ClusterConnectionStatus { get; }

        /// <summary>
        /// Gets the Cluster Rendering Status.
        /// </summary>
        ClusterRenderingStatus ClusterRenderingStatus { get; }

        /// <summary>
        /// Gets the binding list for Render Details.
        /// </summary>
        BindingList<RenderDetails> RenderDetails { get; }

        /// <summary>
        /// Gets the binding list for Node Detail information.
        /// </summary>
        BindingList<SystemInfoData> NodeDetails { get; }

        /// <summary>
        /// Gets the binding list for Visualize Client Detail information.
        /// </summary>
        BindingList<VisualizeSystemData> VisualizeClientDetails { get; }

        /// <summary>
        /// This is the connection id given to the most recent PrepareRender call.
        /// </summary>
        string LastRenderInvokerConnectionId { get; }

        /// <summary>
        /// Notify the Cluster that a client has connected.
        /// </summary>
        /// <param name="connectionId">The connection Id.</param>
        void NotifyClientConnected(string connectionId);

        /// <summary>
        /// Notify the Cluster that a client has disconnected.
        /// </summary>
        /// <param name="connectionId">The connection Id.</param>
        void NotifyClientDisconnected(string connectionId);

        /// <summary>
        /// Notify the Cluster that a node has connected.
        /// </summary>
        /// <param name="systemInfo">The System infor for the new node.</param>
        void NotifyNodeConnected(SystemInfoData systemInfo);

        /// <summary>
        /// Notify the cluster that a node's Enable state has been changed.
        /// </summary>
        /// <param name="connectionId">The node's Id.</param>
        /// <param name="enabled">Enabled value.</param>
        void NotifyNodeEnableChanged(string connectionId, bool enabled);

        /// <summary>
        /// Notify the Cluster that a visualize client has connected.
        /// </summary>
        /// <param name="systemInfo">The visualize client info.</param>
        void NotifyVisualizeConnected(VisualizeSystemData systemInfo);

        /// <summary>
        /// Takes the same data type as NotifyVisualizeConnected, but reports a background process
        /// rather than an interactive client.
        /// </summary>
        void NotifyBackgroundProcessConnected(VisualizeSystemData systemInfo);

        void Reconnect();

        /// <summary>
        /// Takes the requesting machine, file, user and connection id, so the render can later be
        /// tied back to its requester.
        /// </summary>
        void PrepareRender(string machineName, string fileName, string userName, string connectionId);

        /// <summary>
        /// Machine, file and user together identify the history entry to update.
        /// </summary>
        void UpdateRenderHistoryStatus(string machineName, string fileName, string userName, RenderHistoryItemStatus status);
        void NotifyRenderStarted(string renderName);
        /// <summary>
        /// The render name selects which render receives the new status.
        /// </summary>
        void SetStatus(string renderName, ClusterRenderingStatus status);
        /// <summary>
        /// Closes a render with its final cluster rendering status.
        /// </summary>
        void FinalizeRender(string renderName, ClusterRenderingStatus clusterRenderingStatus);
        /// <summary>
        /// Takes no arguments and acts on the current render.
        /// </summary>
        void CancelRender();

        /// <summary>
        /// Determine if this can be disposed - if all nodes are disable or it has zero connected nodes then it can dispose.
        /// </summary>
        /// <returns>True or False.</returns>
        bool CanDispose();

        /// <summary>
        /// Does this SKU supports GPU Renderer?
        /// </summary>

        bool SupportsGPURendering { get; }
    }
}
