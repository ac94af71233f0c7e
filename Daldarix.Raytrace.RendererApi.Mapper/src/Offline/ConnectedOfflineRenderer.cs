using Daldarix.Cloud.Common;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Net;
using Daldarix.Common.Base.Process;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.IO;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.System;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.RenderOutputSettings.Settings;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Daldarix.Raytrace.RendererApi.Mapper.Offline
{
    /// <summary>
    /// Interacts with a separate process for running an offline render
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ConnectedOfflineRenderer : DispatcherObject, IConnectedOfflineRenderer, INotifyPropertyChanged, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger();
        public static ILog Log
        {
            get
            {
                return log;
            }
        }

        private NetGlobSocketTCP tcpConnection;
        private bool _disposedValue;

        /// <summary>
        /// When true, socket messages are queued with BeginInvoke on the Dispatcher of the thread
        /// that created this object. When false, handlers run directly on whichever thread raised
        /// the receive event.
        /// </summary>
        public bool DispatchEvents { get; set; } = true;

        private delegate void RenderCompleteDelegate(CRenderComplete completionData);

        #region IConnectedOfflineRenderer Members
        public IProcessLauncher ProcessLauncher { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Directory where OfflineRenderer.exe is stored.
        /// </summary>
        public string OfflineRendererAbsoluteDirectory { get; set; }

        /// <summary>
        /// Send render completion event when rendering is complete and they are images available in the yield folder.
        /// </summary>
        public event EventHandler<RenderCompletionEventArgs> RenderComplete;
        private void InvokeRenderComplete(RenderCompletionEventArgs e)
        {
            RenderComplete?.Invoke(this, e);
        }

        public event EventHandler<RenderFailureEventArgs> RenderFailed;
        private void InvokeRenderFailed(RenderFailureEventArgs e)
        {
            RenderFailed?.Invoke(this, e);
        }


        /// <summary>
        /// This EventHandler notifies listeners a Save Now request has been completed
        /// </summary>
        public event EventHandler<RenderCompletionEventArgs> RenderSaveRequestComplete;
        private void InvokeRenderSaveRequestComplete(RenderCompletionEventArgs e)
        {
            RenderSaveRequestComplete?.Invoke(this, e);
        }



        public event EventHandler<RemotePreviewEventArgs> ThumbnailComplete;
        private void InvokeThumbnailComplete(RemotePreviewEventArgs e)
        {
            ThumbnailComplete?.Invoke(this, e);
        }

        public event EventHandler RendererDisconnectedOrKilled;
        private void InvokeRendererDisconnectedOrKilled(EventArgs e)
        {
            RendererDisconnectedOrKilled?.Invoke(this, e);
        } 
        #endregion

        #region IConnectedOfflineRenderer Members

        /// <summary>
        /// Clears the previous job's completion flag first, so a finished earlier render cannot
        /// hide a lost connection in this one.
        /// </summary>
        public void StartProcess(IRenderOutputSettings renderOutputSettings, IProductSettings productSettings, IRenderDeviceConfiguration deviceConfiguration, ICommandLine commandLine)
        {
            RenderCompleted = false;

            //pick an empty port to listen on for this offline process
            int portNumber = TCPListener.FindOpenListeningPort(12345);
            string offlineRendererFullPath = OfflineRendererStarter.GetOfflineRendererExecutablePath();

            ProcessStartAndInitiateMonitoreThread(portNumber, renderOutputSettings, productSettings, commandLine, offlineRendererFullPath, deviceConfiguration);
        }

        /// <summary>
        /// Opens the offline renderer with the arguments needed to start it and 
        /// initiates the thread that monitors the connection and returns status
        /// of the render process
        /// </summary>
        /// <param name="portNumber"></param>
        /// <param name="renderOutputSettings"></param>
        /// <param name="productSettings"></param>
        /// <param name="commandLine"></param>
        /// <param name="offlineRendererPath"></param>
        public void ProcessStartAndInitiateMonitoreThread(int portNumber, IRenderOutputSettings renderOutputSettings, IProductSettings productSettings, ICommandLine commandLine, string offlineRendererPath, IRenderDeviceConfiguration deviceConfiguration)
        {
            // The renderer is told which port to listen on, and the monitor thread later connects
            // to that same port on loopback. A full example: "-tcp 50123 -boost_desc node01 5000
            // -trial -multigpu".
            string args = "-tcp " + portNumber;

            // ClusterHeadNode is read as "host:port". "node01:5000" adds " -boost_desc node01
            // 5000". A value with no port, or a port that is not a number, adds nothing.
            if (renderOutputSettings.QualitySettings.RenderingMethod == RenderingMethodEnum.Cluster)
            {
                string[] split = renderOutputSettings.ClusterHeadNode.Split(':');
                string boostAddress = split[0];
                int boostPort;
                if (split.Length > 1 && int.TryParse(split[1], out boostPort))
                {
                    args += RenderPresets.BoostCommandLineArgument(boostAddress, boostPort);
                }
            }

            IRenderingProductSettings renderingProductSettings = productSettings as IRenderingProductSettings;
            IRenderingSettings renderSettings = (renderingProductSettings != null) ? renderingProductSettings.RenderingSettings : null;
            if (renderSettings != null && renderSettings.ApplyTrialWatermark)
            {
                args += " -trial";
            }

            if (commandLine != null && commandLine.GetOption("multigpu") != null)
            {
                args += " -multigpu";
            }

            CommandSent = false;

            ProcessStartInfo startInfo = new ProcessStartInfo(offlineRendererPath, args);
            // The working directory is the executable's own folder, so relative paths inside the
            // renderer resolve next to it.
            startInfo.CreateNoWindow = true;
            startInfo.UseShellExecute = true;
            startInfo.WorkingDirectory = Path.GetDirectoryName(offlineRendererPath);
            OfflineRendererProcess = Process.Start(startInfo);


            MonitorThread = new Thread(RunMonitorThread);
            MonitorThread.Name = "Connected Offline Renderer Monitor Thread";
            MonitorThread.Priority = ThreadPriority.Lowest;
            MonitorThread.IsBackground = true;
            // RunMonitorThread unpacks this array by position (port, output settings, device
            // configuration), so the two must keep the same order.
            MonitorThread.Start(new Object[] { portNumber, renderOutputSettings, deviceConfiguration });
        }

        /// <summary>
        /// Every Recv_ handler below follows the same rule: it is queued to the Dispatcher when
        /// DispatchEvents is set, and runs inline otherwise.
        /// </summary>
        private void Recv_CRenderComplete(CRenderComplete eventdata, IPAddress sourceaddress, int sourceport)
        {
            if (DispatchEvents)
            {
                Dispatcher.BeginInvoke(new RenderCompleteDelegate(HandleRenderComplete), eventdata);
            }
            else
            {
                HandleRenderComplete(eventdata);
            }
        }

        /// <summary>
        /// Signals to registered listeners that the 
        /// rendering of the current job has completed
        /// and provides and output path and filename
        /// </summary>
        /// <param name="completionData"></param>
        private void HandleRenderComplete(CRenderComplete completionData)
        {
            // Set before listeners are told, so the socket-loss and process-exit checks treat the
            // later disconnect as normal.
            RenderCompleted = true;

            InvokeRenderComplete(new RenderCompletionEventArgs
            {
                YieldOutputFilenameList = completionData.OutputFilenames,
                YieldOutputDirectory = completionData.OutputDirectory
            });

        }

        private void Recv_ResolutionUpdate(ResolutionUpdate eventdata, IPAddress sourceaddress, int sourceport)
        {
            if (DispatchEvents)
            {
                Dispatcher.BeginInvoke(new Action(() => { CurrentResolution = eventdata.Resolution; }));
            }
            else
            {
                CurrentResolution = eventdata.Resolution;
            }
        }

        private void Recv_Iteration(IterationUpdate eventdata, IPAddress sourceaddress, int sourceport)
        {
            if (DispatchEvents)
            {
                Dispatcher.BeginInvoke(new Action(() => { FramesRendered = eventdata.Frames; }));
            }
            else
            {
                FramesRendered = eventdata.Frames;
            }
        }

        private void Recv_CRenderProgressChanged(CRenderProgressChanged eventdata, IPAddress sourceaddress, int sourceport)
        {
            if (DispatchEvents)
            {
                Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CRenderProgressChanged>.ReceiveEventEventDelegate(HandleRenderProgressUpdate), eventdata, sourceaddress, sourceport);
            }
            else
            {
                HandleRenderProgressUpdate(eventdata, sourceaddress, sourceport);
            }
        }

        private void HandleRenderProgressUpdate(CRenderProgressChanged eventdata, IPAddress sourceaddress, int sourceport)
        {
            CurrentProgress = eventdata.CurrentProgress;
            ElapsedTime = eventdata.ElapsedTime;
        }

        private void Recv_CRenderStateChanged(CRenderStateChanged eventdata, IPAddress sourceaddress, int sourceport)
        {
            if (DispatchEvents)
            {
                Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CRenderStateChanged>.ReceiveEventEventDelegate(HandleRenderStateChanged), eventdata, sourceaddress, sourceport);
            }
            else
            {
                HandleRenderStateChanged(eventdata, sourceaddress, sourceport);
            }
        }

        private void Recv_CRenderFailure(CRenderFailure eventdata, IPAddress sourceaddress, int sourceport)
        {
            if (DispatchEvents)
            {
                Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CRenderFailure>.ReceiveEventEventDelegate(HandleRenderFailure), eventdata, sourceaddress, sourceport);
            }
            else
            {
                HandleRenderFailure(eventdata, sourceaddress, sourceport);
            }
        }

        private void HandleRenderStateChanged(CRenderStateChanged eventdata, IPAddress sourceaddress, int sourceport)
        {
            JobStatus = eventdata.CurrentState;
        }

        /// <summary>
        /// The status becomes Failed before the event is raised, so handlers already see it.
        /// </summary>
        private void HandleRenderFailure(CRenderFailure eventdata, IPAddress sourceaddress, int sourceport)
        {
            JobStatus = JobStatus.Failed;
            InvokeRenderFailed(new RenderFailureEventArgs { ErrorCode = eventdata.ErrorCode, ErrorMessage = eventdata.ErrorMessage });
        }


        private void Recv_ThumbnailReply(CThumbnailReply eventdata, IPAddress sourceaddress, int sourceport)
        {
            if (DispatchEvents)
            {
                Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CThumbnailReply>.ReceiveEventEventDelegate(HandleCThumbnailReply), eventdata, sourceaddress, sourceport);
            }
            else
            {
                HandleCThumbnailReply(eventdata, sourceaddress, sourceport);
            }
        }

        private void Recv_RenderSaveCompleted(CSaveRequestComplete eventdata, IPAddress sourceaddress, int sourceport)
        {
            if (DispatchEvents)
            {
                Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CSaveRequestComplete>.ReceiveEventEventDelegate(HandleCSaveRequestComplete), eventdata, sourceaddress, sourceport);
            }
            else
            {
                HandleCSaveRequestComplete(eventdata, sourceaddress, sourceport);
            }
        }

        private void Recv_AnimationFrameCompleted(CRenderAnimationFrameCompleted eventdata, IPAddress sourceaddress, int sourceport)
        {
            if (DispatchEvents)
            {
                Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CRenderAnimationFrameCompleted>.ReceiveEventEventDelegate(HandleAnimationFrameCompleted), eventdata, sourceaddress, sourceport);
            }
            else
            {
                HandleAnimationFrameCompleted(eventdata, sourceaddress, sourceport);
            }
        }

        private void HandleAnimationFrameCompleted(CRenderAnimationFrameCompleted eventdata, IPAddress sourceaddress, int sourceport)
        {
            AnimationFrameCompleted = eventdata.AnimationFrame;
        }

        /// <summary>
        /// Invokes the ThumbnailComplete event with the data from the eventdata
        /// </summary>
        /// <param name="eventdata"></param>
        /// <param name="sourceaddress"></param>
        /// <param name="sourceport"></param>
        private void HandleCThumbnailReply(CThumbnailReply eventdata, IPAddress sourceaddress, int sourceport)
        {
            if (DispatchEvents)
            {
                Dispatcher.BeginInvoke(new ReceiveGlobEventStructure<CThumbnailReply>.ReceiveEventEventDelegate(DoHandleThumbnailReply), eventdata, sourceaddress, sourceport);
            }
            else
            {
                DoHandleThumbnailReply(eventdata, sourceaddress, sourceport);
            }
        }

        /// <summary>
        /// Invokes the event handler for CSaveNowCompleted for listeners of this connector
        /// </summary>
        /// <param name="eventdata"></param>
        /// <param name="sourceaddress"></param>
        /// <param name="sourceport"></param>
        private void HandleCSaveRequestComplete(CSaveRequestComplete eventdata, IPAddress sourceaddress, int sourceport)
        {
            // A save request yields exactly one file, and its directory comes from that path.
            // "C:\out\frame.png" gives "C:\out".
            RenderCompletionEventArgs eventArgs = new RenderCompletionEventArgs();
            eventArgs.YieldOutputFilenameList.Add(eventdata.OutputFilename);
            eventArgs.YieldOutputDirectory = Path.GetDirectoryName(eventdata.OutputFilename);
            InvokeRenderSaveRequestComplete(eventArgs);
        }

        /// <summary>
        /// Invokes the event handler for ThumbnailComplete on listeners
        /// </summary>
        /// <param name="eventdata"></param>
        /// <param name="sourceaddress"></param>
        /// <param name="sourceport"></param>
        private void DoHandleThumbnailReply(CThumbnailReply eventdata, IPAddress sourceaddress, int sourceport)
        {
            // Resolution.x is the width and Resolution.y is the height.
            Image img = new Image();
            img.PrimaryImageBuffer = new ImageBuffer();
            img.PrimaryImageBuffer.Format = ImageBufferFormat.ARGB8;
            img.PrimaryImageBuffer.Height = eventdata.Resolution.y;
            img.PrimaryImageBuffer.Width = eventdata.Resolution.x;
            img.PrimaryImageBuffer.PixelData = eventdata.ThumbnailImage;

            InvokeThumbnailComplete(new RemotePreviewEventArgs { PreviewData = img });
        }

        /// <summary>
        /// This is also called with null from the monitor thread when the process ends without
        /// completing. Off the UI thread it re-queues itself through the Dispatcher, but only when
        /// DispatchEvents is set.
        /// </summary>
        private void TcpConnection_SocketConnectionKilled(NetGlobSocket socket)
        {
            if (!Dispatcher.CheckAccess() && DispatchEvents)
            {
                Dispatcher.BeginInvoke(new Action(() => TcpConnection_SocketConnectionKilled(socket)));
                return;
            }

            if (tcpConnection != null)
            {
                // Unsubscribes so that a later socket-kill notification does not call back into
                // this handler.
                tcpConnection.SocketConnectionKilled -= TcpConnection_SocketConnectionKilled;
            }

            DoHandleSocketKilled();
        }

        private void DoHandleSocketKilled()
        {
            // Once a completion has been recorded, a disconnect is the normal end of the job and
            // is not reported.
            if (!RenderCompleted)
            {
                JobStatus = JobStatus.Failed;
                InvokeRenderFailed(new RenderFailureEventArgs { ErrorCode = RendererErrorCodeEnum.Other, ErrorMessage = "Connection to Offline Renderer Lost" });
                InvokeRendererDisconnectedOrKilled(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs a thread after process is spawned to monitor the connection and
        /// retrieve the render status of the render process
        /// </summary>
        /// <param name="args"></param>
        protected void RunMonitorThread(object args)
        {
            int portNumber = (int)((Object[])args)[0];
            IRenderOutputSettings renderOutputSettings = (IRenderOutputSettings)((Object[])args)[1];
            IRenderDeviceConfiguration deviceConfiguration = (IRenderDeviceConfiguration)((Object[])args)[2];

            tcpConnection = new NetGlobSocketTCP(OfflineRendererProtocol.OfflineRendererNetGlobSet);

            // The loop sleeps 1 s after each failed attempt and gives up once the counter drops
            // below zero. That is 101 failed attempts, about 101 s.
            int retries = 100;
            while (tcpConnection.ConnectTo(IPAddress.Loopback, portNumber) != NetGlobSocketTCP.ConnectionResult.CONNECTION_ESTABLISHED)
            {
                Thread.Sleep(1000);
                --retries;
                if (retries < 0)
                {
                    Log.Error("Could not connect to target Offline renderer.");
                    JobStatus = JobStatus.Failed;
                    InvokeRenderFailed(new RenderFailureEventArgs { ErrorCode = RendererErrorCodeEnum.Other, ErrorMessage = "Could not connect to Offline Renderer" });
                    return;
                }

                //Reinitialize the TCP connector since it cannot repeatedly connect
                tcpConnection.Dispose();
                tcpConnection = new NetGlobSocketTCP(OfflineRendererProtocol.OfflineRendererNetGlobSet);

                // Stops waiting as soon as the process has gone, rather than spending the whole
                // retry budget.
                if (OfflineRendererProcess.HasExited)    // process has ended
                {
                    Log.Error("Offline renderer exited prematurely.");

                    //Check to see why the Offline Renderer exited before the connection
                    //was established.  Primarily this should be if there were not
                    //licenses available.
                    RenderFailureEventArgs arg;
                    // An exit code of -2 is reported as no licenses available. Any other early
                    // exit is reported as a lost connection.
                    if (OfflineRendererProcess.ExitCode == -2)
                    {
                        Log.Error("OfflineRenderer was not able to acquire a license!");
                        arg = new RenderFailureEventArgs { ErrorCode = RendererErrorCodeEnum.LicensingError, ErrorMessage = "OfflineRenderer was not able to acquire a license" };
                    }
                    else
                    {
                        arg = new RenderFailureEventArgs { ErrorCode = RendererErrorCodeEnum.Other, ErrorMessage = "Could not connect to Offline Renderer" };
                    }

                    InvokeRenderFailed(arg);
                    JobStatus = JobStatus.Failed;
                    return;
                }
            }

            // All handlers are attached before the start command is sent, so no reply is missed.
            tcpConnection.GetReceiveEvent<CRenderStateChanged>().Event += Recv_CRenderStateChanged;
            tcpConnection.GetReceiveEvent<CRenderProgressChanged>().Event += Recv_CRenderProgressChanged;
            tcpConnection.GetReceiveEvent<ResolutionUpdate>().Event += Recv_ResolutionUpdate;
            tcpConnection.GetReceiveEvent<IterationUpdate>().Event += Recv_Iteration;

            tcpConnection.GetReceiveEvent<CRenderComplete>().Event += Recv_CRenderComplete;
            tcpConnection.GetReceiveEvent<CRenderFailure>().Event += Recv_CRenderFailure;
            tcpConnection.GetReceiveEvent<CThumbnailReply>().Event += Recv_ThumbnailReply;
            tcpConnection.GetReceiveEvent<CRenderAnimationFrameCompleted>().Event += Recv_AnimationFrameCompleted;
            tcpConnection.GetReceiveEvent<CSaveRequestComplete>().Event += Recv_RenderSaveCompleted;
            tcpConnection.SocketConnectionKilled += TcpConnection_SocketConnectionKilled;

            SetRenderDefinitionAndStart(renderOutputSettings, deviceConfiguration);

            // From here on, Kill sends a stop request instead of killing the process, and
            // KillMonitorThread no longer aborts this thread.
            CommandSent = true;

            NetworkListener.StartListenerThread();

            // Block this thread until the render is complete or the process is killed
            while (OfflineRendererProcess != null && !OfflineRendererProcess.HasExited)
            {
                if (tcpConnection == null)
                {
                    break;
                }

                Thread.Sleep(50);
            }
            if (!RenderCompleted)
            {
                // Allows 2 s for a queued completion message to be handled before the exit is
                // treated as a lost connection.
                Thread.Sleep(2000);
                if (!RenderCompleted)
                {
                    TcpConnection_SocketConnectionKilled(null);
                }
            }

            // Detach from the socket notifications and dispose of the socket
            if (tcpConnection != null)
            {
                tcpConnection.GetReceiveEvent<CRenderStateChanged>().Event -= Recv_CRenderStateChanged;
                tcpConnection.GetReceiveEvent<CRenderProgressChanged>().Event -= Recv_CRenderProgressChanged;
                tcpConnection.GetReceiveEvent<ResolutionUpdate>().Event -= Recv_ResolutionUpdate;
                tcpConnection.GetReceiveEvent<IterationUpdate>().Event -= Recv_Iteration;

                tcpConnection.GetReceiveEvent<CRenderFailure>().Event -= Recv_CRenderFailure;
                tcpConnection.GetReceiveEvent<CRenderComplete>().Event -= Recv_CRenderComplete;
                tcpConnection.GetReceiveEvent<CThumbnailReply>().Event -= Recv_ThumbnailReply;
                tcpConnection.GetReceiveEvent<CSaveRequestComplete>().Event -= Recv_RenderSaveCompleted;
                tcpConnection.GetReceiveEvent<CRenderAnimationFrameCompleted>().Event -= Recv_AnimationFrameCompleted;
                tcpConnection.SocketConnectionKilled -= TcpConnection_SocketConnectionKilled;

                this.tcpConnection.Dispose();
            }
            // Clearing these makes SaveNow, the pause calls and RequestPreview no-ops, and makes
            // Kill fall back to killing the process.
            tcpConnection = null;
            MonitorThread = null;
            NetworkListener.StopListenerThread();
        }


        /// <summary>
        /// Sends the render definition to the offline renderer and starts rendering.
        /// </summary>
        /// <param name="renderOutputSettings">The renderer definition.</param>
        private void SetRenderDefinitionAndStart(IRenderOutputSettings renderOutputSettings, IRenderDeviceConfiguration deviceConfiguration)
        {
            SSetRenderDefinitionAndStart newRenderCommand = new SSetRenderDefinitionAndStart();
            // Only the concrete RenderOutputSettings and RenderDeviceConfiguration types are
            // carried. Any other implementation is sent as null.
            newRenderCommand.RenderOutputSettings = renderOutputSettings as Daldarix.RenderOutputSettings.Settings.RenderOutputSettings;
            newRenderCommand.DeviceConfiguration = deviceConfiguration as RenderDeviceConfiguration;
            tcpConnection.SendGlob(newRenderCommand);
        }

        /// <summary>
        /// Sends a message to the offline renderer to save the current state of the render
        /// to an image file
        /// </summary>
        public void SaveNow()
        {
            // Ignored before the connection exists and after the monitor thread has torn it down.
            if (tcpConnection != null)
            {
                SRequestSaveNow saveCommand = new SRequestSaveNow();
                tcpConnection.SendGlob(saveCommand);
            }
        }

        /// <summary>
        /// Sends a message to the offline renderer to pause the current render
        /// </summary>
        public void PauseRendering()
        {
            if (tcpConnection != null)
            {
                SSetPauseRendering pauseCommand = new SSetPauseRendering();
                pauseCommand.Pause = true;
                tcpConnection.SendGlob(pauseCommand);
            }
        }

        /// <summary>
        /// Sends a message to the offline renderer to resume the render
        /// </summary>
        public void UnPauseRendering()
        {
            if (tcpConnection != null)
            {
                SSetPauseRendering pauseCommand = new SSetPauseRendering();
                pauseCommand.Pause = false;
                tcpConnection.SendGlob(pauseCommand);
            }
        }

        /// <summary>
        /// Aborts the monitor thread only while it is still trying to connect. Once the start
        /// command is sent, the thread must end through its own wait loop.
        /// </summary>
        public void KillMonitorThread()
        {
            if (!CommandSent && MonitorThread != null && MonitorThread.IsAlive)
            {
                MonitorThread.Abort();
            }
        }

        /// <summary>
        /// Sends a message to the offline renderer to cancel the render
        /// so that it stops rendering and exits the process
        /// </summary>
        public void Kill()
        {
            // Without a live connection the process cannot be asked to stop, so it is killed
            // outright. Otherwise the renderer is asked to stop and exit on its own, and the
            // monitor thread sees that exit.
            if (!CommandSent || tcpConnection == null)
            {
                //In the worst case kill the Offline Renderer because we can't talk to it
                if (OfflineRendererProcess != null &&
                !OfflineRendererProcess.HasExited)
                {
                    OfflineRendererProcess.Kill();
                }
                return;
            }

            SRequestStop stopCommand = new SRequestStop();
            tcpConnection.SendGlob(stopCommand);
        }

        /// <summary>
        /// Send a request to the offline renderer to provide
        /// a thumbnail image based on the current state of the render
        /// </summary>
        /// <param name="res"></param>
        public void RequestPreview(Int2 res)
        {
            // There is no preview before the connection exists or after teardown. The reply
            // arrives later through ThumbnailComplete.
            if (tcpConnection == null)
            {
                return;
            }

            SRequestThumbnail thumbRequest = new SRequestThumbnail();
            thumbRequest.Resolution = res;
            tcpConnection.SendGlob(thumbRequest);
        }

        private float currentProgress = 0.0f;
        /// <summary>
        /// Progress of the render as a percentage between 0-100
        /// </summary>
        public float CurrentProgress
        {
            get
            {
                return currentProgress;
            }
            set
            {
                currentProgress = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "CurrentProgress");
            }
        }

        private JobStatus currentState;
        /// <summary>
        /// Provides the current state of the render process, If, for example,
        /// the process has crashed or finished.  See the JobStatus class for 
        /// potential states
        /// </summary>
        public JobStatus JobStatus
        {
            get
            {
                return currentState;
            }
            // Notifies on every assignment, from whichever thread assigns. Connection failures set
            // it from the monitor thread.
            set
            {
                currentState = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "JobStatus");
            }
        }

        private Int2 currentResolution = new Int2();
        /// <summary>
        /// The current resolution of the render in terms
        /// of width and height of the render image
        /// </summary>
        public Int2 CurrentResolution
        {
            get
            {
                return currentResolution;
            }
            set
            {
                currentResolution = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "CurrentResolution");
            }
        }

        private int framesRendered = 0;
        /// <summary>
        /// The number of frames rendered for the current render
        /// </summary>
        public int FramesRendered
        {
            get
            {
                return framesRendered;
            }
            set
            {
                framesRendered = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "FramesRendered");
            }
        }

        /// <summary>
        /// -1 means no animation frame has completed yet.
        /// </summary>
        private int animationFrameCompleted = -1;
        /// <summary>
        /// The number of the last completed animation frame
        /// </summary>
        public int AnimationFrameCompleted
        {
            get
            {
                return animationFrameCompleted;
            }
            set
            {
                animationFrameCompleted = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "AnimationFrameCompleted");
            }
        }

        private TimeSpan elapsedTime = new TimeSpan();
        /// <summary>
        /// The current time the render has been running
        /// since the process has been started.  This does
        /// not save state so subsequent renders will reset
        /// the ElapsedTime.
        /// </summary>
        public TimeSpan ElapsedTime
        {
            get
            {
                return elapsedTime;
            }
            set
            {
                elapsedTime = value;
                PropertyChanged.RaiseThisPropertyChanged(this, "ElapsedTime");
            }
        }

        private bool renderCompleted = false;
        /// <summary>
        /// Accessor for if the render has completed or not
        /// </summary>
        public bool RenderCompleted
        {
            get
            {
                return renderCompleted;
            }
            set
            {
                renderCompleted = value;
            }
        }

        private bool commandSent = false;
        /// <summary>
        /// Used to identify if the command has been sent to the Offline Renderer
        /// to start rendering or if we are still waiting for the connection to
        /// be established.
        /// </summary>
        public bool CommandSent
        {
            get
            {
                return commandSent;
            }
            set
            {
                commandSent = value;
            }
        }

        private Process offlineRendererProcess;
        /// <summary>
        /// Accessor for the spawned process the Offline renderer is running in
        /// </summary>
        public Process OfflineRendererProcess
        {
            get
            {
                return offlineRendererProcess;
            }
            set
            {
                offlineRendererProcess = value;
            }
        }

        private Thread monitorThread;
        /// <summary>
        /// Accessor for the monitor thread that returns status of the render
        /// </summary>
        public Thread MonitorThread
        {
            get
            {
                return monitorThread;
            }
            set
            {
                monitorThread = value;
            }
        }

        #endregion

        #region IDisposable Support

        /// <summary>
        /// Releases only the socket and the Process handle. Disposing a Process object does not end
        /// the renderer, and the monitor thread is not stopped here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    tcpConnection?.Dispose();
                    OfflineRendererProcess?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
