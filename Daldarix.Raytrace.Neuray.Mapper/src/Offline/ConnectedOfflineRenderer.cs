/*
 * Starts an external offline renderer process, connects to it over a loopback TCP socket, and
 * exposes its progress as bindable properties and events. StartProcess builds the command line,
 * launches the executable, and hands the port, render definition and device configuration to a
 * low-priority background monitor thread. That thread retries the connection until the renderer is
 * listening, subscribes to each incoming message type, sends the start command, then polls until
 * the process exits and tears the connection down. Incoming messages arrive off the owning thread
 * and are posted to this object's Dispatcher, where they update properties and raise events. The
 * renderCompleted flag, shared by these paths, decides whether a lost connection or an exit is
 * reported as a failure.
 */
using System;
using System.Windows.Threading;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Net;
using Daldarix.Common.Base.Net;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.Cloud.Common;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Types;
using System.ComponentModel;
using Daldarix.Common.Base.Process;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Raytrace.Neuray.Mapper.Offline
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public class ConnectedOfflineRenderer : DispatcherObject, IConnectedOfflineRenderer, INotifyPropertyChanged
    {
        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Created, replaced and finally cleared by the monitor thread; the public command methods
        /// check it for null, so commands are silently dropped before the connection exists and
        /// after teardown.
        /// </summary>
        private NetGlobSocketTCP tcpConnection;
        private Process offlineRendererProcess;
        private Thread monitorThread;
        /// <summary>
        /// Set only after the start command has gone out; Kill uses it to choose between asking the
        /// renderer to stop and killing the process outright.
        /// </summary>
        private bool commandSent;
        /// <summary>
        /// Reset at each StartProcess and set when a completion message is handled; while false, a
        /// lost socket or a process exit is reported as a failure.
        /// </summary>
        private bool renderCompleted;

        public IProcessLauncher ProcessLauncher { get; set; }

        private float currentProgress;
        private string currentState;
        private Int2 currentResolution;
        private int framesRendered;
        /// <summary>
        /// Stays -1 until the first animation-frame-completed message is handled.
        /// </summary>
        private int animationFrameCompleted = -1;


        private TimeSpan elapsedTime;

        #region IConnectedOfflineRenderer Members

        public event PropertyChangedEventHandler PropertyChanged;
        public string OfflineRendererAbsoluteDirectory { get; set; }

        public event EventHandler<RenderCompletionEventArgs> RenderComplete;
        private void InvokeRenderComplete(RenderCompletionEventArgs e)
        {
            // Copying the delegate to a local first means a handler removed by another thread
            // between the null check and the call cannot cause a null reference.
            var handle = RenderComplete;
            if (handle != null)
                handle(this, e);
        }

        public event EventHandler<RenderFailureEventArgs> RenderFailed;
        private void InvokeRenderFailed(RenderFailureEventArgs e)
        {
            var handle = RenderFailed;
            if (handle != null)
                handle(this, e);
        }

        public event EventHandler<RenderCompletionEventArgs> RenderSaveRequestComplete;
        private void InvokeRenderSaveRequestComplete(RenderCompletionEventArgs e)
        {
            var handle = RenderSaveRequestComplete;
            if (handle != null)
                handle(this, e);
        }

        public event EventHandler<RemoteThumbnailEventArgs> ThumbnailComplete;
        private void InvokeThumbnailComplete(RemoteThumbnailEventArgs e)
        {
            var handle = ThumbnailComplete;
            if (handle != null)
                handle(this, e);
        }

        public event EventHandler RendererDisconnectedOrKilled;
        private void InvokeRendererDisconnectedOrKilled(EventArgs e)
        {
            var handle = RendererDisconnectedOrKilled;
            if (handle != null)
                handle(this, e);
        }


        /// <summary>
        /// Launches the renderer and returns at once; connecting, starting the render and all later
        /// reporting happen on the monitor thread and through the events.
        /// </summary>
        public void StartProcess(IRenderDefinition renderDefinition, IProductSettings productSettings, INeurayDeviceConfiguration deviceConfiguration, ICommandLine commandLine)
        {
            renderCompleted = false;

            // The port found here is passed to the child as its -tcp argument and is the same port
            // the monitor thread later connects to on the loopback address.
            int openPort = TCPListener.FindOpenListeningPort(12345);
            var rendererPath = OfflineRendererStarter.GetOfflineRendererExecutablePath();

            // Worked example: with port 5000, the trial watermark on and a multigpu option on the
            // command line, the arguments become "-tcp 5000 -trial -multigpu"; the cluster preset
            // argument, when present, is inserted before "-trial".
            var startString = "-tcp " + openPort;
            if (renderDefinition.RendererSelection == RenderingMethodEnum.Cluster)
            {
                startString += " " + RenderPresets.AsCommandLineArgument(RenderPresets.IrayCloudOffline, renderDefinition.ClusterHeadNode);
            }

            // Settings that are not rendering product settings yield null here, so the trial flag
            // is simply not added.
            var renderingSettings = (productSettings as IRenderingProductSettings)?.RenderingSettings;
            if (renderingSettings != null && renderingSettings.ApplyTrialWatermark)
            {
                startString += " -trial";
            }

            if (commandLine != null && commandLine.GetOption("multigpu") != null)
            {
                startString += " -multigpu";
            }

            // Cleared before the process starts so that a Kill during startup kills the process
            // instead of trying to send a stop request.
            commandSent = false;

            ProcessStartInfo bat = new ProcessStartInfo(rendererPath, startString);
            bat.CreateNoWindow = true;
            bat.UseShellExecute = true;
            // The renderer runs with its own folder as the working directory, so relative paths it
            // uses resolve next to the executable.
            bat.WorkingDirectory = Path.GetDirectoryName(rendererPath);
            offlineRendererProcess = Process.Start(bat);
            monitorThread = new Thread(new ParameterizedThreadStart(RunMonitorThread));
            monitorThread.Name = "Connected Offline Renderer Monitor Thread";
            monitorThread.Priority = ThreadPriority.Lowest;
            // As a background thread it does not keep the application alive at shutdown.
            monitorThread.IsBackground = true;
            // The three values travel as one object array; RunMonitorThread unpacks them by
            // position, so their order here must match the casts there.
            monitorThread.Start(new object[] { openPort, renderDefinition, deviceConfiguration });
        }

        /// <summary>
        /// Runs on the network side; BeginInvoke queues the work to the Dispatcher of the thread
        /// that created this object, so the event is raised there and the network thread is not
        /// blocked.
        /// </summary>
        void Recv_CRenderComplete(CRenderComplete eventdata, IPAddress sourceaddress, int sourceport)
        {
            Dispatcher.BeginInvoke(new RenderCompleteDelegate(HandleRenderComplete), new object[] { eventdata });
        }

        private delegate void RenderCompleteDelegate(CRenderComplete completionData);
        private void HandleRenderComplete(CRenderComplete completionData)
        {
            // Set before the event is raised so that a socket loss or process exit handled
            // afterwards is no longer reported as a failure.
            renderCompleted = true;
            InvokeRenderComplete(new RenderCompletionEventArgs { YieldFilename = completionData.OutputFilename });
        }

        void Recv_ResolutionUpdate(ResolutionUpdate eventdata, IPAddress sourceaddress, int sourceport)
        {
            Dispatcher.BeginInvoke(new Action(() => { CurrentResolution = eventdata.Resolution; }));
        }

        void Recv_Iteration(IterationUpdate eventdata, IPAddress sourceaddress, int sourceport)
        {
            Dispatcher.BeginInvoke(new Action(() => { FramesRendered = eventdata.Frames; }));
        }

        void Recv_CRenderProgressChanged(CRenderProgressChanged eventdata, IPAddress sourceaddress, int sourceport)
        {
            Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CRenderProgressChanged>.ReceiveEventEventDelegate(HandleRenderProgressUpdate), new object[] { eventdata, sourceaddress, sourceport });
        }

        /// <summary>
        /// Runs on the Dispatcher thread, so both property notifications reach bound listeners on
        /// that thread.
        /// </summary>
        void HandleRenderProgressUpdate(CRenderProgressChanged eventdata, IPAddress sourceaddress, int sourceport)
        {
            CurrentProgress = eventdata.CurrentProgress;
            ElapsedTime = eventdata.ElapsedTime;
        }

        void Recv_CRenderStateChanged(CRenderStateChanged eventdata, IPAddress sourceaddress, int sourceport)
        {
            Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CRenderStateChanged>.ReceiveEventEventDelegate(HandleRenderStateChanged), new object[] { eventdata, sourceaddress, sourceport });
        }

        void Recv_CRenderFailure(CRenderFailure eventdata, IPAddress sourceaddress, int sourceport)
        {
            Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CRenderFailure>.ReceiveEventEventDelegate(HandleRenderFailure), new object[] { eventdata, sourceaddress, sourceport });
        }

        void HandleRenderStateChanged(CRenderStateChanged eventdata, IPAddress sourceaddress, int sourceport)
        {
            CurrentState = eventdata.CurrentState;
        }

        void HandleRenderFailure(CRenderFailure eventdata, IPAddress sourceaddress, int sourceport)
        {
            // A failure message from the renderer sets the state and raises RenderFailed but
            // leaves renderCompleted false, so a later disconnect can report a failure again.
            CurrentState = "Failed";
            InvokeRenderFailed(new RenderFailureEventArgs { ErrorCode = eventdata.ErrorCode, ErrorMessage = eventdata.ErrorMessage });
        }

        void Recv_ThumbnailReply(CThumbnailReply eventdata, IPAddress sourceaddress, int sourceport)
        {
            Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CThumbnailReply>.ReceiveEventEventDelegate(HandleCThumbnailReply), new object[] { eventdata, sourceaddress, sourceport });
        }

        void Recv_RenderSaveCompleted(CSaveRequestComplete eventdata, IPAddress sourceaddress, int sourceport)
        {
            Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CSaveRequestComplete>.ReceiveEventEventDelegate(HandleCSaveRequestComplete), new object[] { eventdata, sourceaddress, sourceport });
        }


        void Recv_AnimationFrameCompleted(CRenderAnimationFrameCompleted eventdata, IPAddress sourceaddress, int sourceport)
        {
            Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CRenderAnimationFrameCompleted>.ReceiveEventEventDelegate(HandleAnimationFrameCompleted), new object[] { eventdata, sourceaddress, sourceport });
        }

        void HandleAnimationFrameCompleted(CRenderAnimationFrameCompleted eventdata, IPAddress sourceaddress, int sourceport)
        {
            AnimationFrameCompleted = eventdata.AnimationFrame;
        }

        /// <summary>
        /// Already on the Dispatcher thread, yet queues DoHandleThumbnailReply once more, so the
        /// thumbnail event is raised only after work already waiting in the queue.
        /// </summary>
        void HandleCThumbnailReply(CThumbnailReply eventdata, IPAddress sourceaddress, int sourceport)
        {
            Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CThumbnailReply>.ReceiveEventEventDelegate(DoHandleThumbnailReply), new object[] { eventdata, sourceaddress, sourceport });
        }

        void HandleCSaveRequestComplete(CSaveRequestComplete eventdata, IPAddress sourceaddress, int sourceport)
        {
            InvokeRenderSaveRequestComplete(new RenderCompletionEventArgs { YieldFilename = eventdata.OutputFilename });
        }

        /// <summary>
        /// Wraps the received bytes as an ARGB8 image whose width is Resolution.x and height
        /// Resolution.y; the pixel array is assigned, not copied.
        /// </summary>
        void DoHandleThumbnailReply(CThumbnailReply eventdata, IPAddress sourceaddress, int sourceport)
        {
            var remoteImage = new Daldarix.Exchange.Imaging.Types.Image();
            remoteImage.PrimaryImageBuffer = new ImageBuffer();
            remoteImage.PrimaryImageBuffer.Format = ImageBufferFormat.ARGB8;
            remoteImage.PrimaryImageBuffer.Height = eventdata.Resolution.y;
            remoteImage.PrimaryImageBuffer.Width = eventdata.Resolution.x;
            remoteImage.PrimaryImageBuffer.PixelData = eventdata.ThumbnailImage;
            InvokeThumbnailComplete(new RemoteThumbnailEventArgs { ThumbnailData = remoteImage });
        }

        /// <summary>
        /// Raised by the socket when the connection dies; the decision whether this is a failure is
        /// made on the Dispatcher thread, where renderCompleted is written.
        /// </summary>
        private void tcpConnection_SocketConnectionKilled(NetGlobSocket socket)
        {
            Dispatcher.BeginInvoke(new VoidDelegate(DoHandleSocketKilled), null);
        }

        private void DoHandleSocketKilled()
        {
            // Reached from the socket-killed event and from the monitor thread's grace check;
            // after a completed render both do nothing.
            if (!renderCompleted)
            {
                CurrentState = "Failed";
                InvokeRenderFailed(new RenderFailureEventArgs { ErrorCode = RendererErrorCodeEnum.Other, ErrorMessage = "Connection to Offline Renderer Lost" });
                InvokeRendererDisconnectedOrKilled(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs for the whole life of one render: connect, subscribe, start, wait for exit, clean
        /// up.
        /// </summary>
        private void RunMonitorThread(object args)
        {
            var portNumber = (int)((object[])args)[0];
            IRenderDefinition renderDefinition = (IRenderDefinition)((object[])args)[1];
            INeurayDeviceConfiguration deviceConfiguration = (INeurayDeviceConfiguration)((object[])args)[2];
            tcpConnection = new NetGlobSocketTCP(OfflineRendererProtocol.OfflineRendererNetGlobSet);
            // Each failed attempt sleeps one second and decrements the counter, which first drops
            // below zero on the 101st failure, so the renderer gets about 101 seconds to start
            // listening.
            int numTries = 100;
            while (tcpConnection.ConnectTo(IPAddress.Loopback, portNumber) != NetGlobSocketTCP.ConnectionResult.SUCCESS)
            {
                // Offline renderer needs to startup
                Thread.Sleep(1000);
                numTries--;
                if (numTries < 0)
                {
                    log.Error("Could not connect to target Offline renderer.");
                    CurrentState = "Failed";
                    InvokeRenderFailed(new RenderFailureEventArgs { ErrorCode = RendererErrorCodeEnum.Other, ErrorMessage = "Could not connect to Offline Renderer" });
                    return;
                }
                // Each retry uses a fresh socket object rather than reusing the one whose connect
                // failed.
                tcpConnection.Dispose();
                tcpConnection = new NetGlobSocketTCP(OfflineRendererProtocol.OfflineRendererNetGlobSet);

                // Checked on every retry so that a renderer that crashed or refused to start is
                // reported at once instead of after the full retry budget.
                if (offlineRendererProcess.HasExited)
                {
                    log.Error("Offline renderer exited prematurely.");
                    RenderFailureEventArgs e;

                    // An exit code of -2 is reported as a licensing error; any other early exit
                    // gets the generic connection message.
                    if (offlineRendererProcess.ExitCode == -2)
                    {
                        log.Error("OfflineRenderer was not able to acquire a license!");
                        e = new RenderFailureEventArgs { ErrorCode = RendererErrorCodeEnum.LicensingError, ErrorMessage = "OfflineRenderer was not able to acquire a license" };
                    }
                    else
                    {
                        e = new RenderFailureEventArgs { ErrorCode = RendererErrorCodeEnum.Other, ErrorMessage = "Could not connect to Offline Renderer" };
                    }

                    InvokeRenderFailed(e);
                    CurrentState = "Failed";
                    return;
                }
            }

            // All message handlers are attached before the start command is sent below, so replies
            // to that command have a handler when they arrive.
            tcpConnection.GetReceiveEvent<CRenderStateChanged>().Event += new ReceiveGlobEventStructure<CRenderStateChanged>.ReceiveEventEventDelegate(Recv_CRenderStateChanged);
            tcpConnection.GetReceiveEvent<CRenderProgressChanged>().Event += new ReceiveGlobEventStructure<CRenderProgressChanged>.ReceiveEventEventDelegate(Recv_CRenderProgressChanged);
            tcpConnection.GetReceiveEvent<ResolutionUpdate>().Event += new ReceiveGlobEventStructure<ResolutionUpdate>.ReceiveEventEventDelegate(Recv_ResolutionUpdate);
            tcpConnection.GetReceiveEvent<IterationUpdate>().Event += new ReceiveGlobEventStructure<IterationUpdate>.ReceiveEventEventDelegate(Recv_Iteration);
            tcpConnection.GetReceiveEvent<CRenderComplete>().Event += new ReceiveGlobEventStructure<CRenderComplete>.ReceiveEventEventDelegate(Recv_CRenderComplete);
            tcpConnection.GetReceiveEvent<CRenderFailure>().Event += new ReceiveGlobEventStructure<CRenderFailure>.ReceiveEventEventDelegate(Recv_CRenderFailure);
            tcpConnection.GetReceiveEvent<CThumbnailReply>().Event += new ReceiveGlobEventStructure<CThumbnailReply>.ReceiveEventEventDelegate(Recv_ThumbnailReply);
            tcpConnection.GetReceiveEvent<CRenderAnimationFrameCompleted>().Event += new ReceiveGlobEventStructure<CRenderAnimationFrameCompleted>.ReceiveEventEventDelegate(Recv_AnimationFrameCompleted);
			tcpConnection.GetReceiveEvent<CSaveRequestComplete>().Event += new ReceiveGlobEventStructure<CSaveRequestComplete>.ReceiveEventEventDelegate(Recv_RenderSaveCompleted);
            tcpConnection.SocketConnectionKilled += new NetGlobSocket.SocketConnectionKilledDelegate(tcpConnection_SocketConnectionKilled);
            // Sends the render definition and device configuration as one start command; only
            // after this may Kill send a stop request instead of killing the process.
            SetRenderDefinitionAndStart(renderDefinition, deviceConfiguration);
            commandSent = true;
            NetworkListener.StartListenerThread();

            // Polls every 50 ms while the renderer process is running; the loop also ends if the
            // connection field has been cleared.
            while (offlineRendererProcess != null && !offlineRendererProcess.HasExited)
            {
                // Check connection every 50ms.
                if (tcpConnection == null)
                    break;
                Thread.Sleep(50);
            }

            // A completion message may still be in flight when the process exits, so the thread
            // waits two seconds and checks again before reporting the loss.
            if (!renderCompleted)
            {
                // Ensure that if the process was killed RenderComplete was sent
                Thread.Sleep(2000);
                if (!renderCompleted)
                    Dispatcher.BeginInvoke(new VoidDelegate(DoHandleSocketKilled), null);
            }

            // Detaches the same handlers that were attached above before disposing the socket, so
            // no further messages reach this object through it.
            if (tcpConnection != null)
            {
                tcpConnection.GetReceiveEvent<CRenderStateChanged>().Event -= new ReceiveGlobEventStructure<CRenderStateChanged>.ReceiveEventEventDelegate(Recv_CRenderStateChanged);
                tcpConnection.GetReceiveEvent<CRenderProgressChanged>().Event -= new ReceiveGlobEventStructure<CRenderProgressChanged>.ReceiveEventEventDelegate(Recv_CRenderProgressChanged);
                tcpConnection.GetReceiveEvent<CRenderProgressChanged>().Event -= new ReceiveGlobEventStructure<CRenderProgressChanged>.ReceiveEventEventDelegate(Recv_CRenderProgressChanged);
                tcpConnection.GetReceiveEvent<CRenderFailure>().Event -= new ReceiveGlobEventStructure<CRenderFailure>.ReceiveEventEventDelegate(Recv_CRenderFailure);
                tcpConnection.GetReceiveEvent<CRenderComplete>().Event -= new ReceiveGlobEventStructure<CRenderComplete>.ReceiveEventEventDelegate(Recv_CRenderComplete);
                tcpConnection.GetReceiveEvent<CThumbnailReply>().Event -= new ReceiveGlobEventStructure<CThumbnailReply>.ReceiveEventEventDelegate(Recv_ThumbnailReply);
                tcpConnection.GetReceiveEvent<CSaveRequestComplete>().Event -= new ReceiveGlobEventStructure<CSaveRequestComplete>.ReceiveEventEventDelegate(Recv_RenderSaveCompleted);
				tcpConnection.GetReceiveEvent<CRenderAnimationFrameCompleted>().Event -= new ReceiveGlobEventStructure<CRenderAnimationFrameCompleted>.ReceiveEventEventDelegate(Recv_AnimationFrameCompleted);
				tcpConnection.SocketConnectionKilled -= new NetGlobSocket.SocketConnectionKilledDelegate(tcpConnection_SocketConnectionKilled);
                tcpConnection.Dispose();
            }
            // Clearing the field makes the public command methods no-ops from here on and lets
            // Kill fall back to killing the process.
            tcpConnection = null;
            monitorThread = null;
            NetworkListener.StopListenerThread();
        }

        /// <summary>
        /// The casts yield null when the arguments are not the concrete RenderDefinition and
        /// NeurayDeviceConfiguration types, and the command is sent with null members.
        /// </summary>
        private void SetRenderDefinitionAndStart(IRenderDefinition renderDefinition, INeurayDeviceConfiguration deviceConfiguration)
        {
            SSetRenderDefinitionAndStart cmd = new SSetRenderDefinitionAndStart();
            cmd.RenderDef = renderDefinition as RenderDefinition;
            cmd.DeviceConfiguration = deviceConfiguration as NeurayDeviceConfiguration;
            tcpConnection.SendGlob<SSetRenderDefinitionAndStart>(cmd);
        }

        /// <summary>
        /// Asks the renderer to save now; completion arrives later through
        /// RenderSaveRequestComplete with the output file name.
        /// </summary>
        public void SaveNow()
        {
            if (tcpConnection != null)
            {
                SRequestSaveNow cmd = new SRequestSaveNow();
                tcpConnection.SendGlob<SRequestSaveNow>(cmd);
            }
        }

        /// <summary>
        /// Pause and unpause send the same command type, differing only in its Pause flag; nothing
        /// is sent while there is no connection.
        /// </summary>
        public void PauseRendering()
        {
            if (tcpConnection != null)
            {
                SSetPauseRendering cmd = new SSetPauseRendering();
                cmd.Pause = true;
                tcpConnection.SendGlob<SSetPauseRendering>(cmd);
            }
        }
        public void UnPauseRendering()
        {
            if (tcpConnection != null)
            {
                SSetPauseRendering cmd = new SSetPauseRendering();
                cmd.Pause = false;
                tcpConnection.SendGlob<SSetPauseRendering>(cmd);
            }
        }

        /// <summary>
        /// Aborts the monitor thread only while it is alive, which skips its cleanup code, so the
        /// socket and listener it owns are not torn down by it.
        /// </summary>
        public void KillMonitorThread()
        {
            if (monitorThread != null && monitorThread.IsAlive)
            {
                monitorThread.Abort();
            }
        }

        /// <summary>
        /// Before the start command is sent or once the connection is gone, the process is killed
        /// directly; otherwise a stop request is sent and the renderer is left to end itself, which
        /// the monitor thread then notices.
        /// </summary>
        public void Kill()
        {
            if (!commandSent || tcpConnection == null)
            {
                if (offlineRendererProcess != null && !offlineRendererProcess.HasExited)
                {
                    offlineRendererProcess.Kill();
                }
            }
            else
            {
                SRequestStop cmd = new SRequestStop();
                tcpConnection.SendGlob<SRequestStop>(cmd);
            }
        }

        /// <summary>
        /// Requests a thumbnail at the given resolution; the image arrives later through
        /// ThumbnailComplete, and nothing is sent while there is no connection.
        /// </summary>
        public void RequestThumbnail(Int2 res)
        {
            if (tcpConnection == null)
                return;

            SRequestThumbnail cmd = new SRequestThumbnail();
            cmd.Resolution = res;
            tcpConnection.SendGlob<SRequestThumbnail>(cmd);
        }

        // For data binding
        public float CurrentProgress
        {
            get { return currentProgress; }
            // Each setter below raises PropertyChanged on every assignment, even when the value
            // does not change; the setters are called from the Dispatcher-queued handlers.
            set
            {
                currentProgress = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "CurrentProgress");
            }
        }

        public string CurrentState
        {
            get { return currentState; }
            set
            {
                currentState = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "CurrentState");
            }
        }

        public Int2 CurrentResolution
        {
            get { return currentResolution; }
            set
            {
                currentResolution = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "CurrentResolution");
            }
        }

        public int FramesRendered
        {
            get { return framesRendered; }
            set
            {
                framesRendered = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "FramesRendered");
            }
        }

        /// <summary>
        /// Holds the last frame number the renderer reported as completed, starting at -1.
        /// </summary>
        public int AnimationFrameCompleted
        {
            get { return animationFrameCompleted; }
            set
            {
                animationFrameCompleted = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "AnimationFrameCompleted");
            }
        }

        /// <summary>
        /// Replaced on each progress message together with CurrentProgress, with the values the
        /// renderer sends.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get { return elapsedTime; }
            set
            {
                elapsedTime = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "ElapsedTime");
            }
        }
        #endregion
    }

}
