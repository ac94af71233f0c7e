using System;
using Daldarix.Common.Base.Exceptions;
using System.Threading.Tasks;

namespace Boost.Common
{
    /// <summary>
    ///     Publicly allowed operations on the BoostClient interface to coordinator
    /// </summary>
    public interface IClient
    {
        /// <summary>
        ///     Function used to request details from local and configuration file
        /// </summary>
        void RequestDetails();

        /// <summary>
        ///     Function to prepare client for an upcoming frame
        /// </summary>
        /// <param name="address">Address to deploy rendering node to</param>
        /// <param name="remotePort">RenderNode's Bridge listening_port</param>
        /// <param name="renderName">Name of the current render</param>
        /// <param name="gpuRender">Whether or not this is a GPU render</param>
        void PrepareForRender(string address, int remotePort, string renderName, bool gpuRender);

        /// <summary>
        ///     Sets the client status
        /// </summary>
        /// <param name="renderName">Name of the given render</param>
        /// <param name="status">Status to set the client to</param>
        void SetStatus(string renderName, ClusterRenderingStatus status);

        /// <summary>
        ///     Finish with the current render
        /// </summary>
        /// <param name="renderName">Name of the given render</param>
        /// <param name="clusterRenderingStatus">How the render concluded</param>
        void FinalizeRender(string renderName, ClusterRenderingStatus clusterRenderingStatus);

        /// <summary>
        ///     Cancel the current render job
        /// </summary>
        void CancelRender();

        /// <summary>
        ///     Rejects the render request and puts the client back in the queue
        /// </summary>
        void RejectRenderRequest();

        /// <summary>
        ///     Sends an exception to the client
        /// </summary>
        void SendException(BoostServerException ex);
    }

    /// <summary>
    ///     Exchange connection statuses for BoostClient connection to coordinator
    /// </summary>
    public enum ClusterConnectionStatus
    {
        /// <summary>
        ///     The client intends to be disconnected, and will not attempt to connect if disconnected
        /// </summary>
        Disconnected,
        /// <summary>
        ///     The client is in the process of connected to the Coordinator
        /// </summary>
        Connecting,
        /// <summary>
        ///     The client has been disconnected from the coordinator, and is attempting to reconnect
        /// </summary>
        Reconnecting,
        /// <summary>
        ///     The client has successfully connected to the coordinator
        /// </summary>
        Connected
    }

    /// <summary>
    ///     Rendering Statuses exchanged for the given frame
    /// </summary>
    public enum ClusterRenderingStatus
    {
        /// <summary>
        ///     The client is ready for a frame
        /// </summary>
        Ready,

        /// <summary>
        ///     The client is engaged in a render
        /// </summary>
        Rendering,

        /// <summary>
        ///     The client encountered an error whilst performing the last requested frame
        /// </summary>
        Error,

        /// <summary>
        ///     The last requested frame has been rendered
        /// </summary>
        Completed
    }

    /// <summary>
    ///     Client's publicly available actions to the coordinator
    /// </summary>
    public interface ICoordinatorClient
    {
        /// <summary>
        ///     Publicly available operations and callbacks to coordinator
        /// </summary>
        Task RequestDetails();

        /// <summary>
        ///     Publicly requests the Nodes, to set itself for the upcoming task
        /// </summary>
        Task PrepareForRender(string address, int remotePort, string renderName, bool gpuRender);

        /// <summary>
        ///     Sets the nodes status
        /// </summary>
        /// <param name="renderName">Name of the requested render</param>
        Task SetStatus(string renderName, ClusterRenderingStatus status);

        /// <summary>
        ///     Stops the currently rendering frame
        /// </summary>
        /// <param name="renderName">Name of the render being cancelled</param>
        Task FinalizeRender(string renderName, ClusterRenderingStatus clusterRenderingStatus);

        /// <summary>
        ///     Cancel the current render on this Node
        /// </summary>
        Task CancelRender();

        /// <summary>
        ///     Rejects the requested render job, and places back in the queue
        /// </summary>
        Task RejectRenderRequest();

        /// <summary>
        ///     Sends exception to client
        /// </summary>
        /// <param name="e">Exception to send to client</param>
        Task SendException(BoostServerException e);
    }

    /// <summary>
    /// Unlike ClusterRenderingStatus, this records how a finished render ended and keeps Canceled
    /// and Complete apart.
    /// </summary>
    public enum RenderHistoryItemStatus
    {
        /// <summary>
        ///     The render is currently rendering, and will be updated.
        /// </summary>
        Rendering,

        /// <summary>
        ///     The Render status is in Error state
        /// </summary>
        Error,

        /// <summary>
        ///     The Render has been canceled
        /// </summary>
        Canceled,

        /// <summary>
        ///     The client has finished the render normally
        /// </summary>
        Complete
    }
}
