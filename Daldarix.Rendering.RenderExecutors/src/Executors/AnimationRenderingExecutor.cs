/*
 * Renders the frames of one or more animation sets one after another, saving each frame and then,
 * depending on capture mode, encoding a video or building a web page per set. DoRenderWork first
 * computes a frame range for every selected set, falling back to the project's current set when
 * none are selected. It sums these ranges for series-wide progress, then renders frame by frame:
 * it sets the playback time, updates the frame renderer when the camera changes, and calls
 * RenderAndSave. The currentFrameRendering field is shared with DoInbetweenFrameStuff, which polls
 * communication and handles requests held in nextFrameCommandStore under a lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Daldarix.Common.Animation.AnimationCore.Manage;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Renderer;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Playback;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Helpers;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Rendering.RenderExecutors.Executors
{
	/// <summary>
	/// An executor to use for animation renders
	/// </summary>
	public class AnimationRenderingExecutor : CommonRenderingExecutor
	{
		private readonly OfflineCommunicationManagement _offlineCommunicationManagement;
		private readonly NextFrameCommandStore nextFrameCommandStore;
		private readonly ISystemTrayIcon systemTrayIcon;
		private readonly INotifications notifications;
		private readonly IAnimationPlaybackManager animationPlaybackManager;
		private readonly AnimationPlaybackDocumentWatcher _animationPlaybackDocumentWatcher;
		private readonly FrameRenderer _frameRenderer;
		/// <summary>
		/// Frame number being rendered; DoRenderWork advances it and DoInbetweenFrameStuff uses it
		/// to name an on-demand saved image.
		/// </summary>
		private int currentFrameRendering;

		
		public AnimationRenderingExecutor(IDataProvider dataProvider, OfflineImageSaving offlineImageSaving,
			IImageManager imageManager, OfflineRenderingStatus status, IRenderDefinitionProv renderDefinitionProv,
			IRenderExecutorExecutorContext viewContext, OfflineCommunicationManagement offlineCommunicationManagement,
			NextFrameCommandStore nextFrameCommandStore, ISystemTrayIcon systemTrayIcon, INotifications notifications,
			IAnimationPlaybackManager animationPlaybackManager, IDelayedBatchOperator delayedBatchOperator, Daldarix.Common.DataModel.Currents.IProjectCurrents projectCurrents, AnimationPlaybackDocumentWatcher animationPlaybackDocumentWatcher
			,FrameRenderer frameRenderer)
			: base(status, viewContext, renderDefinitionProv, delayedBatchOperator, dataProvider, offlineImageSaving,
				  imageManager, projectCurrents)
		{
			this.animationPlaybackManager = animationPlaybackManager;
			this.notifications = notifications;
			this.systemTrayIcon = systemTrayIcon;
			this.nextFrameCommandStore = nextFrameCommandStore;
			_offlineCommunicationManagement = offlineCommunicationManagement;
			_animationPlaybackDocumentWatcher = animationPlaybackDocumentWatcher;
			_frameRenderer = frameRenderer;
		}

		protected override string ExecutorDescription
		{
			get
			{
				// Any capture mode other than Desktop is labelled as interactive.
				if (RenderOutputSettings.CaptureMode != RenderOutputCaptureMode.Desktop)
				{
					return "Interactive Animation";
				}
				return "Animation";
			}
		}

		protected override void DoRenderWork()
		{
			// Captured once, before any set can change the camera, and reused whenever the frame
			// renderer is readjusted for a new camera.
			Float2 aspect = ProjectCurrents.CurrentCamera.AspectRatio;
			// Remembered so the active set can be restored after every set has been rendered.
			var previousAnimationSetDm = animationPlaybackManager.ActiveAnimationSet;
			var animationSetGuids = RenderOutputSettings.OutputSettings.AnimationSets.ToList();
			if (!animationSetGuids.Any())
			{
				animationSetGuids.Add(ProjectCurrents.CurrentAnimationSet.Guid);
			}

			var ranges = new List<(int, int)>();
			// This first pass only computes ranges, so the total frame count is known before any
			// frame is rendered.
			for (int i = 0; i < animationSetGuids.Count; i++)
			{
				if (DataProvider.Project.FindByGuid(animationSetGuids[i]) is IAnimationSetDataModel animationSet)
				{
					_animationPlaybackDocumentWatcher.InitializeOnAnimationSet(animationSet);
					// Frames are 1-based: a start of 2 s at 25 fps gives frame 51 and an end of 4
					// s gives frame 100, which is 50 frames.
					int startFrame = (int)Math.Round(RenderOutputSettings.AnimationSettings.AnimationStartTime.TotalSeconds *
									   RenderOutputSettings.AnimationFramesPerSecond) + 1;
					int endFrame = (int)Math.Round(RenderOutputSettings.AnimationSettings.AnimationEndTime.TotalSeconds *
									 RenderOutputSettings.AnimationFramesPerSecond);
					if (RenderOutputSettings.AnimationSettings.AnimationRange == RenderOutputAnimationRange.Complete)
					{
						startFrame = 1;
						// A complete range ignores the start and end times: an OverallMaxTime of
						// 10 s at 30 fps gives frames 1 to 300.
						endFrame = (int)Math.Round(animationPlaybackManager.OverallMaxTime * RenderOutputSettings.AnimationFramesPerSecond);
					}

					ranges.Add((startFrame, endFrame));
				}
				else
				{
					// A set missing from the project keeps its position with an empty range.
					ranges.Add((1, 0));
				}
			}

			int totalFrames = 0;
			// An empty (1, 0) range adds nothing, since 0 - 1 + 1 is 0.
			ranges.ForEach(range => totalFrames += range.Item2 - range.Item1 + 1);
			// Frames already rendered by earlier sets, so the progress index passed to
			// RenderAndSave runs across the whole series.
			int seriesCurrentFrameOffset = 0;
			for (int i = 0; i < animationSetGuids.Count; i++)
			{
				// Each GUID is looked up again; sets not found are skipped.
				if (DataProvider.Project.FindByGuid(animationSetGuids[i]) is IAnimationSetDataModel animationSet)
				{
					// Compared each frame so the frame renderer is only readjusted when the
					// animation switches the active camera.
					var previousCamera = ProjectCurrents.CurrentCamera;
					ProjectCurrents.CurrentAnimationSet = animationSet;
					_animationPlaybackDocumentWatcher.InitializeOnAnimationSet(animationSet);
					if (RenderOutputSettings.CaptureMode == RenderOutputCaptureMode.Glasses)
					{
						// Glasses mode writes each set into its own subfolder named after the set.
						LongDirectory.CreateDirectory(Path.Combine(JobOutputPath, animationSet.Name));
					}
					int startFrame = ranges[i].Item1;
					int endFrame = ranges[i].Item2;
					//loop rendering frames
					currentFrameRendering = startFrame;
					while (currentFrameRendering <= endFrame)
					{
						// Checked before every frame; returning here also skips restoring the
						// previous animation set.
						if (nextFrameCommandStore.DoKillRenderer) return;
						//render animation
						float currentTime = currentFrameRendering/RenderOutputSettings.AnimationFramesPerSecond;
						animationPlaybackManager.CurrentTime = currentTime;
						if (ProjectCurrents.CurrentCamera != previousCamera)
						{
							previousCamera = ProjectCurrents.CurrentCamera;
							_frameRenderer.AdjustToon(previousCamera);
							_frameRenderer.UpdatePostprocessing(previousCamera);
							_frameRenderer.AdjustMainTargetAspectRatio(RenderOutputSettings,aspect,previousCamera.StereoMode != CameraStereoTypes.Mono);
						}
						string outputFilename =
								RenderOutputNamingHelper.BuildAnimationFrameOutputFilename(JobOutputPath, RenderOutputSettings, currentFrameRendering, animationSet.Name);
						if (RenderOutputSettings.CaptureMode == RenderOutputCaptureMode.Glasses)
						{
							// Glasses frames are numbered from 1 within the set, so frame 51 of a
							// 51 to 100 range becomes 1.
							outputFilename = RenderOutputNamingHelper.BuildVrOutputFilename(Path.Combine(JobOutputPath, animationSet.Name),
								RenderOutputSettings, currentFrameRendering + 1 - startFrame);
						}
						Status.CurrentSeriesState =
									String.Format(
										OfflineRendererResource.AnimationRenderingExecutor_Rendering_frame_at_time_StatusMsg,
										currentFrameRendering, endFrame, String.Format("{0:0.000}", currentTime));
								

						// Zero-based series index: with a first set of 50 frames, the second set's
						// first frame passes 50.
						var saveFilenames = RenderAndSave(outputFilename, 
							currentFrameRendering-startFrame+seriesCurrentFrameOffset, totalFrames);
						// An empty result ends the whole job, skipping encoding, web output and
						// the restore.
						if (!saveFilenames.Any()) return;

						// Thumbnail from the middle frame: for frames 1 to 100 it is taken when
						// the in-set index reaches 100 / 2 = 50. A one-frame set gets none,
						// because 1 / 2 is 0.
						if (RenderOutputSettings.CaptureMode == RenderOutputCaptureMode.Glasses && currentFrameRendering - startFrame + 1 == (endFrame - startFrame+1)/2)
						{
							outputFilename = RenderOutputNamingHelper.BuildInteractiveStereoFilename(outputFilename, previousCamera.StereoMode);
							
							var image = ImageManager.LoadImage(outputFilename,new DummyProgressState());
							var output = ImageManager.DoResize(image, new DummyProgressState(), 320, out System.Windows.Size size);
							
							var bucketFile = Path.Combine(JobOutputPath, 
								animationSet.Name, 
								"thumbnail"+Path.GetExtension(outputFilename));
							ImageManager.SaveBitmapSource(output,  bucketFile, 1.0f,new DummyProgressState());
						}
						// Only Desktop mode lists the individual frame files as render output.
						if (RenderOutputSettings.CaptureMode == RenderOutputCaptureMode.Desktop)
						{
							foreach (var s in saveFilenames)
							{
								RenderOutput.Add(new OutputItemDm(s));
							}
						}

						Status.AnimationFrameComplete = currentFrameRendering;
						currentFrameRendering++;
					}

					// Advanced even in modes that add no frame items, keeping the progress index
					// continuous.
					seriesCurrentFrameOffset += endFrame - startFrame + 1;
					if (RenderOutputSettings.CaptureMode == RenderOutputCaptureMode.Desktop && RenderOutputSettings.AnimationSettings.AnimationType == RenderOutputAnimationType.Video)
					{
						// Encoded after each set's frames are complete, not once at the end of the
						// series.
						string movieFilename = RenderAnimHelper.DoMovieEncoding(JobOutputPath, RenderOutputSettings, notifications, animationSet, CurrentCamera());
						var items = new List<IOutputItemDm>(RenderOutput);
						RenderOutput.Clear();
						// Entries before index i stay in order; every later entry is dropped from
						// the list, and its file is deleted unless KeepSource is set, before the
						// movie is added.
						for (int j = 0; j < items.Count; j++)
						{
							if (j < i)
							{
								RenderOutput.Add(items[j]);
							}
							else
							{
								if (!RenderOutputSettings.MediaSettings.KeepSource)
								{
									File.Delete(items[j].Path);
								}
							}

						}
						RenderOutput.Add(new OutputItemDm(movieFilename));
					}

					if (RenderOutputSettings.CaptureMode == RenderOutputCaptureMode.Glasses)
					{
						// A clone, so the web-page settings of one orbit with one image per frame
						// do not alter the job's own settings.
						var drcCopy = (IRenderOutputSettings) RenderOutputSettings.Clone();
						drcCopy.InteractiveSettings.NumOrbits = 1;
						drcCopy.InteractiveSettings.NumImagesPerOrbit = (uint)(endFrame - startFrame + 1);
						drcCopy.ProjectName += "_" + animationSet.Name;

						// If the web page cannot be created, the job stops here, before later sets
						// are rendered.
						if (!RenderVrHelper.CreateWebPage(Path.Combine(JobOutputPath, animationSet.Name), drcCopy))
						{
							return;
						}

						//update name of web output
						string webFileName = Path.Combine(JobOutputPath, animationSet.Name, animationSet.Name + Path.GetExtension("Open.html"));
						File.Move(Path.Combine(JobOutputPath, animationSet.Name, "Open.html"), webFileName);
						RenderOutput.Add(new OutputItemDm(webFileName));
					}
				}
			}
			// Reached only when no early return happened.
			ProjectCurrents.CurrentAnimationSet = previousAnimationSetDm;
			_animationPlaybackDocumentWatcher.InitializeOnAnimationSet(previousAnimationSetDm);
		}

		protected override bool DoInbetweenFrameStuff()
		{

			// Polling runs before the stored commands are read, so requests arriving during
			// polling are handled in this same call.
			_offlineCommunicationManagement.DoPolling();

			//  Render Frame Save Request (from UI)
			lock (nextFrameCommandStore)
			{
				// Flags are cleared after handling, so each request is acted on once.
				if (nextFrameCommandStore.DoSaveImage)
				{
					// Named from the frame in progress, with no set name.
					string outputImagePath =
							RenderOutputNamingHelper.BuildAnimationFrameOutputFilename(JobOutputPath, RenderOutputSettings,
								currentFrameRendering, null);
					OfflineImageSaving.SaveImages(outputImagePath, Get360ImageMetadata());
					systemTrayIcon.SetBalloon(String.Format(OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray,
						outputImagePath));
					nextFrameCommandStore.DoSaveImage = false;
					_offlineCommunicationManagement.SendSaveRenderOutput(outputImagePath);
					Status.SavedImagePath = outputImagePath;
					if (nextFrameCommandStore.DoOpenSavedImage)
					{
						// The saved image is passed to Process.Start, and the open request is then
						// cleared.
						Process.Start(outputImagePath);
						nextFrameCommandStore.DoOpenSavedImage = false;
					}
				}
				if (nextFrameCommandStore.DoCancelBackgroundRendering)
				{
					ViewContext.FrameRenderer.CancelBackgroundRendering();
					nextFrameCommandStore.DoCancelBackgroundRendering = false;
				}
				// False reports a kill request to the caller; the kill flag is left set, so
				// DoRenderWork also stops at its next frame check.
				if (nextFrameCommandStore.DoKillRenderer)
				{
					return false;
				}
			}
			return true;
		}
	}
}
