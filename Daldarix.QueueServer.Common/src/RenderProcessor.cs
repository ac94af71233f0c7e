/*
 * Runs one render job by launching an offline renderer console through
 * BaseConnectedOfflineRenderer and turning its events into updates on the current JobInfo and
 * calls to the base class's completion and failure callbacks. Start or ProcessJob must run first:
 * it creates the renderer, subscribes six handlers, kills stray renderer consoles and starts
 * rendering, resuming an animation from its recorded frame count on a retry. Progress changes
 * drive throttled thumbnail requests whose images are saved as BMP files. Kill sets a cancel flag
 * first so the renderer's resulting events mark the job Aborted instead of Failed.
 */
using Daldarix.Cloud.Common;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Process;
using Daldarix.Common.Base.Types;
using Daldarix.Raytrace.RendererApi.Mapper.Offline;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Reflection;

namespace Daldarix.QueueServer.Common
{
    internal class RenderProcessor : BaseProcessor, IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Created in ProcessJob; Kill and Dispose allow it to be null, while PauseCurrentJob and
        /// SaveNow need ProcessJob to have run.
        /// </summary>
        private IConnectedOfflineRenderer connectedOfflineRenderer;

        /// <summary>
        /// Progress fraction and time of the last thumbnail request sent; RequestThumbnail compares
        /// against them to throttle, and thumbnailRequestInProgress stays true from sending a
        /// request until ThumbnailComplete clears it.
        /// </summary>
        private double lastThumbnailProgress = 0.0;
        private bool thumbnailRequestInProgress;
        /// <summary>
        /// Starts at construction time, so the first thumbnail waits for either more than 0.05
        /// progress or 120 seconds after the processor was created.
        /// </summary>
        private DateTime lastThumbnailRequest = DateTime.Now;

        /// <summary>
        /// Volatile because Kill sets it while the renderer's event handlers, which may run on
        /// other threads, read it.
        /// </summary>
        private volatile bool cancelRequested;

        /// <summary>
        /// The base class's Start runs before the renderer is created; ProcessJob then reports its
        /// own failures through InvokeProcessFailed rather than throwing.
        /// </summary>
        public override void Start(JobInfo job)
        {
            base.Start(job);
            ProcessJob(job);
        }

        public void ProcessJob(JobInfo job)
        {
            try
            {
                connectedOfflineRenderer = new BaseConnectedOfflineRenderer(new ProcessLauncher())
                {
                    MaxRenderInactivityInSeconds = Properties.Settings.Default.MaxRenderInactivityInSeconds
                };

                // All six handlers read CurrentJob, which is assigned below before StartProcess;
                // Dispose removes the same six.
                connectedOfflineRenderer.PropertyChanged += PropertyChanged;
                connectedOfflineRenderer.ThumbnailComplete += ThumbnailComplete;
                connectedOfflineRenderer.RendererDisconnectedOrKilled += RendererDisconnectedOrKilled;
                connectedOfflineRenderer.RenderFailed += RenderFailed;
                connectedOfflineRenderer.RenderComplete += RenderComplete;
                connectedOfflineRenderer.RenderSaveRequestComplete += RenderSaveRequestComplete;

                Logger.InfoFormat("Successfully instantiated RenderProcessor with [{0}] launcher type.",
                    connectedOfflineRenderer.ProcessLauncher.GetType().FullName);


                CurrentJob = job;
                CurrentJob.JobStatus = JobStatus.Starting;

                // Runs before StartProcess so no renderer console left from an earlier job is
                // still running when the new one launches.
                KillAnyExistingRenderProcess();

                // Retries adjust the animation start before StartProcess reads
                // RenderOutputSettings.
                if (job.CurrentJobAttemptNumber > 1)
                {
                    UpdateRenderDefinitionForRetry();
                }

                connectedOfflineRenderer.StartProcess(job.RenderOutputSettings, ProcessorScheduler.ProductSettings, job.DeviceConfiguration, null);
            }
            catch (Exception ex)
            {
                // Any failure while building, subscribing, killing old processes or starting is
                // reported once through InvokeProcessFailed with the exception instead of
                // propagating to the caller.
                Logger.ErrorFormat("Failed to instantiate BaseConnectedOfflineRenderer: {0}", ex);
                AddCustomMetrics(ex);
                InvokeProcessFailed(ex);
            }
        }

