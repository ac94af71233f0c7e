/*
 * Links an offline renderer to a dispatcher over TCP. It waits for one incoming connection and
 * then blocks until the dispatcher sends a render definition. During rendering it sends status,
 * thumbnails, failures and completion back, and it receives pause, save, stop and thumbnail
 * commands. The phases run as InitializeListeningOnTcpPort, HandlePreRenderingEventsBlocking,
 * InitializeWhileRenderingPhase, repeated DoPolling, then CompleteWhileRenderingPhase and
 * Shutdown. Commands reach the renderer through the shared NextFrameCommandStore and
 * OfflineRenderingStatus, except a stop with no save pending, which ends the process.
 * tcpConnection is the shared link state: once it is null, most senders skip their work and
 * rendering continues without feedback.
 */
namespace Daldarix.Rendering.RenderExecutors.Manage
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Net;
    using System.Threading;

    using Daldarix.Common.Base;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Base.Exceptions;
    using Daldarix.Common.Base.Net;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Image;
    using Daldarix.Exchange.Imaging.Types;
    using Daldarix.Raytrace.Neuray.Mapper.Offline;

    /// <summary>
    ///  This class manages the communication pipe between the renderer and the dispatcher.
    ///  The communication pipe handles things like updating status and feedback for the
    ///  main UI and displays such as the taskbar.
    /// </summary>
    public class OfflineCommunicationManagement : ICommunicationManagement
    {
        private static readonly ILog Log = LogManager.GetLogger();

        private readonly IRenderDefinitionProvider renderDefinitionProvider;
        private readonly OfflineRenderingStatus offlineRenderingStatus;
        private readonly RenderExecutorExecutorContextProvider viewRenderContextProvider;

        /// <summary>
        /// Shared with the render side; the stop, pause and save handlers only set flags here for
        /// the renderer to act on.
        /// </summary>
        private readonly NextFrameCommandStore nextFrameCommandStore;

        private TCPListener tcpListener;
        private NetGlobSocketTCP tcpConnection;

        /// <summary>
        /// Latest thumbnail request not yet served, or null when none is pending; a newer request
        /// overwrites an older one.
        /// </summary>
        private SRequestThumbnail outstandingThumbnailRequest;

        public event EventHandler ShutdownInvokedDestructionImminentEvent;

        #region Constructors

        public OfflineCommunicationManagement(
            IRenderDefinitionProvider renderDefinitionProvider,
            OfflineRenderingStatus offlineRenderingStatus,
            RenderExecutorExecutorContextProvider viewRenderContextProvider,
            NextFrameCommandStore nextFrameCommandStore)
        {
            this.renderDefinitionProvider = renderDefinitionProvider;
            this.nextFrameCommandStore = nextFrameCommandStore;
            this.viewRenderContextProvider = viewRenderContextProvider;
            this.offlineRenderingStatus = offlineRenderingStatus;
        }

        #endregion

        /// <summary>
        /// Becomes false again after the connection is lost or Shutdown disposes it, not only
        /// before initialization.
        /// </summary>
        public bool IsInitialized => tcpConnection != null;

        #region Initialization

        /// <summary>
        /// Specify a port on which to listen for a parent dispatcher connection.  If no dispatch connection is made, 
        /// this class will not operate.
        /// </summary>
        /// <param name="port">The port to try listening on.</param>
        /// <returns>True if a connection link is established, false otherwise.</returns>
        public bool InitializeListeningOnTcpPort(int port)
        {
            //Start a server listen on the specified port.
            tcpListener = new TCPListener(OfflineRendererProtocol.OfflineRendererNetGlobSet);

            // The handler must be attached before listening starts, because it is what fills
            // tcpConnection when a dispatcher connects.
            tcpListener.NewTCPConnection += tcpListener_NewTCPConnection;

            tcpListener.AwaitConnectionsOn(port, true);

            // Relies on the NewTCPConnection handler having set tcpConnection by the time
            // AwaitConnectionsOn returns; a null here means no dispatcher connected.
            if (tcpConnection == null)
                return false;

            tcpConnection.SocketConnectionKilled += tcpConnection_SocketConnectionKilled;

            // Status changes are forwarded only after a connection exists, so no messages are
            // built for a missing link.
            offlineRenderingStatus.PropertyChanged += offlineRenderingStatus_PropertyChanged;

            return true;
        }

        private void tcpListener_NewTCPConnection(NetGlobSocketTCP socket)
        {
            tcpConnection = socket;

            // Stop is subscribed as soon as the link exists, so a stop command works in the
            // pre-rendering phase as well as during rendering.
            tcpConnection.GetReceiveEvent<SRequestStop>().Event += Recv_RequestStop;
        }

        private void tcpConnection_SocketConnectionKilled(NetGlobSocket socket)
        {
            Log.Info("Connection lost: Continuing render without feedback.");
            // Nulling the field makes the null checks in the senders and loops treat the link as
            // gone, so the render carries on alone.
            tcpConnection.Dispose();
            tcpConnection = null;
        }

        #endregion

        #region Shutdown

        public void Shutdown()
        {
            if (tcpConnection != null)
            {
                tcpConnection.Dispose();
                tcpConnection = null;
            }
        }

        #endregion

        #region Setting Feedback.

        private void offlineRenderingStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Maps each status property name to its own message type; unknown names send nothing.
            if (tcpConnection == null)
                return;

            // There is no return here, unlike the other branches, but the later name checks cannot
            // match "CurrentState", so nothing else is sent.
            if (e.PropertyName == "CurrentState")
            {
                var m = new CRenderStateChanged
                {
                    CurrentState = offlineRenderingStatus.CurrentState,
                };
                tcpConnection.SendGlob(m);
            }
            if (e.PropertyName == "CurrentResolution")
            {
                var m = new ResolutionUpdate
                {
                    Resolution = offlineRenderingStatus.CurrentResolution,
                };
                tcpConnection.SendGlob(m);
                return;
            }

            if (e.PropertyName == "Frames")
            {
                var m = new IterationUpdate
                {
                    Frames = offlineRenderingStatus.Frames,
                };
                tcpConnection.SendGlob(m);
                return;
            }

            if (e.PropertyName == "RenderProgress")
            {
                var m = new CRenderProgressChanged
                {
                    ElapsedTime = offlineRenderingStatus.ElapsedTime,
                    CurrentProgress = offlineRenderingStatus.RenderProgress,
                };
                tcpConnection.SendGlob(m);
                return;
            }

            if (e.PropertyName == "AnimationFrameComplete")
            {
                // Sends the number of the animation frame that just completed.
                var m = new CRenderAnimationFrameCompleted
                {
                    AnimationFrame = offlineRenderingStatus.AnimationFrameComplete,
                };

                tcpConnection.SendGlob(m);
            }
        }

        #endregion

        #region Send Image Complete

        public void ImageComplete(string filename)
        {
            if (!IsInitialized)
                return;

            var m = new CRenderComplete
            {
                OutputFilename = filename,
            };

            tcpConnection.SendGlob(m);
        }

        #endregion

        /// <summary>
        ///  BLOCKING until something to do.  Will block until the render definition is received
        ///  or the connection is lost.
        /// </summary>
        public bool HandlePreRenderingEventsBlocking()
        {
            //If no-one is listening for connections, return false.
            if (tcpConnection == null)
                return false;

            // Captured by the lambda below; only a received SSetRenderDefinitionAndStart sets it,
            // and that ends the wait.
            var completePreRenderingStage = false;

            ReceiveGlobEventStructure<SSetRenderDefinitionAndStart>.ReceiveEventEventDelegate recvSSetRenderDefinitionAndStart
                = new ReceiveGlobEventStructure<SSetRenderDefinitionAndStart>.ReceiveEventEventDelegate(
                      (SSetRenderDefinitionAndStart eventdata, IPAddress sourceaddress, int sourceport) =>
                      {
                          // The definition is stored in the provider before the flag is set, so
                          // the renderer has it as soon as this method returns true.
                          HandleSetRenderDefinitionAndStart(eventdata);
                          completePreRenderingStage = true;
                          Log.Info("Received command to begin rendering.");
                      });

            //Pump and wait until we receive our render definition, then proceed to rendering.
            tcpConnection.GetReceiveEvent<SSetRenderDefinitionAndStart>().Event +=
                recvSSetRenderDefinitionAndStart;

            while (!completePreRenderingStage)
            {

                // The loop depends on PollReceives to deliver incoming messages to the handler; a
                // false result or a dropped link ends the wait with false.
                if (tcpConnection == null || !tcpConnection.PollReceives())
                {
                    Log.Info("  Connection lost, aborting.");
                    break;
                }

                // The short sleep keeps the polling loop from spinning a core while the dispatcher
                // is idle.
                Thread.Sleep(10);
            }

            // Unsubscribes so that a later SSetRenderDefinitionAndStart does not overwrite the
            // definition mid-render; skipped if the link was lost meanwhile.
            if (tcpConnection != null)
                tcpConnection.GetReceiveEvent<SSetRenderDefinitionAndStart>().Event -= recvSSetRenderDefinitionAndStart;

            Log.Debug("Pipe exiting initialization phase.");

            return completePreRenderingStage;
        }

        #region Recv SetRenderDefinitionAndStart

        private void HandleSetRenderDefinitionAndStart(SSetRenderDefinitionAndStart eventdata)
        {
            renderDefinitionProvider.RenderDefinition = eventdata.RenderDef;
            renderDefinitionProvider.DeviceConfiguration = eventdata.DeviceConfiguration;
        }

        #endregion

        /// <summary>
        /// Here we register for events that we will handle during the normal rendering operation of the renderer
        /// </summary>
        public void InitializeWhileRenderingPhase()
        {
            // With no dispatcher, no handlers are attached and the listener thread is not started,
            // so the render runs without remote control.
            if (tcpConnection == null)
                return;

            // begin repeatedly accepting a thumbnail request for the GUI.
            tcpConnection.GetReceiveEvent<SRequestThumbnail>().Event += Recv_RequestThumbnail;

            // begin accepting pause requests
            tcpConnection.GetReceiveEvent<SSetPauseRendering>().Event += Recv_SetPauseRendering;

            // and be ready to receive save commands
            tcpConnection.GetReceiveEvent<SRequestSaveNow>().Event += Recv_RequestSaveNow;

            // start the listener thread
            NetworkListener.StartListenerThread();
        }

        private void Recv_RequestStop(SRequestStop eventdata, IPAddress sourceaddress, int sourceport)
        {
            // Locks the command store so the check of DoSaveImage and the setting of
            // DoKillRenderer happen together for other code that locks the same object.
            lock (nextFrameCommandStore)
            {
                Log.Info("Stop-rendering requested.");

                nextFrameCommandStore.DoKillRenderer = true;

                // With a save pending, the process is left alive and DoKillRenderer is left for
                // the renderer to act on after saving; otherwise listeners are told first, then
                // the process is killed at once.
                if (!nextFrameCommandStore.DoSaveImage)
                {
                    OnShutdownInvokedDestructionImminentEvent();
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        /// <summary>
        /// Will shut down all connections and unregister for events.
        /// </summary>
        public void CompleteWhileRenderingPhase()
        {
            // Matches the early return in InitializeWhileRenderingPhase, so the listener thread is
            // stopped only when there is a connection.
            if (tcpConnection == null)
                return;

            //Stop the listener thread
            NetworkListener.StopListenerThread();

            //Unregister for events.
            tcpConnection.GetReceiveEvent<SRequestThumbnail>().Event -= Recv_RequestThumbnail;
            tcpConnection.GetReceiveEvent<SSetPauseRendering>().Event -= Recv_SetPauseRendering;
            tcpConnection.GetReceiveEvent<SRequestSaveNow>().Event -= Recv_RequestSaveNow;
            // Also removes the stop handler that was attached when the connection was accepted.
            tcpConnection.GetReceiveEvent<SRequestStop>().Event -= Recv_RequestStop;
        }

        /// <summary>
        /// Call periodically, or after progress is made in the render; sends a thumbnail
        /// if one has been requested.
        /// </summary>
        public void DoPolling()
        {
            if (tcpConnection == null)
                return;

            //I need to render a thumbnail?
            if (outstandingThumbnailRequest != null)
            {
                // The request is taken and cleared before sending, so a request that arrives
                // during SendThumbnail is kept for the next call; two requests between polls give
                // one thumbnail at the later resolution.
                var reso = outstandingThumbnailRequest.Resolution;

                outstandingThumbnailRequest = null;

                SendThumbnail(reso);
            }

        }

        #region Pause Rendering

        private void Recv_SetPauseRendering(SSetPauseRendering eventdata, IPAddress sourceaddress, int sourceport)
        {
            offlineRenderingStatus.IsPaused = eventdata.Pause;

            // Set on both pause and resume so the renderer drops its current background work and
            // reads the new IsPaused state.
            nextFrameCommandStore.DoCancelBackgroundRendering = true;

            if (eventdata.Pause)
            {
                // When the status raises a change for "CurrentState", the handler above forwards
                // this text to the dispatcher.
                offlineRenderingStatus.CurrentState = "Paused";
            }
            else
            {
                offlineRenderingStatus.CurrentState = "Rendering";
            }
        }

        #endregion

        #region Send/Receive Thumbnail

        private void Recv_RequestThumbnail(
            SRequestThumbnail eventdata,
            IPAddress sourceaddress,
            int sourceport)
        {
            // Only stores the request; the thumbnail is built later in DoPolling, on the thread
            // that calls it.
            outstandingThumbnailRequest = eventdata;
        }

        public void SendThumbnail(Int2 requestedRes)
        {
            try
            {
                var imageBuffer = viewRenderContextProvider.RenderExecutorContext
                                                            .Get<ICurrentRenderingThumbnailBuilder>()
                                                            .BuildCurrentThumbnail(requestedRes).PrimaryImageBuffer;

                Byte[] buffer;

                // ARGB8 pixels are sent unchanged; ARGB16F is converted to 8-bit BGRA; any other
                // format throws and is logged below, so no reply is sent.
                if (imageBuffer.Format == ImageBufferFormat.ARGB8)
                    buffer = imageBuffer.PixelData;
                else if (imageBuffer.Format == ImageBufferFormat.ARGB16F)
                    buffer = PixelDataConverter.ARGB16FToBGRA8(imageBuffer.PixelData, imageBuffer.Width,
                                                               imageBuffer.Height);
                else
                    throw new NotImplementedException("Unimplemented thumbnail image format.");


                var m = new CThumbnailReply
                {
                    ThumbnailImage = buffer,
                    Resolution = new Int2(imageBuffer.Width, imageBuffer.Height),
                };
                tcpConnection.SendGlob(m);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failed thumbnail does not stop the
                // render.
                Log.Error("Exception in Recv Thumbnail: ", ex);
            }
        }

        #endregion

        #region Send Failure

        public void SendFailure(RendererErrorCodeEnum errorCode, string message)
        {
            try
            {
                var m = new CRenderFailure
                {
                    ErrorCode = errorCode,
                    ErrorMessage = message
                };

                // The message is built even without a link but sent only when one exists; errors
                // while sending are logged, not thrown.
                if (tcpConnection != null)
                {
                    tcpConnection.SendGlob(m);
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception in SendFailure: ", ex);
            }
        }

        #endregion

        #region Save Rendered Image

        private void Recv_RequestSaveNow(SRequestSaveNow eventdata, IPAddress sourceaddress, int sourceport)
        {
            // Only raises the flag; the renderer does the save and is expected to report back
            // through SendSaveRenderOutput.
            nextFrameCommandStore.DoSaveImage = true;
        }

        public void SendSaveRenderOutput(String filename)
        {
            try
            {
                var m = new CSaveRequestComplete
                {
                    OutputFilename = filename,
                };
                // Any exception while sending, including one caused by a missing connection, is
                // caught and logged here.
                tcpConnection.SendGlob(m);
            }
            catch (Exception ex)
            {
                Log.Error("Exception in Send SaveRequestComplete: ", ex);
            }
        }

        #endregion


        protected virtual void OnShutdownInvokedDestructionImminentEvent()
        {
            // Copying the delegate to a local means a handler removed between the null check and
            // the call cannot cause a null invocation.
            EventHandler handler = ShutdownInvokedDestructionImminentEvent;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
