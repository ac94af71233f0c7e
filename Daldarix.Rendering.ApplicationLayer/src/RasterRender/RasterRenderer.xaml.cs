using System.Linq;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.TypeConverters;
using Daldarix.Common.Interfaces.Offline;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.Rendering.ApplicationLayer.RenderOutput;

namespace Daldarix.Rendering.ApplicationLayer.RasterRender
{
    /// <summary>
    /// Renders on the dispatcher thread this object was created on. Work runs as a long job on
    /// another thread, and every snapshot is marshalled back through Dispatcher.Invoke.
    /// </summary>
    public class RasterRenderer : System.Windows.Threading.DispatcherObject, Daldarix.Rendering.ApplicationLayer.RasterRender.IRasterRenderer
    {
        private Daldarix.Common.Interfaces.Threading.ILongJobManager longJobManager;

        private Daldarix.LorbeTra.ProjectDrawing.Interfaces.IProjectDrawingManager projectDrawingManager;

        private Daldarix.Common.DataModel.Currents.IAnimationCurrents animationCurrents;

        private Daldarix.Common.DataModel.Interfaces.IAnimationAssetAccessor animationAssetAccessor;

        private Daldarix.Common.Interfaces.Image.IImageManager imageManager;

        private Daldarix.LorbeTra.Drawing.Interfaces.IDeviceManager deviceManager;

        private Daldarix.Common.DataModel.Interfaces.IAnimationPlaybackManager animationPlaybackManager;

        private Daldarix.Common.Interfaces.Progress.IProgressManager progressManager;

        private Daldarix.Common.DataModel.Manage.IProjectDocument projectDocument;

        private Daldarix.Common.Interfaces.UI.INotifications notifications;

        private Daldarix.Common.DataModel.DataProvider.IAnimationDataProvider animationDataProvider;

        private Daldarix.ObjectPanarchy.Panarchy.IContext context;

        /// <summary>
        /// Initializes a new instance of the <see cref="RasterRenderer"/> class.
        /// </summary>
        public RasterRenderer(Daldarix.Common.Interfaces.Threading.ILongJobManager longJobManager, Daldarix.LorbeTra.ProjectDrawing.Interfaces.IProjectDrawingManager projectDrawingManager, Daldarix.Common.DataModel.Currents.IAnimationCurrents animationCurrents, Daldarix.Common.DataModel.Interfaces.IAnimationAssetAccessor animationAssetAccessor, Daldarix.Common.Interfaces.Image.IImageManager imageManager, Daldarix.LorbeTra.Drawing.Interfaces.IDeviceManager deviceManager, Daldarix.Common.DataModel.Interfaces.IAnimationPlaybackManager animationPlaybackManager, Daldarix.Common.Interfaces.Progress.IProgressManager progressManager, Daldarix.Common.DataModel.Manage.IProjectDocument projectDocument, Daldarix.Common.Interfaces.UI.INotifications notifications, Daldarix.Common.DataModel.DataProvider.IAnimationDataProvider animationDataProvider, Daldarix.ObjectPanarchy.Panarchy.IContext context)
        {
            this.longJobManager = longJobManager;
            this.context = context;
            this.animationDataProvider = animationDataProvider;
            this.notifications = notifications;
            this.projectDocument = projectDocument;
            this.progressManager = progressManager;
            this.animationPlaybackManager = animationPlaybackManager;
            this.deviceManager = deviceManager;
            this.imageManager = imageManager;
            this.animationAssetAccessor = animationAssetAccessor;
            this.animationCurrents = animationCurrents;
            this.projectDrawingManager = projectDrawingManager;
        }

        /// <inheritdoc/>
        public void DoRasterRendering(Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions, System.Action whenComplete)
        {
            // The device texture limits come from the global drawing settings, so the size check
            // below cannot run without them.
            var globalDrawingSettings = context.Get<Daldarix.Common.Interfaces.Framework.IGlobalDrawingSettings>();

            if (globalDrawingSettings == null)
            {
                throw new System.ArgumentNullException("Unable to get Global Drawing Settings from context.");
            }

            int maxWidth = globalDrawingSettings.DeviceMaxTextureWidth;
            int maxHeight = globalDrawingSettings.DeviceMaxTextureHeight;

            // Either side over the device texture limit rejects the whole job before any work
            // starts. For example, a 4096 limit allows 4096x2000 but refuses 4097x2000.
            if (renderOptions.PixelWidth > maxWidth || renderOptions.PixelHeight > maxHeight)
            {
                string message = System.String.Format(Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Preview_Rendering_large_NotAllowed, maxWidth, maxHeight);

                notifications.Show(
                    Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Preview_Rendering_Warning_Notification,
                    message,
                    Daldarix.Common.Interfaces.UI.NotificationButtons.OK,
                    Daldarix.Common.Interfaces.UI.NotificationTypes.GenericWarning);

                // Nothing is queued in this case, so whenComplete is never invoked.
                return;
            }

            // The render runs as a long job off the UI thread, and whenComplete is invoked once
            // the job finishes.
            longJobManager.RunLongJob(
                () => { this.DoDoRasterRendering(renderOptions); },
                () => { whenComplete.Invoke(); });
        }

