/*
 * Holds the cluster state that the UI binds to: the render history, the connected render nodes and
 * the connected Visualize clients, along with rendering and connection status. Launch creates the
 * transport: a HubServer when settings mark this machine as coordinator, otherwise a HubClient. It
 * re-runs whenever the coordinator address, port or role changes. The transport calls back into
 * the IHubManager methods here to report nodes, renders and status. Changes to the bound lists are
 * mostly made through the WPF dispatcher, and render status changes can raise taskbar balloon
 * notifications. The GPU rendering flag is recomputed from the enabled nodes whenever the node
 * list or a node's enabled state changes.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Boost.Common;
using Boost.NordaTor.Interfaces;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.General;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.BoostResources;
using Hardcodet.Wpf.TaskbarNotification;

namespace Boost.NordaTor
{
    public class HubManager : BindableObject, IHubManager
    {
        private readonly ISystemInfo _systemInfo;
        private readonly IBoostSettings _boostSettings;
        private readonly INotifications _notifications;

        /// <summary>
        /// Looked up lazily by the TaskbarIcon property and disposed in Dispose only if it was ever
        /// created.
        /// </summary>
        private TaskbarIcon _taskbarIcon;

        private ClusterRenderingStatus _clusterRenderingStatus;

        private bool _connectionStale;

        private bool _supportsGPURendering;

        /// <summary>
        /// Connection id of the caller that started the current render. Set in PrepareRender and
        /// cleared in FinalizeRender.
        /// </summary>
        private String _lastRenderInvokerConnectionId;

        private Boolean _isCancelEnabled;

        /// <summary>
        /// Either a HubServer or a HubClient, chosen in Launch. While it is held, its
        /// PropertyChanged is subscribed to OnInterconnectPropertyChanged.
        /// </summary>
        private IHubInterconnect _hubInterconnect;

        #region Properties
        /// <summary>
        /// Found once in the application resources under the key "NotifyIcon" and cached. The "as"
        /// cast leaves it null if the resource has another type.
        /// </summary>
        private TaskbarIcon TaskbarIcon => _taskbarIcon ?? (_taskbarIcon = Application.Current.FindResource("NotifyIcon") as TaskbarIcon);

        /// <summary>
        /// Delegates to the current transport and reads Disconnected when there is none. Change
        /// notifications arrive through OnInterconnectPropertyChanged.
        /// </summary>
        public ClusterConnectionStatus ClusterConnectionStatus => _hubInterconnect?.ClusterConnectionStatus ?? ClusterConnectionStatus.Disconnected;

        public ClusterRenderingStatus ClusterRenderingStatus
        {
            get { return _clusterRenderingStatus; }
            set
            {
                if (_clusterRenderingStatus != value)
                {
                    _clusterRenderingStatus = value;
                    RaiseThisPropertyChanged(nameof(ClusterRenderingStatus));
                }
            }
        }

        public bool ConnectionStale
        {
            get { return _connectionStale; }
            set
            {
                if (_connectionStale != value)
                {
                    _connectionStale = value;
                    RaiseThisPropertyChanged(nameof(ConnectionStale));
                }
            }
        }

        public bool SupportsGPURendering
        {
            get { return _supportsGPURendering; }
            set
            {
                if (_supportsGPURendering != value)
                {
                    _supportsGPURendering = value;
                    RaiseThisPropertyChanged(nameof(SupportsGPURendering));
                }
            }
        }

        /// <summary>
        /// Unlike the other setters, this one raises PropertyChanged on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public String LastRenderInvokerConnectionId
        {
            get { return _lastRenderInvokerConnectionId; }
            set
            {
                _lastRenderInvokerConnectionId = value;
                RaiseThisPropertyChanged(nameof(LastRenderInvokerConnectionId));
            }
        }

        public Boolean IsCancelEnabled 
        { 
            get => _isCancelEnabled;
            set
            {
                if (_isCancelEnabled == value)
                {
                    return;
                }

                _isCancelEnabled = value;
                RaiseThisPropertyChanged(nameof(IsCancelEnabled));
            }
        }

        public BindingList<RenderDetails> RenderDetails { get; } = new BindingList<RenderDetails>();

        public BindingList<SystemInfoData> NodeDetails { get; } = new BindingList<SystemInfoData>();

        public BindingList<VisualizeSystemData> VisualizeClientDetails { get; } = new BindingList<VisualizeSystemData>();

        #endregion Properties

        public HubManager(ISystemInfo systemInfo, IBoostSettings boostSettings, INotifications notifications)
        {
            _systemInfo = systemInfo;
            _boostSettings = boostSettings;
            _notifications = notifications;

            // The settings subscription makes address, port and role changes rebuild the
            // transport.
            boostSettings.PropertyChanged += OnSettingsPropertyChanged;
            //forward on the list changed as update for bindings
            NodeDetails.ListChanged += (o, e) => { RaisePropertyChanged(nameof(NodeDetails)); };
            // An added, removed or reset item is also reported as a change of the whole property,
            // so bindings to the list itself refresh.
            VisualizeClientDetails.ListChanged += (o, e) => { RaisePropertyChanged(nameof(VisualizeClientDetails)); };

            // The transport is created before the local machine is added to NodeDetails.
            Launch();
            // Add ourselves automatically
            NodeDetails.Add(new SystemInfoData(ClientRole.Coordinator, Common.CommonOperations.GetMachineName(), 
                Common.CommonOperations.GetIPAddress(), 
                string.Join("\n", _systemInfo.GpuInfoList.Select(x => x.Description)), 
                string.Join("\n", _systemInfo.GpuInfoList.Select(x => x.DedicatedVideoMemory).Select(GetRAMValue)),
                _systemInfo.ProcessorName, _systemInfo.HasCudaGpus, "", (_boostSettings.RenderEnabled)));

            RecalculateGPUSupport();
        }

        public void NotifyNodeConnected(SystemInfoData systemInfo)
        {
            // Dispatcher.Invoke runs the addition synchronously on the UI thread, so views bound
            // to NodeDetails are updated on their own thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                NodeDetails.Add(systemInfo);
                RecalculateGPUSupport();
            });
        }

        /// <summary>
        /// Unknown connection ids are ignored. ResetItem raises ListChanged for the node's index,
        /// so bound views redraw the row, and GPU support is recomputed for the new enabled set.
        /// </summary>
        public void NotifyNodeEnableChanged(string connectionId, Boolean enabled)
        {
            var nodeInfo = NodeDetails.FirstOrDefault(x => x.ConnectionId == connectionId);
            if (nodeInfo != null)
            {
                nodeInfo.Enabled = enabled;
                NodeDetails.ResetItem(NodeDetails.IndexOf(nodeInfo));
                this.RecalculateGPUSupport();
            }
        }

        /// <summary>
        /// Only one Visualize client is allowed at a time. A second connection throws
        /// BoostServerException naming the client already present. Because the exception is thrown
        /// inside Dispatcher.Invoke, it reaches the caller.
        /// </summary>
        public void NotifyVisualizeConnected(VisualizeSystemData systemInfo)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                var oldClient = VisualizeClientDetails.FirstOrDefault();
                if (oldClient != null)
                {
                    throw new BoostServerException(RendererErrorCodeEnum.BridgeConnectionError, oldClient.MachineName, oldClient.IPAddress, oldClient.UserName);
                }

                VisualizeClientDetails.Add(systemInfo);
            });
        }

        public void NotifyBackgroundProcessConnected(VisualizeSystemData systemInfo)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                AddBackgroundProcess(systemInfo);
            });
        }

        /// <summary>
        /// A background process is attached to the Visualize client with the same machine name and
        /// IP address, by adding its connection id to that client's BGConnections. If no client
        /// matches but another is connected, it throws like NotifyVisualizeConnected. With no
        /// client at all, nothing is recorded.
        /// </summary>
        public void AddBackgroundProcess(VisualizeSystemData systemInfo)
        {
            var parentClient = VisualizeClientDetails.FirstOrDefault(x => x.MachineName == systemInfo.MachineName && x.IPAddress == systemInfo.IPAddress);
            if (parentClient != null)
            {
                parentClient.BGConnections.Add(systemInfo.ConnectionId);
            }
            else
            {
                var oldClient = VisualizeClientDetails.FirstOrDefault();
                if (oldClient != null)
                {
                    throw new BoostServerException(RendererErrorCodeEnum.BridgeConnectionError, oldClient.MachineName, oldClient.IPAddress, oldClient.UserName);
                }
            }
        }

        public void Reconnect()
        {
            Launch();
        }

        /// <summary>
        /// If no node is enabled, which includes the local entry added in the constructor, the
        /// caller is sent a reject and nothing is recorded. Otherwise a Rendering history entry is
        /// added, the caller is remembered, and the launch message carries the current GPU support
        /// flag.
        /// </summary>
        public void PrepareRender(string machineName, string fileName, string userName, string connectionId)
        {
            if (!NodeDetails.Any(x => x.Enabled))
            {
                _hubInterconnect.SendRejectRenderMessage(connectionId);
                return;
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                RenderDetails.Add(new RenderDetails(machineName, fileName, userName, DateTime.Now, RenderHistoryItemStatus.Rendering));
            });

            LastRenderInvokerConnectionId = connectionId;
            _hubInterconnect.SendLaunchMessage(fileName, SupportsGPURendering);
        }

        public void UpdateRenderHistoryStatus(string machineName, string fileName, string userName, RenderHistoryItemStatus status)
        {
            // LastOrDefault updates the newest matching entry. If the same user rendered the same
            // file twice from one machine, only the later entry changes; with no match, nothing
            // happens.
            RenderDetails matchingDetails = RenderDetails.LastOrDefault(x => x.MachineName == machineName && x.FileName == fileName && x.UserName == userName);
            if (matchingDetails == null)
            {
                return;
            }

            matchingDetails.UpdateStatus(status);
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The status is changed on the entry itself, so ResetItem is needed to make bound
                // views redraw that row.
                RenderDetails.ResetItem(RenderDetails.IndexOf(matchingDetails));
            });
        }

        public void NotifyRenderStarted(String renderName)
        {
            // Any status change raises PropertyChanged; the balloon appears only while
            // notifications are enabled in settings.
            ClusterRenderingStatus = ClusterRenderingStatus.Rendering;
            if (_boostSettings.NotificationEnabled)
            {
                this.TaskbarIcon.ShowBalloonTip(BoostResource.BSDS_RenderStatus_RenderStarted, renderName, this.TaskbarIcon.Icon, true);
            }
        }

        public void SetStatus(string renderName, ClusterRenderingStatus status)
        {
            // The status is stored before the balloon is chosen. Completed and Error have their
            // own messages; Rendering and any other value share the rendering message.
            ClusterRenderingStatus = status;
            switch (status)
            {
                case ClusterRenderingStatus.Completed:
                    if (_boostSettings.NotificationEnabled)
                    {
                        this.TaskbarIcon.ShowBalloonTip(BoostResource.BSDS_RenderStatus_RenderCompleted, renderName, this.TaskbarIcon.Icon, true);
                    }
                    break;
                case ClusterRenderingStatus.Error:
                    if (_boostSettings.NotificationEnabled)
                    {
                        this.TaskbarIcon.ShowBalloonTip(BoostResource.BSDS_RenderStatus_RenderError, renderName, this.TaskbarIcon.Icon, true);
                    }
                    break;
                case ClusterRenderingStatus.Rendering:
                default:
                    if (_boostSettings.NotificationEnabled)
                    {
                        this.TaskbarIcon.ShowBalloonTip(BoostResource.BSDS_ClusterRenderingStatus_Rendering, renderName, this.TaskbarIcon.Icon, true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Only a finishing status is accepted, and Rendering throws before anything changes. After
        /// the status and balloon are applied, the transport cleans up its renderer (on a client,
        /// CleanUpRenderer closes the launched nodes) and the invoker id is cleared.
        /// </summary>
        public void FinalizeRender(String renderName, ClusterRenderingStatus status)
        {
            if (status == ClusterRenderingStatus.Rendering)
            {
                throw new Exception($"Unexpected or unsupported ClusterRenderingStatus: {status}");
            }

            SetStatus(renderName, status);

            _hubInterconnect.CleanUpRenderer();
            LastRenderInvokerConnectionId = null;
        }



        public void CancelRender()
        {
            // Does nothing when no transport exists.
            _hubInterconnect?.CancelRender();
        }

        /// <summary>
        /// ConnectionStale is reset at the start of each relaunch. The old transport is
        /// unsubscribed before it is disposed, so its final status changes are not forwarded. The
        /// replacement is chosen from IsCoordinator and the settings as they are now.
        /// </summary>
        private void Launch()
        {
            ConnectionStale = false;
            if (_hubInterconnect != null)
            {
                _hubInterconnect.PropertyChanged -= OnInterconnectPropertyChanged;
                _hubInterconnect.Dispose();
                _hubInterconnect = null;
            }

            if (_boostSettings.IsCoordinator)
            {
                _hubInterconnect = new HubServer(this, _boostSettings.BoostPort, _boostSettings);
            }
            else
            {
                _hubInterconnect = new HubClient(this, _systemInfo, _boostSettings, _boostSettings.CoordinatorIPAddress, _boostSettings.BoostPort, _boostSettings.NordaTorPort);
            }

            _hubInterconnect.PropertyChanged += OnInterconnectPropertyChanged;
        }

        private void RecalculateGPUSupport()
        {
            // True only when every enabled node has a CUDA GPU. With nodes A (CUDA) and B (none)
            // both enabled, the result is false; disabling B makes it true. All returns true when
            // no node is enabled.
            SupportsGPURendering = NodeDetails.Where(x => x.Enabled).All(x => x.HasCudaGPU);
        }

        #region IHubManager Interfaces

        public void NotifyClientConnected(String connectionId)
        {
        }

        /// <summary>
        /// Node entries are searched first, then Visualize clients, then background connection ids,
        /// and the first match is removed. Removing a node or a Visualize client recomputes GPU
        /// support. Removing a background id does not. An unknown id only triggers a recalculation.
        /// </summary>
        public void NotifyClientDisconnected(String connectionId)
        {
            SystemInfoData disconnectedNode = NodeDetails.FirstOrDefault(x => x.ConnectionId == connectionId);
            if (disconnectedNode != null)
            {
                Application.Current.Dispatcher.Invoke(() => NodeDetails.Remove(disconnectedNode));
                RecalculateGPUSupport();
                return;
            }

            VisualizeSystemData disconnectedClient = VisualizeClientDetails.FirstOrDefault(x => x.ConnectionId == connectionId);
            if (disconnectedClient != null)
            {
                Application.Current.Dispatcher.Invoke(() => VisualizeClientDetails.Remove(disconnectedClient));
                RecalculateGPUSupport();
                return;
            }

            VisualizeSystemData disconnectedBGClient = VisualizeClientDetails.FirstOrDefault(x => x.BGConnections.Contains(connectionId));
            if (disconnectedBGClient != null)
            {
                Application.Current.Dispatcher.Invoke(() => disconnectedBGClient.BGConnections.Remove(connectionId));
                return;
            }

            RecalculateGPUSupport();
        }
        #endregion IHubManager Interfaces

        /// <summary>
        /// Each of these three settings marks the connection stale and rebuilds the transport.
        /// Launch sets ConnectionStale back to false, so true is visible only to PropertyChanged
        /// listeners during the relaunch. Other settings are ignored here.
        /// </summary>
        private void OnSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IBoostSettings.CoordinatorIPAddress))
            {
                ConnectionStale = true;
                this.Launch();
            }
            else if (e.PropertyName == nameof(IBoostSettings.BoostPort))
            {
                ConnectionStale = true;
                this.Launch();
            }
            else if (e.PropertyName == nameof(IBoostSettings.IsCoordinator))
            {
                ConnectionStale = true;
                this.Launch();
            }
        }

        private void OnInterconnectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Re-raises the transport's status change under this class's own property, so bindings
            // to HubManager.ClusterConnectionStatus refresh.
            if (e.PropertyName == nameof(ClusterConnectionStatus))
            {
                RaisePropertyChanged(nameof(ClusterConnectionStatus));
            }
        }

        string GetRAMValue(long vram)
        {
            return $"{(vram / 1024.0 / 1024.0 / 1024.0):N} GB";
        }

        #region IDisposable
        /// <summary>
        /// Defers to the transport and is true when none exists.
        /// </summary>
        public bool CanDispose()
        {
            return _hubInterconnect?.CanDispose() ?? true;
        }

        private bool _disposedValue;

        /// <summary>
        /// When the transport refuses disposal, the user is told exit is not allowed and
        /// _disposedValue stays false, so a later call can try again. The flag is set before
        /// cleanup, so a nested or repeated call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!CanDispose())
            {
                _notifications.Show(BoostResource.BSDS_Exit_Not_Allowed, NotificationButtons.Ok, NotificationTypes.GenericError);
                return;
            }

            if (!_disposedValue)
            {
                _disposedValue = true;
                if (disposing)
                {
                    if (_hubInterconnect != null)
                    {
                        // Unsubscribing before Dispose keeps the transport's shutdown status
                        // changes from being forwarded to bindings.
                        _hubInterconnect.PropertyChanged -= OnInterconnectPropertyChanged;
                        _hubInterconnect.Dispose();
                        _hubInterconnect = null;
                    }

                    _taskbarIcon?.Dispose();
                    _taskbarIcon = null;
                }
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion IDisposable
    }
}
