/*
 * Keeps one renderer camera and its instance in step with the project's current camera data model.
 * MapCurrentCamera declares the camera, its instance, its transform and the shared options
 * (shutter time, sampling, bloom) in a transaction the caller supplies, and subscribes to changes
 * of which camera is current. StartMapping and CeaseMapping attach and detach the viewport
 * listener and the per-camera listeners. Changes on the camera, its aim parent or its position
 * watcher are brought onto the dispatcher thread and become camera rebuilds, transform rebuilds or
 * attribute updates, several of them keyed through the delayed batch operator. A temporary
 * resolution override blocks viewport-driven rebuilds until ResetCameraResolution clears it, and
 * Destroy unsubscribes and deletes both renderer objects.
 */
using System;
using System.ComponentModel;
using System.Linq;
using LANLETRA.ProRender.Visualize.Api;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using IDelayedBatchOperator = Daldarix.Raytrace.RendererApi.Mapper.Interfaces.IDelayedBatchOperator;

namespace Daldarix.Raytrace.Neuray.Mapper.Mappers
{
    public class CameraMapper 
        : ANodeMapper, ICameraMapper
    {
        private static readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// Gives pixel dimensions and tile bounds to BuildCamera; when it is null, BuildCamera
        /// falls back to 640x480 with no tile clipping.
        /// </summary>
        private readonly IViewportInformation viewport;
        private readonly IDelayedBatchOperator delayedBatchOperator;
        private readonly ISceneSetupNamesSource sceneSetupNamesSource;
        /// <summary>
        /// Produces the world transform that BuildTransform starts from.
        /// </summary>
        private readonly MotionBlurDerivator motionBlurDerivator;

        /// <summary>
        /// Set only by MapCurrentCamera; StartMapping reads its CurrentCamera, so MapCurrentCamera
        /// has to run before StartMapping.
        /// </summary>
        private IAnimationCurrents animationCurrents = null;
        /// <summary>
        /// One watcher per mapped camera model: MapCamera creates it and UnMapCamera detaches it
        /// and drops it.
        /// </summary>
        private PositionWatcher positionWatcher = null;

        #region Private Fields

        /// <summary>
        /// Switches region rendering on in BuildCamera and PushTemporaryResolutionChange;
        /// MapCurrentCamera and ResetCameraResolution rewrite it.
        /// </summary>
        private bool _isOffline = false;

        #endregion

        public CameraMapper(
            ITransactor transactor,
            IUniqueNamer uniqueNamer,
            IViewportInformation viewport,
            IDelayedBatchOperator delayedBatchOperator,
            ISceneSetupNamesSource sceneSetupNamesSource,
            MotionBlurDerivator motionBlurDerivator)
            : base(transactor, uniqueNamer)
        {
            this.delayedBatchOperator = delayedBatchOperator;
            this.motionBlurDerivator = motionBlurDerivator;
            this.sceneSetupNamesSource = sceneSetupNamesSource;
            this.viewport = viewport;
        }

        #region ICameraMapper Members

        /// <summary>
        /// Null while the project has no current camera; every Build and Update method reads it.
        /// </summary>
        public ICameraDataModel CameraDataModel { get; private set; }
        public string CameraName { get; private set; }
        /// <summary>
        /// Derived from CameraName by appending "instance", e.g. "cam1" gives "cam1instance";
        /// Destroy nulls both names so the change handlers return early afterwards.
        /// </summary>
        public string CameraInstance { get; private set; }

        /// <summary>
        /// Initial mapping: uses Declare calls inside the caller's transaction, while the later
        /// camera-switch path in ProjectCurrentsCurrentsChanged uses Modify on these same names.
        /// </summary>
        public void MapCurrentCamera(string cameraName, IAnimationCurrents projectCurrents,
            ITransactionApi trans, bool isCameraOffline)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            animationCurrents = projectCurrents;

            this._isOffline = isCameraOffline;

            this.CameraName = cameraName;
            this.CameraInstance = cameraName + "instance";

            projectCurrents.CurrentsChanged += this.ProjectCurrentsCurrentsChanged;
            // MapCamera must set CameraDataModel before BuildCamera below reads it.
            this.MapCamera(projectCurrents.CurrentCamera);

            var camera = this.BuildCamera();
            // A null camera means no current camera, so nothing is declared. The updates inside
            // this block read CameraDataModel.
            if (camera != null)
            {
                trans.DeclareCamera(this.CameraName, camera);

                var instance = this.BuildInstance();
                trans.DeclareInstance(this.CameraInstance, instance);

                // Kept so RebuildTransform can skip sending a transform that has not changed.
                this.lastInstanceTransform = this.BuildTransform();
                trans.SetInstanceTransform(this.CameraInstance, this.lastInstanceTransform);

                this.UpdateMotionBlur(trans);
                this.UpdateSampling(trans);
                this.UpdateBloomFilters(trans);
            }
        }