        /// <summary>
        /// Muestra la salida de raster los renderizados.
        /// </summary>
        /// <param name="renderOptions">Las opciones de renderizado que han sido definidos para el trabajo de renderizado.</param>
        private void DoDoRasterRendering(Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions)
        {
            // The render definition is named after the project file without its extension. The
            // final argument asks for a local definition.
            Daldarix.Cloud.Common.RenderDefinition renderDef = renderOptions.BuildRenderDefinition(
                System.IO.Path.GetFileNameWithoutExtension(projectDocument.Filename),
                renderOptions.OutputFolder,
                false); // Raster always runs locally

            // Every image of this job is written under this single path, so all modes share one
            // output location.
            string jobOutputPath = Daldarix.Rendering.RenderExecutors.Helpers.RenderOutputNamingHelper.BuildJobOutputPath(renderDef.ToRenderOutputSettings());

            // Only cancellation checks are requested for this job's progress.
            Daldarix.Common.Interfaces.Progress.ProgressCategories progressCalls =
                Daldarix.Common.Interfaces.Progress.ProgressCategories.Render;

            using (var ps = progressManager.CreateJob(Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Raster_Render_Notification, progressCalls))
            {
                bool success = true;

                // The capture modes are checked first. When one of them runs, success is set to
                // false so the render-mode switch below is skipped, and a job never produces both
                // kinds of output.
                switch (renderOptions.CurrentCaptureMode)
                {
                    case CaptureMode.SunStudy:
                        this.DoSunStudyRaster(jobOutputPath, renderOptions, renderDef, ps);
                        success = false;
                        break;

                    case CaptureMode.Animation:
                        this.DoAnimationRaster(jobOutputPath, renderOptions, renderDef, ps);
                        success = false;
                        break;

                    case CaptureMode.Turntable:
                        this.DoTurntableRaster(jobOutputPath, renderOptions, renderDef, ps);
                        success = false;
                        break;
                }

                // This point is reached only when the capture mode was none of sky study,
                // animation or turntable.
                if (success)
                {
                    switch (renderOptions.CurrentRenderMode)
                    {
                        // A single frame takes no progress state; it renders exactly one image.
                        case CaptureMode.Render:
                            this.DoSingleFrameRaster(jobOutputPath, renderOptions, renderDef);
                            break;

                        case CaptureMode.AllCameras:
                            this.DoAllCamerasRaster(jobOutputPath, renderOptions, renderDef, ps);
                            break;

                        case CaptureMode.AllConfigurations:
                            this.DoAllConfigurationsRaster(jobOutputPath, renderOptions, renderDef, ps);
                            break;

                        case CaptureMode.Panoramic:
                            this.DoPanoramicRaster(jobOutputPath, renderOptions, renderDef, ps);
                            break;

                        case CaptureMode.PanoTurntable:
                            this.DoVRRaster(jobOutputPath, renderOptions, renderDef, ps);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Muestra la salida de raster a los renderizados vr.
        /// </summary>
        /// <param name="jobOutputPath">La ruta de salida de los renders.</param>
        /// <param name="renderOptions">Las opciones de render.</param>
        /// <param name="renderDef">La definición de render.</param>
        /// <param name="ps">El estado del progreso.</param>
        private void DoVRRaster(
            string jobOutputPath,
            Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions,
            Daldarix.Cloud.Common.RenderDefinition renderDef,
            Daldarix.Common.Interfaces.Progress.IProgressState ps)
        {
            // Acquire a transient data context to maintain changes for frames
            Daldarix.LorbeTra.Manipulate.Interfaces.ITransientDataChanger transientDataChanger = this.context.Get<Daldarix.LorbeTra.Manipulate.Interfaces.ITransientDataChanger>();
            // The VR renderer decides which views to produce and calls back once per output name.
            // Each call is dispatched to the UI thread through RenderSnapShot.
            VrRasterRenderer renderer = new VrRasterRenderer(jobOutputPath, renderOptions, renderDef, projectDocument, transientDataChanger, animationCurrents.CurrentCamera, ps);
            renderer.DoRender((name) => this.RenderSnapShot(renderOptions, name));

            // Cancel any changes made during the export
            transientDataChanger.CancelChanges();
        }

        /// <summary>
        /// Muestra la salida de raster a los renderizados panorámicos.
        /// </summary>
        /// <param name="jobOutputPath">La ruta de salida de los renders.</param>
        /// <param name="renderOptions">Las opciones de render.</param>
        /// <param name="renderDef">La definición de render.</param>
        /// <param name="ps">El estado del progreso.</param>
        private void DoPanoramicRaster(
            string jobOutputPath,
            Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions,
            Daldarix.Cloud.Common.RenderDefinition renderDef,
            Daldarix.Common.Interfaces.Progress.IProgressState ps)
        {
            // Render in whole view.
            renderOptions.AspectRatio = 1.0f;
            // The panorama is forced square. The height follows the width, and these values are
            // written back into the shared options object.
            renderOptions.PixelHeight = renderOptions.PixelWidth;

            // Acquire a transient data context to maintain changes for frames
            Daldarix.LorbeTra.Manipulate.Interfaces.ITransientDataChanger transientDataChanger = this.context.Get<Daldarix.LorbeTra.Manipulate.Interfaces.ITransientDataChanger>();
            // Scene changes made while rendering go through the transient changer, so
            // CancelChanges afterwards can discard them.
            PanoRasterRenderer renderer = new PanoRasterRenderer(jobOutputPath, renderOptions, renderDef, projectDocument, transientDataChanger, animationCurrents.CurrentCamera, ps);
            renderer.DoRender((name) => this.RenderSnapShot(renderOptions, name));

            // Cancel any changes made during the export
            transientDataChanger.CancelChanges();
        }

        /// <summary>
        /// Muestra la salida.
        /// </summary>
        /// <param name="jobOutputPath">La ruta de salida de los renders.</param>
        /// <param name="renderOptions">Las opciones de render.</param>
        /// <param name="renderDef">La definición de render.</param>
        private void DoSingleFrameRaster(
            string jobOutputPath,
            Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions,
            Daldarix.Cloud.Common.RenderDefinition renderDef)
        {
            // A free file name is picked in the job folder, so a repeated single-frame render does
            // not overwrite an earlier image.
            string outputPath = Daldarix.Raytrace.Drawing.Viewer.Render.ImageOutputHelper.GetNextAvailableOutputFilename(jobOutputPath, renderDef.OutputPrefix, renderDef.OutputExtension);
            this.RenderSnapShot(renderOptions, outputPath);
        }

        /// <summary>
        /// Muestra la captura.
        /// </summary>
        /// <param name="renderOptions">Las opciones de render.</param>
        /// <param name="outputFilename">El nombre del fichero de salida.</param>
        private void RenderSnapShot(Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions, string outputFilename)
        {
            // Run rendering on main thread (all render passes use UI objects)
            this.Dispatcher.Invoke(new DoRasterSnapshotDelegate(this.DoRasterSnapshotTo), System.Windows.Threading.DispatcherPriority.Normal, renderOptions, outputFilename);
        }

        /// <summary>
        /// Muestra la salida de raster de las animaciones.
        /// </summary>
        /// <param name="jobOutputPath">La ruta de salida de los renders.</param>
        /// <param name="renderOptions">Las opciones de render.</param>
        /// <param name="renderDef">La definición de render.</param>
        /// <param name="ps">El estado del progreso.</param>
        private void DoAnimationRaster(
            string jobOutputPath,
            Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions,
            Daldarix.Cloud.Common.RenderDefinition renderDef,
            Daldarix.Common.Interfaces.Progress.IProgressState ps)
        {
            // The command is cast with "as". The loop below reads its frame range and frame rate
            // directly from it.
            Daldarix.Cloud.Common.AnimationRenderDefinitionCommand animRenderDefCmd = renderDef.Command as Daldarix.Cloud.Common.AnimationRenderDefinitionCommand;

            // Validate animation resolution
            renderOptions.FixAnimationResolution();

            // The playhead time and the play state are saved first. Each frame moves the playhead,
            // and both are put back after the loop.
            float originalAnimationTime = animationPlaybackManager.CurrentTime;

            bool isPlaying = animationPlaybackManager.IsPlaying;
            // Playback is paused so that the player does not move the time while frames are being
            // captured.
            animationPlaybackManager.Pause();

            // When movie encoding is requested, the frames take 90% of the progress and 10% is
            // left for encoding. Otherwise the frames take all of it.
            using (ps.CreateTask(renderOptions.DoMovieEncoding ? 0.9f : 1.0f, Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_Animation_Notification))
            {
                for (int frame = animRenderDefCmd.StartFrame; frame <= animRenderDefCmd.EndFrame; ++frame)
                {
                    // Progress is reported as frame+1 out of EndFrame+1. With frames 0..99, frame
                    // 49 shows 50 of 100.
                    using (ps.CreateTask(frame + 1, animRenderDefCmd.EndFrame + 1, Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_Frame_Notification + frame.ToString()))
                    {
                        // A one-millisecond pause is taken before each frame.
                        System.Threading.Thread.Sleep(1);

                        // The frame number is converted to animation time using the output frame
                        // rate.
                        float animTime = (frame / animRenderDefCmd.OutputFPS);

                        // Move the animation to the frame that we want to export
                        animationPlaybackManager.CurrentTime = animTime;

                        // Calculate the frame output path
                        string frameOutputPath = Daldarix.Rendering.RenderExecutors.Helpers.RenderOutputNamingHelper.BuildAnimationFrameOutputFilename(jobOutputPath, renderDef.ToRenderOutputSettings(), frame);

                        // Run rendering on main thread (all render passes use UI objects)
                        this.Dispatcher.Invoke(new DoRasterSnapshotDelegate(this.DoRasterSnapshotTo), System.Windows.Threading.DispatcherPriority.Normal, renderOptions, frameOutputPath);
                    }
                }
            }

            // Restore animation state
            animationPlaybackManager.CurrentTime = originalAnimationTime;
            // Playback is resumed only if it was playing before the export started.
            if (isPlaying)
            {
                animationPlaybackManager.Play();
            }

            // Encoding runs after the state has been restored, once all frame files have been
            // written.
            Daldarix.Rendering.RenderExecutors.Helpers.RenderAnimHelper.DoMovieEncoding(jobOutputPath, renderDef.ToRenderOutputSettings(), notifications, null);
        }

        /// <summary>
        /// Muestra la salida de raster de la mesa de giro.
        /// </summary>
        /// <param name="jobOutputPath">La ruta de salida de los renders.</param>
        /// <param name="renderOptions">Las opciones de render.</param>
        /// <param name="renderDef">La definición de render.</param>
        /// <param name="ps">El estado del progreso.</param>
        private void DoTurntableRaster(string jobOutputPath, Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions, Daldarix.Cloud.Common.RenderDefinition renderDef, Daldarix.Common.Interfaces.Progress.IProgressState ps)
        {
            // The turntable command supplies the frame range, the angle range and the total frame
            // count.
            Daldarix.Cloud.Common.TurntableRenderDefinitionCommand turntableRenderDefCmd = renderDef.Command as Daldarix.Cloud.Common.TurntableRenderDefinitionCommand;

            Daldarix.Common.Animation.AnimationCore.Manage.TurntableAnimator turnTableAnimator = this.context.Get<Daldarix.Common.Animation.AnimationCore.Manage.TurntableAnimator>();
            // The animator is initialized before the first frame and shut down after the last one.
            turnTableAnimator.Initialize();

            using (ps.CreateTask(renderOptions.DoMovieEncoding ? 0.9f : 1.0f, Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_Animation_Notification))
            {
                for (int frame = turntableRenderDefCmd.StartFrame; frame <= turntableRenderDefCmd.EndFrame; ++frame)
                {
                    // The total for this progress task comes from renderOptions.EndTurntableFrame
                    // rather than from the command.
                    using (ps.CreateTask(frame + 1, renderOptions.EndTurntableFrame + 1, Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_Frame_Notification + frame.ToString()))
                    {
                        System.Threading.Thread.Sleep(1);

                        // Rotate the turntable to this frame's angle
                        float turntableAngle = turntableRenderDefCmd.StartAngle + ((turntableRenderDefCmd.EndAngle - turntableRenderDefCmd.StartAngle) * (frame / (float)turntableRenderDefCmd.TotalFrames));
                        // The angle is interpolated linearly over TotalFrames. With a 0..360 range
                        // and 36 frames, frame 9 gives 0 + 360 * 9/36 = 90.
                        turnTableAnimator.SetupFrame(turntableAngle);

                        string frameOutputPath = Daldarix.Rendering.RenderExecutors.Helpers.RenderOutputNamingHelper.BuildAnimationFrameOutputFilename(jobOutputPath, renderDef.ToRenderOutputSettings(), frame);

                        // Run rendering on main thread (all render passes use UI objects)
                        this.Dispatcher.Invoke(new DoRasterSnapshotDelegate(this.DoRasterSnapshotTo), System.Windows.Threading.DispatcherPriority.Normal, renderOptions, frameOutputPath);
                    }
                }
            }

            // The animator is shut down before encoding starts, once every frame has been
            // rendered.
            turnTableAnimator.Shutdown();
            Daldarix.Rendering.RenderExecutors.Helpers.RenderAnimHelper.DoMovieEncoding(jobOutputPath, renderDef.ToRenderOutputSettings(), notifications, null);
        }

        /// <summary>
        /// Generación de salida en raster para los estudios del sol.
        /// </summary>
        /// <param name="jobOutputPath">La ruta de salida de los renders.</param>
        /// <param name="renderOptions">Las opciones de render.</param>
        /// <param name="renderDef">La definición de renderizado.</param>
        /// <param name="ps">El estado del progreso.</param>
        private void DoSunStudyRaster(string jobOutputPath, Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions, Daldarix.Cloud.Common.RenderDefinition renderDef, Daldarix.Common.Interfaces.Progress.IProgressState ps)
        {
            // The sky study command supplies the frame range, the hour range, the total frame
            // count and the encoding flag.
            Daldarix.Cloud.Common.SkyStudyRenderDefinitionCommand sunStudyRenderDefCmd = renderDef.Command as Daldarix.Cloud.Common.SkyStudyRenderDefinitionCommand;

            Daldarix.Common.Animation.AnimationCore.Manage.SkyStudyAnimator sunStudyAnimator = this.context.Get<Daldarix.Common.Animation.AnimationCore.Manage.SkyStudyAnimator>();
            sunStudyAnimator.Initialize();

            // The 0.9/1.0 progress split here depends on the command's own DoMovieEncoding, not on
            // the one in renderOptions.
            using (ps.CreateTask(sunStudyRenderDefCmd.DoMovieEncoding ? 0.9f : 1.0f, Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_SunStudy_ProgressState))
            {
                for (int frame = sunStudyRenderDefCmd.StartFrame; frame <= sunStudyRenderDefCmd.EndFrame; ++frame)
                {
                    using (ps.CreateTask(frame + 1, sunStudyRenderDefCmd.EndFrame + 1, Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_Frame_Notification + frame.ToString()))
                    {
                        System.Threading.Thread.Sleep(1);

                        // Compute the sun hour for this frame
                        float angle = sunStudyRenderDefCmd.StartHour + ((sunStudyRenderDefCmd.EndHour - sunStudyRenderDefCmd.StartHour) * (frame / (float)sunStudyRenderDefCmd.TotalFrames));

                        // Hours below zero are clamped to 0 before the animator sees them. With a
                        // 6..18 range and 12 frames, frame 3 gives 6 + 12 * 3/12 = 9.
                        if (angle < 0.0f)
                        {
                            angle = 0.0f;
                        }

                        sunStudyAnimator.SetupFrame(angle);

                        string frameOutputPath = Daldarix.Rendering.RenderExecutors.Helpers.RenderOutputNamingHelper.BuildAnimationFrameOutputFilename(jobOutputPath, renderDef.ToRenderOutputSettings(), frame);
                        // Dispatcher.Invoke blocks until the frame is saved, so the next hour is
                        // set only after this frame has been rendered.
                        this.Dispatcher.Invoke(new DoRasterSnapshotDelegate(this.DoRasterSnapshotTo), System.Windows.Threading.DispatcherPriority.Normal, renderOptions, frameOutputPath);
                    }
                }
            }

            // The animator is shut down before encoding, matching the Initialize call above.
            sunStudyAnimator.Shutdown();
            Daldarix.Rendering.RenderExecutors.Helpers.RenderAnimHelper.DoMovieEncoding(jobOutputPath, renderDef.ToRenderOutputSettings(), notifications, null);
        }

        /// <summary>
        /// Muestra la salida de raster de todas las cámaras.
        /// </summary>
        /// <param name="jobOutputPath">The job output path.</param>
        /// <param name="renderOptions">The render options.</param>
        /// <param name="renderDef">The render definition.</param>
        /// <param name="ps">The ps.</param>
        private void DoAllCamerasRaster(string jobOutputPath, Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions, Daldarix.Cloud.Common.RenderDefinition renderDef, Daldarix.Common.Interfaces.Progress.IProgressState ps)
        {
            // Save current camera to restore later
            var oldCamera = animationCurrents.CurrentCamera;

            // The camera list is enumerated twice: once to count it, once to render it.
            using (ps.CreateTask(1.0f, Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_All_Cameras_ProgressState))
            {
                int cameraIndexer = 0;
                // The count includes null entries, which are then skipped. The progress may
                // therefore never reach its total.
                int cameraCounter = animationCurrents.CurrentWorld.Cameras.Count();

                foreach (Daldarix.Common.DataModel.DataModels.ICameraDataModel camera in animationCurrents.CurrentWorld.Cameras)
                {
                    // Null cameras are skipped without consuming a progress step.
                    if (camera != null)
                    {
                        using (ps.CreateTask(++cameraIndexer, cameraCounter, string.Format(Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_Camera_ProgressState, camera.Name)))
                        {
                            System.Threading.Thread.Sleep(1);

                            // Name of the render with camera name
                            string cameraOutputPath = Daldarix.Rendering.RenderExecutors.Helpers.RenderOutputNamingHelper.BuildCameraOutputFilename(jobOutputPath, renderDef.ToRenderOutputSettings(), camera.Name);

                            // Change to current camera in rendering
                            animationCurrents.CurrentCamera = camera;

                            // Run rendering on main thread (all render passes use UI objects)
                            this.Dispatcher.Invoke(new DoRasterSnapshotDelegate(this.DoRasterSnapshotTo), System.Windows.Threading.DispatcherPriority.Normal, renderOptions, cameraOutputPath);
                        }
                    }
                }
            }

            // Restore current camera
            animationCurrents.CurrentCamera = oldCamera;
        }

        /// <summary>
        /// Muestra la salida en raster de todas las configuraciones.
        /// </summary>
        /// <param name="jobOutputPath">La ruta de salida.</param>
        /// <param name="renderOptions">Las opciones de render.</param>
        /// <param name="renderDef">La definición de render.</param>
        /// <param name="ps">El estado del progreso.</param>
        private void DoAllConfigurationsRaster(string jobOutputPath, Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel renderOptions, Daldarix.Cloud.Common.RenderDefinition renderDef, Daldarix.Common.Interfaces.Progress.IProgressState ps)
        {
            // Save current configuration to restore later
            var oldConfiguration = animationCurrents.CurrentConfiguration;

            // The configurations are counted once for the progress total, plus one for the default
            // render.
            using (ps.CreateTask(1.0f, Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_All_Configurations_ProgressState))
            {
                int configIndexer = 0;
                int configCounter = animationDataProvider.Project.Configurations.Count() + 1; // + 1 because also we will render a demo version

                // The default render always comes first and is written with an empty configuration
                // name.
                using (ps.CreateTask(++configIndexer, configCounter, Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_Default_Configuration_ProgressTask))
                {
                    // Change to null means demo version of the project
                    animationCurrents.CurrentConfiguration = null;

                    string configOutputPath = Daldarix.Rendering.RenderExecutors.Helpers.RenderOutputNamingHelper.BuildConfigurationOutputFilename(jobOutputPath, renderDef.ToRenderOutputSettings(), string.Empty);

                    // Run rendering on main thread (all render passes use UI objects)
                    this.Dispatcher.Invoke(new DoRasterSnapshotDelegate(this.DoRasterSnapshotTo), System.Windows.Threading.DispatcherPriority.Normal, renderOptions, configOutputPath);
                }

                // Null configurations are skipped, like the null cameras above.
                foreach (Daldarix.Common.DataModel.DataModels.Interfaces.IConfigurationDataModel configuration in animationDataProvider.Project.Configurations)
                {
                    if (configuration != null)
                    {
                        using (ps.CreateTask(++configIndexer, configCounter, string.Format(Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Rastering_Configuration_ProgressState, configuration.Name)))
                        {
                            System.Threading.Thread.Sleep(1);

                            // Name of the render with configuration name
                            string configOutputPath = Daldarix.Rendering.RenderExecutors.Helpers.RenderOutputNamingHelper.BuildConfigurationOutputFilename(jobOutputPath, renderDef.ToRenderOutputSettings(), configuration.Name);

                            // Change to current configuration in rendering
                            animationCurrents.CurrentConfiguration = configuration;

                            // Run rendering on main thread (all render passes use UI objects)
                            this.Dispatcher.Invoke(new DoRasterSnapshotDelegate(this.DoRasterSnapshotTo), System.Windows.Threading.DispatcherPriority.Normal, renderOptions, configOutputPath);
                        }
                    }
                }
            }

            // Restore current configuration
            animationCurrents.CurrentConfiguration = oldConfiguration;
        }

        /// <summary>
        /// Muestra el raster en la captura.
        /// </summary>
        /// <param name="ops">Las opciones de render.</param>
        /// <param name="outputpath">La ruta de salida.</param>
        private void DoRasterSnapshotTo(Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel ops, string outputpath)
        {
            // With no render pass selected, only the full viewport image is produced. Otherwise
            // only the selected passes are rendered.
            if (ops.AreAnyOutputRenderPassesOptionsEnabled)
            {
                this.DoMultiRenderPassesSnapshotTo(ops, outputpath);
            }
            else
            {
                this.DoActualRasteringAndSaveTo<ViewportProjectDrawingStrategy>(ops, outputpath);
            }
        }

        /// <summary>
        /// Realice estudios MultiPasses en la captura.
        /// </summary>
        /// <param name="ops">Las opciones de render.</param>
        /// <param name="outputpath">La ruta de salida.</param>
        private void DoMultiRenderPassesSnapshotTo(Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel ops, string outputpath)
        {
            // Each selected pass renders separately. Only the Full pass keeps the base file name;
            // the others get a suffix.
            foreach (Daldarix.Rendering.ApplicationLayer.ViewModels.RenderPassesOptionsViewModel passValue in ops.OutputRenderPassesOptions)
            {
                if (passValue.IsSelected)
                {
                    switch (passValue.Value)
                    {
                        case Daldarix.Common.Interfaces.Framework.RenderLayers.Beauty:
                            {
                                this.DoActualRasteringAndSaveTo<ViewportProjectDrawingStrategy>(ops, outputpath);
                                break;
                            }

                        case Daldarix.Common.Interfaces.Framework.RenderLayers.Depth:
                            {
                                // The pass name passed in is the localized display text of the
                                // enum, so the file suffix depends on the UI language.
                                this.DoPassRasteringAndSaveTo<DepthSnapshotDrawingStrategy>(ops, outputpath, new EnumLocalizedValueConverter().Convert(passValue.Value));
                                break;
                            }

                        case Daldarix.Common.Interfaces.Framework.RenderLayers.ObjectId:
                            {
                                this.DoPassRasteringAndSaveTo<ClownSnapshotDrawingStrategy>(ops, outputpath, new EnumLocalizedValueConverter().Convert(passValue.Value));
                                break;
                            }

                        case Daldarix.Common.Interfaces.Framework.RenderLayers.Specular:
                            {
                                this.DoPassRasteringAndSaveTo<ReflectionSnapshotDrawingStrategy>(ops, outputpath, new EnumLocalizedValueConverter().Convert(passValue.Value));
                                break;
                            }

                        case Daldarix.Common.Interfaces.Framework.RenderLayers.Glossy:
                            {
                                this.DoPassRasteringAndSaveTo<GlossySnapshotDrawingStrategy>(ops, outputpath, new EnumLocalizedValueConverter().Convert(passValue.Value));
                                break;
                            }

                        case Daldarix.Common.Interfaces.Framework.RenderLayers.AmbientOcclusion:
                            {
                                this.DoPassRasteringAndSaveTo<AmbientOcclusionOutputSnapshotDrawingStrategy>(ops, outputpath, new EnumLocalizedValueConverter().Convert(passValue.Value));
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Rasterice el paso y lo guarde al ritmo deseado.
        /// </summary>
        /// <typeparam name="T">La cosa.</typeparam>
        /// <param name="ops">Las opciones de renderizado.</param>
        /// <param name="sourceOutputPath">El origen de la ruta de salida.</param>
        /// <param name="passName">El nombre del paso.</param>
        private void DoPassRasteringAndSaveTo<T>(Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel ops, string sourceOutputPath, string passName) where T : Daldarix.LorbeTra.ProjectDrawing.Interfaces.IProjectDrawingStrategy
        {
            string directoryName = System.IO.Path.GetDirectoryName(sourceOutputPath);
            string outputName = System.IO.Path.GetFileNameWithoutExtension(sourceOutputPath);
            string extension = System.IO.Path.GetExtension(sourceOutputPath);
            // The pass name is inserted before the extension. For example, "out/shot.png" with
            // pass "Depth" becomes "out/shot_Depth.png".
            string passesFilenameOutputPath = System.IO.Path.Combine(directoryName, outputName + "_" + passName + extension);
            this.DoActualRasteringAndSaveTo<T>(ops, passesFilenameOutputPath);
        }

        /// <summary>
        /// Realiza el raster y lo guarda.
        /// </summary>
        /// <typeparam name="T">La cosa.</typeparam>
        /// <param name="ops">Las opciones de renderizado.</param>
        /// <param name="outputpath">La ruta de salida del render.</param>
        private void DoActualRasteringAndSaveTo<T>(Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel ops, string outputpath) where T : Daldarix.LorbeTra.ProjectDrawing.Interfaces.IProjectDrawingStrategy
        {
            // The device context for the null target is used, and the strategy is built with null
            // as well.
            var deviceContext = this.deviceManager.GetDeviceContextForTarget(null);
            var dsm = deviceContext.Get<Daldarix.LorbeTra.Drawing.Interfaces.IDrawingSnapshotManager>();

            // Build Rastering strategy
            var strategy = this.projectDrawingManager.ConstructStrategyInBridgeContext<T>(null);
            // The strategy reads the scene from the current animation state, so the camera or
            // configuration set by the caller applies here.
            strategy.Initialize(this.animationCurrents, null, this.animationAssetAccessor);

            Daldarix.Common.Graphics.Framework.DrawingSettings drawingSettings = new Daldarix.Common.Graphics.Framework.DrawingSettings
            {
                EnableSnapshotMode = true,
                ShowWorldAxes = false,
                ShowPhysicsPath = false,
                ShowOverlays = false,
                ShowManipulators = false,
                ShowCameras = false,
                ShowAnimationPath = false
            };

            // Rendering size
            var snapSize = new Daldarix.Common.Base.Types.Int2(ops.PixelWidth, ops.PixelHeight);

            // Total number of passes to render, we limit it to 256 to not waste much time in rastering
            int totalPasses = (ops.RefineUntil == RefineUntils.QualityLevel) ? System.Math.Min(256, ops.QualityLevel) : 64;

            // No per-frame initialization is supplied to the accumulation.
            Daldarix.LorbeTra.Drawing.Interfaces.AccumulationFrameInitializationDelegate frameInitialization = null;

            // The dummy progress state keeps snapshot and save progress out of the job's progress
            // bar.
            var dummyPs = new Daldarix.Common.Interfaces.Progress.DummyProgressState();

            // Accumulates totalPasses passes into one image. When the quality target is Color,
            // this is QualityLevel capped at 256, so 100 gives 100 and 500 gives 256. Any other
            // target uses 64.
            System.Windows.Media.Imaging.BitmapImage bitmap =
                dsm.DoAccumulatedSnapshot(
                    strategy,
                    drawingSettings,
                    totalPasses,
                    snapSize,
                    ops.OutputAlpha,
                    dummyPs,
                    frameInitialization);

            // The rendering process could fail because we ran out of memory for example
            if (bitmap == null)
            {
                // A null bitmap means the render failed. The device removed reason separates
                // out-of-memory from all other failures for the message shown.
                if (string.Compare(
                               SharpDX.ResultDescriptor.Find(deviceContext.DeviceContext.Device.DeviceRemovedReason).NativeApiCode, // The reason why rendering failed
                               "E_OUTOFMEMORY") == 0)
                {
                    // Notify user that rendering ran out of memory
                    this.notifications.Show(
                        Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Preview_Rendering_Failed_Notification,
                        Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Preview_Rendering_Error_Message_Memory,
                        Daldarix.Common.Interfaces.UI.NotificationButtons.OK,
                        Daldarix.Common.Interfaces.UI.NotificationTypes.GenericWarning);
                }
                else
                {
                    // Notify user that rendering failed
                    this.notifications.Show(
                        Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Preview_Rendering_Failed_Notification,
                        Daldarix.LocalizationResources.ApplicationLayerResources.ApplicationLayerResource.RR_Preview_Rendering_Error_Message_General,
                        Daldarix.Common.Interfaces.UI.NotificationButtons.OK,
                        Daldarix.Common.Interfaces.UI.NotificationTypes.GenericWarning);
                }

                // Shutdown and restart device
                this.deviceManager.Shutdown();
                // The device is shut down and re-initialized so that later renders and the
                // viewport get a working device again.
                this.deviceManager.Initialize();

                // Viewport was rendering with the device that failed, we notify it to do a full redraw
                this.context.Get<Daldarix.LorbeTra.Drawing.Interfaces.IFrameQueueing>().QueueFrame();

                // No file is written for a failed frame. Loops in the callers continue with the
                // next frame anyway.
                return;
            }
            else
            {
                // The bitmap is written to outputpath with the dummy progress state.
                this.imageManager.SaveBitmapSource(bitmap, outputpath, 1, dummyPs);
            }
        }

        /// <summary>
        /// El delegado de la instantánea de la reserva.
        /// </summary>
        /// <param name="ops">Las opciones de renderizado.</param>
        /// <param name="outputPath">La ruta de salida del render.</param>
        private delegate void DoRasterSnapshotDelegate(Daldarix.Rendering.ApplicationLayer.ViewModels.RenderingOptionsViewModel ops, string outputPath);
    }
}
