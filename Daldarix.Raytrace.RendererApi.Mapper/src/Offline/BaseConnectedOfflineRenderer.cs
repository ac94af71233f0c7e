/*
 * Runs an external offline renderer process and drives it over a loopback TCP link. StartProcess
 * launches the executable with a port argument and starts a background monitor thread. That thread
 * connects to the port, subscribes to the renderer's messages and sends the render definition.
 * Meanwhile StartProcess blocks its caller, polling shared flags until the work completes or
 * fails, a Kill arrives, the monitor fails, or nothing happens for too long. Message handlers
 * update bindable properties, which also refresh an activity timestamp, and set the flags that end
 * the wait. When the wait ends, StartProcess tells the monitor to tear down, gives the process
 * time to exit, kills it if needed and raises at most one outcome event.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Threading;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Net;
using Daldarix.Common.Base.Process;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Base.Diagnostics;
using Image = Daldarix.Exchange.Imaging.Types.Image;
using ImageBuffer = Daldarix.Exchange.Imaging.Types.ImageBuffer;
using ImageBufferFormat = Daldarix.Exchange.Imaging.Types.ImageBufferFormat;
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Properties;
using Daldarix.Common.Base.Exceptions;

namespace Daldarix.Raytrace.RendererApi.Mapper.Offline
{
    /// <summary>
    /// Wraps one run of the offline renderer; StartProcess is the blocking entry point, and the
    /// command methods below act on the connection the monitor thread holds while StartProcess
    /// waits.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class BaseConnectedOfflineRenderer : DispatcherObject, IConnectedOfflineRenderer, INotifyPropertyChanged
    {
        /// <summary>
        /// Created by the monitor thread, replaced on each failed connect attempt and set to null
        /// at teardown; commands send through whatever instance it holds at that moment.
        /// </summary>
        protected NetGlobSocketTCP tcpConnection;
        /// <summary>
        /// Holds the thread running RunMonitorThread; that thread clears it when it finishes.
        /// </summary>
        protected Thread monitorThread;

        /// <summary>
        /// False until the render definition has been sent; Kill uses it to choose between killing
        /// the process and asking the renderer to stop.
        /// </summary>
        protected bool commandSent;
        /// <summary>
        /// Set only by the completion message; the connection-killed handler reads it so a socket
        /// closing after a finished render is not counted as a monitor failure.
        /// </summary>
        protected bool renderCompleted;
        protected float currentProgress;
        protected JobStatus currentState;
        protected Int2 currentResolution;

        protected int framesRendered;
        protected int animationFrameCompleted;
        protected TimeSpan elapsedTime;

        /// <summary>
        /// Set by Kill; ends the wait in StartProcess and suppresses the disconnected event.
        /// </summary>
        private bool cancellationRequested;
        /// <summary>
        /// Set when the process is missing or has exited while connecting, when process state
        /// cannot be read, or when the socket dies before completion; ends the wait in
        /// StartProcess.
        /// </summary>
        protected bool monitorFailed;

        /// <summary>
        /// Ends the wait and makes StartProcess raise RenderComplete, with completedRenderData
        /// supplying the output names and directory.
        /// </summary>
        protected bool workCompleted;
        protected CRenderComplete completedRenderData;

        /// <summary>
        /// Polled by the monitor thread; once true it unsubscribes, disposes the connection and
        /// stops the listener thread.
        /// </summary>
        protected bool doneMonitoring;
        /// <summary>
        /// Set, together with the code and message below, by a failure message or by the licensing
        /// exit code; StartProcess copies them into RenderFailed.
        /// </summary>
        protected bool workFailed;
        private RendererErrorCodeEnum rendererFailureErrorCode;
        private string rendererFailureErrorMessage;
        /// <summary>
        /// Written by the pause methods and read by the StartProcess loop; while true the
        /// inactivity timeout is not checked.
        /// </summary>
        private volatile bool isPaused;

        private static readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// The elapsed time is compared with &gt;, so a value of 0 ends the wait on the first poll
        /// that finds any time passed since the last activity.
        /// </summary>
        public int MaxRenderInactivityInSeconds { get; set; }
        /// <summary>
        /// Refreshed on every property change, on unpause and once after launch; StartProcess
        /// compares it against MaxRenderInactivityInSeconds.
        /// </summary>
        private DateTime lastActivityTimeStamp = DateTime.Now;

        public BaseConnectedOfflineRenderer()
        {
            ProcessLauncher = new ProcessLauncher();
        }

        public BaseConnectedOfflineRenderer(IProcessLauncher launcher)
        {
            // A null launcher falls back to a new ProcessLauncher, so StartProcess, Kill and the
            // monitor thread always have an instance to call.
            IProcessLauncher processLauncher = launcher;
            if(launcher == null)
            {
                processLauncher = new ProcessLauncher();
            }

            ProcessLauncher = processLauncher;
        }

        /// <summary>
        /// StartProcess, Kill and the monitor thread each read whatever instance this holds at the
        /// time of the call.
        /// </summary>
        public IProcessLauncher ProcessLauncher { get; set; }

        #region IDataProvider Members
        /// <summary>
        /// Every setter in this region goes through RaiseThisPropertyChanged, so each update from
        /// the renderer also counts as activity for the inactivity timeout.
        /// </summary>
        public float CurrentProgress
        {
            get => this.currentProgress;
            set
            {
                this.currentProgress = value;
                this.RaiseThisPropertyChanged();
            }
        }

        public JobStatus JobStatus
        {
            get => this.currentState;
            set
            {
                this.currentState = value;
                this.RaiseThisPropertyChanged();
            }
        }

        public Int2 CurrentResolution
        {
            get => this.currentResolution;
            set
            {
                this.currentResolution = value;
                this.RaiseThisPropertyChanged();
            }
        }


        /// <summary>
        /// Raised through RaisePropertyChanged, which refreshes the activity timestamp before
        /// notifying.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        // Event Definitions
        public event EventHandler<RenderCompletionEventArgs> RenderComplete;
        public event EventHandler<RenderFailureEventArgs> RenderFailed;
        public event EventHandler<RemotePreviewEventArgs> ThumbnailComplete;
        /// <summary>
        /// Raised at the end of StartProcess when the wait ended through monitor failure or
        /// inactivity; dropped after a Kill.
        /// </summary>
        public event EventHandler RendererDisconnectedOrKilled;
        /// <summary>
        /// Raised for each save-complete message, carrying the one saved file and its directory.
        /// </summary>
        public event EventHandler<RenderCompletionEventArgs> RenderSaveRequestComplete;

        /// <summary>
        /// When null or empty, the executable path comes from the default lookup; otherwise it is
        /// resolved under this directory.
        /// </summary>
        public string OfflineRendererAbsoluteDirectory { get; set; }

        public int FramesRendered
        {
            get => this.framesRendered;
            set
            {
                this.framesRendered = value;
                this.RaiseThisPropertyChanged();
            }
        }

        public TimeSpan ElapsedTime
        {
            get => this.elapsedTime;
            set
            {
                this.elapsedTime = value;
                this.RaiseThisPropertyChanged();
            }
        }

        public int AnimationFrameCompleted
        {
            get => this.animationFrameCompleted;
            set
            {
                this.animationFrameCompleted = value;
                RaiseThisPropertyChanged();
            }
        }

        /// <summary>
        /// Blocks the calling thread for the whole run; renderOutputSettings must be non-null,
        /// while productSettings and commandLine only add flags when present.
        /// </summary>
        public virtual void StartProcess(IRenderOutputSettings renderOutputSettings, IProductSettings productSettings,
            IRenderDeviceConfiguration deviceConfiguration, ICommandLine commandLine)
        {
            // The same port goes to the renderer as its -tcp argument and to the monitor thread,
            // which connects to it on the loopback address.
            int listeningPort = TCPListener.FindOpenListeningPort(12345);

            // Determine the expected location of the offline-renderer.
            string offlineRendererPath = string.IsNullOrEmpty(OfflineRendererAbsoluteDirectory) ? OfflineRendererStarter.GetOfflineRendererConsoleExecutablePath()
                : OfflineRendererStarter.GetOfflineRendererConsoleExecutablePath(OfflineRendererAbsoluteDirectory);

            // For example a port of 50000 gives "-tcp 50000"; the flags below are appended to this
            // string.
            string offlineRendererArgs = "-tcp " + listeningPort;

            if (renderOutputSettings.QualitySettings.RenderingMethod == RenderingMethodEnum.Cluster)
            {
                // ClusterHeadNode is read as host:port; "node1:5000" splits into "node1" and
                // "5000" and adds the boost argument, while "node1" alone or a non-numeric port
                // adds nothing.
                string[] split = renderOutputSettings.ClusterHeadNode.Split(':');
                int boostPort;
                if (split.Length > 1 && int.TryParse(split[1], out boostPort))
                {
                    offlineRendererArgs = offlineRendererArgs + RenderPresets.BoostCommandLineArgument(split[0], boostPort);
                }
            }

            // Settings that are null or not IRenderingProductSettings leave renderingSettings
            // null, so no trial flag is added.
            IRenderingSettings renderingSettings = (productSettings as IRenderingProductSettings)?.RenderingSettings;
            if (renderingSettings != null && renderingSettings.ApplyTrialWatermark)
            {
                offlineRendererArgs = offlineRendererArgs + " -trial";
            }

            // Only the presence of the multigpu option is checked; its value is not used.
            if (commandLine != null)
            {
                if (commandLine.GetOption("multigpu") != null)
	            {
                    offlineRendererArgs = offlineRendererArgs + " -multigpu";                                        
	            }
            }

            // Reset so that, until the monitor thread sends the definition, Kill ends the process
            // directly instead of sending a stop request.
            commandSent = false;

            Log.Info(string.Format("Launching OfflineRenderer with args from {0} with args {1}", offlineRendererPath, offlineRendererArgs));

            // A launch failure is only logged; the monitor thread still starts and, if no process
            // is recorded, sets monitorFailed after its first failed connect.
            try
            {
                Log.InfoFormat("Launching with IProcessor Type : {0}", ProcessLauncher);
                ProcessLauncher.LaunchProcess(offlineRendererPath, offlineRendererArgs, true);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Failed to launch process: {0} {1} - {2}", offlineRendererPath, offlineRendererArgs, ex);
            }

            // Do monitoring in a thread
            this.monitorThread = new Thread(this.RunMonitorThread);
            this.monitorThread.Name = "Connected Offline Renderer Monitor Thread";
            this.monitorThread.Priority = ThreadPriority.Lowest;
            this.monitorThread.IsBackground = true;
            // Packed in the order RunMonitorThread unpacks: port, output settings, device
            // configuration.
            this.monitorThread.Start(new object[] {listeningPort, renderOutputSettings, deviceConfiguration});

            // Wait until something happens
            Thread.Sleep(500);
            // Resetting here makes the inactivity limit count from after launch, not from
            // construction of this object.
            lastActivityTimeStamp = DateTime.Now;
            bool inactivityTimeExceeded = false;
            // Exits on the first of five conditions, polled every 50 ms; while paused,
            // inactivityTimeExceeded keeps its last value, which is false since true would have
            // ended the loop.
            while (!this.workCompleted && !this.cancellationRequested && !workFailed && !inactivityTimeExceeded && !this.monitorFailed)
            {
                Thread.Sleep(50);
                if(!isPaused)
                    inactivityTimeExceeded = (DateTime.Now - lastActivityTimeStamp).TotalSeconds > MaxRenderInactivityInSeconds;
            }

            // Tells the monitor thread to tear down; this matters after a cancellation or timeout,
            // where no handler has set the flag.
            this.doneMonitoring = true;

            // Builds a status string for the log only.
            string processStatus = "<null>";
            if (this.ProcessLauncher.CurrentProcess != null && this.ProcessLauncher.CurrentProcess.HasExited)
            {
                processStatus = "<exited>";
            }
            else if (this.ProcessLauncher.CurrentProcess != null)
            {
                processStatus = this.ProcessLauncher.CurrentProcess.ProcessName;
            }

            Log.InfoFormat("In StartProcess ProcessLauncher.CurrentProcess is {0}", processStatus);
            // The grace period is a fixed sleep, so it lasts the full configured time even if the
            // process exits early; a process still running afterwards is killed.
            if (this.ProcessLauncher.CurrentProcess != null && !this.ProcessLauncher.CurrentProcess.HasExited)
            {
                Thread.Sleep(Settings.Default.LongThreadKillWaitInMilliseconds);
            }

            if (this.ProcessLauncher.CurrentProcess != null && !this.ProcessLauncher.CurrentProcess.HasExited)
            {
                this.ProcessLauncher.CurrentProcess.Kill();
                Log.Warn("Killed offline render process due to failure to exit in allotted time");
            }

            // Outcomes are checked in a fixed priority: completion, failure, cancellation, monitor
            // failure, inactivity; only the first two return with their own event, and the rest
            // fall through to the disconnected event.
            if (workCompleted)
            {
                Log.Info("OfflineRenderer exited due to work complete.");

                InvokeRenderComplete(new RenderCompletionEventArgs
                {
                    YieldOutputFilenameList = this.completedRenderData?.OutputFilenames,
                    YieldOutputDirectory = this.completedRenderData?.OutputDirectory
                });
                return;
            }
            else if (this.workFailed)
            {
                this.InvokeRenderFailed(new RenderFailureEventArgs()
                {
                    ErrorCode = this.rendererFailureErrorCode,
                    ErrorMessage = this.rendererFailureErrorMessage
                });
                return;
            }
            else if (cancellationRequested)
            {
                Log.Info("OfflineRenderer exited due to cancellation request.");
            }
            else if (monitorFailed)
            {
                Log.Error("OfflineRenderer exited due to monitor failure.");
            }
            else if (inactivityTimeExceeded)
            {
                Log.Error("OfflineRenderer exited due to inactivity timeout.");
            }

            this.InvokeRendererDisconnectedOrKilled(new EventArgs());
        }



        // This will trigger the offline renderer to save the current render as an image.
        public virtual void SaveNow()
        {
            // Sends through the current connection, which exists only from a successful connect in
            // the monitor thread until its teardown.
            SRequestSaveNow requestSaveNow = new SRequestSaveNow();
            this.tcpConnection.SendGlob(requestSaveNow);
        }

        // This pauses the rendering at the next progressOracle::generate call.
        public virtual void PauseRendering()
        {
            SSetPauseRendering requestPauseRendering = new SSetPauseRendering() { Pause = true };
            this.tcpConnection.SendGlob(requestPauseRendering);

            // Suspends the inactivity check in StartProcess, so a pause of any length does not end
            // the wait.
            isPaused = true;
        }

        // Unpause rendering.
        public virtual void UnPauseRendering()
        {
            // The clock restarts before the check resumes, so time spent paused is not counted as
            // inactivity.
            lastActivityTimeStamp = DateTime.Now;

            SSetPauseRendering requestPauseRendering = new SSetPauseRendering { Pause = false };
            this.tcpConnection.SendGlob(requestPauseRendering);

            isPaused = false;
        }

        // Request that the remote process close/quit immediately.
        public virtual void Kill()
        {
            // Before the definition is sent, or with no connection, no stop request can be
            // delivered, so the process is killed directly.
            if (!this.commandSent || this.tcpConnection == null)
            {
                // We can't efficiently do this on a background thread, so we
                // end up normalizing on an immediate, but less clean KillAndDisposeProcess() call.
                if (this.ProcessLauncher != null)
                {
                    this.ProcessLauncher.KillAndDisposeProcess();
                }
            }
            else if (this.tcpConnection != null)
            {
                SRequestStop requestQuit = new SRequestStop();
                this.tcpConnection.SendGlob(requestQuit);
            }

            // Set in both branches; ends the wait in StartProcess and keeps the disconnected event
            // from firing.
            this.cancellationRequested = true;
        }

        public virtual void KillMonitorThread()
        {
            // Only sets the flag; the monitor thread notices it on its next 50 ms poll and does
            // the teardown itself.
            this.doneMonitoring = true;
        }

        // Request current data from the offline renderer.
        // The ThumbnailComplete event is fired when the data arrives.
        public virtual void RequestPreview(Int2 res)
        {
            // The reply arrives later through MonitorReceivedThumbnailReply, which wraps the
            // pixels and raises ThumbnailComplete.
            SRequestThumbnail requestThumbnail = new SRequestThumbnail { Resolution = res };
            this.tcpConnection.SendGlob(requestThumbnail);
        }
        #endregion

        /// <summary>
        /// Since the message handlers feed properties, any progress, state, resolution, iteration
        /// or frame message keeps the inactivity timeout from firing.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName)
        {
            lastActivityTimeStamp = DateTime.Now;
            PropertyChanged.RaisePropertyChanged(this, propertyName);
        }

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, for example "CurrentProgress" from
        /// the CurrentProgress setter.
        /// </summary>
        protected void RaiseThisPropertyChanged([CallerMemberName] string propertyName = "")
        {
            RaisePropertyChanged(propertyName);
        }

        protected virtual void InvokeRenderComplete(RenderCompletionEventArgs e)
        {            
            this.RenderComplete?.Invoke(this, e);
        }

        protected virtual void InvokeRenderFailed(RenderFailureEventArgs e)
        {
            this.RenderFailed?.Invoke(this, e);
        }

        protected virtual void InvokeThumbnailComplete(RemotePreviewEventArgs e)
        {
            Log.Info("Going to InvokeThumbnailComplete");
            this.ThumbnailComplete?.Invoke(this, e);
        }

        protected virtual void InvokeRendererDisconnectedOrKilled(EventArgs e)
        {
            // If we are doing a full disconnect after a normal cancellation, ignore the disconnection event.
            if (this.cancellationRequested)
            {
                return;
            }

            this.RendererDisconnectedOrKilled?.Invoke(this, e);
        }

        protected virtual void InvokeRenderSaveComplete(RenderCompletionEventArgs e)
        {
            this.RenderSaveRequestComplete?.Invoke(this, e);
        }

        /// <summary>
        /// Sets doneMonitoring so the monitor thread tears down, and workCompleted so StartProcess
        /// raises RenderComplete with the stored data; renderCompleted keeps a later socket close
        /// from counting as a failure.
        /// </summary>
        private void MonitorReceivedRenderComplete(CRenderComplete eventdata, System.Net.IPAddress sourceaddress, int sourceport)
        {
            this.doneMonitoring = true;
            this.completedRenderData = eventdata;
            this.renderCompleted = true;
            this.workCompleted = true;

            Log.Info("Received Render Complete Message");
        }

        /// <summary>
        /// Both setters raise property changes and so refresh the activity timestamp.
        /// </summary>
        private void MonitorReceivedRenderProgressChanged(CRenderProgressChanged eventdata, System.Net.IPAddress sourceaddress, int sourceport)
        {
            this.CurrentProgress = eventdata.CurrentProgress;
            this.ElapsedTime = eventdata.ElapsedTime;
        }

        /// <summary>
        /// Only records the failure; StartProcess raises RenderFailed after its wait and cleanup,
        /// and the monitor keeps running until StartProcess sets doneMonitoring.
        /// </summary>
        private void MonitorReceivedRenderFailure(CRenderFailure eventdata, System.Net.IPAddress sourceaddress, int sourceport)
        {
            this.workFailed = true;
            this.rendererFailureErrorCode = eventdata.ErrorCode;
            this.rendererFailureErrorMessage = eventdata.ErrorMessage;
        }

        private void MonitorReceivedResolutionUpdate(ResolutionUpdate eventdata, System.Net.IPAddress sourceaddress, int sourceport)
        {
            this.CurrentResolution = eventdata.Resolution;
        }

        private void MonitorReceivedIteration(IterationUpdate eventdata, System.Net.IPAddress sourceaddress, int sourceport)
        {
            this.FramesRendered = eventdata.Frames;
        }

        private void MonitorReceivedRenderStateChanged(CRenderStateChanged eventdata, System.Net.IPAddress sourceaddress, int sourceport)
        {
            this.JobStatus = eventdata.CurrentState;

            Log.Info(string.Format("Received Render State hange Message '{0}'", eventdata.CurrentState));
        }

        /// <summary>
        /// Width comes from x and height from y, so a 320 by 240 reply gives a 320-wide, 240-high
        /// ARGB8 buffer; exceptions from building it or from subscribers are logged and not
        /// rethrown.
        /// </summary>
        private void MonitorReceivedThumbnailReply(CThumbnailReply eventdata, System.Net.IPAddress sourceaddress, int sourceport)
        {
            try
            {
                // Wrap thumbnail data as necessary
                var thumb = new Image
                {
                    PrimaryImageBuffer = new ImageBuffer
                    {
                        Format = ImageBufferFormat.ARGB8,
                        Height = eventdata.Resolution.y,
                        Width = eventdata.Resolution.x,
                        PixelData = eventdata.ThumbnailImage
                    }
                };

                InvokeThumbnailComplete(new RemotePreviewEventArgs {PreviewData = thumb});

            }
            catch (Exception e)
            {
                Log.Error("Exception in MonitorReceivedThumbnailReply: {0}", e);
            }
            
        }

        /// <summary>
        /// A dropped socket stops the monitor thread; unless completion was already received, it
        /// also sets monitorFailed, which ends the wait in StartProcess.
        /// </summary>
        private void MonitorTcpConnectionKilled(NetGlobSocket socket)
        {
            this.KillMonitorThread();

            if (!this.renderCompleted)
            {
                this.monitorFailed = true;
            }
        }

        /// <summary>
        /// Runs on the background thread: connects with retries, subscribes to messages, sends the
        /// definition, polls doneMonitoring and then tears the connection down.
        /// </summary>
        private void RunMonitorThread(object args)
        {
            // The casts depend on the order of the array built in StartProcess.
            int portNumber = (int)((object[])args)[0];
            IRenderOutputSettings renderOutputSettings = (IRenderOutputSettings)((object[])args)[1];
            IRenderDeviceConfiguration deviceConfiguration = (IRenderDeviceConfiguration)((object[])args)[2];

            this.tcpConnection = new NetGlobSocketTCP(OfflineRendererProtocol.OfflineRendererNetGlobSet);

            // Try to connect, retrying once a second.
            // Extended the number of retries to ~100s. Our first offline renderer ignored the GPU flag
            // and tried to occupy the display GPU, this delayed startup of the future offline renderer 
            // requests substantially.
            int retryLimit = 100;

            Console.Out.WriteLine("Attempting to connect to {0}:.{1}", IPAddress.Loopback, portNumber);
            // retryLimit starts at 100; each failure logs trial 101 - retryLimit (1 for the
            // first), sleeps 1 s and decrements, and the loop gives up once it drops below 0, that
            // is after 101 failed attempts, about 101 s.
            while (this.tcpConnection.ConnectTo(IPAddress.Loopback, portNumber) != NetGlobSocketTCP.ConnectionResult.Success)
            {
                Log.WarnFormat("Failed to connect to NetGlobSocket on port {0} (trial #{1})", portNumber, 101 - retryLimit);

                Thread.Sleep(1000);

                retryLimit--;
                if (retryLimit < 0)
                {
                    Console.Out.WriteLine("Could not connect to target Offline renderer.");
                    Log.ErrorFormat("Completely failed to connect to NetGlobSocket on port {0}.  Giving up!", portNumber);
                    return;
                }

                // Try in a brand new TCP socket each time, otherwise we don't get a chance to reconnect
                this.tcpConnection.Dispose();
                this.tcpConnection = new NetGlobSocketTCP(OfflineRendererProtocol.OfflineRendererNetGlobSet);

                try
                {
                    // Checking the process between attempts ends the loop early when the renderer
                    // never started or has already exited, instead of after all retries.
                    if (this.ProcessLauncher.CurrentProcess == null)
                    {
                        Log.ErrorFormat("Exiting monitor thread method due to process not initialized.");
                        this.monitorFailed = true;
                        return;
                    }
                    else if (this.ProcessLauncher.CurrentProcess.HasExited)
                    {
                        Log.ErrorFormat("Exiting monitor thread method due to process exit (code {0})", this.ProcessLauncher.CurrentProcessExitCode);

                        // Exit code -2 is reported through workFailed with LicensingError, so
                        // StartProcess raises RenderFailed; any other exit code becomes
                        // monitorFailed.
                        if(this.ProcessLauncher.CurrentProcessExitCode == -2)
                        {
                            this.workFailed = true;
                            this.rendererFailureErrorCode = RendererErrorCodeEnum.LicensingError;
                            this.rendererFailureErrorMessage = "OfflineRenderer was not able to acquire a license";
                        }
                        else
                        {
                            this.monitorFailed = true;
                        }

                        return;
                    }
                }
                catch(Exception e)
                {
                    // An exception while reading process state is also treated as a monitor
                    // failure.
                    Log.Error("Exiting monitor thread method due to process not initialized or exited.");
                    Log.Debug("Internal exception: ", e);
                    this.monitorFailed = true;
                    return;
                }
            }

            // Connected; subscribe to the offline renderer's messages
            this.tcpConnection.GetReceiveEvent<CRenderStateChanged>().Event += MonitorReceivedRenderStateChanged;
            this.tcpConnection.GetReceiveEvent<CRenderProgressChanged>().Event += MonitorReceivedRenderProgressChanged;
            this.tcpConnection.GetReceiveEvent<CRenderFailure>().Event += MonitorReceivedRenderFailure;
            this.tcpConnection.GetReceiveEvent<ResolutionUpdate>().Event += MonitorReceivedResolutionUpdate;
            this.tcpConnection.GetReceiveEvent<IterationUpdate>().Event += MonitorReceivedIteration;
            this.tcpConnection.GetReceiveEvent<CRenderComplete>().Event += MonitorReceivedRenderComplete;
            this.tcpConnection.GetReceiveEvent<CSaveRequestComplete>().Event += MonitorReceivedRenderSaveRequestComplete;
            this.tcpConnection.GetReceiveEvent<CThumbnailReply>().Event += this.MonitorReceivedThumbnailReply;            
            this.tcpConnection.GetReceiveEvent<CRenderAnimationFrameCompleted>().Event += this.MonitorReceivedAnimationFrameCompleted;            
            // The connection-killed handler is attached too, so a renderer that drops the link
            // ends monitoring.
            this.tcpConnection.SocketConnectionKilled += this.MonitorTcpConnectionKilled;

            // Sent only after every handler is attached, so no early reply is missed; commandSent
            // then switches Kill to sending a stop request.
            this.SetRenderDefinitionAndStart(renderOutputSettings, deviceConfiguration);
            this.commandSent = true;

            NetworkListener.StartListenerThread();

            // Teardown waits for doneMonitoring, which completion, a dropped socket,
            // KillMonitorThread or the end of StartProcess sets.
            while (!this.doneMonitoring)
            {
                Thread.Sleep(50);
            }

            Log.Info("Monitor Thread complete; killing connection to offline renderer.");

            // Stop listening for regular status updates
            if (this.tcpConnection != null)
            {
                // Each handler attached above is removed before the socket is disposed.
                this.tcpConnection.GetReceiveEvent<CRenderStateChanged>().Event -= MonitorReceivedRenderStateChanged;
                this.tcpConnection.GetReceiveEvent<CRenderProgressChanged>().Event -= MonitorReceivedRenderProgressChanged;
                this.tcpConnection.GetReceiveEvent<CRenderFailure>().Event -= MonitorReceivedRenderFailure;
                this.tcpConnection.GetReceiveEvent<ResolutionUpdate>().Event -= MonitorReceivedResolutionUpdate;
                this.tcpConnection.GetReceiveEvent<IterationUpdate>().Event -= MonitorReceivedIteration;
                this.tcpConnection.GetReceiveEvent<CRenderComplete>().Event -= MonitorReceivedRenderComplete;
                this.tcpConnection.GetReceiveEvent<CThumbnailReply>().Event -= this.MonitorReceivedThumbnailReply;
                this.tcpConnection.GetReceiveEvent<CRenderAnimationFrameCompleted>().Event -= this.MonitorReceivedAnimationFrameCompleted;
                this.tcpConnection.GetReceiveEvent<CSaveRequestComplete>().Event -= MonitorReceivedRenderSaveRequestComplete;
                this.tcpConnection.SocketConnectionKilled -= this.MonitorTcpConnectionKilled;
                this.tcpConnection.Dispose();
            }

            // Clearing the field makes a later Kill kill the process directly instead of sending a
            // stop request.
            this.tcpConnection = null;
            this.monitorThread = null;

            // Pairs with the StartListenerThread call made after the definition was sent.
            NetworkListener.StopListenerThread();
        }

        private void MonitorReceivedRenderSaveRequestComplete(
            CSaveRequestComplete eventdata,
            System.Net.IPAddress sourceaddress,
            int sourceport)
        {
            // The collection initializer adds the one saved file to the list the args object
            // already holds; the directory comes from that path, so "out\frame.png" gives "out".
            this.InvokeRenderSaveComplete(new RenderCompletionEventArgs { YieldOutputFilenameList = { eventdata.OutputFilename }, YieldOutputDirectory = System.IO.Path.GetDirectoryName(eventdata.OutputFilename) });
        }

        private void MonitorReceivedAnimationFrameCompleted(CRenderAnimationFrameCompleted eventdata, IPAddress sourceaddress, int sourceport)
        {
            AnimationFrameCompleted = eventdata.AnimationFrame;
        }

        /// <summary>
        /// The as casts yield null when the supplied objects are not of those concrete types; the
        /// request is sent either way.
        /// </summary>
        private void SetRenderDefinitionAndStart(
            IRenderOutputSettings renderOutputSettings,
            IRenderDeviceConfiguration deviceConfiguration)
        {
            SSetRenderDefinitionAndStart request = new SSetRenderDefinitionAndStart
            {
                RenderOutputSettings = renderOutputSettings as Daldarix.RenderOutputSettings.Settings.RenderOutputSettings,
                DeviceConfiguration = deviceConfiguration as RenderDeviceConfiguration
            };

            this.tcpConnection.SendGlob(request);
        }
    }
}