        /// <summary>
        /// Toggles: a job not in Paused is paused, while a paused one is resumed and set to
        /// Rendering, even if it was Starting when paused; calling it twice returns to rendering.
        /// </summary>
        public void PauseCurrentJob()
        {
            if (CurrentJob.JobStatus != JobStatus.Paused)
            {
                connectedOfflineRenderer.PauseRendering();
                CurrentJob.JobStatus = JobStatus.Paused;
                Logger.InfoFormat("Paused JobId: {0}", CurrentJob.JobId);
            }
            else
            {
                connectedOfflineRenderer.UnPauseRendering();
                CurrentJob.JobStatus = JobStatus.Rendering;
                Logger.InfoFormat("Resumed JobId: {0}", CurrentJob.JobId);
            }
        }

        /// <summary>
        /// The saved file's name arrives later through RenderSaveRequestComplete, and
        /// GetUnfinishedRenderFileName returns it.
        /// </summary>
        public void SaveNow()
        {
            connectedOfflineRenderer.SaveNow();
        }

        /// <summary>
        /// Called on every CurrentProgress change, so it throttles: a preview is sent only when
        /// progress has risen more than 0.05 since the last request or over 120 seconds have
        /// passed, and no earlier request is still awaiting ThumbnailComplete.
        /// </summary>
        public void RequestThumbnail(Int2 sourceResolution)
        {
            try
            {
                var progress = (double)connectedOfflineRenderer.CurrentProgress;
                bool thumbnailProgressMadeEnough = (progress - lastThumbnailProgress) > 0.05f;
                bool enoughTimeSinceLast = (DateTime.Now - lastThumbnailRequest).TotalSeconds > 120;

                if (!thumbnailProgressMadeEnough && !enoughTimeSinceLast)
                {
                    return;
                }

                if (thumbnailRequestInProgress)
                {
                    Logger.Info("thumbnailRequestInProgress == true");
                    return;
                }

                Logger.Info("Requesting Thumbnail");

                // Set before the request and cleared by ThumbnailComplete; the throttle fields
                // update only after RequestPreview returns without throwing.
                thumbnailRequestInProgress = true;

                // Fits the preview into 128 by 72 keeping the source aspect: wider sources take
                // the full width, others the full height. For 2000 by 500 (aspect 4.0) the size is
                // 128 by 32; for 1000 by 1000 it is 72 by 72.
                double aspectRatio = (double)sourceResolution.X / sourceResolution.Y;

                Int2 previewSize = new Int2();
                Int2 thumbnailBaseResolution = new Int2(128, 72);
                double thumbnailAspectRatio = (double)thumbnailBaseResolution.X / thumbnailBaseResolution.Y;

                if (aspectRatio > thumbnailAspectRatio)
                {
                    previewSize.X = thumbnailBaseResolution.X;
                    previewSize.Y = (int)(thumbnailBaseResolution.X / aspectRatio);
                }
                else
                {
                    previewSize.X = (int)(thumbnailBaseResolution.Y * aspectRatio);
                    previewSize.Y = thumbnailBaseResolution.Y;
                }

                connectedOfflineRenderer.RequestPreview(previewSize);

                lastThumbnailProgress = progress;
                lastThumbnailRequest = DateTime.Now;
            }
            catch (Exception ex)
            {
                // A failed thumbnail request fails the whole job, unlike errors in
                // ThumbnailComplete, which are only logged and recorded.
                Logger.ErrorFormat("Failed to request thumbnail: {0}", ex);
                AddCustomMetrics(ex);
                InvokeProcessFailed(ex);
            }
        }

