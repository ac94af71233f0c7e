/*
 * Renders each selected model set as a still image, once per selected camera or once on its own
 * when no camera matches, and acts on save, cancel and stop requests between frames. DoRenderWork
 * collects the model sets and cameras from every world whose Guids appear in the output settings.
 * For each one it sets the current model set, animation set and camera in ProjectCurrents, builds
 * an output name and calls the inherited RenderAndSave with a progress index.
 * DoInbetweenFrameStuff polls for requests and builds its save path from the model set and camera
 * that DoRenderWork last made current, so the two methods share that state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Animation.AnimationCore.Manage;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.RenderJob;
using Daldarix.Common.Interfaces.Image;
using Daldarix.LocalizationResources.OfflineRendererResources;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.RenderExecutors.Context;
using Daldarix.Rendering.RenderExecutors.Helpers;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Rendering.RenderExecutors.Executors;

public class MultiModelSetsRenderingExecutor : CommonRenderingExecutor
{
    /// <summary>
    /// Receives each camera's aspect ratio before that camera's frame is prepared.
    /// </summary>
    private readonly IViewportInformation _viewport;
    private readonly ISystemTrayIcon _systemTrayIcon;
    private readonly IAnimationPlaybackManager _animationPlaybackManager;
    private readonly AnimationPlaybackDocumentWatcher _animationPlaybackDocumentWatcher;
    private readonly FrameRenderer _frameRenderer;
    private readonly OfflineCommunicationManagement _offlineCommunicationManagement;
    /// <summary>
    /// Request flags that are read and cleared only while this instance is locked.
    /// </summary>
    private readonly NextFrameCommandStore _nextFrameCommandStore;

    public MultiModelSetsRenderingExecutor(
        OfflineRenderingStatus status,
        IRenderExecutorExecutorContext viewContext,
        IRenderDefinitionProv renderDefinitionProv,
        IDelayedBatchOperator delayedBatchOperator,
        IDataProvider dataProvider,
        OfflineImageSaving offlineImageSaving,
        IImageManager imageManager,
        IProjectCurrents projectCurrents,
        IViewportInformation viewport,
        ISystemTrayIcon systemTrayIcon,
        IAnimationPlaybackManager animationPlaybackManager,
        AnimationPlaybackDocumentWatcher animationPlaybackDocumentWatcher,
        FrameRenderer frameRenderer,
        OfflineCommunicationManagement offlineCommunicationManagement,
        NextFrameCommandStore nextFrameCommandStore
    )
        : base(
            status,
            viewContext,
            renderDefinitionProv,
            delayedBatchOperator,
            dataProvider,
            offlineImageSaving,
            imageManager,
            projectCurrents
        )
    {
        _viewport = viewport;
        _animationPlaybackManager = animationPlaybackManager;
        _animationPlaybackDocumentWatcher = animationPlaybackDocumentWatcher;
        _frameRenderer = frameRenderer;
        _systemTrayIcon = systemTrayIcon;
        _offlineCommunicationManagement = offlineCommunicationManagement;
        _nextFrameCommandStore = nextFrameCommandStore;
    }

    protected override string ExecutorDescription => "Multiple Model Sets";

    protected override void DoRenderWork()
    {
        // Deferred LINQ query: Count and every ElementAt below run it again from the start. The
        // order follows worlds and their model sets, not the order of Guids in the settings.
        var enabledModelSets = DataProvider
            .Project.Worlds.SelectMany(world => world.ModelSets, (world, modelSet) => new { world, modelSet })
            .Where(b => RenderOutputSettings.OutputSettings.ModelSets.Contains(b.modelSet.Guid))
            .Select(b => b.modelSet);
        var enabledCameras = DataProvider
            .Project.Worlds.SelectMany(world => world.Cameras, (world, camera) => new { world, camera })
            .Where(b => RenderOutputSettings.OutputSettings.Cameras.Contains(b.camera.Guid))
            .Select(b => b.camera);

        // With 3 model sets and 2 cameras, totalCount is 6. With no matching cameras, totalCount
        // is 0 and the else branch counts against modelSetCount instead.
        int modelSetCount = enabledModelSets.Count();
        int cameraCount = enabledCameras.Count();
        int totalCount = modelSetCount * cameraCount;
        bool hasCameras = cameraCount > 0;

        // Captured once before the loop, so every model set is rendered at the same animation
        // time.
        float time = _animationPlaybackManager.CurrentTime;
        for (int mi = 0; mi < modelSetCount; mi++)
        {
            ProjectCurrents.CurrentModelSet = enabledModelSets.ElementAt(mi);
            ProjectCurrents.CurrentAnimationSet = ProjectCurrents.CurrentModelSet.GetCurrentAnimationSet();
            _animationPlaybackDocumentWatcher.InitializeOnAnimationSet(ProjectCurrents.CurrentAnimationSet);
            // Assigned after InitializeOnAnimationSet so the newly watched animation set starts at
            // the captured time.
            _animationPlaybackManager.CurrentTime = time;
            if (hasCameras)
                for (int ci = 0; ci < cameraCount; ci++)
                {
                    ICameraDataModel camera = enabledCameras.ElementAt(ci);

                    // Per-camera setup comes first: viewport aspect, toon, postprocessing and the
                    // current camera. The render target is then resized, with the stereo flag true
                    // for any mode other than Mono.
                    _viewport.SetCameraAspectRatio(camera.AspectRatio);
                    _frameRenderer.AdjustToon(camera);
                    _frameRenderer.UpdatePostprocessing(camera);
                    ProjectCurrents.CurrentCamera = camera;
                    _frameRenderer.AdjustMainTargetAspectRatio(
                        RenderOutputSettings,
                        camera.AspectRatio,
                        camera.StereoMode != CameraStereoTypes.Mono
                    );

                    // Reinitialised for every image, so composition state does not carry over
                    // between combinations.
                    ViewContext.OutputCompositionHandler.Initialize();
                    string statusLog = string.Format(
                        OfflineRendererResource.MultiModelSetsRenderingExecutor_Rendering_ModelSets_With_Camera_StatusMsg,
                        mi + 1,
                        modelSetCount,
                        ProjectCurrents.CurrentModelSet.Name,
                        ci + 1,
                        cameraCount,
                        camera.Name
                    );
                    Status.CurrentSeriesState = statusLog;
                    // Read after AdjustMainTargetAspectRatio, so the reported resolution is the
                    // adjusted target size.
                    Status.CurrentResolution = new Int2(
                        _frameRenderer.CurrentRenderTarget.Width,
                        _frameRenderer.CurrentRenderTarget.Height
                    );

                    // The model set name is cleaned up, but the camera name is passed as it is.
                    string outputPath = RenderOutputNamingHelper.BuildModelSetOutputFilename(
                        JobOutputPath,
                        RenderOutputSettings,
                        RenderOutputNamingHelper.CleanUpName(ProjectCurrents.CurrentModelSet.Name),
                        camera.Name
                    );
                    // Flat progress index: with mi = 1, ci = 0 and cameraCount = 2 this is image 2
                    // of 6, counting from 0.
                    List<string> paths = RenderAndSave(outputPath, (mi * cameraCount) + ci, totalCount);
                    // An empty list ends the whole job at once. Later combinations are skipped,
                    // but outputs already added stay in RenderOutput.
                    if (!paths.Any())
                    {
                        return;
                    }

                    foreach (string path in paths)
                    {
                        RenderOutput.Add(new OutputItemDm(path));
                    }

                    // The same flat index as passed to RenderAndSave.
                    Status.AnimationFrameComplete = (mi * cameraCount) + ci;
                }
            else
            {
                // No camera branch: the current camera is left unchanged and each model set is
                // rendered once, indexed mi of modelSetCount.
                ViewContext.OutputCompositionHandler.Initialize();
                string statusMsg = string.Format(
                    OfflineRendererResource.MultiModelSetsRenderingExecutor_Rendering_ModelSets_StatusMsg,
                    mi + 1,
                    modelSetCount,
                    ProjectCurrents.CurrentModelSet.Name
                );
                Status.CurrentSeriesState = statusMsg;

                string outputPath = RenderOutputNamingHelper.BuildModelSetOutputFilename(
                    JobOutputPath,
                    RenderOutputSettings,
                    RenderOutputNamingHelper.CleanUpName(ProjectCurrents.CurrentModelSet.Name)
                );
                List<string> paths = RenderAndSave(outputPath, mi, modelSetCount);
                if (!paths.Any())
                {
                    return;
                }

                foreach (string path in paths)
                {
                    RenderOutput.Add(new OutputItemDm(path));
                }

                Status.AnimationFrameComplete = mi;
            }
        }
    }

    protected override bool DoInbetweenFrameStuff()
    {
        // Polling runs before the lock, so it does not hold the store while it communicates.
        _offlineCommunicationManagement.DoPolling();
        lock (_nextFrameCommandStore)
        {
            if (_nextFrameCommandStore.DoSaveImage)
            {
                // The choice depends on whether the settings list any camera Guids, not on how
                // many cameras DoRenderWork matched. The names come from whatever ProjectCurrents
                // holds at this moment.
                string outputPath = RenderOutputSettings.OutputSettings.Cameras.Any()
                    ? RenderOutputNamingHelper.BuildModelSetOutputFilename(
                        JobOutputPath,
                        RenderOutputSettings,
                        RenderOutputNamingHelper.CleanUpName(ProjectCurrents.CurrentModelSet.Name),
                        ProjectCurrents.CurrentCamera.Name
                    )
                    : RenderOutputNamingHelper.BuildModelSetOutputFilename(
                        JobOutputPath,
                        RenderOutputSettings,
                        RenderOutputNamingHelper.CleanUpName(ProjectCurrents.CurrentModelSet.Name)
                    );
                // Saves the current images to the path built above, with the base class's 360
                // metadata.
                OfflineImageSaving.SaveImages(outputPath, Get360ImageMetadata());

                _systemTrayIcon.SetBalloon(
                    string.Format(
                        OfflineRendererResource.RenderingExecutor_Image_Saved_at_SysTray,
                        outputPath
                    )
                );

                // Cleared only after saving and the tray notice, so a save that throws leaves the
                // request pending.
                _nextFrameCommandStore.DoSaveImage = false;
                _offlineCommunicationManagement.SendSaveRenderOutput(outputPath);

                // Checked only inside a save request; if this flag is set without DoSaveImage, it
                // stays set.
                if (_nextFrameCommandStore.DoOpenSavedImage)
                {
                    System.Diagnostics.Process.Start(outputPath);
                    _nextFrameCommandStore.DoOpenSavedImage = false;
                }
            }

            // The cancel flag is cleared after each cancellation, so one request cancels once.
            if (_nextFrameCommandStore.DoCancelBackgroundRendering)
            {
                ViewContext.FrameRenderer.CancelBackgroundRendering();
                _nextFrameCommandStore.DoCancelBackgroundRendering = false;
            }

            // The kill flag is not cleared here, so every later call also returns false.
            if (_nextFrameCommandStore.DoKillRenderer)
            {
                return false;
            }
        }
        return true;
    }
}
