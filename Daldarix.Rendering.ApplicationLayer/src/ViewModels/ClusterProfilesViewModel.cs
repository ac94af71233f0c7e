/*
 * Manages a list of saved cluster profiles and lets the user create, import, export and remove
 * them, find clusters on the local network, and connect or disconnect the render driver. Profiles
 * are loaded once from the XML data provider into an observable collection, and each change that
 * should persist saves the whole collection back through the same provider. To connect, the code
 * copies the selected profile into the user settings and then asks the render driver to
 * reinitialize from those settings, so the settings carry the connection from this view model to
 * the driver. Status polling, discovery and connecting run on background tasks, and results that
 * touch bound state are posted back through the dispatcher. The driver and renderer events are
 * hooked in OnBuiltUp and unhooked in OnTearingDown, and their handlers only re-raise property
 * notifications so that the view reads live status again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Xml.Linq;
using System.Xml.Serialization;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Net;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Interfaces.Iray;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.Raytrace.Drawing;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.OptionsResources;
using Microsoft.Practices.ObjectBuilder;
using Daldarix.Presentation.BasicControls;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using Daldarix.Rendering.ApplicationLayer.ClusterProfiles;
using Daldarix.UI.Options;
using Daldarix.VizBoost.Common.Communication;
using Daldarix.VizBoost.Common.Config;
using Application = System.Windows.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using Point = System.Windows.Point;
using ClusterRenderMode = Daldarix.Common.Interfaces.Neuray.ClusterRenderMode;
using ClusterTransmissionFormat = Daldarix.Common.Interfaces.Neuray.ClusterTransmissionFormat;
using ClusterTransmissionMode = Daldarix.Common.Interfaces.Neuray.ClusterTransmissionMode;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class ClusterProfilesViewModel : DispatcherViewModel, IBuilderAware
    {
        /// <summary>
        /// Loads the stored profile list and saves it again; every change that persists writes the
        /// whole collection back through this provider.
        /// </summary>
        private readonly ClusterProfilesXMLDataProvider clusterProfilesDataProvider;
        private readonly INotifications notifications;
        private readonly IUserSettings userSettings;
        private readonly IRendererApiManager rendererApiManager;
        private readonly INeurayRenderDriver neurayRenderDriver;
        private readonly IFileDialogManager fileDialogManager;
        private readonly IComposerProductSettings productSettings;
        /// <summary>
        /// Read once at construction, so LogFileLocation does not follow later changes to the log
        /// directory.
        /// </summary>
        private readonly string logFileLocation;

        /// <summary>
        /// Loads the stored profiles and drops null entries and entries without a name. The
        /// connected profile is the first one whose resolved address equals the address saved in
        /// user settings; if none matches, both the connected and the selected profile stay null.
        /// Status polling starts here but is not awaited, because RefreshClusters is async void, so
        /// profiles still show their stored status when the constructor returns.
        /// </summary>
        public ClusterProfilesViewModel(ClusterProfilesXMLDataProvider clusterProfilesDataProvider, INeurayRenderDriver neurayRenderDriver, IUserSettings userSettings,
            INotifications notifications, IRendererApiManager rendererApiManager, IRendererApiProvider rendererApiProvider, IFileDialogManager fileDialogManager,
            IComposerProductSettings productSettings)
        {
            this.clusterProfilesDataProvider = clusterProfilesDataProvider;
            this.notifications = notifications;
            this.userSettings = userSettings;
            this.rendererApiManager = rendererApiManager;
            this.fileDialogManager = fileDialogManager;
            this.neurayRenderDriver = neurayRenderDriver;
            this.productSettings = productSettings;
            logFileLocation = LogManager.LogDirectory;
            var cpcView = clusterProfilesDataProvider.GetClusterProfiles().Where(x => x != null && !string.IsNullOrEmpty(x.ClusterName));
            // Where yields a lazy sequence, so this materializes it once before it is copied into
            // the observable collection.
            var cpCollection = cpcView as IList<ClusterProfile> ?? cpcView.ToList();
            ClusterProfilesCollection = new ObservableCollection<ClusterProfile>(cpCollection);
            connectedClusterProfile = ClusterProfilesCollection.FirstOrDefault(cp => cp.GetResolvedAddress() == userSettings.ClusterAddress);
            // Assigning through the setter also hooks the profile's PropertyChanged handler.
            SelectedClusterProfile = connectedClusterProfile;
            RefreshClusters();
        }
        
        private static readonly Daldarix.Common.Base.Diagnostics.ILog log = LogManager.GetLogger();

        bool _scanning;
        /// <summary>
        /// Bound flag for a scan in progress; the setter raises a notification on every assignment,
        /// even when the value is unchanged.
        /// </summary>
        public bool Scanning
        {
            get { return _scanning; }
            set
            {
                _scanning = value;
                RaiseThisPropertyChanged("Scanning");
            }
        }

        /// <summary>
        /// Success callback of the status poll: shows the formatted connected-machine count and
        /// allows connecting to the profile.
        /// </summary>
        private void OnStatusSuccess(ClusterProfile cp, Daldarix.VizBoost.Common.Config.BoostIrayStatus obj)
        {
            cp.StatusOrNodeCount = string.Format(Daldarix.LocalizationResources.RenderingResources.RenderingOptionsResource.RS_NodeCount, obj.ConnectedMachines);
            cp.CanConnect = true;
        }

        /// <summary>
        /// Called by the object builder once dependencies are in place. The handlers attached here
        /// must be detached in OnTearingDown, because the driver and the renderer manager hold
        /// references to this instance through their events.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            neurayRenderDriver.ClusterStatusChanged += HandleClusterStatusChanged;
            rendererApiManager.RendererInitialized += HandleRendererInitialized;
        }

        /// <summary>
        /// Starting the renderer can change the connection status, so bindings re-read it.
        /// </summary>
        void HandleRendererInitialized(object sender, EventArgs e)
        {
            RaisePropertyChanged("ConnectionStatus");
        }

        /// <summary>
        /// Only re-raises notifications; each named property reads its value from the driver on
        /// demand, so the view gets fresh status when bindings refresh.
        /// </summary>
        void HandleClusterStatusChanged(object sender, EventArgs e)
        {
            log.Debug("cluster status changed handled");
            RaisePropertyChanged("ConnectionStatus");
            RaisePropertyChanged("SelectedClusterStatus");
            RaisePropertyChanged("VcaNodePool");
            RaisePropertyChanged("VcaReservedNodesCount");
            RaisePropertyChanged("VcaConnectedNodesCountText");
        }

        /// <summary>
        /// Must detach exactly the handlers attached in OnBuiltUp.
        /// </summary>
        public void OnTearingDown()
        {
            neurayRenderDriver.ClusterStatusChanged -= HandleClusterStatusChanged;
            rendererApiManager.RendererInitialized -= HandleRendererInitialized;
        }

        #region Properties

        /// <summary>
        /// Bound list of profiles; it is also the collection written to XML on every persisted
        /// change.
        /// </summary>
        [XmlArray(IsNullable = true)]
        public ObservableCollection<ClusterProfile> ClusterProfilesCollection { get; private set; }

        private ClusterProfile selectedClusterProfile;
        public ClusterProfile SelectedClusterProfile
        {
            get { return selectedClusterProfile; }
            set
            {
                // Returning early on the same instance keeps the handler from being attached twice
                // to one profile.
                if (selectedClusterProfile == value) 
                    return;
                
                // Detaching from the old profile first means edits to a profile that is no longer
                // selected do not run the validation and lookup in
                // SelectedClusterProfile_PropertyChanged.
                if (selectedClusterProfile != null)
                    selectedClusterProfile.PropertyChanged -= SelectedClusterProfile_PropertyChanged;

                selectedClusterProfile = value;

                if (selectedClusterProfile != null)
                    selectedClusterProfile.PropertyChanged += SelectedClusterProfile_PropertyChanged;

                // Each of these properties depends on the selection, so bindings must read them
                // again.
                RaisePropertyChanged("ConnectionStatus");
                RaisePropertyChanged("SelectedClusterStatus");
                RaiseThisPropertyChanged("SelectedClusterProfile");
                RaisePropertyChanged("LiveRenderModes");
                RaisePropertyChanged("LiveTransmissionFormats");
                RaisePropertyChanged("VcaConnectedNodesCountText");
            }
        }

        /// <summary>
        /// The profile the driver was last configured from with success; several getters compare it
        /// with the selection by reference.
        /// </summary>
        private ClusterProfile connectedClusterProfile;
        public ClusterProfile ConnectedClusterProfile
        {
            get { return connectedClusterProfile; }
            set
            {
                // The connected name is written to user settings before the field changes; null is
                // stored as an empty string.
                userSettings.ConnectedClusterName = value != null ? value.ClusterName : "";
                connectedClusterProfile = value;
                log.Debug(string.Format("Connected Cluster Profile set to: '{0}'", userSettings.ConnectedClusterName));
                RaiseThisPropertyChanged("ConnectedClusterProfile");
            }
        }

        /// <summary>
        /// Static lists shared by every instance; bindings always receive the same objects.
        /// </summary>
        private static readonly IEnumerable<ClusterRenderMode> _vcaLiveRenderModes = new List<ClusterRenderMode>
        {
            ClusterRenderMode.Iray,
            ClusterRenderMode.Irt
        };
        public IEnumerable<ClusterRenderMode> LiveRenderModes
        {
            get { return _vcaLiveRenderModes; }
        }

        private static readonly IEnumerable<ClusterTransmissionMode> _liveTransmissionModes = new List<ClusterTransmissionMode>
        {
            ClusterTransmissionMode.Streaming,
            ClusterTransmissionMode.Synchronous
        };

        /// <summary>
        /// Streaming offers h264 in addition to the three formats allowed for synchronous
        /// transmission.
        /// </summary>
        private static readonly IEnumerable<ClusterTransmissionFormat> _streamingTransmissionFormats = new List<ClusterTransmissionFormat>
        {
            ClusterTransmissionFormat.Jpg,
            ClusterTransmissionFormat.Lossless,
            ClusterTransmissionFormat.Png,
            ClusterTransmissionFormat.h264
        };

        private static readonly IEnumerable<ClusterTransmissionFormat> _synchronousTransmissionFormats = new List<ClusterTransmissionFormat>
        {
            ClusterTransmissionFormat.Jpg,
            ClusterTransmissionFormat.Lossless,
            ClusterTransmissionFormat.Png
        };

        /// <summary>
        /// With no selection the streaming list is returned. A selected profile whose mode is
        /// anything other than Streaming gets the three-item list without h264; for example,
        /// Synchronous yields Jpg, Lossless and Png.
        /// </summary>
        public IEnumerable<ClusterTransmissionFormat> LiveTransmissionFormats
        {
            get
            {
                return SelectedClusterProfile == null
                    ? _streamingTransmissionFormats
                    : SelectedClusterProfile.ClusterTransmissionMode != ClusterTransmissionMode.Streaming
                        ? _synchronousTransmissionFormats
                        : _streamingTransmissionFormats;
            }
        }

        public IEnumerable<ClusterTransmissionMode> LiveTransmissionModes
        {
            get { return _liveTransmissionModes; }
        }

        /// <summary>
        /// Reads the driver's status live on every get and logs it, so each binding refresh adds a
        /// debug entry.
        /// </summary>
        public ConnectionStatus ConnectionStatus
        {
            get
            {
                log.Debug("JobStatus of cluster: "+neurayRenderDriver.ClusterConnectionStatus.ToString());
                return neurayRenderDriver.ClusterConnectionStatus;
            }
        }

        /// <summary>
        /// Reports the driver's status only when the selected profile is also the connected one.
        /// Any other selection shows Inactive; for example, selecting a second profile while
        /// connected to the first shows Inactive for the second.
        /// </summary>
        public ConnectionStatus SelectedClusterStatus
        {
            get
            {
                if (SelectedClusterProfile != ConnectedClusterProfile)
                    return ConnectionStatus.Inactive;

                var status = ConnectionStatus;
                return status == ConnectionStatus.Inactive ? ConnectionStatus.Inactive : status;
            }
        }

        /// <summary>
        /// Reads and writes the selected profile directly and assumes a profile is selected.
        /// </summary>
        public int RequestedNodes
        {
            get { return SelectedClusterProfile.RequestedNodes; }
            set { SelectedClusterProfile.RequestedNodes = value; }
        }

        /// <summary>
        /// Counts the reserved nodes, then disposes every node object it was given and returns the
        /// count; a null result from the driver counts as zero.
        /// </summary>
        public int VcaReservedNodesCount
        {
            get
            {
                var nodes = neurayRenderDriver.GetReservedVcaNodes();
                if (nodes == null) return 0;

                var count = nodes.Count();

                foreach (var node in nodes)
                {
                    node.Dispose();
                }

                return count;
            }
        }

        /// <summary>
        /// Returns the driver's node sequence as it is, for binding.
        /// </summary>
        public IEnumerable<Daldarix.Common.Interfaces.Neuray.IClusterNode> VcaNodePool
        {
            get { return neurayRenderDriver.GetReservedVcaNodes(); }
        }

        /// <summary>
        /// Checks in order: nothing connected, a selection that differs from the connected profile,
        /// a connected profile not marked IsVcaCluster, and finally the driver state. Only while
        /// the driver is Connected or Connecting does it show the reserved node count, for example
        /// "4" when four nodes are reserved; any other state shows the not-connected text.
        /// </summary>
        public string VcaConnectedNodesCountText
        {
            get
            {
                if (ConnectedClusterProfile == null)
                    return OptionsResource.OW_No_Boost_Cluster_Connected;
                if (SelectedClusterProfile != ConnectedClusterProfile)
                    return OptionsResource.OW_No_Boost_Cluster_Connected;
                if (!ConnectedClusterProfile.IsVcaCluster)
                    return OptionsResource.OW_Not_VCA_Cluster;

                return neurayRenderDriver.ClusterConnectionStatus == ConnectionStatus.Connected || neurayRenderDriver.ClusterConnectionStatus == ConnectionStatus.Connecting
                                    ? VcaReservedNodesCount.ToString()
                                    : OptionsResource.OW_Not_Currently_Connected;
            }
        }

        public string LogFileLocation
        {
            get { return logFileLocation; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// When the product's feature flag below is set, a modal dialog owned by the main window
        /// asks for the cluster type. A result of None creates nothing. Without the flag, the new
        /// profile is always one that is not IsVcaCluster.
        /// </summary>
        private void CreateNewClusterProfile()
        {
            if (productSettings.FeatureSettings.SupportsPowerboostRendering)
            {
                var clusterSelectionView = new ClusterTypeSelectionView { DataContext = this, WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner, Owner = Application.Current.MainWindow };
                clusterSelectionView.ShowDialog();
                var selectionResult = clusterSelectionView.NotificationResult;
                                
                if (selectionResult != ClusterSelectionResult.None)
                {
                    // The suffix counts the existing names that contain the default word; for
                    // example, with two such names present, the new one gets the suffix 2.
                    var newClusterProfile = new ClusterProfile
                    {
                        ClusterName = $"{CommonResource.C_Default} {ClusterProfilesCollection.Count(x => x.ClusterName.Contains(CommonResource.C_Default))}",
                        IsVcaCluster = selectionResult == ClusterSelectionResult.VCA
                    };

                    // The new profile is added and selected, and the whole collection is saved at
                    // once.
                    ClusterProfilesCollection.Add(newClusterProfile);
                    SelectedClusterProfile = newClusterProfile;
                    clusterProfilesDataProvider.SaveClusterProfiles(ClusterProfilesCollection);

                    log.Debug(
                        $"ClusterProfile created and saved to xml ({newClusterProfile.ClusterName}, {selectionResult})");
                }
            }
            else
            {
                var newClusterProfile = new ClusterProfile
                {
                    ClusterName = $"{CommonResource.C_Default} {ClusterProfilesCollection.Count(x => x.ClusterName.Contains(CommonResource.C_Default))}",
                    IsVcaCluster = false
                };

                ClusterProfilesCollection.Add(newClusterProfile);
                SelectedClusterProfile = newClusterProfile;
                clusterProfilesDataProvider.SaveClusterProfiles(ClusterProfilesCollection);

                log.Debug($"ClusterProfile created and saved to xml ({newClusterProfile.ClusterName}, {"Boost"})");
            }
        }

        /// <summary>
        /// Runs on a worker thread, called from ConnectToClusterHandler. If the driver is already
        /// connecting or connected, the user must confirm the switch, and answering No leaves
        /// everything as it is. With no selection, it shows a warning and stops.
        /// </summary>
        private void ConnectToSelectedCluster()
        {
            if (SelectedClusterProfile != null && (neurayRenderDriver.ClusterConnectionStatus == ConnectionStatus.Connecting 
                || neurayRenderDriver.ClusterConnectionStatus == ConnectionStatus.Connected))
                {
                    if (NotificationResult.No == notifications.Show(String.Format(ApplicationLayerResource.CPVM_You_are_allready_connected_Notification, SelectedClusterProfile.ClusterName),NotificationButtons.YesNo, NotificationTypes.GenericWarning))
                       return;                  
                }
            else if (SelectedClusterProfile == null)
            {
                notifications.Show(String.Format(ApplicationLayerResource.CPVM_No_Cluster_Configuration_available_Notification), NotificationButtons.OK, NotificationTypes.GenericWarning);
                return;
            }

             // User settings must be written before reinitializing, because the driver rebuilds
             // its cluster connection from those settings and not from the profile.
             OverwriteUserSettingsWithProfile(SelectedClusterProfile);
             RaisePropertyChanged("ConnectionStatus");
             if(neurayRenderDriver.ReinitializeClusterFromUserSettings())
             {
                 // Only a successful reinitialize marks the selected profile as connected; on
                 // failure, the profile that was connected before stays recorded.
                 ConnectedClusterProfile = SelectedClusterProfile;
                 RaisePropertyChanged("ConnectionStatus");

                 // Starts the renderer if it was not running; which message appears below depends
                 // on whether it is running afterwards.
                 if (!rendererApiManager.IsInitialized)
                 {
                     rendererApiManager.InitializeRenderer(true);
                 }

                 if (rendererApiManager.IsInitialized)
                 {
                    // Notifications are posted to the dispatcher because this method runs off the
                    // UI thread.
                    Dispatcher.BeginInvoke((System.Action)(() => notifications.Show(String.Format(ApplicationLayerResource.CPVM_Connection_established_Notification, userSettings.ClusterAddress), NotificationButtons.OK, NotificationTypes.GenericInformation)));
                 }
                 else
                 {
                    Dispatcher.BeginInvoke((System.Action)(() => notifications.Show(String.Format(OptionsResource.OW_Boost_Cluster_has_been_set_Notification, userSettings.ClusterName), NotificationButtons.OK, NotificationTypes.GenericInformation)));
                 }
             }
             else
             {
                 Dispatcher.BeginInvoke((System.Action)(() => notifications.Show(String.Format(ApplicationLayerResource.CPVM_Connection_Failed_Notification), NotificationButtons.OK, NotificationTypes.GenericError)));
             }
        }

        /// <summary>
        /// Sets the cluster name and address in user settings to their non-clustered values,
        /// forgets the connected profile, and lets the driver rebuild from those settings. The
        /// outcome is only logged, and any exception is logged and not rethrown, so callers get no
        /// result.
        /// </summary>
        public void DisconnectSelectedCluster()
        {
            try
            {
                OverwriteUserSettingsWithNonClusteredProfile();
                ConnectedClusterProfile = null;
                bool success = neurayRenderDriver.ReinitializeClusterFromUserSettings();

                if (success)
                {
                    log.Debug("Successfully disconnected from cluster.");
                }
                else
                {
                    log.Warn("Failed to disconnect from cluster.");
                }
            }
            catch (Exception e)
            {
                log.Error(string.Format("An error occured while disconnecting from {0}: {1}", SelectedClusterProfile.ClusterName, e.Message));
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first access and cached, so every binding gets the same
        /// instance.
        /// </summary>
        private ICommand refreshClustersCommand;
        public ICommand RefreshClustersCommand
        {
            get
            {
                return refreshClustersCommand ?? (refreshClustersCommand = new DelegateCommand(RefreshClusters));
            }
        }

        /// <summary>
        /// Polls each profile's status on a background task. Profiles without an address are
        /// skipped and keep the status they had. IsVcaCluster profiles get a fixed label and are
        /// allowed to connect without polling. Every other profile is first set to Offline; the
        /// status proxy is then called with a success callback that fills in the node count and a
        /// failure callback that shows an error and blocks connecting.
        /// </summary>
        private async void RefreshClusters()
        {
           await Task.Run(() =>
                {
                    foreach (var profile in ClusterProfilesCollection)
                    {
                        if (profile == null || string.IsNullOrEmpty(profile.Address))
                            continue;

                        if (profile.IsVcaCluster)
                        {
                            profile.StatusOrNodeCount = "VCA";
                            profile.CanConnect = true;
                            continue;
                        }

                        
                        // The poll targets the profile's web UI root, not the address used for
                        // connecting.
                        var boostRootAddress = profile.GetBoostWebUiRootAddress();
                        profile.StatusOrNodeCount = OptionsResource.OW_Offline;
                        var newProfile = profile;
                        // The callbacks can run after the loop has moved on; each one updates the
                        // profile of its own iteration.
                        BoostStatusProxy.TryGetStatus(boostRootAddress,
                                                        (bs) => { OnStatusSuccess(profile, bs); },
                                                        (e) => { newProfile.CanConnect = false; newProfile.StatusOrNodeCount = CommonResource.C_Error; });
                    }
                });
        }

        private ICommand connectToClusterCommand;
        public ICommand ConnectToClusterCommand
        {
            get
            {
                return connectToClusterCommand ?? (connectToClusterCommand = new DelegateCommand(ConnectToClusterHandler));
            }
        }

        /// <summary>
        /// Shows a wait cursor while the connection runs on a worker thread. After the await, the
        /// code runs on the UI thread again, where it restores the cursor and re-raises the
        /// dependent properties for the bindings.
        /// </summary>
        private async void ConnectToClusterHandler()
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            await Task.Run(() => { ConnectToSelectedCluster(); });
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Arrow;

            RaisePropertyChanged("ConnectionStatus");
            RaisePropertyChanged("SelectedClusterStatus");
            RaisePropertyChanged("SelectedClusterProfile");
            RaisePropertyChanged("LiveRenderModes");
            RaisePropertyChanged("LiveTransmissionFormats");
            RaisePropertyChanged("VcaConnectedNodesCountText");
        }

        private ICommand disconnectFromClusterCommand;
        public ICommand DisconnectFromClusterCommand
        {
            get
            {
                return disconnectFromClusterCommand ?? (disconnectFromClusterCommand = new DelegateCommand(DisconnectFromClusterHandler));
            }
        }

        private void DisconnectFromClusterHandler()
        {
            DisconnectSelectedCluster();
        }

        private ICommand addNewClusterProfileCommand;
        public ICommand AddNewClusterProfileCommand
        {
            get
            {
                return addNewClusterProfileCommand ?? (addNewClusterProfileCommand = new DelegateCommand(AddNewClusterProfileHandler));
            }
        }
        
        private void AddNewClusterProfileHandler()
        {
            CreateNewClusterProfile();
        }

        private ICommand removeClusterProfileCommand;
        public ICommand RemoveClusterProfileCommand
        {
            get
            {
                return removeClusterProfileCommand ?? (removeClusterProfileCommand = new DelegateCommand(RemoveClusterProfileHandler));
            }
        }

        /// <summary>
        /// Asks for confirmation first. Removing the connected profile overwrites user settings
        /// with the values of a new, empty ClusterProfile, so the saved settings no longer name the
        /// removed cluster. The collection is then saved without it.
        /// </summary>
        private void RemoveClusterProfileHandler()
        {
            if (SelectedClusterProfile == null)
                return;

            if (notifications.Show(string.Format(ApplicationLayerResource.CPVM_sure_you_want_to_remove_Notification, SelectedClusterProfile.ClusterName),
                                   NotificationButtons.YesNo, NotificationTypes.GenericQuestion) == NotificationResult.Yes)
            {
                if (SelectedClusterProfile == ConnectedClusterProfile)
                    OverwriteUserSettingsWithProfile(new ClusterProfile());

                ClusterProfilesCollection.Remove(SelectedClusterProfile);
                clusterProfilesDataProvider.SaveClusterProfiles(ClusterProfilesCollection);
            }
        }


        private ICommand scanForLocalClustersCommand;
        public ICommand ScanForLocalClustersCommand
        {
            get
            {
                return scanForLocalClustersCommand ?? (scanForLocalClustersCommand = new DelegateCommand(AsyncScanForLocalClustersCommandHandler));
            }
        }

        /// <summary>
        /// Scanning stays true for the whole scan, which takes about five seconds of listening plus
        /// processing, so the view can show progress.
        /// </summary>
        private async void AsyncScanForLocalClustersCommandHandler()
        {
            Scanning = true;
            await Task.Run(() => ScanForLocalClustersCommandHandler());
            Scanning = false;
        }

        private static XmlSerializer payloadSerializer = null;
        /// <summary>
        /// The serializer is built on first use and kept in a static field shared by all instances,
        /// because constructing an XmlSerializer for a type is costly.
        /// </summary>
        private XmlSerializer PayloadSerializer
        {
            get
            {
                XmlSerializer serializer = payloadSerializer ?? new XmlSerializer(typeof(BoostDiscoveryProtocolPayload));
                payloadSerializer = serializer;

                return serializer;
            }
        }

        /// <summary>
        /// Broadcasts a discovery request, collects replies for a fixed time window, and turns each
        /// newly found cluster into a profile. Replies are grouped by the cluster-head hostname
        /// they report, so several nodes of one cluster produce a single profile.
        /// </summary>
        private void ScanForLocalClustersCommandHandler()
        {
            var broadcaster = new BroadcastDiscoveryService();
            var foundPayloads = new List<Tuple<IPAddress, BoostDiscoveryProtocolPayload>>();

            broadcaster.NewBroadcasterEvent += (ep, payload) =>
            {
                BoostDiscoveryProtocolPayload pLoad;
                try
                {
                    // XmlSerializer reports malformed input as InvalidOperationException. Such
                    // replies, and replies whose root is another type, are logged and dropped.
                    pLoad = PayloadSerializer.Deserialize(new StringReader(payload)) as BoostDiscoveryProtocolPayload;
                }
                catch (InvalidOperationException)
                {
                    pLoad = null;
                }

                if (pLoad == null)
                {
                    log.Warn("Cluster Broadcast Discovery got a reply with an invalid payload '" + payload + "'. Payload should be an xml serialized BoostDiscoveryProtocolPayload object.");
                    return;
                }

                // The sender's IP is kept with the payload, because the profile address is built
                // from the sender address, not from a hostname.
                foundPayloads.Add(new Tuple<IPAddress, BoostDiscoveryProtocolPayload>(ep.Address, pLoad));
            };

            broadcaster.StartLooking(VizBoostCommonParameters.UdpBroadcastDiscoveryReceiverPort, VizBoostCommonParameters.UdpBroadcastDiscoveryServicePort);

            NetworkListener.StartListenerThread();

            // Let the service listen for five seconds
            Thread.Sleep(5000);

            // Stops the broadcaster when the window ends; replies that arrive later are not
            // collected.
            broadcaster.Shutdown();

            var addedAny = false;

            var payoaddGroups = from pl in foundPayloads
                                group pl by pl.Item2.ClusterHeadHostname;

            foreach (var clusterGroup in payoaddGroups)
            {
                // A whole cluster is skipped when any of its replying nodes resolves to the
                // address of an existing profile.
                if (clusterGroup.Any(cg => ClusterProfilesCollection.Any(cp => cp.GetResolvedAddress() == ClusterProfile.GetResolvedAddressFrom(false, cg.Item1.ToString()))))
                    continue;

                // LINQ to check the local hostname is the same as the cluster head, in which case we take that one
                var useTuple = clusterGroup.FirstOrDefault(cg => cg.Item2.LocalHostname == cg.Item2.ClusterHeadHostname);

                // If the head itself did not reply, the first reply in the group is used. For
                // example, if a worker and the head both reply and name the same head, the head's
                // reply is chosen, and its IP followed by a colon and its reported port becomes
                // the address.
                if (useTuple == null)
                    useTuple = clusterGroup.First();

                // Discovered clusters are always stored as profiles that are not IsVcaCluster,
                // named from the local cluster name in the payload.
                var newClusterProfile = new ClusterProfile
                    {
                        Address = useTuple.Item1 + ":" + useTuple.Item2.BoostPort,
                        ClusterName = useTuple.Item2.ClusterNameLocal,
                        IsVcaCluster = false
                    };

                addedAny = true;

                // The bound collection is changed through the dispatcher because this code runs on
                // a worker thread.
                Dispatcher.BeginInvoke((System.Action)(() => ClusterProfilesCollection.Add(newClusterProfile)));
            }

            // Queued after every add at the same priority, so the dispatcher runs it once the new
            // profiles are in the collection. It saves only when something was added, refreshes
            // statuses when any valid reply arrived, and otherwise tells the user that no servers
            // were found.
            Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    if (addedAny)
                    {
                        clusterProfilesDataProvider.SaveClusterProfiles(ClusterProfilesCollection);
                        log.Debug("ClusterProfiles saved to xml.");
                    }

                    if (foundPayloads.Any())
                    {
                        RefreshClusters();
                    }
                    else
                    {
                        notifications.Show(OptionsResource.OW_No_Boost_Servers, NotificationButtons.OK, NotificationTypes.AssetInformation);
                    }
                }));
        }

        /// <summary>
        /// Validates the selected profile as it is edited. For IsVcaCluster profiles, a change to
        /// the address, username or password allows connecting only while the username, cluster
        /// name, password and address are all non-empty.
        /// </summary>
        private void SelectedClusterProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedClusterProfile == null)
                return;

            if (SelectedClusterProfile.IsVcaCluster)
            {
                if (e.PropertyName == "Address" ||
                e.PropertyName == "Username" ||
                e.PropertyName == "Password")
                {
                    if (!string.IsNullOrEmpty(SelectedClusterProfile.Username) && !string.IsNullOrEmpty(SelectedClusterProfile.ClusterName) && !string.IsNullOrEmpty(SelectedClusterProfile.Password) && !string.IsNullOrEmpty(SelectedClusterProfile.Address))
                    {
                        SelectedClusterProfile.CanConnect = true;
                        return;
                    }
                    else
                    {
                        SelectedClusterProfile.CanConnect = false;
                        return;
                    }
                }

            }

            // For other profiles, an address change on a profile that has a name blocks
            // connecting. The code then queries the cluster's web UI for its configuration, to
            // confirm the address and fill in the name and bridge port.
            if (e.PropertyName == "Address" && !SelectedClusterProfile.IsVcaCluster && !string.IsNullOrEmpty(SelectedClusterProfile.ClusterName))
            {
                try
                {
                    // The profile is captured so the reply updates the profile that was edited,
                    // even if the selection changes before the reply arrives.
                    var operatingProfile = SelectedClusterProfile;
                    operatingProfile.CanConnect = false;

                    var bridgeUri = new UriBuilder(SelectedClusterProfile.GetResolvedAddress()).Uri;
                    var clusterPort = bridgeUri.Port;

                    string hostname = bridgeUri.Host;

                    IPAddress ip;
                    // Only literal IP hosts are queried; a host name returns here and leaves
                    // CanConnect false.
                    if (!IPAddress.TryParse(hostname, out ip))
                    {
                        return;
                    }

                    // The configuration is read from the web UI port, not from the port in the
                    // profile address.
                    string statusUrl = "http://" + hostname + ":" + VizBoostCommonParameters.VizBoostWebUiHttpPort + "/config";
                    if (!Uri.IsWellFormedUriString(statusUrl, UriKind.Absolute))
                    {
                        return;
                    }

                    var req = HttpWebRequest.CreateHttp(statusUrl);
                    req.Accept = "application/xml";
                    req.BeginGetResponse((res) =>

                    {
                        try
                        {
                            var resp = req.EndGetResponse(res) as HttpWebResponse;

                            if (resp.StatusCode == HttpStatusCode.OK)
                            {
                                using (var sr = new StreamReader(resp.GetResponseStream(), System.Text.Encoding.UTF8))
                                {
                                    var xDoc = XElement.Parse(sr.ReadToEnd());

                                    var clusterEle = xDoc.Element("{http://schemas.datacontract.org/2004/07/Daldarix.VizBoost.Common.Config}ClusterName");
                                    if (clusterEle == null)
                                    {
                                        clusterEle = xDoc.Element("{http://schemas.datacontract.org/2004/07/Daldarix.VizBoost.WebUi}ClusterName");
                                    }
                                    var brdigePortEle = xDoc.Element("{http://schemas.datacontract.org/2004/07/Daldarix.VizBoost.Common.Config}BridgePort");
                                    // Stays 0 when the element is missing or its text does not
                                    // parse, because TryParse writes 0 on failure.
                                    var bridgePort = 0;
                                    try
                                    {
                                        if (brdigePortEle != null)
                                        {
                                            var bridgePortStr = brdigePortEle.Value;
                                            int.TryParse(bridgePortStr, out bridgePort);
                                        }
                                    }
                                    catch (FormatException)
                                    {
                                        // Don't care, the bridgePort should not be 0 in any case but the config is broken if that happens.
                                    }

                                    // Nothing changes unless the configuration names a cluster,
                                    // under either of the two XML namespaces checked above.
                                    if (clusterEle != null && !string.IsNullOrEmpty(clusterEle.Value))
                                    {
                                        // For example, an address typed as host:9000 while the
                                        // configuration reports bridge port 8000 is left as typed,
                                        // and CanConnect stays false.
                                        if (operatingProfile.Address.Contains(":") && clusterPort != bridgePort)
                                        {
                                            // Don't override ports if the user has decided to use one
                                            return;
                                        }

                                        // Updates run on the dispatcher because this callback
                                        // arrives on a worker thread. The address is rewritten to
                                        // the host plus the bridge port when the two ports differ,
                                        // and the profile takes the cluster's own name.
                                        Dispatcher.BeginInvoke((System.Action)(() =>
                                        {
                                            // Force Bridge Port on the values
                                            if (bridgePort != clusterPort)
                                            {
                                                operatingProfile.Address = hostname + ":" + bridgePort;
                                            }

                                            operatingProfile.CanConnect = true;
                                            operatingProfile.ClusterName = clusterEle.Value;
                                        }));
                                    }

                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }, null);
                }
                catch (Exception)
                {
                }
            }
        }

        private ICommand openClusterConfigurationWebpageCommand;
        public ICommand OpenClusterConfigurationWebpageCommand
        {
            get
            {
                return openClusterConfigurationWebpageCommand ?? (openClusterConfigurationWebpageCommand = new DelegateCommand(OpenClusterConfigurationWebpageCommandHandler));
            }
        }

        /// <summary>
        /// Opens the configuration page of the selected profile's web UI with the system's default
        /// handler. IsVcaCluster profiles are ignored, and an empty resolved address gets a warning
        /// instead.
        /// </summary>
        private void OpenClusterConfigurationWebpageCommandHandler()
        {
            if (SelectedClusterProfile == null || SelectedClusterProfile.IsVcaCluster)
                return;

            if (!SelectedClusterProfile.GetResolvedAddress().Equals(string.Empty))
            {
                var startInfo = new System.Diagnostics.ProcessStartInfo(SelectedClusterProfile.GetBoostWebUiRootAddress() + "/config.html");
                System.Diagnostics.Process.Start(startInfo);
            }
            else
            {
                notifications.Show(ApplicationLayerResource.CPVM_Please_insert_valid_Address_Notification, NotificationButtons.OK, NotificationTypes.GenericWarning);
            }
        }

        private ICommand openClusterConfigurationFileCommand;

        public ICommand OpenClusterConfigurationFileCommand
        {
            get { return openClusterConfigurationFileCommand ?? (openClusterConfigurationFileCommand = new DelegateCommand(OpenClusterConfigurationFileCommandHandler)); }
        }

        /// <summary>
        /// Imports profiles from a chosen file and skips any whose resolved address already appears
        /// in the collection; because the collection grows during the loop, duplicates within the
        /// file are skipped too. If no profile was selected, the first profile becomes selected.
        /// </summary>
        private void OpenClusterConfigurationFileCommandHandler()
        {
            if (fileDialogManager.OpenBoostConfigurationFileDialog.ShowDialog() == DialogResult.OK)
            {
                var clusterProfiles = ClusterProfilesXMLDataProvider.GetClusterProfilesFrom(fileDialogManager.OpenBoostConfigurationFileDialog.FileName);

                if (clusterProfiles != null)
                {
                    foreach (var clusterProfile in clusterProfiles)
                    {
                        if (ClusterProfilesCollection.All(existingProfile => existingProfile.GetResolvedAddress() != clusterProfile.GetResolvedAddress()))
                        {
                            ClusterProfilesCollection.Add(clusterProfile);
                        }
                    }

                    if (SelectedClusterProfile == null)
                        SelectedClusterProfile = ClusterProfilesCollection.FirstOrDefault();
                }
            }
        }

        private ICommand saveClusterConfigurationFileCommand;

        public ICommand SaveClusterConfigurationFileCommand
        {
            get { return saveClusterConfigurationFileCommand ?? (saveClusterConfigurationFileCommand = new DelegateCommand(SaveClusterConfigurationFileCommandHandler)); }
        }

        /// <summary>
        /// Writes the whole collection to the chosen file, separate from the provider's own store.
        /// </summary>
        private void SaveClusterConfigurationFileCommandHandler()
        {
            if (fileDialogManager.SaveBoostConfigurationFileDialog.ShowDialog() == DialogResult.OK)
            {
                ClusterProfilesXMLDataProvider.SaveClusterProfilesTo(ClusterProfilesCollection, fileDialogManager.SaveBoostConfigurationFileDialog.FileName);
            }
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Copies each connection-related field of the profile into user settings, which the driver
        /// reads when it reinitializes. The enum casts map between matching types in different
        /// namespaces by numeric value, so their members must keep the same underlying values.
        /// </summary>
        public void OverwriteUserSettingsWithProfile(ClusterProfile newProfile)
        {
            userSettings.ClusterName = newProfile.ClusterName;
            // The resolved address is stored; the constructor compares against this value to find
            // the connected profile on the next start.
            userSettings.ClusterAddress = newProfile.GetResolvedAddress();
            userSettings.ClusterUsername = newProfile.Username;
            userSettings.ClusterPassword = newProfile.Password;
            userSettings.IsVcaCluster = newProfile.IsVcaCluster;
            userSettings.ClusterRenderMode = (Common.Interfaces.Iray.ClusterRenderMode)newProfile.ClusterRenderMode;
            userSettings.ClusterTransmissionMode = (Common.Interfaces.Raytrace.ClusterTransmissionMode)newProfile.ClusterTransmissionMode;
            userSettings.ClusterTransmissionFormat = (Common.Interfaces.Raytrace.ClusterTransmissionFormat)newProfile.ClusterTransmissionFormat;
            userSettings.ClusterBitrate = (float)(int)newProfile.StreamingBitrate;
            userSettings.ClusterFrameRate = newProfile.MaximumFrameRate;
            userSettings.ClusterLatency = newProfile.Latency;
            userSettings.MaxClusterNodesToReserve = newProfile.RequestedNodes;
        }

        /// <summary>
        /// Sets only the name and the address; the other cluster fields keep the values of the last
        /// profile written.
        /// </summary>
        public void OverwriteUserSettingsWithNonClusteredProfile()
        {
            userSettings.ClusterName = "none";
            userSettings.ClusterAddress = "";
        }
        #endregion Private Methods
    }
}