        /// <summary>
        /// Shutter time is the model's value when motion blur is on and zero when it is off, e.g.
        /// enabled with 0.5 gives 0.5 and disabled gives 0; it is written to the options object,
        /// with the shutter opening at 0.
        /// </summary>
        private void UpdateMotionBlur(ITransactionApi trans)
        {
            var shutterTime =
                (this.CameraDataModel.EnableMotionBlur ? 1.0f : 0.0f)
                * this.CameraDataModel.MotionBlurShutterTime;
            trans.SetCameraShutterTime(this.sceneSetupNamesSource.OptionsName, 0f, shutterTime);
        }

        /// <summary>
        /// Both sampling attributes always get the same value: 100000 when AlternateNoiseSampling
        /// is off, 0 when it is on.
        /// </summary>
        private void UpdateSampling(ITransactionApi trans)
        {
            var options = new Options();

            if (!this.CameraDataModel.AlternateNoiseSampling)
            {
                options.AssignAttribute("iray_interaction_frames_sampling", 100000);
                options.AssignAttribute("iray_interaction_frames_sample", 100000);
            }
            else
            {
                options.AssignAttribute("iray_interaction_frames_sampling", 0);
                options.AssignAttribute("iray_interaction_frames_sample", 0);
            }

            trans.ModifyOptions(this.sceneSetupNamesSource.OptionsName, options);
        }

        /// <summary>
        /// The enable flag is always written; radius, brightness scale and threshold are written
        /// only while bloom is enabled.
        /// </summary>
        private void UpdateBloomFilters(ITransactionApi neuray)
        {
            var sporgOptions = new AttributeSet();

            sporgOptions.AssignAttribute("iray_bloom_filtering", this.CameraDataModel.PostProcessingData.EnableBloomFilter);

            if (this.CameraDataModel.PostProcessingData.EnableBloomFilter)
            {
                sporgOptions.AssignAttribute("iray_bloom_filtering_radius",
                    this.CameraDataModel.PostProcessingData.BloomRadius);
                sporgOptions.AssignAttribute("iray_bloom_filtering_brightness_scale",
                    this.CameraDataModel.PostProcessingData.BloomIntensity);
                sporgOptions.AssignAttribute("iray_bloom_filtering_threshold",
                   this.CameraDataModel.PostProcessingData.BloomThreshold);
            }

            neuray.ModifyAttributes(this.sceneSetupNamesSource.OptionsName, sporgOptions);
        }

        /// <summary>
        /// Sets the override flag first so that ViewportPropertyChanged stops rebuilding the camera
        /// until ResetCameraResolution runs.
        /// </summary>
        public void PushTemporaryResolutionChange(Int2 res)
        {
            this.temporaryResolutionOverrideEnabled = true;

            var camera = this.BuildCamera(res);
            camera.ResolutionX = res.x;
            camera.ResolutionY = res.y;
            camera.Aspect = (float)res.x / (float)res.y;

            // Recomputes the window from the given resolution without tile clipping, replacing the
            // window BuildCamera produced. Example: res 1000x500, region X=0.1 Y=0.2 W=0.5 H=0.4
            // gives width 500, height 200, offsetY 100, so XL=100, YL=500-300-1=199, XH=600,
            // YH=500-100-1=399; the region's Y is counted from the top and the window's from the
            // bottom.
            if (this._isOffline && this.CameraDataModel.EnableRegionRendering)
            {
                int regionWidth = (int)(CameraDataModel.RegionRectangleRelative.Width * camera.ResolutionX);
                int regionHeight = (int)(CameraDataModel.RegionRectangleRelative.Height * camera.ResolutionY);
                int regionOffsetY = (int)(CameraDataModel.RegionRectangleRelative.Y * camera.ResolutionY);

                camera.WindowXL = (int)(CameraDataModel.RegionRectangleRelative.X * camera.ResolutionX);
                camera.WindowYL = camera.ResolutionY - (regionHeight + regionOffsetY) - 1;
                camera.WindowXH = regionWidth + camera.WindowXL;
                camera.WindowYH = camera.ResolutionY - regionOffsetY - 1;
            }
            else
            {
                camera.WindowXL = 0;
                camera.WindowYL = 0;
                camera.WindowXH = res.x;
                camera.WindowYH = res.y;
            }

            // Keeps each high edge at or above its low edge, so the window can shrink to zero but
            // never turn inverted.
            camera.WindowYH = Math.Max(camera.WindowYH, camera.WindowYL);
            camera.WindowXH = Math.Max(camera.WindowXH, camera.WindowXL);

            CameraMapper.Log.Debug($"Camera res (TEMPORARY) set to :{camera.WindowXH}, {camera.WindowYH}.");

            using (var trans = this.PushTransaction())
            {
                trans.ModifyCamera(this.CameraName, camera);
            }
        }

