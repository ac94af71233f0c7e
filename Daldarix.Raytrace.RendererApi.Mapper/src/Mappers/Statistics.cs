/*
 * Tracks the renderer's progress for display. FrameStarted and FrameUpdate bracket each rendered
 * frame, Restart zeroes the per-restart counters, and RasterFrameDrawn measures the viewport's
 * redraw rate on its own one-second windows. Status, error, upload and connection values are
 * stored as the renderer reports them. Every property assignment goes through Set, which raises
 * PropertyChanged with the property's name, and Message forwards log lines to LogMessage
 * listeners.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Daldarix.Common.Base.Exceptions;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Renderer;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Counts the renderer's frames and passes since the last restart, times them, and carries the
    /// renderer's status, error, progress and connection state to the views.
    /// </summary>
    public class Statistics : IStatistics
    {
        private int passes;
        private int totalFrames;
        private int frameSinceLastRestart;
        private bool frameComplete;
        private bool frameValid;
        /// <summary>
        /// Start of the current restart period; FramesPerSecond and TimeUntilFrameCount both
        /// average over the time since this moment.
        /// </summary>
        private DateTime timeOfLastRestart = DateTime.Now;
        /// <summary>
        /// Set by FrameStarted; until the first call it holds the construction time, so an earlier
        /// FrameUpdate is timed from creation.
        /// </summary>
        private DateTime frameStart = DateTime.Now;
        private TimeSpan lastFrameDuration;
        private float framesPerSecond;
        private float rasterFramesPerSecond;
        /// <summary>
        /// Draws counted since rasterWindowStart; reset when RasterFrameDrawn closes a window.
        /// </summary>
        private int rasterFramesInWindow;
        private DateTime rasterWindowStart = DateTime.Now;
        private RendererException exception;
        private string status;
        private RenderProgressEventArgs.BridgeUploadStateEnum bridgeUploadState;
        private int bridgeUploadTotalBytesToSend;
        private int bridgeUploadTotalBytesSent;
        private ConnectionStatus connectionStatus;
        /// <summary>
        /// Negative means no driver has set a value; the Progress getter then derives one from
        /// FrameComplete.
        /// </summary>
        private float progress = -1f;

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<LogEventArgs> LogMessage;

        public int Passes
        {
            get => passes;
            private set => Set(ref passes, value);
        }

        public int TotalFrames
        {
            get => totalFrames;
            private set => Set(ref totalFrames, value);
        }

        public int FrameSinceLastRestart
        {
            get => frameSinceLastRestart;
            private set => Set(ref frameSinceLastRestart, value);
        }

        public bool FrameComplete
        {
            get => frameComplete;
            private set => Set(ref frameComplete, value);
        }

        public bool FrameValid
        {
            get => frameValid;
            set => Set(ref frameValid, value);
        }

        public DateTime TimeOfLastRestart
        {
            get => timeOfLastRestart;
            private set => Set(ref timeOfLastRestart, value);
        }

        public TimeSpan LastFrameDuration
        {
            get => lastFrameDuration;
            private set => Set(ref lastFrameDuration, value);
        }

        public float FramesPerSecond
        {
            get => framesPerSecond;
            private set => Set(ref framesPerSecond, value);
        }

        public float RasterFramesPerSecond
        {
            get => rasterFramesPerSecond;
            private set => Set(ref rasterFramesPerSecond, value);
        }

        public RendererException Exception
        {
            get => exception;
            set => Set(ref exception, value);
        }

        public string Status
        {
            get => status;
            set => Set(ref status, value);
        }

        public RenderProgressEventArgs.BridgeUploadStateEnum BridgeUploadState
        {
            get => bridgeUploadState;
            set => Set(ref bridgeUploadState, value);
        }

        public int BridgeUploadTotalBytesToSend
        {
            get => bridgeUploadTotalBytesToSend;
            set => Set(ref bridgeUploadTotalBytesToSend, value);
        }

        public int BridgeUploadTotalBytesSent
        {
            get => bridgeUploadTotalBytesSent;
            set => Set(ref bridgeUploadTotalBytesSent, value);
        }

        public ConnectionStatus ConnectionStatus
        {
            get => connectionStatus;
            set => Set(ref connectionStatus, value);
        }

        /// <summary>
        /// A renderer driver may set its own value; below 0 (the default) it reads 1 once the frame is
        /// complete, else 0.
        /// </summary>
        public float Progress
        {
            get
            {
                if (progress >= 0f)
                    return progress;

                return FrameComplete ? 1f : 0f;
            }
            set => Set(ref progress, value);
        }

        public void Restart()
        {
            // TotalFrames, LastFrameDuration, the raster rate and any driver-set Progress are left
            // as they are; only the per-restart values go back to zero.
            TimeOfLastRestart = DateTime.Now;
            FrameSinceLastRestart = 0;
            Passes = 0;
            FrameComplete = false;
            FrameValid = false;
            FramesPerSecond = 0f;
        }

        public void FrameStarted()
        {
            frameStart = DateTime.Now;
        }

        public void FrameUpdate(int totalpasses, bool complete)
        {
            var now = DateTime.Now;
            // Measured from the most recent FrameStarted call, so a frame reported without a new
            // FrameStarted is timed from the earlier start.
            LastFrameDuration = now - frameStart;
            Passes = totalpasses;
            TotalFrames++;
            // Incremented before the rate is computed, so this frame is counted: 30 frames 10
            // seconds after a restart give 3 frames per second.
            FrameSinceLastRestart++;
            FrameComplete = complete;
            FrameValid = true;
            var seconds = (now - TimeOfLastRestart).TotalSeconds;
            // The guard avoids a division by zero when an update arrives in the same clock tick as
            // the restart.
            FramesPerSecond = seconds > 0 ? (float)(FrameSinceLastRestart / seconds) : 0f;
        }

        /// <summary>
        /// Averages the raster frames over windows of a second.
        /// </summary>
        public void RasterFrameDrawn()
        {
            rasterFramesInWindow++;
            var seconds = (DateTime.Now - rasterWindowStart).TotalSeconds;
            if (seconds >= 1.0)
            {
                // A window closes on the first draw at least one second after it opened, so 45
                // draws over 1.5 seconds give 30; if draws stop, the last rate stays as it was.
                RasterFramesPerSecond = (float)(rasterFramesInWindow / seconds);
                rasterFramesInWindow = 0;
                rasterWindowStart = DateTime.Now;
            }
        }

        /// <summary>
        /// The frames still to come at the average frame time since the last restart; zero when no frame has
        /// come yet or the count is reached.
        /// </summary>
        public TimeSpan TimeUntilFrameCount(int frames)
        {
            if (FrameSinceLastRestart == 0 || frames <= FrameSinceLastRestart)
                return TimeSpan.Zero;

            var perFrame = (DateTime.Now - TimeOfLastRestart).TotalSeconds / FrameSinceLastRestart;
            // Example: 5 frames 10 seconds after the restart take 2 seconds each, so asking for 20
            // frames returns 15 × 2 = 30 seconds.
            return TimeSpan.FromSeconds(perFrame * (frames - FrameSinceLastRestart));
        }

        public void Message(string message)
        {
            // Plain text is sent at Info level.
            Message(new LogEventArgs(MessageLevel.Info, message));
        }

        public void Message(LogEventArgs message)
        {
            LogMessage?.Invoke(this, message);
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            // Raised on every assignment, even when the new value equals the old one;
            // CallerMemberName supplies the calling property's name.
            PropertyChanged.RaisePropertyChanged(this, propertyName);
        }
    }
}
