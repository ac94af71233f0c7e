/*
 * TryConnectAsync drops any earlier connection and opens a new one to the BoostHub hub at the
 * given address and port. It wires the coordinator's two callbacks and succeeds only if the
 * connection ends up Connected. PrepareToRender must run before the status methods, because it
 * sets the render name they all send. Those methods go through Invoke, which skips silently when
 * not connected and only logs failed calls.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Boost.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.Boost;
using Microsoft.AspNet.SignalR.Client;

namespace Daldarix.Rendering.ApplicationLayer.Boost
{
    /// <summary>
    /// The link to a Boost coordinator's hub: registers this program as a client, asks the coordinator to
    /// start its render nodes for a render, reports the render's status and end, and runs the cancellation
    /// action when the coordinator cancels the render.
    /// </summary>
    public class BoostConnectionManager : IBoostConnectionManager
    {
        private static readonly ILog Log = LogManager.GetLogger();

        private HubConnection hubConnection;
        private IHubProxy hubProxy;
        private Action cancellationAction;
        private bool isVisualize;
        private string renderName;

        /// <summary>
        /// NordaTorPort and GPURender have no setter, so these defaults are fixed for the object's
        /// life. The address stays null until a connect call sets it.
        /// </summary>
        public BoostConnectionManager()
        {
            BoostPort = 8001;
            NordaTorPort = 8002;
            GPURender = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<TaskCompletionSource<bool>> RequestDisconnection;

        public int BoostPort { get; set; }

        public string BoostAddress { get; set; }

        public int NordaTorPort { get; }

        public bool GPURender { get; }

        /// <summary>
        /// With no connection object, all three read as not connected, and ConnectionStatus reports
        /// Disconnected.
        /// </summary>
        public bool ConnectionStale => hubConnection?.State == ConnectionState.Reconnecting;

        public bool Connected => hubConnection?.State == ConnectionState.Connected;

        public string ConnectionStatus => (hubConnection?.State ?? ConnectionState.Disconnected).ToString();

        public bool IsLiveRenderingWithCluster { get; set; }

        public Task<bool> TryConnectAsync()
        {
            // Reuses the last address, port and mode. Before any connect these are a null address,
            // port 8001 and not visualize.
            return TryConnectAsync(BoostAddress, BoostPort, isVisualize);
        }

        public async Task<bool> TryConnectAsync(string address, int port, bool isVisualize)
        {
            // Close runs first, so the previous connection is stopped and disposed before its
            // fields are replaced.
            Close();
            BoostAddress = address;
            BoostPort = port;
            this.isVisualize = isVisualize;
            hubConnection = new HubConnection($"http://{address}:{port}/");
            hubProxy = hubConnection.CreateHubProxy("BoostHub");
            // The reply names this machine, its IP address and its user. The mode is read at the
            // moment the coordinator asks, and the reply is dropped if the connection is not
            // Connected then.
            hubProxy.On("RequestDetails", () => Invoke(this.isVisualize ? "RegisterVisualize" : "RegisterBG", CommonOperations.GetMachineName(), CommonOperations.GetIPAddress(), CommonOperations.GetUserName()));
            hubProxy.On("CancelRender", () => cancellationAction?.Invoke());
            // Each state change raises one notification, for ConnectionStatus.
            hubConnection.StateChanged += change => PropertyChanged.RaisePropertyChanged(this, nameof(ConnectionStatus));
            try
            {
                await hubConnection.Start();
            }
            catch (Exception e)
            {
                Log.Error("Cannot connect to Boost at " + address + ":" + port, e);
                Close();
                return false;
            }

            return Connected;
        }

        public void Connect()
        {
            // Blocks the calling thread until the attempt ends; its true or false result is
            // discarded.
            TryConnectAsync().Wait();
        }

        public void Close()
        {
            hubConnection?.Stop();
            hubConnection?.Dispose();
            hubConnection = null;
            hubProxy = null;
        }

        /// <summary>
        /// The coordinator starts its enabled nodes for the render; false when it cannot be asked.
        /// </summary>
        public async Task<bool> PrepareToRender()
        {
            // Kept so that every later status call names the same render: the machine name, an
            // underscore and the local time to the second.
            renderName = CommonOperations.GetMachineName() + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
            try
            {
                // Called directly rather than through Invoke. With no connection hubProxy is null,
                // so the call throws and the catch returns false.
                await hubProxy.Invoke("SignalRender", CommonOperations.GetMachineName(), renderName, CommonOperations.GetUserName());
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Boost did not take the render " + renderName, e);
                return false;
            }
        }

        public void SetStatus(int status)
        {
            // Any int converts to the enum, including values with no named member.
            Invoke("SetStatus", renderName, (ClusterRenderingStatus)status);
        }

        public void FinalizeRender(int status)
        {
            Invoke("FinalizeRender", renderName, (ClusterRenderingStatus)status);
        }

        public void UpdateRenderJobStatus(int status)
        {
            Invoke("UpdateRenderHistoryStatus", CommonOperations.GetMachineName(), renderName, CommonOperations.GetUserName(), (RenderHistoryItemStatus)status);
        }

        public void UpdateCancellationAction(Action cancellationAction)
        {
            // Stored before the coordinator is told, so a CancelRender that arrives afterwards
            // runs the new action. A null action reports cancel as disabled.
            this.cancellationAction = cancellationAction;
            Invoke("UpdateIsCancelEnabled", cancellationAction != null);
        }

        private void Invoke(string method, params object[] arguments)
        {
            // A call made while not connected is dropped, not queued for later.
            if (!Connected)
            {
                return;
            }

            // Not awaited: the caller returns at once, and a failed call is only logged by the
            // continuation.
            hubProxy.Invoke(method, arguments).ContinueWith(t => Log.Error("Boost call " + method + " failed", t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