        /// <summary>
        /// Clears the override and rebuilds from the viewport's current dimensions, sending the
        /// result in a transaction of its own.
        /// </summary>
        public void ResetCameraResolution(bool isOffline)
        {
            this._isOffline = isOffline;
            this.temporaryResolutionOverrideEnabled = false;

            var camera = this.BuildCamera();
            using (var trans = this.PushTransaction())
            {
                trans.ModifyCamera(this.CameraName, camera);
            }
        }

        /// <summary>
        /// Window area from BuildCamera; because the edges are clamped so high is never below low,
        /// the area is zero rather than negative when the tile bounds miss the region.
        /// </summary>
        public bool HasAnyPixels()
        {
            var camera = this.BuildCamera();
            return (camera.WindowXH - camera.WindowXL) * (camera.WindowYH - camera.WindowYL) > 0;
        }

        /// <summary>
        /// Writes only to the camera object. EndSphericalOutputMode resets just the distortion
        /// type, so the focus of 10 and the stereo offset stay until the next full camera rebuild.
        /// </summary>
        public void BeginSphericalOutputMode(float eyeOffset)
        {
            using (var trans = this.PushTransaction())
            {
                var attributeSet = new AttributeSet();
                attributeSet.AssignAttribute("mip_lens_distortion_type", "spherical");
                attributeSet.AssignAttribute("mip_lens_focus", 10.0f);

                attributeSet.AssignAttribute("mip_lens_stereo_offset", eyeOffset);
                trans.ModifyAttributes(this.CameraName, attributeSet);
            }
        }

        public void EndSphericalOutputMode()
        {
            using (var trans = this.PushTransaction())
            {
                var attributeSet = new AttributeSet();
                attributeSet.AssignAttribute("mip_lens_distortion_type", "none");
                trans.ModifyAttributes(this.CameraName, attributeSet);
            }
        }
        #endregion

        #region INodeMapper Members

