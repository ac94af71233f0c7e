/*
 * Keeps a non-coordinator node connected to the coordinator's SignalR hub and relays hub calls to
 * the hub manager. The constructor starts a background monitor: after one second, and then every
 * 30 seconds, it calls Connect whenever ClusterConnectionStatus reads Disconnected. Connect
 * rebuilds the connection, registers the server-to-client handlers and blocks until Start
 * finishes. SignalR state changes are mapped onto ClusterConnectionStatus, and the manager listens
 * for its change notifications. Render calls from the hub go to the hub manager or to Nodes, while
 * node details, cancel requests and RenderEnabled changes are sent back through the proxy.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Boost.Common;
using Boost.Common.Process;
using Boost.NordaTor.Interfaces;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.General;
using Microsoft.AspNet.SignalR.Client;

namespace Boost.NordaTor
{
    internal sealed class HubClient : BindableObject, IClient, IHubInterconnect
    {
        /// <summary>
        /// Cancelled only in Dispose. Cancellation ends the monitor loop by making its pending
        /// delay throw OperationCanceledException.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private readonly string url;

        private readonly IHubManager _hubManager;

        private readonly IBoostSettings _boostSettings;

        private readonly ISystemInfo _systemInfo;

        /// <summary>
        /// Replaced on every Connect and set to null by Close. _hubProxy is created from it and has
        /// the same lifetime.
        /// </summary>
        private HubConnection _hubConnection;

        private IHubProxy _hubProxy;

        private readonly Task _monitorTask;

        private ClusterConnectionStatus _clusterConnectionStatus;

        /// <summary>
        /// Local port passed to Nodes.LaunchRemoteNode, together with the remote port that the hub
        /// supplies in PrepareForRender.
        /// </summary>
        private readonly int _nordatorPort;

        /// <summary>
        /// Set by ConnectionStateChanged and by Close. Assigning the current value raises no
        /// PropertyChanged, so listeners see only real transitions.
        /// </summary>
        public ClusterConnectionStatus ClusterConnectionStatus
        {
            get { return _clusterConnectionStatus; }
            set
            {
                if (_clusterConnectionStatus != value)
                {
                    _clusterConnectionStatus = value;
                    RaiseThisPropertyChanged(nameof(ClusterConnectionStatus));
                }
            }
        }

        public HubClient(IHubManager hubManager, ISystemInfo systemInfo, IBoostSettings boostSettings, String coordinatorIp, int coordinatorPort, int nordatorPort)
        {
            _hubManager = hubManager;
            _systemInfo = systemInfo;
            _boostSettings = boostSettings;
            _nordatorPort = nordatorPort;
            this.url = $@"http://{coordinatorIp}:{coordinatorPort}/";

            // The monitor runs for the life of the object; Dispose cancels it and waits for it.
            _monitorTask = Task.Run(MonitorConnection);
            _boostSettings.PropertyChanged += OnSettingsPropertyChanged;
        }

        private void Connect()
        {
            if (string.IsNullOrEmpty(url))
            {
                return; // no-op
            }

            // The previous connection is torn down first, so its handlers and proxy are dropped
            // before a new connection is built.
            if (_hubConnection != null)
            {
                Close();
            }

            try
            {
                _hubConnection = new HubConnection(url);
                _hubProxy = _hubConnection.CreateHubProxy("BoostHub");

                // Events and hub methods are registered before Start, so state changes and calls
                // that arrive right after connecting reach this object.
                _hubConnection.StateChanged += ConnectionStateChanged;
                _hubConnection.Error += ConnectionError;

                IClient client = this;
                _hubProxy.On<string, int, string, bool>("PrepareForRender", client.PrepareForRender);
                _hubProxy.On("RequestDetails", client.RequestDetails);
                _hubProxy.On<string, ClusterRenderingStatus>("FinalizeRender", client.FinalizeRender);
                _hubProxy.On<string, ClusterRenderingStatus>("SetStatus", client.SetStatus);

                // Blocks the monitor thread until the connection has started or failed. A failure
                // surfaces here as an exception.
                _hubConnection.Start().Wait();
            }
            catch (Exception e)
            {
                // Close resets the status to Disconnected, so the monitor retries on its next
                // 30-second pass.
                Log.Error(e.Message + " " + e.StackTrace);
                this.Close();
            }
        }

        private async Task MonitorConnection()
        {
            try
            {
                await Task.Delay(1000, _cancellationTokenSource.Token);
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    // Only Disconnected triggers a new attempt. Connecting and Reconnecting are
                    // left to SignalR.
                    if (ClusterConnectionStatus == ClusterConnectionStatus.Disconnected)
                    {
                        Connect();
                    }

                    await Task.Delay(30000, _cancellationTokenSource.Token);
                }
            }
            catch (OperationCanceledException)
            { }
            catch (ThreadAbortException)
            { }
            catch (ObjectDisposedException)
            { }
        }

        public void Close()
        {
            _hubConnection?.Stop();
            _hubConnection?.Dispose();

            _hubConnection = null;
            _hubProxy = null;

            // The fields are cleared before the status is set, so the next monitor pass builds a
            // fresh connection.
            ClusterConnectionStatus = ClusterConnectionStatus.Disconnected;
        }

        #region IClient
        void IClient.PrepareForRender(string address, int remotePort, string renderName, bool gpuRender)
        {
            Console.WriteLine("Preparing for Render");
            // The remote node is launched only while rendering is enabled in settings, but the
            // manager is told the render started in either case.
            if (_boostSettings.RenderEnabled)
            {
                Nodes.LaunchRemoteNode(address, _nordatorPort, remotePort);
            }

            _hubManager.NotifyRenderStarted(renderName);
        }

        void IClient.RejectRenderRequest()
        {}

        void IClient.SendException(BoostServerException ex)
        {}

        /// <summary>
        /// Launch and reject messages belong to the coordinator side, so the client side throws for
        /// both.
        /// </summary>
        void IHubInterconnect.SendLaunchMessage(string renderName, bool gpuRender)
        {
            throw new NotSupportedException("SendLaunchMessage should not be called on Clients");
        }

        void IHubInterconnect.SendRejectRenderMessage(string connectionId)
        {
            throw new NotSupportedException("SendRejectRenderMessage should not be called on Clients");
        }

        /// <summary>
        /// Because this is async void, an exception could not reach the caller, so failures are
        /// caught and logged here.
        /// </summary>
        async void IClient.RequestDetails()
        {
            try
            {
                // Descriptions and VRAM sizes both follow GpuInfoList order, one line per GPU, so
                // line n of each string describes the same card.
                await _hubProxy.Invoke("RegisterNode", Common.CommonOperations.GetMachineName(), Common.CommonOperations.GetIPAddress(),
                    string.Join("\n", _systemInfo.GpuInfoList.Select(x => x.Description)), 
                    string.Join("\n", _systemInfo.GpuInfoList.Select(x => x.DedicatedVideoMemory).Select(GetRAMValue)),
                    _systemInfo.ProcessorName, _systemInfo.HasCudaGpus, _boostSettings.RenderEnabled);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message + " " + ex.StackTrace);
            }
        }

        void IClient.SetStatus(string renderName, ClusterRenderingStatus status)
        {
            _hubManager.SetStatus(renderName, status);
        }

        void IClient.FinalizeRender(string renderName, ClusterRenderingStatus clusterRenderingStatus)
        {
            _hubManager.FinalizeRender(renderName, clusterRenderingStatus);
        }

        void IClient.CancelRender()
        { }

        public void CleanUpRenderer()
        {
            Nodes.CloseNodes();
        }

        async void IHubInterconnect.CancelRender()
        {
            try
            {
                // With no proxy, the expression awaits a completed task, so cancelling while
                // disconnected does nothing.
                await (_hubProxy?.Invoke("CancelRender") ?? Task.CompletedTask);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message + " " + ex.StackTrace);
            }
        }

        private void ConnectionError(Exception error)
        {
            Log.Error($"Hub ConnectionError: {_hubConnection.State} {_hubConnection.ConnectionId}: {error}");
        }

        private void ConnectionStateChanged(StateChange stateChange)
        {
            // Each SignalR state maps one to one onto ClusterConnectionStatus; any other state
            // throws.
            switch (stateChange.NewState)
            {
                case ConnectionState.Connected:
                    ClusterConnectionStatus = ClusterConnectionStatus.Connected;
                    break;
                case ConnectionState.Connecting:
                    ClusterConnectionStatus = ClusterConnectionStatus.Connecting;
                    break;
                case ConnectionState.Reconnecting:
                    ClusterConnectionStatus = ClusterConnectionStatus.Reconnecting;
                    break;
                case ConnectionState.Disconnected:
                    ClusterConnectionStatus = ClusterConnectionStatus.Disconnected;
                    break;
                default:
                    throw new NotSupportedException($"Unexpected Hub ConnectionState: {stateChange.NewState}");
            }

            Log.Info($"Hub ConnectionStateChanged: {_hubConnection.State} {_hubConnection.ConnectionId}");
        }

        /// <summary>
        /// Converts bytes to gibibytes with the culture's "N" format. For example, 8589934592 bytes
        /// gives 8, shown under en-US as "8.00 GB".
        /// </summary>
        string GetRAMValue(long vram)
        {
            return $"{(vram / 1024.0 / 1024.0 / 1024.0):N} GB";
        }

        private async void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only RenderEnabled changes are forwarded, through the hub method
            // NotifyNodeEnableChanged. Nothing is sent while no proxy exists.
            if (e.PropertyName == nameof(_boostSettings.RenderEnabled))
            {
                try
                {
                    await (_hubProxy?.Invoke("NotifyNodeEnableChanged", _boostSettings.RenderEnabled) ?? Task.CompletedTask);
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message + " " + ex.StackTrace);
                }
            }
        }
        #endregion IClient

        #region IDisposable
        /// <summary>
        /// Always true, so the manager's exit check is never blocked by a client.
        /// </summary>
        public bool CanDispose()
        {
            return true;
        }

        private bool _disposedValue;

        /// <summary>
        /// Renderer nodes are closed and the connection stopped first. Then the monitor is
        /// cancelled and given up to two seconds to finish before the token source is disposed. The
        /// ObjectDisposedException catch in MonitorConnection covers a loop still running past that
        /// wait. Repeat calls do nothing once _disposedValue is set.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    CleanUpRenderer();
                    if (_hubConnection != null)
                    {
                        Close();
                    }

                    _cancellationTokenSource.Cancel();
                    _monitorTask.Wait(2000);
                    _cancellationTokenSource.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
    }
}
