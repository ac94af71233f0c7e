using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    /// <summary>
    /// Class which maps the camera.
    /// </summary>
    public class CameraMapper : ANodeMapper, ICameraMapper, IDisposable
    {
        /// <summary>
        /// Gets or sets the ViewportInformation.
        /// </summary>
        private readonly IViewportInformation viewport;

        /// <summary>
        /// Gets or sets the DelayedBatchOperator.
        /// </summary>
        private readonly IDelayedBatchOperator delayedBatchOperator;

        /// <summary>
        /// Gets or sets the SceneSetupNamesSource.
        /// </summary>
        private readonly ISceneSetupNamesSource sceneSetupNamesSource;

        /// <summary>
        /// Gets or sets the MotionBlurDerivator.
        /// </summary>
        private readonly MotionBlurDerivator motionBlurDerivator;

        /// <summary>
        /// The <see cref="ILog"/> instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger();

        private readonly IRendererDocumentManager _rendererDocumentManager;
        private readonly IRendererApiManager _rendererApiManager;
        private IAnimationCurrents animationCurrents;
        private PositionWatcher positionWatcher;

        /// <summary>
        /// Whether called in an offline scenario.
        /// </summary>
        private bool _isOffline;
        private bool temporaryResolutionOverrideEnabled;
        private InstanceTransform lastInstanceTransform;

        /// <summary>
        /// Initializes a new instance of the <see cref="CameraMapper"/> class.
        /// </summary>
        /// <param name="transactor">The transactor.</param>
        /// <param name="uniqueNamer">The unique namer.</param>
        /// <param name="viewport">The viewport.</param>
        /// <param name="delayedBatchOperator">The DelayedBatchOperator.</param>
        /// <param name="sceneSetupNamesSource">The SceneSetupNamesSource.</param>
        /// <param name="motionBlurDerivator">The motion blur derivator.</param>
        public CameraMapper(
            ITransactor transactor, IUniqueNamer uniqueNamer, IViewportInformation viewport,
            IDelayedBatchOperator delayedBatchOperator, ISceneSetupNamesSource sceneSetupNamesSource, MotionBlurDerivator motionBlurDerivator, RendererDocumentManager rendererDocumentManager, IRendererApiManager rendererApiManager)
            : base(transactor, uniqueNamer)
        {
            this.delayedBatchOperator = delayedBatchOperator;
            this.motionBlurDerivator = motionBlurDerivator;
            this.sceneSetupNamesSource = sceneSetupNamesSource;
            this.viewport = viewport;
            _rendererDocumentManager = rendererDocumentManager;
            _rendererApiManager = rendererApiManager;
        }

        /// <summary>
        /// Gets the CameraDataModel.
        /// </summary>
        public ICameraDataModel CameraDataModel { get; private set; }

        /// <summary>
        /// Gets or sets the CameraName.
        /// </summary>
        public string CameraName { get; private set; }

        /// <summary>
        /// Gets or sets the CameraInstance.
        /// </summary>
        public string CameraInstance { get; private set; }

        /// <summary>
        /// Maps a camera.
        /// </summary>
        /// <param name="cameraName">The camera name.</param>
        /// <param name="projectCurrents">The project currents.</param>
        /// <param name="trans">The transaction.</param>
        /// <param name="isCameraOffline">Whether the camera is for offline capture.</param>
        public void MapCurrentCamera(
            string cameraName, IAnimationCurrents projectCurrents, ITransactionApi trans, bool isCameraOffline)
        {
            if (Dispatcher != null)
            {
                Dispatcher.VerifyAccess();
            }

            // Grab the project currents.
            animationCurrents = projectCurrents;
            _isOffline = isCameraOffline;

            // Set the camera name and instance name.
            CameraName = cameraName;
            // For example, the camera name "cam" gives the instance name "caminstance".
            CameraInstance = cameraName + "instance";

            // Listen for changes in the camera currents.
            projectCurrents.CurrentsChanged += ProjectCurrentsCurrentsChanged;

            // Map the camera.
            MapCamera(projectCurrents.CurrentCamera);

            // Build and declare the camera and camera instance to the core.
            var cam = BuildCamera();
            // The camera and instance are only declared when a data model exists. The Update calls
            // inside this block read CameraDataModel.
            if (cam != null)
            {
                trans.DeclareCamera(CameraName, cam);
                Instance instance = BuildInstance();
                trans.DeclareInstance(CameraInstance, instance);
                // The first transform is stored as a baseline, so RebuildTransform only pushes
                // later transforms that differ from it.
                lastInstanceTransform = BuildTransform();
                trans.SetInstanceTransform(CameraInstance, lastInstanceTransform);

                UpdateMotionBlur(trans);
                UpdateSampling(trans);
                UpdateBloomFilters(trans);
                UpdateToon(trans);
            }
        }

        /// <summary>
        /// Updates the current state of the toon.
        /// </summary>
        /// <param name="trans">The ITransactionApi to push the toon through.</param>
        private void UpdateToon(ITransactionApi trans)
        {
            trans.UpdateToon(
                CameraDataModel.ToonEnabled, CameraDataModel.ToonBaseCanvas, CameraDataModel.ToonEdgeColor, CameraDataModel.ToonDetailLevel);
        }

        /// <summary>
        /// Updates the current state of the motion blur.
        /// </summary>
        /// <param name="trans">The ITransactionApi to push the motion blur through.</param>
        private void UpdateMotionBlur(ITransactionApi trans)
        {
            // When motion blur is off the shutter interval collapses to 0..0, whatever
            // MotionBlurShutterTime holds. With blur on and a time of 0.5, the interval is 0..0.5.
            var shutterMaxTime = (CameraDataModel.EnableMotionBlur ? 1f : 0f) * CameraDataModel.MotionBlurShutterTime;

            trans.SetCameraShutterTime(sceneSetupNamesSource.OptionsName, 0f, shutterMaxTime);
        }

        /// <summary>
        /// Updates the current state of the sampling.
        /// </summary>
        /// <param name="trans">The ITransactionApi to push the sampling through.</param>
        private void UpdateSampling(ITransactionApi trans)
        {
            var setAttributes = new Options();

            // Use the big values with the camera (will be applied to scene global options).
            if (CameraDataModel.AlternateNoiseSampling == false)
            {
                setAttributes.AssignAttribute("iray_interaction_frames_sampling", 100000);
                setAttributes.AssignAttribute("iray_interaction_frames_sample", 100000);
            }
            else
            {
                setAttributes.AssignAttribute("iray_interaction_frames_sampling", 0);
                setAttributes.AssignAttribute("iray_interaction_frames_sample", 0);
            }

            // Push to options.
            trans.ModifyOptions(sceneSetupNamesSource.OptionsName, setAttributes);
        }

        /// <summary>
        /// Updates the current state of the bloom filters.
        /// </summary>
        /// <param name="trans">The ITransactionApi to push the bloom filters through.</param>
        private void UpdateBloomFilters(ITransactionApi trans)
        {
            var setAttributes = new AttributeSet();

            setAttributes.AssignAttribute(
                "iray_bloom_filtering", CameraDataModel.PostProcessingData.EnableBloomFilter);

            // The radius, brightness and threshold are only sent while bloom is on. When it is
            // switched off, only the disable flag is pushed.
            if (CameraDataModel.PostProcessingData.EnableBloomFilter)
            {
                setAttributes.AssignAttribute(
                    "iray_bloom_filtering_radius", CameraDataModel.PostProcessingData.BloomRadius);
                setAttributes.AssignAttribute(
                    "iray_bloom_filtering_brightness_scale", CameraDataModel.PostProcessingData.BloomIntensity);
                setAttributes.AssignAttribute(
                    "iray_bloom_filtering_threshold", CameraDataModel.PostProcessingData.BloomThreshold);
            }

            // Push to options.
            trans.ModifyAttributes(sceneSetupNamesSource.OptionsName, setAttributes);
        }

        /// <summary>
        /// Stomps camera resolution temporarily and pushes off of the mapper thread.
        /// </summary>
        /// <param name="res">The res to set.</param>
        public void PushTemporaryResolutionChange(Int2 res)
        {
            // The flag is set before anything is pushed. A viewport change arriving meanwhile is
            // then dropped instead of restoring the viewport size.
            temporaryResolutionOverrideEnabled = true;
            var cam = BuildCamera(res);

            cam.ResolutionX = res.x;
            cam.ResolutionY = res.y;
            cam.Aspect = res.x / (float)res.y;

            // For offline capture, use the render region if enabled.
            if (_isOffline)
            {
                if (CameraDataModel.EnableRegionRendering)
                {
                    var x = (int)(CameraDataModel.RegionRectangleRelative.Width * cam.ResolutionX);
                    var y = (int)(CameraDataModel.RegionRectangleRelative.Height * cam.ResolutionY);
                    var yOffset = (int)(CameraDataModel.RegionRectangleRelative.Y * cam.ResolutionY);

                    cam.WindowXL = (int)(CameraDataModel.RegionRectangleRelative.X * cam.ResolutionX);
                    // This uses the same vertical flip as BuildCamera, but applied to the override
                    // resolution. At 1000x800 with Y=0.2 and H=0.25, YL is 439 and YH is 639.
                    cam.WindowYL = cam.ResolutionY - (y + yOffset) - 1;
                    cam.WindowXH = x + cam.WindowXL;
                    cam.WindowYH = cam.ResolutionY - yOffset - 1;
                }
                else
                {
                    cam.WindowXL = 0;
                    cam.WindowYL = 0;
                    cam.WindowXH = res.x;
                    cam.WindowYH = res.y;
                }
            }
            else
            {
                cam.WindowXL = 0;
                cam.WindowYL = 0;
                cam.WindowXH = res.x;
                cam.WindowYH = res.y;
            }

            // This keeps the window spans non-negative, as BuildCamera does. No tile clamp is
            // applied here, so the override resolution is used as given.
            cam.WindowYH = Math.Max(cam.WindowYH, cam.WindowYL);
            cam.WindowXH = Math.Max(cam.WindowXH, cam.WindowXL);

            Log.Debug($"Camera res (TEMPORARY) set to :{cam.WindowXH}, {cam.WindowYH}.");

            using (ITransactionApi trans = PushTransaction())
            {
                trans.ModifyCamera(CameraName, cam);
            }
        }

        /// <summary>
        /// Resets the camera to use viewport size.
        /// </summary>
        /// <param name="isOffline">Whether the document is offline.</param>
        public void ResetCameraResolution(bool isOffline)
        {
            _isOffline = isOffline;
            temporaryResolutionOverrideEnabled = false;
            // BuildCamera reads _isOffline, so it is stored first to decide whether region
            // rendering applies.
            var cam = BuildCamera();

            using (ITransactionApi trans = PushTransaction())
            {
                trans.ModifyCamera(CameraName, cam);
            }
        }

        /// <summary>
        /// Determines whether the camera window covers any pixels.
        /// </summary>
        /// <returns>
        /// True if the camera window has a non-empty area.
        /// </returns>
        public bool HasAnyPixels()
        {
            var cam = BuildCamera();
            // The window area is a product of two non-negative spans, so this is true only when
            // both the width and the height are at least 1.
            return ((cam.WindowXH - cam.WindowXL) * (cam.WindowYH - cam.WindowYL)) > 0;
        }

        /// <summary>
        /// Sets up the camera for spherical rendering.
        /// </summary>
        /// <param name="eyeOffset">The offset for stereo rendering.</param>
        public void BeginSphericalOutputMode(float eyeOffset)
        {
            // Spherical output sets the distortion type, a fixed focus of 10 and the given eye
            // offset on the existing camera, without rebuilding it.
            using (ITransactionApi trans = PushTransaction())
            {
                AttributeSet camAttributes = new AttributeSet();
                camAttributes.AssignAttribute("mip_lens_distortion_type", "spherical");
                camAttributes.AssignAttribute("mip_lens_focus", 10f);
                camAttributes.AssignAttribute("mip_lens_stereo_offset", eyeOffset);

                trans.ModifyAttributes(CameraName, camAttributes);
            }
        }

        /// <summary>
        /// Restores the camera from spherical rendering.
        /// </summary>
        public void EndSphericalOutputMode()
        {
            using (ITransactionApi trans = PushTransaction())
            {
                AttributeSet camAttributes = new AttributeSet();

                // Only the distortion type is reset here. The focus and stereo offset set by
                // BeginSphericalOutputMode stay until the camera is rebuilt.
                camAttributes.AssignAttribute("mip_lens_distortion_type", "none");

                trans.ModifyAttributes(CameraName, camAttributes);
            }
        }

        /// <summary>
        /// Starts mapping this instance.
        /// </summary>
        public override void StartMapping()
        {
            if (Dispatcher != null)
            {
                Dispatcher.VerifyAccess();
            }

            // The current camera is remapped on start. The early return in MapCamera avoids double
            // subscription when it is already mapped; after UnMapCamera (no position watcher) the
            // model is cleared so its handlers are attached again.
            if (positionWatcher == null)
            {
                CameraDataModel = null;
            }

            MapCamera(animationCurrents.CurrentCamera);
            IsMapping = true;

            // Watch the viewport.
            viewport.PropertyChanged += ViewportPropertyChanged;
        }

        /// <summary>
        /// Ceases mapping this instance.
        /// </summary>
        public override void CeaseMapping()
        {
            if (Dispatcher != null)
            {
                Dispatcher.VerifyAccess();
            }

            // The viewport handler is detached before unmapping, so no viewport event rebuilds a
            // camera that is being released.
            viewport.PropertyChanged -= ViewportPropertyChanged;
            UnMapCamera();
            IsMapping = false;
        }

        /// <summary>
        /// Destroys the camera being mapped. Called as the mapper is switched.
        /// </summary>
        /// <param name="trans">The transaction to use.</param>
        public override void Destroy(ITransactionApi trans)
        {
            if (Dispatcher != null)
            {
                Dispatcher.VerifyAccess();
            }

            // Ensure mapping has ceased.
            CeaseMapping();

            // Quit listening for changes in the project currents.
            if (animationCurrents != null)
            {
                animationCurrents.CurrentsChanged -= ProjectCurrentsCurrentsChanged;
            }

            // Delete the camera and instance if it exists.
            trans.Delete(CameraName);
            trans.Delete(CameraInstance);

            // Null out camera name and instance name.
            CameraName = null;
            CameraInstance = null;
        }

        /// <summary>
        /// Maps the camera.
        /// </summary>
        /// <param name="curCam">Current camera.</param>
        private void MapCamera(ICameraDataModel curCam)
        {
            if (Dispatcher != null)
            {
                Dispatcher.VerifyAccess();
            }

            // No need to remap the same camera
            if (CameraDataModel == curCam)
            {
                return;
            }

            // Ensure the data model is written properly.
            CameraDataModel = curCam;

            // If the camera is not available return and do nothing
            if (CameraDataModel == null)
            {
                return;
            }

            // The order matters: the PropertyChanged handler is attached before the aim parent and
            // position watcher handlers.
            CameraDataModel.PropertyChanged += CameraDataModelPropertyChanged;
            StartMappingAimParentTransform(CameraDataModel.AimParentTransform);

            // Ensure that disposal occurs.
            positionWatcher = new PositionWatcher(CameraDataModel);
            positionWatcher.PositionChanged += PositionWatcherPositionChanged;
        }

        /// <summary>
        /// Un-maps the camera.
        /// </summary>
        private void UnMapCamera()
        {
            if (Dispatcher != null)
            {
                Dispatcher.VerifyAccess();
            }

            // Stop getting property events.
            if (CameraDataModel != null)
            {
                CameraDataModel.PropertyChanged -= CameraDataModelPropertyChanged;
                StopMappingAimParentTransform(CameraDataModel.AimParentTransform);
            }

            // Stop position watcher if it exists.
            if (positionWatcher != null)
            {
                positionWatcher.PositionChanged -= PositionWatcherPositionChanged;
                // Only the event handler is removed here; the watcher is dropped without calling
                // Dispose.
                positionWatcher = null;
            }
        }

        /// <summary>
        /// Starts the mapping of the aim parent transform
        /// </summary>
        /// <param name="obj">The instance of Object to map</param>
        private void StartMappingAimParentTransform(INotifyPropertyChanged obj)
        {
            if (obj != null)
            {
                obj.PropertyChanged += AimParentTransformPropertyChanged;
            }
        }

        /// <summary>
        /// Stops the mapping of the aim parent transform
        /// </summary>
        /// <param name="obj">The instance of Object to unmap</param>
        private void StopMappingAimParentTransform(INotifyPropertyChanged obj)
        {
            if (obj != null)
            {
                obj.PropertyChanged -= AimParentTransformPropertyChanged;
            }
        }

        /// <summary>
        /// Builds the camera.
        /// </summary>
        /// <returns>The new camera.</returns>
        private Camera BuildCamera(Int2? overrideRes = default)
        {
            if (CameraDataModel == null)
            {
                return null;
            }

            var cam = new Camera();

            if (overrideRes.HasValue)
            {
                cam.ResolutionX = overrideRes.Value.x;
                cam.ResolutionY = overrideRes.Value.y;
            }
            else if (viewport != null)
            {
                var res = viewport.CurrentPixelDimensions;

                cam.ResolutionX = res.x;
                cam.ResolutionY = res.y;
            }
            else
            {
                cam.ResolutionX = 640;
                cam.ResolutionY = 480;
            }

            // Determine default window resolution, then correct for region rendering
            // and any active render or tile boundaries.

            // For offline capture, use the render region if enabled.
            if (_isOffline)
            {
                if (CameraDataModel.EnableRegionRendering)
                {
                    var x = (int)(CameraDataModel.RegionRectangleRelative.Width * cam.ResolutionX);
                    var y = (int)(CameraDataModel.RegionRectangleRelative.Height * cam.ResolutionY);
                    var yOffset = (int)(CameraDataModel.RegionRectangleRelative.Y * cam.ResolutionY);

                    cam.WindowXL = (int)(CameraDataModel.RegionRectangleRelative.X * cam.ResolutionX);
                    // The region rectangle is relative with Y measured from the top, but the
                    // window is flipped vertically. For example, at 1000x800 with X=0.1, Y=0.2,
                    // W=0.5, H=0.25, the result is x=500, y=200, yOffset=160, XL=100,
                    // YL=800-360-1=439, XH=600, YH=800-160-1=639.
                    cam.WindowYL = cam.ResolutionY - (y + yOffset) - 1;
                    cam.WindowXH = x + cam.WindowXL;
                    cam.WindowYH = cam.ResolutionY - yOffset - 1;
                }
                else
                {
                    cam.WindowXL = 0;
                    cam.WindowYL = 0;
                    cam.WindowXH = cam.ResolutionX;
                    cam.WindowYH = cam.ResolutionY;
                }
            }
            else
            {
                cam.WindowXL = 0;
                cam.WindowYL = 0;
                cam.WindowXH = cam.ResolutionX;
                cam.WindowYH = cam.ResolutionY;
            }

            // Ensure it's clamped to the min and max bounds of the tiles.
            // Otherwise dead pixel regions will accumulate samples which can lead
            // to eroneous black bars in the viewport.
            if (viewport != null)
            {
                cam.WindowXL = Math.Max(viewport.TileBoundMin.X, cam.WindowXL);
                cam.WindowYL = Math.Max(viewport.TileBoundMin.Y, cam.WindowYL);
                cam.WindowXH = Math.Min(viewport.TileBoundMax.X, cam.WindowXH);
                cam.WindowYH = Math.Min(viewport.TileBoundMax.Y, cam.WindowYH);
            }

            // The tile clamp can push the high edge below the low edge. These Max calls keep both
            // spans at zero or above, so HasAnyPixels sees an area of 0 rather than a negative
            // product.
            cam.WindowYH = Math.Max(cam.WindowYH, cam.WindowYL);
            cam.WindowXH = Math.Max(cam.WindowXH, cam.WindowXL);

            // If the camera is not spherical, translate ShiftCenter offsets to iray internal.
            if (CameraDataModel.CameraType != CameraTypes.Spherical)
            {
                // The shift is scaled by half the resolution and divided by ShiftCrop.y. With
                // ShiftCenter.x=0.2, ShiftCrop.y=1 and a width of 1000, OffsetX is 100. Y is
                // negated, so a positive shift moves the opposite way on screen.
                cam.OffsetX = CameraDataModel.ShiftCenter.x / CameraDataModel.ShiftCrop.y * cam.ResolutionX * 0.5f;
                cam.OffsetY = CameraDataModel.ShiftCenter.y / CameraDataModel.ShiftCrop.y * cam.ResolutionY * -0.5f;
            }

            // A zero ResolutionY still passes this test, and the aspect then becomes infinity or
            // NaN under float division.
            if (cam.ResolutionX >= 0 && cam.ResolutionY >= 0)
            {
                cam.Aspect = cam.ResolutionX / (float)cam.ResolutionY;

                var vFov = CameraDataModel.PerspectiveVFieldOfView;

                if (Transactor.Api.Details.CameraFovForPerspectiveFocalLength == CameraFov.Horizontal)
                {
                    // When the renderer expects a horizontal FOV, the vertical one is widened by
                    // the aspect and crop. For example, with vFov=pi/2 (tan of half is 1), crop 1
                    // and aspect 1.5, the result is 2*atan(1.5), about 1.966 rad.
                    vFov = 2f * (float)Math.Atan(Math.Tan(0.5f * CameraDataModel.PerspectiveVFieldOfView) * CameraDataModel.ShiftCrop.y * cam.Aspect);
                }

                cam.FocalLength = CameraDataModel.GetFocalLengthFromFov(vFov);
            }

            // This default is used for perspective and spherical cameras; only the orthographic
            // case replaces it.
            cam.Aperture = 0.024f;
            cam.EnableDepthOfField = CameraDataModel.EnableDepthOfField;
            cam.DepthOfFieldDistance = CameraDataModel.DepthOfFieldDistance;
            cam.ApertureRadius = CameraDataModel.ApertureRadius;
            cam.EnableBokeh = CameraDataModel.EnableBokeh;
            cam.BladeCount = CameraDataModel.BladeCount;
            cam.BladeAngle = CameraDataModel.BladeAngle;

            switch (CameraDataModel.CameraType)
            {
                case CameraTypes.Ortho:
                    // For orthographic cameras the aperture holds the full view width. With
                    // OrthoHeight 5, aspect 1.5 and crop 1, that is 5*2*1.5*1 = 15.
                    cam.Aperture = CameraDataModel.OrthoHeight * 2 * cam.Aspect * CameraDataModel.ShiftCrop.y;
                    cam.OrthoHeight = CameraDataModel.OrthoHeight;
                    cam.ClipMin = -10000d;
                    cam.ClipMax = 10000d;
                    cam.Orthographic = true;

                    cam.AssignAttribute("mip_lens_distortion_type", "none");
                    break;

                case CameraTypes.Perspective:
                    // The lens radius is 0 whenever depth of field is off or the radius is NaN, so
                    // no blur is sent in those cases.
                    cam.AssignAttribute("mip_lens_radius", CameraDataModel.EnableDepthOfField && float.IsNaN(CameraDataModel.ApertureRadius) == false ? CameraDataModel.ApertureRadius : 0f);
                    // The focus is never closer than the interocular distance. For example, a DoF
                    // distance of 0.05 with an interocular of 0.065 gives 0.065.
                    cam.AssignAttribute("mip_lens_focus", Math.Max(CameraDataModel.DepthOfFieldDistance, CameraDataModel.InterocularDistance));
                    cam.Orthographic = false;
                    cam.AssignAttribute("mip_lens_distortion_type", "none");
                    break;

                case CameraTypes.Spherical:
                    cam.AssignAttribute("mip_lens_focus", Math.Max(CameraDataModel.DepthOfFieldDistance, CameraDataModel.InterocularDistance));
                    cam.AssignAttribute("mip_lens_distortion_type", "spherical");
                    cam.Orthographic = false;
                    break;
            }

            // Set the stereo eye offset
            if (CameraDataModel.StereoMode != CameraStereoTypes.Mono)
            {
                // Each eye is offset by half the interocular distance. For example, 0.065 gives
                // ±0.0325.
                var eyeOffset = CameraDataModel.InterocularDistance * 0.5f;
                cam.AssignAttribute("mip_lens_stereo_offset", eyeOffset);
            }
            else
            {
                // The zero is written explicitly, so an offset left over from an earlier stereo
                // setting is cleared.
                cam.AssignAttribute("mip_lens_stereo_offset", 0f);
            }

            SetupPostProcessing(cam);

            // Hard-coded: If this is set to mia_exposure_photographic, the exposure time is set to 1, and the flash is set to off,
            // it is effectively the same as having using the post-camera-multiplier
            // and is more physically accurate.
            cam.AssignAttribute("tm_tonemapper", "mia_exposure_photographic");
            cam.AssignAttribute("iray_internal_tonemapper", true); // Enables apply_tonemap is called for beauty/wire passes

            // Because we didn't wanna mess with viewport lens effects.
            cam.BackplateLensEffectsEnabled = CameraDataModel.BackplateLensEffectsEnabled;
            cam.BackplateTonemappingEnabled = CameraDataModel.BackplateTonemappingEnabled;

            return cam;
        }

        private void SetupPostProcessing(AttributeSet c)
        {
            c.AssignAttribute("mip_gamma", CameraDataModel.GammaCorrection);

            // With post-processing off, the tonemapper gets neutral fixed values. Only gamma and
            // output brightness still come from the camera.
            if (!CameraDataModel.PostProcessingData.Enabled)
            {
                // All this "extra" code is just to handle backward compatibility with old tonemapper
                // settings which used to exist on the camera data model itself.
                c.AssignAttribute("mip_whitepoint", Color3F.White);
                c.AssignAttribute("mip_vignetting", 0f);
                c.AssignAttribute("mip_crush_blacks", 0f);
                c.AssignAttribute("mip_burn_highlights", 1f);
                c.AssignAttribute("mip_saturation", 1f);
                c.AssignAttribute("mip_cm2_factor", CameraDataModel.OutputBrightness);
                c.AssignAttribute("mip_film_iso", 100f);
                c.AssignAttribute("mip_camera_shutter", 1f);
                c.AssignAttribute("mip_f_number", 1f);
            }
            else
            {
                var whitePt = CameraDataModel.PostProcessingData.WhitePoint;
                // Each white point channel is clamped to the range 0.000001..1, so it never
                // reaches zero or exceeds one.
                whitePt.R = MathHelpers.Clamp(whitePt.R, 0.000001f, 1.0f);
                whitePt.G = MathHelpers.Clamp(whitePt.G, 0.000001f, 1.0f);
                whitePt.B = MathHelpers.Clamp(whitePt.B, 0.000001f, 1.0f);

                c.AssignAttribute("mip_whitepoint", whitePt);
                c.AssignAttribute("mip_vignetting", CameraDataModel.PostProcessingData.Vignette);
                c.AssignAttribute("mip_crush_blacks", CameraDataModel.PostProcessingData.CrushBlacks);
                c.AssignAttribute("mip_burn_highlights", CameraDataModel.PostProcessingData.BurnHighlights);
                c.AssignAttribute("mip_saturation", CameraDataModel.PostProcessingData.Saturation);
                // The renderer receives the product of the post-processing factor and the output
                // brightness. For example, 2 and 0.5 give 1.
                c.AssignAttribute("mip_cm2_factor", CameraDataModel.PostProcessingData.Cm2Factor * CameraDataModel.OutputBrightness);
                c.AssignAttribute("mip_film_iso", CameraDataModel.PostProcessingData.FilmIso);
                // The data model stores the shutter as a divisor. A value of 125 is sent as 1/125
                // = 0.008.
                c.AssignAttribute("mip_camera_shutter", 1f / CameraDataModel.PostProcessingData.CameraShutter);
                c.AssignAttribute("mip_f_number", CameraDataModel.PostProcessingData.FNumber);
            }

            // The post-processing struct is only attached when a full Camera is being built. The
            // plain AttributeSet from the PostProcessingData change gets the mip_ attributes
            // alone.
            if (c is Camera cam)
            {
                cam.PostProcessing = CameraDataModel.PostProcessingData;

                // Map these so they're contained inside of the same struct.
                cam.PostProcessing.Brightness = CameraDataModel.OutputBrightness;
                cam.PostProcessing.GammaCorrection = CameraDataModel.GammaCorrection;
            }
        }

        /// <summary>
        /// Builds the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        private Instance BuildInstance()
        {
            if (Dispatcher != null)
            {
                Dispatcher.VerifyAccess();
            }

            return new Instance()
            {
                Attached = CameraName,
            };
        }

        /// <summary>
        /// Builds the transform.
        /// </summary>
        /// <returns>The transform.</returns>
        public InstanceTransform BuildTransform()
        {
            // The derived transform may include motion blur data for the renderer. For spherical
            // cameras, only its translation is kept.
            var derivedWorldTransform = motionBlurDerivator.DeriveWorldTransform(CameraDataModel, Transactor.Api.Details);

            // Add special handling for positioning spherical cameras.
            if (CameraDataModel.CameraType == CameraTypes.Spherical)
            {
                // Grab current orientation...
                var sphereCamRotation = CameraDataModel.SphericalCameraOrientation;

                // A spherical camera takes its rotation axes from SphericalCameraOrientation. Only
                // the translation column d comes from the derived world transform.
                Matrix34 world = new Matrix34(sphereCamRotation.a, sphereCamRotation.b, sphereCamRotation.c, derivedWorldTransform.Transform.d);
                return new InstanceTransform { Transform = world };
            }

            return derivedWorldTransform;
        }
        #region Events

        private void ViewportPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only size and tile-bound changes affect the camera window. Other viewport property
            // changes are ignored, so the camera is not rebuilt needlessly.
            if (e.PropertyName == "CurrentSize" || e.PropertyName == "TileBoundMin" || e.PropertyName == "TileBoundMax" || e.PropertyName == "CurrentPixelDimensions")
            {
                // If we are temporarily pushing a resolution change, don't interrupt this until we are done.
                if (temporaryResolutionOverrideEnabled)
                {
                    return;
                }

                var cam = BuildCamera();
                using (ITransactionApi trans = PushNonBroadcastTransaction())
                {
                    trans.ModifyCamera(CameraName, cam);
                }
            }
        }

        private void AimParentTransformPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If this event comes from an aim parent that is no longer current, the handler
            // detaches itself from that sender and ignores the event.
            if (CameraDataModel.AimParentTransform != sender)
            {
                StopMappingAimParentTransform(sender as INotifyPropertyChanged);
                return;
            }

            if (e.PropertyName == "Position")
            {
                // Ensure the camera info is correct before adding.
                RebuildTransform();
            }
        }

        private void CameraDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (CheckAccess())
            {
                CameraPropertyChanged(sender, e);
            }
            else
            {
                // Invoke blocks the raising thread until the property change has been applied on
                // the dispatcher thread.
                Dispatcher.Invoke(new PropertyChangedDelegate(CameraPropertyChanged), sender, e);
            }
        }

        private void PositionWatcherPositionChanged(object sender, EventArgs e)
        {
            if (CheckAccess())
            {
                PositionWatcherChanged();
            }
            else
            {
                // BeginInvoke queues the position update without blocking the thread that raised
                // it.
                Dispatcher.BeginInvoke(new VoidDelegate(PositionWatcherChanged));
            }
        }

        private void PositionWatcherChanged()
        {
            RebuildTransform();
        }

        private void RebuildTransform()
        {
            // Delayed or dispatched calls can run after Destroy; the null name makes them a no-op.
            if (CameraName == null)
            {
                return;
            }

            // Build a transform.
            var instTransform = BuildTransform();

            // Push it.
            if ((lastInstanceTransform == null) || (!instTransform.Equals(lastInstanceTransform)))
            {
                // This is recorded before the push, so a re-entrant call sees the new transform
                // and does not push it twice.
                lastInstanceTransform = instTransform;
                using (ITransactionApi trans = PushTransaction())
                {
                    trans.SetInstanceTransform(CameraInstance, instTransform);

                    // Redeclare the camera to update any dof calcs based on the new position.
                    if (CameraDataModel.EnableDepthOfField)
                    {
                        var cam = BuildCamera();
                        trans.ModifyCamera(CameraName, cam);
                    }
                }
            }
        }

        private void CameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ensure all transactions / changes to the api and such are
            // performed within a batch.
            if (CameraName == null)
            {
                return;
            }

            if (Dispatcher != null)
            {
                Dispatcher.VerifyAccess();
            }

            if (e.PropertyName == "CameraType")
            {
                // A CameraType change rebuilds both the camera and the transform, because the
                // spherical type alters both the lens and the orientation.
                delayedBatchOperator.Invoke(
                    CameraName + "_rebuildcam",
                    () =>
                    {
                        RebuildCamera();
                        RebuildTransform();
                    });
            }
            else if (e.PropertyName == "PerspectiveVFieldOfView" ||
                     e.PropertyName == "OrthoHeight" ||
                     e.PropertyName == "AspectRatio" ||
                     e.PropertyName == "ApertureRadius" ||
                     e.PropertyName == "EnableDepthOfField" ||
                     e.PropertyName == "EnableBokeh" ||
                     e.PropertyName == "BladeCount" ||
                     e.PropertyName == "BladeAngle" ||
                     e.PropertyName == "DepthOfFieldDistance" ||
                     e.PropertyName == "EnableRegionRendering" ||
                     e.PropertyName == "RegionRectangleRelative" ||
                     e.PropertyName == "GammaCorrection" ||
                     e.PropertyName == "OutputBrightness" ||
                     e.PropertyName == "ShiftCenter" ||
                     e.PropertyName == "ShiftCrop" ||
                     e.PropertyName == "BackplateTonemappingEnabled" ||
                     e.PropertyName == "BackplateLensEffectsEnabled" ||
                     e.PropertyName == "InterocularDistance")
            {
                // Every lens, region and shift property shares the same "_rebuildcam" key, which
                // is also used by the CameraType and PostProcessingData branches.
                delayedBatchOperator.Invoke(CameraName + "_rebuildcam", RebuildCamera);
            }
            else if (e.PropertyName == "SphericalCameraOrientation" || e.PropertyName == "IsAimable")
            {
                delayedBatchOperator.Invoke(CameraName + "_rebuildtransform", RebuildTransform);
            }
            else if (e.PropertyName == "PostProcessingData")
            {
                var setAttributes = new AttributeSet();
                SetupPostProcessing(setAttributes);

                // Push to attributes
                using (ITransactionApi trans = PushNonBroadcastTransaction())
                {
                    trans.ModifyAttributes(CameraName, setAttributes);
                    UpdateBloomFilters(trans);
                }

                delayedBatchOperator.Invoke(CameraName + "_rebuildcam", RebuildCamera);
            }
            else if (e.PropertyName == "EnableMotionBlur" || e.PropertyName == "MotionBlurShutterTime")
            {
                using (ITransactionApi trans = PushTransaction())
                {
                    UpdateMotionBlur(trans);
                }
            }
            else if (e.PropertyName == "AlternateNoiseSampling")
            {
                using (ITransactionApi trans = PushTransaction())
                {
                    UpdateSampling(trans);
                }
            }
            else if (e.PropertyName == "AimParentTransform")
            {
                // The new aim parent gets a handler attached here. Any handler left on the
                // previous parent detaches itself on its next event.
                StartMappingAimParentTransform(CameraDataModel.AimParentTransform);
                delayedBatchOperator.Invoke(CameraName + "_rebuildtransform", RebuildTransform);
            }
            else if (e.PropertyName == "ToonEnabled")
            {
                using (ITransactionApi trans = PushTransaction())
                {
                    UpdateToon(trans, CameraDataModel.ToonShadingColorOverrideChecked);
                }
            }
            else if (e.PropertyName == "ToonEdgeColor")
            {
                using (ITransactionApi trans = PushTransaction())
                {
                    UpdateToonEdgeColor(trans);
                }
            }
            else if (e.PropertyName == "ToonBaseCanvas")
            {
                using (ITransactionApi trans = PushTransaction())
                {
                    UpdateToonBaseCanvas(trans);
                }
            }
            else if (e.PropertyName == "ToonDetailLevel")
            {
                using (ITransactionApi trans = PushTransaction())
                {
                    UpdateToonDetailLevel(trans);
                }
            }
            else if (e.PropertyName == "ToonShadingOverrideColor" || e.PropertyName == "ToonShadingColorOverrideChecked" || e.PropertyName == "ToonShadingStyle")
            {
                UpdateToonOverrideColor();
            }
            else if (e.PropertyName == "StereoMode")
            {
                using (ITransactionApi trans = PushTransaction())
                {
                    UpdateStereo(trans);
                }
            }
        }

        private void RebuildCamera()
        {
            // Rebuilds queued before Destroy return here once the name has been cleared.
            if (CameraName == null)
            {
                return;
            }

            var cam = BuildCamera();
            using (ITransactionApi trans = PushTransaction())
            {
                trans.ModifyCamera(CameraName, cam);
            }
        }

        private void ProjectCurrentsCurrentsChanged(object sender, EventArgs e)
        {
            if (CameraName == null)
            {
                return;
            }

            // Swap to main thread if required.
            if (Dispatcher != null && !Dispatcher.CheckAccess())
            {
                // The handler re-enters itself on the dispatcher thread. The caller waits, and the
                // rest of this call is skipped.
                Dispatcher.Invoke(new EventHandler(ProjectCurrentsCurrentsChanged), sender, e);
                return;
            }

            if (Dispatcher != null)
            {
                Dispatcher.VerifyAccess();
            }

            // Remap the camera if it has changed.
            if (CameraDataModel == null ||
                animationCurrents.CurrentCamera == null ||
                CameraDataModel != animationCurrents.CurrentCamera)
            {
                // Un-hook from the current camera.
                UnMapCamera();

                // Map the current camera.
                if (animationCurrents.CurrentCamera != null)
                {
                    // The flag is read before MapCamera replaces CameraDataModel, so the override
                    // material is refreshed when either the outgoing or the incoming camera had
                    // the toon colour override checked.
                    var updateToonOverrideColor = animationCurrents.CurrentCamera.ToonShadingColorOverrideChecked || ((CameraDataModel != null) && CameraDataModel.ToonShadingColorOverrideChecked);
                    MapCamera(animationCurrents.CurrentCamera);

                    // Build and declare the camera and camera instance to the core.
                    var cam = BuildCamera();
                    var instance = BuildInstance();

                    // Update lastInstanceTransform prior to call it intact to PushTransaction()
                    lastInstanceTransform = BuildTransform();

                    using (ITransactionApi trans = PushTransaction())
                    {
                        trans.ModifyCamera(CameraName, cam);
                        trans.ModifyInstance(CameraInstance, instance);
                        trans.SetInstanceTransform(CameraInstance, lastInstanceTransform);
                        UpdateMotionBlur(trans);
                        UpdateSampling(trans);
                        UpdateBloomFilters(trans);
                        UpdateToon(trans, updateToonOverrideColor);
                        UpdateStereo(trans);
                    }
                }
            }
        }

        private void UpdateToon(ITransactionApi trans, bool updateToonOverrideColor)
        {
            trans.UpdateToon(
                CameraDataModel.ToonEnabled, CameraDataModel.ToonBaseCanvas, CameraDataModel.ToonEdgeColor, CameraDataModel.ToonDetailLevel);

            if (updateToonOverrideColor)
            {
                UpdateToonOverrideColor();
            }
        }

        private void UpdateToonBaseCanvas(ITransactionApi trans)
        {
            trans.UpdateToonBaseCanvas(CameraDataModel.ToonBaseCanvas);
        }

        private void UpdateToonEdgeColor(ITransactionApi trans)
        {
            trans.UpdateToonEdgeColor(CameraDataModel.ToonEdgeColor);
        }

        private void UpdateToonDetailLevel(ITransactionApi trans)
        {
            trans.UpdateToonDetailLevel(CameraDataModel.ToonDetailLevel);
        }

        private void UpdateToonOverrideColor()
        {
            // When no document manager was supplied, the override material is left unchanged.
            _rendererDocumentManager?.AssignOrRevertOverrideMaterial(CameraDataModel);
        }

        private void UpdateStereo(ITransactionApi trans)
        {
            trans.UpdateStereo(CameraDataModel.StereoMode != CameraStereoTypes.Mono);
        }
        #endregion

        #region IDisposable Support

        private bool _disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Only managed resources are released, and only when called from Dispose. Repeated
                // calls are ignored through _disposedValue.
                if (disposing)
                {
                    positionWatcher?.Dispose();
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
