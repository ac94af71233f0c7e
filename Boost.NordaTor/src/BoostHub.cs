/*
 * A SignalR hub through which render nodes, Visualize clients and background processes talk to
 * this coordinator. Each connection event and each client call is first reported to the shared
 * IHubManager, which keeps the cluster state, and some calls are then relayed to other
 * connections. Clients register into one of three groups: Nodes, Clients or BGClients. The static
 * properties reach those groups through the global hub context, so code outside a hub invocation
 * can send to them. On connect and on reconnect the hub asks the caller for its details.
 */
using System.Threading.Tasks;
using Boost.Common;
using Daldarix.Common.Base.Exceptions;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;

namespace Boost.NordaTor
{
    public class BoostHub : Hub<ICoordinatorClient>
    {
        #region Private Members

        private readonly IHubManager _hubManager;

        #endregion

        #region static properties/methods

        private const string BOOST_NODES = "Nodes";

        /// <summary>
        /// The static members resolve the hub context on every access. A hub instance lives only
        /// for a single call, so it cannot be kept around to send messages later.
        /// </summary>
        public static ICoordinatorClient AllNodes
        {
            get { return GlobalHost.ConnectionManager.GetHubContext<BoostHub, ICoordinatorClient>().Clients.All; }
        }

        public static ICoordinatorClient BoostNodes
        {
            get
            {
                return
                    GlobalHost.ConnectionManager.GetHubContext<BoostHub, ICoordinatorClient>().Clients.Group(BOOST_NODES);
            }
        }

        private const string VISUALIZE_CLIENTS = "Clients";

        public static ICoordinatorClient VisualizeClients
        {
            get
            {
                return
                    GlobalHost.ConnectionManager.GetHubContext<BoostHub, ICoordinatorClient>().Clients.Group(
                        VISUALIZE_CLIENTS);
            }
        }

        private const string BG_CLIENTS = "BGClients";

        public static ICoordinatorClient BGClients
        {
            get
            {
                return
                    GlobalHost.ConnectionManager.GetHubContext<BoostHub, ICoordinatorClient>().Clients.Group(
                        BG_CLIENTS);
            }
        }

        /// <summary>
        /// Targets one connection by id, for example an id that the hub manager has stored.
        /// </summary>
        public static ICoordinatorClient GetClient(string connectionId)
        {
            return
                GlobalHost.ConnectionManager.GetHubContext<BoostHub, ICoordinatorClient>().Clients.Client(connectionId);
        }

        #endregion

        #region Construction

        public BoostHub(IHubManager hubManager)
        {
            _hubManager = hubManager;
        }

        #endregion

        #region Hub Lifetime Methods

        /// <summary>
        /// The order is: the hub manager is told first, then the base method runs, then the caller
        /// is asked for its details. OnReconnected repeats these steps, so a returning connection
        /// is reported and asked again.
        /// </summary>
        public override async Task OnConnected()
        {
            _hubManager.NotifyClientConnected(Context.ConnectionId);
            await base.OnConnected();
            await Clients.Caller.RequestDetails();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            // stopCalled is false when the connection timed out rather than being closed by the
            // client. Both cases are reported to the hub manager the same way.
            _hubManager.NotifyClientDisconnected(Context.ConnectionId);
            return base.OnDisconnected(stopCalled);
        }

        public override async Task OnReconnected()
        {
            _hubManager.NotifyClientConnected(Context.ConnectionId);
            await base.OnReconnected();
            await Clients.Caller.RequestDetails();
        }

        #endregion

        #region IBoostCoordinator Members

        public void SignalRender(string machineName, string fileName, string userName)
        {
            _hubManager.PrepareRender(machineName, fileName, userName, Context.ConnectionId);
        }

        public void UpdateRenderHistoryStatus(string machineName, string fileName, string userName,
            RenderHistoryItemStatus status)
        {
            _hubManager.UpdateRenderHistoryStatus(machineName, fileName, userName, status);
        }

        /// <summary>
        /// The status is first recorded locally and then relayed to every registered node. The
        /// caller receives the relay only if it is itself in the Nodes group.
        /// </summary>
        public Task SetStatus(string renderName, ClusterRenderingStatus status)
        {
            _hubManager.SetStatus(renderName, status);
            return Clients.Group(BOOST_NODES).SetStatus(renderName, status);
        }

        public Task FinalizeRender(string renderName, ClusterRenderingStatus clusterRenderingStatus)
        {
            _hubManager.FinalizeRender(renderName, clusterRenderingStatus);
            return Clients.Group(BOOST_NODES).FinalizeRender(renderName, clusterRenderingStatus);
        }

        /// <summary>
        /// The hub manager first learns of the node with the role Node and this connection id. Only
        /// after Groups.Add completes does the node receive broadcasts through BoostNodes,
        /// SetStatus and FinalizeRender.
        /// </summary>
        public Task RegisterNode(string machineName, string ipAddress, string gpu, string vram, string cpu,
            bool hasCudaGPU, bool enabled)
        {
            _hubManager.NotifyNodeConnected(new SystemInfoData(ClientRole.Node, machineName, ipAddress, gpu, vram, cpu,
                hasCudaGPU, Context.ConnectionId, enabled));
            return Groups.Add(Context.ConnectionId, BOOST_NODES);
        }

        public void NotifyNodeEnableChanged(bool enabled)
        {
            _hubManager.NotifyNodeEnableChanged(Context.ConnectionId, enabled);
        }

        /// <summary>
        /// This flag is one of the three conditions that BoostCommandHandlers checks before
        /// offering Cancel Render.
        /// </summary>
        public void UpdateIsCancelEnabled(bool isEnabled)
        {
            _hubManager.IsCancelEnabled = isEnabled;
        }

        /// <summary>
        /// If the hub manager throws BoostServerException, the group join is skipped and the
        /// exception is sent back to the caller instead of failing the call. Other exception types
        /// are not caught here.
        /// </summary>
        public async Task RegisterVisualize(string machineName, string ipAddress, string userName)
        {
            try
            {
                _hubManager.NotifyVisualizeConnected(new VisualizeSystemData(machineName, ipAddress, userName, Context.ConnectionId));
                await Groups.Add(Context.ConnectionId, VISUALIZE_CLIENTS);
            }
            catch (BoostServerException ex)
            {
                await Clients.Caller.SendException(ex);
            }
        }

        /// <summary>
        /// Works like RegisterVisualize, but reports through the background-process notification
        /// and joins the BGClients group.
        /// </summary>
        public async Task RegisterBG(string machineName, string ipAddress, string userName)
        {
            try
            {
                _hubManager.NotifyBackgroundProcessConnected(new VisualizeSystemData(machineName, ipAddress, userName, Context.ConnectionId));

                await Groups.Add(Context.ConnectionId, BG_CLIENTS);
            }
            catch (BoostServerException ex)
            {
                await Clients.Caller.SendException(ex);
            }
        }

        /// <summary>
        /// Cancellation is sent to the connection the hub manager records as the last render
        /// invoker, not to the caller. If no id is recorded, nothing is sent and an already
        /// completed task is returned.
        /// </summary>
        public Task CancelRender()
        {
            if (!string.IsNullOrEmpty(_hubManager.LastRenderInvokerConnectionId))
            {
                return Clients.Client(_hubManager.LastRenderInvokerConnectionId).CancelRender();
            }
            return Task.CompletedTask;
        }

        #endregion
    }
}