        /// <summary>
        /// Detaches the handlers added in ProcessJob so later renderer events no longer reach this
        /// object; it does not stop the renderer.
        /// </summary>
        public void Dispose()
        {
            if (connectedOfflineRenderer != null)
            {
                connectedOfflineRenderer.PropertyChanged -= PropertyChanged;
                connectedOfflineRenderer.ThumbnailComplete -= ThumbnailComplete;
                connectedOfflineRenderer.RendererDisconnectedOrKilled -= RendererDisconnectedOrKilled;
                connectedOfflineRenderer.RenderFailed -= RenderFailed;
                connectedOfflineRenderer.RenderComplete -= RenderComplete;
                connectedOfflineRenderer.RenderSaveRequestComplete -= RenderSaveRequestComplete;
            }
        }

		public override void Kill()
		{
			// Set before killing so the RendererDisconnectedOrKilled or RenderFailed events the
			// kill may raise mark the job Aborted and skip InvokeProcessFailed.
			cancelRequested = true;
			if (connectedOfflineRenderer != null)
			{
				connectedOfflineRenderer.Kill();
				Logger.InfoFormat("In Kill after Kill call connectedOfflineRenderer.ProcessLauncher.CurrentProcess is {0}",
					connectedOfflineRenderer.ProcessLauncher.CurrentProcess);
				// If the console is still running, wait a configured time for it to end; if the
				// launcher holds no process, fall back to killing consoles by name. An already
				// exited process needs nothing more.
				if (connectedOfflineRenderer.ProcessLauncher.CurrentProcess != null
					&& !connectedOfflineRenderer.ProcessLauncher.CurrentProcess.HasExited)
				{
					Logger.Info("Waiting for OfflineRenderer to cancel");
					Thread.Sleep(Cloud.Common.Properties.Settings.Default.LongThreadKillWaitInMilliseconds);
				}
				else if (connectedOfflineRenderer.ProcessLauncher.CurrentProcess == null)
				{
					Logger.Warn("CurrentProcess is Null still!. Forcibly killing OfflinedRendererConsole process");
					KillAnyExistingRenderProcess();
				}

				Logger.Info("Render Processor Killed!");
			}
		}

        public string GetUnfinishedRenderFileName()
        {
            // Reads under the same lock on CurrentJob that RenderSaveRequestComplete writes under.
            lock (CurrentJob)
            {
                return CurrentJob.RenderSaveFileName;
            }
        }

        private void RenderComplete(object sender, RenderCompletionEventArgs e)
        {
            try
            {
                // Both statuses become Rendered before InvokeProcessComplete, so the completion
                // callback sees the final state; exceptions here are logged and recorded but do
                // not fail the job.
                CurrentJob.ProcessorStatus.JobStatus = JobStatus.Rendered;
                CurrentJob.JobStatus = JobStatus.Rendered;

                InvokeProcessComplete();
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Failed to handle completed render: {0}", ex);
                AddCustomMetrics(ex);
            }
        }