        /// <summary>
        /// Unmaps first so a restart does not subscribe the same handlers twice, then maps
        /// whichever camera is current now.
        /// </summary>
        public override void StartMapping()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.UnMapCamera();
            this.MapCamera(this.animationCurrents.CurrentCamera);
            this.IsMapping = true;
            this.viewport.PropertyChanged += this.ViewportPropertyChanged;
        }

        /// <summary>
        /// Detaches listeners only; the renderer objects and the project-currents subscription stay
        /// in place.
        /// </summary>
        public override void CeaseMapping()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.viewport.PropertyChanged -= this.ViewportPropertyChanged;
            this.UnMapCamera();
            this.IsMapping = false;
        }

        /// <summary>
        /// CeaseMapping runs first so no handler fires while the renderer objects are deleted.
        /// </summary>
        public override void Destroy(ITransactionApi neuray)
        {
            if (Dispatcher != null)
            {
                Dispatcher.VerifyAccess();
            }

            CeaseMapping();

            if (this.animationCurrents != null)
            {
                this.animationCurrents.CurrentsChanged -= this.ProjectCurrentsCurrentsChanged;
            }

            neuray.Delete(this.CameraName);
            neuray.Delete(this.CameraInstance);

            this.CameraName = null;
            this.CameraInstance = null;
        }

        #endregion

        /// <summary>
        /// Takes a ICamera data object and maps it's properties to the neuray props of this object.
        /// </summary>
        /// <param name="curCam"></param>
        private void MapCamera(ICameraDataModel curCam)
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            this.CameraDataModel = curCam;
            if (this.CameraDataModel == null)
            {
                return;
            }

            this.CameraDataModel.PropertyChanged += this.CameraDataModelPropertyChanged;
            this.StartMappingAimParentTransform(this.CameraDataModel.AimParentTransform);
            this.positionWatcher = new PositionWatcher(this.CameraDataModel);
            this.positionWatcher.PositionChanged += this.PositionWatcherPositionChanged;
        }

        /// <summary>
        /// Leaves CameraDataModel pointing at the old model; MapCamera overwrites it.
        /// </summary>
        private void UnMapCamera()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            if (this.CameraDataModel != null)
            {
                this.CameraDataModel.PropertyChanged -= this.CameraDataModelPropertyChanged;
                this.StopMappingAimParentTransform(this.CameraDataModel.AimParentTransform);
            }
            if (this.positionWatcher != null)
            {
                this.positionWatcher.PositionChanged -= this.PositionWatcherPositionChanged;
                this.positionWatcher = null;
            }
        }

        /// <summary>
        /// Accepts null because a camera may have no aim parent.
        /// </summary>
        private void StartMappingAimParentTransform(INotifyPropertyChanged aimParentTransform)
        {
            if (aimParentTransform != null)
            {
                aimParentTransform.PropertyChanged += this.AimParentTransformPropertyChanged;
            }
        }

        private void StopMappingAimParentTransform(INotifyPropertyChanged aimParentTransform)
        {
            if (aimParentTransform != null)
            {
                aimParentTransform.PropertyChanged -= this.AimParentTransformPropertyChanged;
            }
        }

        /// <summary>
        /// Resolution comes from the override, else the viewport's pixel dimensions, else 640x480.
        /// Then the window is set, clipped to the tile bounds and clamped, and lens shift, aspect
        /// and focal length, per-type lens attributes, stereo offset and post-processing follow.
        /// Returns null when no camera is mapped.
        /// </summary>
        private Camera BuildCamera(Int2? overrideRes = null)
        {
            if (this.CameraDataModel == null)
            {
                return null;
            }

            var camera = new Camera();

            if (overrideRes != null)
            {
                camera.ResolutionX = overrideRes.Value.x;
                camera.ResolutionY = overrideRes.Value.y;
            }
            else if (this.viewport != null)
            {
                var pixelDimensions = this.viewport.CurrentPixelDimensions;
                camera.ResolutionX = pixelDimensions.x;
                camera.ResolutionY = pixelDimensions.y;
            }
            else
            {
                camera.ResolutionX = 640;
                camera.ResolutionY = 480;
            }

            // Same region arithmetic as PushTemporaryResolutionChange: for 1000x500 with region
            // X=0.1 Y=0.2 W=0.5 H=0.4, the window is (100,199) to (600,399).
            if (this._isOffline && this.CameraDataModel.EnableRegionRendering)
            {
                int regionWidth = (int)(CameraDataModel.RegionRectangleRelative.Width * camera.ResolutionX);
                int regionHeight = (int)(CameraDataModel.RegionRectangleRelative.Height * camera.ResolutionY);
                int regionOffsetY = (int)(CameraDataModel.RegionRectangleRelative.Y * camera.ResolutionY);

                camera.WindowXL = (int)(CameraDataModel.RegionRectangleRelative.X * camera.ResolutionX);
                camera.WindowYL = camera.ResolutionY - (regionHeight + regionOffsetY) - 1;
                camera.WindowXH = regionWidth + camera.WindowXL;
                camera.WindowYH = camera.ResolutionY - regionOffsetY - 1;
            }
            else
            {
                camera.WindowXL = 0;
                camera.WindowYL = 0;
                camera.WindowXH = camera.ResolutionX;
                camera.WindowYH = camera.ResolutionY;
            }

            // Intersects the window with the viewport tile, e.g. full window 1000x500 and tile
            // (0,0) to (256,256) gives (0,0) to (256,256).
            if (this.viewport != null)
            {
                camera.WindowXL = Math.Max(viewport.TileBoundMin.X, camera.WindowXL); //Limit the render
                camera.WindowYL = Math.Max(viewport.TileBoundMin.Y, camera.WindowYL); //Limit the render
                camera.WindowXH = Math.Min(viewport.TileBoundMax.X, camera.WindowXH); //Limit the render
                camera.WindowYH = Math.Min(viewport.TileBoundMax.Y, camera.WindowYH); //Limit the render
            }

            // Applied after clipping, so a tile outside the region gives zero width or height
            // instead of an inverted window.
            camera.WindowYH = Math.Max(camera.WindowYH, camera.WindowYL);
            camera.WindowXH = Math.Max(camera.WindowXH, camera.WindowXL);

            if (this.CameraDataModel.CameraType != CameraTypes.Spherical)
            {
                // Lens shift in pixels: ShiftCenter.x=0.2, ShiftCrop.y=1 and ResolutionX=1000 give
                // OffsetX=0.2/1*1000*0.5=100; the Y shift is negated.
                camera.OffsetX = ((CameraDataModel.ShiftCenter.x / CameraDataModel.ShiftCrop.y) * camera.ResolutionX * 0.5f);
                camera.OffsetY = ((-CameraDataModel.ShiftCenter.y / CameraDataModel.ShiftCrop.y) * camera.ResolutionY * 0.5f);
            }

            if (camera.ResolutionX >= 0 && camera.ResolutionY >= 0)
            {
                camera.Aspect = (float)camera.ResolutionX / (float)camera.ResolutionY;
                this.lastAspectRatio = (float)camera.Aspect;

                // Widens the model's field of view by crop and aspect: a field of view of pi/2
                // (tan of half is 1), crop 1 and aspect 2 give 2*atan(2), about 2.214 rad, and the
                // else branch then yields 0.012/tan(1.107)=0.012/2=0.006.
                float verticalFov = 2 * (float)Math.Atan(Math.Tan(0.5f * CameraDataModel.PerspectiveVFieldOfView) * CameraDataModel.ShiftCrop.y * camera.Aspect);

                //neuray handles this a bit differently (I do not know why)
                if (this.Transactor.Api is IRprVizApi)
                {
                    // For an IRprVizApi the model's own focal length is used directly and
                    // verticalFov is ignored.
                    camera.FocalLength = CameraDataModel.GetFocalLength();
                }
                else
                {
                    camera.FocalLength = 0.012f / (float)Math.Tan(verticalFov * 0.5f);
                }
            }

            // Non-orthographic cameras always get 0.024; the orthographic branch below replaces
            // it.
            camera.Aperture = 0.024f;  //just leave it at the default all the time
            camera.EnableDepthOfField = CameraDataModel.EnableDepthOfField;
            camera.DepthOfFieldDistance = CameraDataModel.DepthOfFieldDistance;
            camera.ApertureRadius = CameraDataModel.ApertureRadius;

            if (this.CameraDataModel.CameraType == CameraTypes.Ortho)
            {
                // Orthographic aperture spans the full width: OrthoHeight 5, aspect 2 and crop 1
                // give 5*2*2*1=20.
                camera.Aperture = CameraDataModel.OrthoHeight * 2f * camera.Aspect * CameraDataModel.ShiftCrop.y;
                camera.OrthoHeight = CameraDataModel.OrthoHeight;
                camera.ClipMin = -10000;
                camera.ClipMax = 10000;
                camera.Orthographic = true;

                camera.AssignAttribute("mip_lens_distortion_type", "none");
            }
            else if (this.CameraDataModel.CameraType == CameraTypes.Perspective)
            {
                // Lens radius stays 0 unless depth of field is on and the radius is not NaN.
                camera.AssignAttribute("mip_lens_radius", this.CameraDataModel.EnableDepthOfField && !float.IsNaN(CameraDataModel.ApertureRadius) ? CameraDataModel.ApertureRadius : 0.0f);
                // Focus distance is never below the interocular distance, e.g. DOF distance 0.03
                // and interocular 0.064 give 0.064.
                camera.AssignAttribute("mip_lens_focus", Math.Max(CameraDataModel.DepthOfFieldDistance, CameraDataModel.InterocularDistance));
                camera.Orthographic = false;
                camera.AssignAttribute("mip_lens_distortion_type", "none");
            }
            else if (this.CameraDataModel.CameraType == CameraTypes.Spherical)
            {
                camera.AssignAttribute("mip_lens_focus", Math.Max(CameraDataModel.DepthOfFieldDistance, CameraDataModel.InterocularDistance));
                camera.AssignAttribute("mip_lens_distortion_type", "spherical");
                camera.Orthographic = false;
            }

            // Each eye is offset by half the interocular distance, e.g. 0.064 gives 0.032; mono
            // always resets the offset to 0.
            if (CameraDataModel.StereoMode != CameraStereoTypes.Mono)
            {
                camera.AssignAttribute("mip_lens_stereo_offset", CameraDataModel.InterocularDistance * 0.5f);
            }
            else
            {
                camera.AssignAttribute("mip_lens_stereo_offset", 0.0f);
            }

            // Post-processing goes onto the camera itself; CameraPropertyChanged reuses
            // SetupPostProcessing to update only these attributes.
            this.SetupPostProcessing(camera);
            camera.AssignAttribute("tm_tonemapper", "mia_exposure_photographic");
            camera.AssignAttribute("iray_internal_tonemapper", true);

            camera.BackplateLensEffectsEnabled = this.CameraDataModel.BackplateLensEffectsEnabled;
            camera.BackplateTonemappingEnabled = this.CameraDataModel.BackplateTonemappingEnabled;

            return camera;
        }

        /// <summary>
        /// When post-processing is off, neutral values are written so that switching off resets
        /// earlier settings, but OutputBrightness still reaches the cm2 factor.
        /// </summary>
        private void SetupPostProcessing(AttributeSet c)
        {
            c.AssignAttribute("mip_gamma", this.CameraDataModel.GammaCorrection);

            if (!this.CameraDataModel.PostProcessingData.Enabled)
            {
                c.AssignAttribute("mip_whitepoint", Color3F.White); //neuray's default
                c.AssignAttribute("mip_vignetting", 0.0f);
                c.AssignAttribute("mip_crush_blacks", 0.0f);
                c.AssignAttribute("mip_burn_highlights", 1.0f);
                c.AssignAttribute("mip_saturation", 1.0f);
                c.AssignAttribute("mip_cm2_factor", this.CameraDataModel.OutputBrightness);
                c.AssignAttribute("mip_film_iso", 100.0f);
                c.AssignAttribute("mip_camera_shutter", 1.0f);
                c.AssignAttribute("mip_f_number", 1.0f);
                c.AssignAttribute("rpr_tone_mapper_enabled", false);
            }
            else
            {
                // Each whitepoint channel is clamped to [1e-6, 1] before it is written, e.g. 1.5
                // becomes 1 and 0 becomes 1e-6.
                var white = this.CameraDataModel.PostProcessingData.WhitePoint;
                white.R = MathHelpers.Clamp(white.R, 1e-06f, 1);
                white.G = MathHelpers.Clamp(white.G, 1e-06f, 1);
                white.B = MathHelpers.Clamp(white.B, 1e-06f, 1);
                c.AssignAttribute("mip_whitepoint", white);

                c.AssignAttribute("mip_vignetting", this.CameraDataModel.PostProcessingData.Vignette);
                c.AssignAttribute("mip_crush_blacks", this.CameraDataModel.PostProcessingData.CrushBlacks);
                c.AssignAttribute("mip_burn_highlights", this.CameraDataModel.PostProcessingData.BurnHighlights);
                c.AssignAttribute("mip_saturation", this.CameraDataModel.PostProcessingData.Saturation);
                // Brightness scales the factor: Cm2Factor 2 with OutputBrightness 0.5 gives 1.
                c.AssignAttribute("mip_cm2_factor", this.CameraDataModel.PostProcessingData.Cm2Factor * this.CameraDataModel.OutputBrightness);
                c.AssignAttribute("mip_film_iso", this.CameraDataModel.PostProcessingData.FilmIso);
                // The attribute takes the reciprocal of the model value, e.g. CameraShutter 250
                // gives 0.004.
                c.AssignAttribute("mip_camera_shutter", 1.0f / this.CameraDataModel.PostProcessingData.CameraShutter);
                c.AssignAttribute("mip_f_number", this.CameraDataModel.PostProcessingData.FNumber);
                c.AssignAttribute("rpr_tone_mapper_enabled", true);
            }
        }

        /// <summary>
        /// The instance is attached to the camera by name, so CameraName must be set before this is
        /// called.
        /// </summary>
        private Instance BuildInstance()
        {
            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            return new Instance
            {
                Attached = this.CameraName
            };
        }

        /// <summary>
        /// Create the instance transform for the camera, correct for
        /// some of the differences between how neuray works and how
        /// daldarix does.
        /// </summary>
        public InstanceTransform BuildTransform()
        {
            bool isRenderPro = this.Transactor.Api is RprVizApi;

            var transform = this.motionBlurDerivator.DeriveWorldTransform(this.CameraDataModel, isRenderPro);
            
            if (this.CameraDataModel.CameraType == CameraTypes.Spherical)
            {
                var orientation = this.CameraDataModel.SphericalCameraOrientation;

                var aimed = new Matrix34(orientation.a, orientation.b, orientation.c, transform.Transform.d);

                return new InstanceTransform
                {
                    Transform = aimed,
                };
            }
            
            return transform;
        }

        /// <summary>
        /// Only size and tile properties matter here. They are ignored while a temporary resolution
        /// is pushed, and are sent in a non-broadcast transaction.
        /// </summary>
        private void ViewportPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentSize" ||
                e.PropertyName == "TileBoundMin" ||
                e.PropertyName == "TileBoundMax" ||
                e.PropertyName == "CurrentPixelDimensions")
            {
                if (this.temporaryResolutionOverrideEnabled)
                {
                    return;
                }

                var camera = this.BuildCamera();
                using (var trans = this.PushNonBroadcastTransaction())
                {
                    trans.ModifyCamera(this.CameraName, camera);
                }
            }
        }

        /// <summary>
        /// A sender that is no longer the model's aim parent is a leftover subscription, for
        /// example after AimParentTransform was replaced, so it unsubscribes itself; only
        /// "Position" rebuilds the transform.
        /// </summary>
        private void AimParentTransformPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.CameraDataModel.AimParentTransform != sender)
            {
                this.StopMappingAimParentTransform(sender as INotifyPropertyChanged);
                return;
            }

            if (e.PropertyName == "Position")
            {
                this.RebuildTransform();
            }
        }

        /// <summary>
        /// Property changes are run synchronously on the dispatcher thread through Invoke, while
        /// position changes below are queued through BeginInvoke.
        /// </summary>
        private void CameraDataModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.CheckAccess())
            {
                this.CameraPropertyChanged(sender, e);
            }
            else
            {
                this.Dispatcher.Invoke(new PropertyChangedDelegate(this.CameraPropertyChanged), sender, e);
            }
        }

        private void PositionWatcherPositionChanged(object sender, EventArgs e)
        {
            if (this.CheckAccess())
            {
                this.PositionWatcherChanged();
            }
            else
            {
                this.Dispatcher.BeginInvoke(new VoidDelegate(this.PositionWatcherChanged));
            }
        }

        private void PositionWatcherChanged()
        {
            this.RebuildTransform();
        }

        /// <summary>
        /// Skips the transaction when the new transform equals the last one sent. When depth of
        /// field is on, the camera is also re-sent in the same transaction.
        /// </summary>
        private void RebuildTransform()
        {
            if (this.CameraName == null)
            {
                return;
            }

            var transform = this.BuildTransform();

            if (this.lastInstanceTransform == null || !transform.Equals(this.lastInstanceTransform))
            {
                this.lastInstanceTransform = transform;

                using (var trans = this.PushTransaction())
                {
                    trans.SetInstanceTransform(this.CameraInstance, transform);
                    if (this.CameraDataModel.EnableDepthOfField)
                    {
                        var camera = this.BuildCamera();
                        trans.ModifyCamera(this.CameraName, camera);
                    }
                }
            }
        }

        /// <summary>
        /// Batch keys are CameraName plus a suffix; CameraType shares the "_rebuildcam" key with
        /// the lens properties but also rebuilds the transform.
        /// </summary>
        private void CameraPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.CameraName == null)
            {
                return;
            }

            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            if ((e.PropertyName == "CameraType"))
            {
                this.delayedBatchOperator.Invoke
                    (
                    this.CameraName + "_rebuildcam",
                    () =>
                    {
                        this.RebuildCamera();
                        this.RebuildTransform();
                    }
                    );
            }
            else if ((e.PropertyName == "PerspectiveVFieldOfView"
                     || e.PropertyName == "OrthoHeight"
                     || e.PropertyName == "AspectRatio"
                     || e.PropertyName == "ApertureRadius"
                     || e.PropertyName == "EnableDepthOfField"
                     || e.PropertyName == "DepthOfFieldDistance"
                     || e.PropertyName == "EnableRegionRendering"
                     || e.PropertyName == "RegionRectangleRelative"
                     || e.PropertyName == "GammaCorrection"
                     || e.PropertyName == "OutputBrightness"
                     || e.PropertyName == "ShiftCenter"
                     || e.PropertyName == "ShiftCrop"
                     || e.PropertyName == "BackplateTonemappingEnabled"
                     || e.PropertyName == "BackplateLensEffectsEnabled"
                     || e.PropertyName == "StereoMode"
                     || e.PropertyName == "InterocularDistance"))
            {
                this.delayedBatchOperator.Invoke(this.CameraName + "_rebuildcam", this.RebuildCamera);
            }
            else if (e.PropertyName == "SphericalCameraOrientation")
            {
                this.delayedBatchOperator.Invoke(this.CameraName + "_rebuildtransform", this.RebuildTransform);
            }
            else if (e.PropertyName == "PostProcessingData")
            {
                // Post-processing changes update only the attributes and bloom options, right away
                // and without broadcasting, instead of rebuilding the whole camera.
                var attributeSet = new AttributeSet();
                this.SetupPostProcessing(attributeSet);
                using (var trans = this.PushNonBroadcastTransaction())
                {
                    trans.ModifyAttributes(this.CameraName, attributeSet);
                    this.UpdateBloomFilters(trans);
                }
            }
            else if (e.PropertyName == "EnableMotionBlur" || e.PropertyName == "MotionBlurShutterTime")
            {
                using (var trans = this.PushTransaction())
                {
                    this.UpdateMotionBlur(trans);
                }
            }
            else if (e.PropertyName == "AlternateNoiseSampling")
            {
                using (var trans = this.PushTransaction())
                {
                    this.UpdateSampling(trans);
                }
            }
            else if(e.PropertyName == "AimParentTransform")
            {
                // Subscribes the new aim parent; the old one unsubscribes itself on its next event
                // through the sender check in AimParentTransformPropertyChanged.
                StartMappingAimParentTransform(CameraDataModel.AimParentTransform);
                this.delayedBatchOperator.Invoke(this.CameraName + "_rebuildtransform", this.RebuildTransform);
            }
        }

        /// <summary>
        /// Returns when Destroy has already cleared the name, so a queued batch action that runs
        /// late does nothing.
        /// </summary>
        private void RebuildCamera()
        {
            if (this.CameraName == null)
            {
                return;
            }

            var camera = this.BuildCamera();
            using (var trans = this.PushTransaction())
            {
                trans.ModifyCamera(this.CameraName, camera);
            }
        }

        /// <summary>
        /// Calls itself again on the dispatcher thread when it is raised on another thread, then
        /// returns.
        /// </summary>
        private void ProjectCurrentsCurrentsChanged(object sender, EventArgs e)
        {
            if (this.CameraName == null)
            {
                return;
            }

            // Marshals to the UI thread first when a Dispatcher is present.
            if (this.Dispatcher != null && !this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke(new EventHandler(this.ProjectCurrentsCurrentsChanged), sender, e);
                return;
            }

            if (this.Dispatcher != null)
            {
                this.Dispatcher.VerifyAccess();
            }

            // Remaps only when the current camera really changed or either side is null. If the
            // current camera becomes null, it only unmaps, and the renderer objects keep their
            // last values.
            if (this.CameraDataModel == null
                || this.animationCurrents.CurrentCamera == null
                || this.CameraDataModel != this.animationCurrents.CurrentCamera)
            {
                this.UnMapCamera();

                if (this.animationCurrents.CurrentCamera != null)
                {
                    this.MapCamera(this.animationCurrents.CurrentCamera);
                    var cam = this.BuildCamera();
                    var inst = this.BuildInstance();
                    this.lastInstanceTransform = this.BuildTransform();
                    using (var trans = this.PushTransaction())
                    {
                        // Uses Modify because MapCurrentCamera has already declared the camera and
                        // its instance under these names.
                        trans.ModifyCamera(this.CameraName, cam);
                        trans.ModifyInstance(this.CameraInstance, inst);
                        trans.SetInstanceTransform(this.CameraInstance, this.lastInstanceTransform);

                        this.UpdateMotionBlur(trans);
                        this.UpdateSampling(trans);
                        this.UpdateBloomFilters(trans);
                    }
                }
            }
        }

        /// <summary>
        /// Set by PushTemporaryResolutionChange and cleared by ResetCameraResolution; while it is
        /// true, ViewportPropertyChanged returns early.
        /// </summary>
        private bool temporaryResolutionOverrideEnabled = false;
        /// <summary>
        /// Written by BuildCamera whenever it computes an aspect ratio.
        /// </summary>
        private float lastAspectRatio = -1f;
        /// <summary>
        /// Last transform sent to the renderer; null until the first mapping, which makes
        /// RebuildTransform always send.
        /// </summary>
        private InstanceTransform lastInstanceTransform = null;
    }
}