        private void ThumbnailComplete(object sender, RemotePreviewEventArgs e)
        {
            try
            {
                // Cleared first so a later progress change can request a new thumbnail even if
                // saving this one throws.
                thumbnailRequestInProgress = false;

                var hashedJobOutputPath = StorageEngine.GetHashedJobOutputPath(CurrentJob.UserName, CurrentJob.ProjectName, CurrentJob.JobId);
                var thumbnailPath = StorageEngine.GetJobThumbnailAbsoluteFilename(CurrentJob.JobId);

                // The job's output directory is ensured before the thumbnail file is written.
                StorageEngine.MandateDirectoryExists(hashedJobOutputPath);

                using (var bitmap = new Bitmap(e.PreviewData.PrimaryImageBuffer.Width, e.PreviewData.PrimaryImageBuffer.Height, PixelFormat.Format32bppRgb))
                {
                    var bmpData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                        ImageLockMode.WriteOnly, bitmap.PixelFormat);

                    // Copies PixelData.Length bytes straight into the locked 32 bits-per-pixel
                    // bitmap, so the buffer must fit within the bitmap's stride times height
                    // bytes.
                    Marshal.Copy(e.PreviewData.PrimaryImageBuffer.PixelData, 0, bmpData.Scan0, e.PreviewData.PrimaryImageBuffer.PixelData.Length);
                    bitmap.UnlockBits(bmpData);

                    // File.Create replaces any earlier thumbnail for the job, and WriteThrough
                    // asks the operating system to write straight to disk.
                    using (var fileStream = File.Create(thumbnailPath, 8, FileOptions.WriteThrough))
                    {
                        bitmap.Save(fileStream, ImageFormat.Bmp);
                    }
                }

                Logger.InfoFormat("Saved thumbnail to {0}", thumbnailPath);
            }
            catch (Exception ex)
            {
                Logger.ErrorFormat("Failed to handle thumbnail save: {0}", ex);
                AddCustomMetrics(ex);
            }
        }

        private void RenderSaveRequestComplete(object sender, RenderCompletionEventArgs args)
        {
            lock (CurrentJob)
            {
                // Keeps only the first reported output file name, or null when the list is empty.
                CurrentJob.RenderSaveFileName = args.YieldOutputFilenameList.FirstOrDefault();
            }
        }

        /// <summary>
        /// Resumes an animation at completed frames divided by frames per second, using the count
        /// PropertyChanged recorded on the job's ProcessorStatus: 120 frames at 24 per second gives
        /// a start time of 5 seconds. Other capture modes keep their settings.
        /// </summary>
        private void UpdateRenderDefinitionForRetry()
        {
	        if (CurrentJob.RenderOutputSettings.CaptureMode == RenderOutputCaptureMode.Animation)
	        {
		        CurrentJob.RenderOutputSettings.AnimationSettings.AnimationStartTime = TimeSpan.FromSeconds(
			        CurrentJob.ProcessorStatus.AnimationFramesCompleted /
			        CurrentJob.RenderOutputSettings.AnimationFramesPerSecond);
	        }
        }

        /// <summary>
        /// Kills every running process with the renderer console's executable name, whichever
        /// processor started it, logging each PID at error level.
        /// </summary>
        private void KillAnyExistingRenderProcess()
        {
			var processes = Process.GetProcessesByName(OfflineRendererStarter.GetOfflineRendererConsoleExecutableName());
			if (processes.Length > 0)
			{
				foreach (var process in processes)
				{
					process.Kill(); // ensure other renders killed off
					Logger.ErrorFormat("Killed OfflineRendererConsole.exe PID: {0}",process.Id);
				}
			}
		}

        /// <summary>
        /// With cancelRequested set, the job is only marked Aborted and metrics recorded, with no
        /// callback invoked here; otherwise it is marked Failed and InvokeProcessFailed is called.
        /// </summary>
        private void RendererDisconnectedOrKilled(object sender, EventArgs e)
        {
	        if (cancelRequested == true)
	        {
		        CurrentJob.ProcessorStatus.JobStatus = JobStatus.Aborted;
		        AddCustomMetrics("Connected offline renderer disconnected or killed due to Kill request");
		        Logger.Info("Connected offline renderer disconnected or killed due to Kill request");
	        }
	        else
	        {
		        CurrentJob.ProcessorStatus.JobStatus = JobStatus.Failed;
		        AddCustomMetrics("Connected offline renderer disconnected or killed for unknown reason");
		        Logger.Info("Connected offline renderer disconnected or killed for unknown reason");
		        InvokeProcessFailed();
	        }
        }

        /// <summary>
        /// Same split as RendererDisconnectedOrKilled; on an unrequested failure the error code and
        /// message go to metrics, and code -20 is routed to InvokeProcessFailedNoLicense instead of
        /// InvokeProcessFailed.
        /// </summary>
        private void RenderFailed(object sender, RenderFailureEventArgs e)
        {
            if (cancelRequested == true)
            {
                CurrentJob.ProcessorStatus.JobStatus = JobStatus.Aborted;
                AddCustomMetrics("Connected offline renderer disconnected or killed due to Kill request");
                Logger.Info("Connected offline renderer disconnected or killed due to Kill request");
            }
            else
            {
                CurrentJob.ProcessorStatus.JobStatus = JobStatus.Failed;
	            AddCustomMetrics("Connected offline renderer reported renderer failure with error code '" + e.ErrorCode + "' and message '" + e.ErrorMessage + "'.");
	            Logger.Info("Connected offline renderer reported renderer failure with error code '" + e.ErrorCode + "' and message '" + e.ErrorMessage + "'.");
                if ((int)e.ErrorCode == -20)
	            {
		            InvokeProcessFailedNoLicense();
	            }
	            else
	            {
					InvokeProcessFailed();
	            }
            }
        }

        /// <summary>
        /// Copies the renderer property named by the event into CurrentJob.ProcessorStatus; names
        /// not listed are ignored.
        /// </summary>
        private void PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentProgress":
                    // Progress is a fraction turned into a whole percent by truncation: 0.537
                    // becomes 53.
                    RequestThumbnail(connectedOfflineRenderer.CurrentResolution);
                    CurrentJob.ProcessorStatus.Progress = (int)(connectedOfflineRenderer.CurrentProgress * 100);
                    break;
                case "JobStatus":
                    CurrentJob.ProcessorStatus.JobStatus = connectedOfflineRenderer.JobStatus;
                    break;
                case "ElapsedTime":
                    CurrentJob.ProcessorStatus.ElapsedTime = connectedOfflineRenderer.ElapsedTime;
                    // Remaining time extrapolates linearly from elapsed time and is skipped at
                    // zero progress, where the division gives no finite time: 10 minutes elapsed
                    // at 0.25 gives 10 × 0.75 / 0.25 = 30 minutes.
                    if (connectedOfflineRenderer.CurrentProgress > 0)
                    {
                        CurrentJob.ProcessorStatus.TimeRemaining = TimeSpan.FromMilliseconds(CurrentJob.ProcessorStatus.ElapsedTime.TotalMilliseconds * ((1.0 - connectedOfflineRenderer.CurrentProgress) / connectedOfflineRenderer.CurrentProgress));
                    }
                    break;
                case "TimeRemaining":
                    // Recomputed from the stored ElapsedTime with the same formula rather than
                    // taken from the renderer.
                    if (connectedOfflineRenderer.CurrentProgress > 0)
                    {
                        CurrentJob.ProcessorStatus.TimeRemaining = TimeSpan.FromMilliseconds(CurrentJob.ProcessorStatus.ElapsedTime.TotalMilliseconds * ((1.0 - connectedOfflineRenderer.CurrentProgress) / connectedOfflineRenderer.CurrentProgress));
                    }
                    break;
                case "FramesRendered":
                    // The first FramesRendered change moves a Starting job to Rendering.
                    if (CurrentJob.JobStatus == JobStatus.Starting)
                    {
                        CurrentJob.JobStatus = JobStatus.Rendering;
                    }
                    CurrentJob.ProcessorStatus.FramesRendered = connectedOfflineRenderer.FramesRendered;
                    break;
                case "AnimationFrameCompleted":
                    CurrentJob.ProcessorStatus.AnimationFramesCompleted = connectedOfflineRenderer.AnimationFrameCompleted;
                    Logger.InfoFormat("Completed animation frame {0} for JobId {1}", CurrentJob.ProcessorStatus.AnimationFramesCompleted, CurrentJob.JobId);
                    break;
                case "CurrentResolution":
                    CurrentJob.ProcessorStatus.CurrentResolution = connectedOfflineRenderer.CurrentResolution;
                    break;
            }
        }
    }
}
