/*
 * Turns a host camera and its attributes into three renderer data sets, camera, filters (tone
 * mapper, bloom, denoiser) and post effects, and publishes each change event only when the new
 * value differs from the last one published. Update(camera) stores the camera and rebuilds all
 * three. SetAttributes, SetExposure and transform or motion changes each rebuild a subset, and
 * Update(Options) touches only the denoiser. The filter and post-effect builders start from copies
 * of the last published values, so keys missing from an attribute set keep their earlier values.
 */
using System;
using LANLETRA.ProRender.Framework.Data;
using LANLETRA.ProRender.Framework.Events;
using LANLETRA.ProRender.Framework.Maths;
using LANLETRA.ProRender.Visualize.Extensions;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Math = System.Math;

namespace LANLETRA.ProRender.Visualize.Api
{
    public class RprVizCamera : RprVizItem
    {
        /// <summary>
        /// Last published values; each rebuild compares against these to decide whether to publish.
        /// </summary>
        CameraData _cameraData;
        FiltersData _filtersData;
        PostEffectsData _postEffectsData;
        /// <summary>
        /// Set by SetExposure and carried into every rebuilt CameraData.
        /// </summary>
        float _exposure;
        /// <summary>
        /// Denoiser settings persist across Update(Options) calls, so an options set that lacks a
        /// key reuses the earlier value.
        /// </summary>
        bool _denoiserAvailable;
        bool _denoiserEnabled;
        int _denoiserStartIteration;

        const string MipLensDistortionType = "mip_lens_distortion_type";
        const string MipLensStereoOffset = "mip_lens_stereo_offset";
        const string MipGamma = "mip_gamma";
        const string MipSaturation = "mip_saturation";
        const string MipCm2Factor = "mip_cm2_factor";
        const string MipVignetting = "mip_vignetting";
        const string MipWhitePoint = "mip_whitepoint";
        const string MipCrushBlacks = "mip_crush_blacks";
        const string MipBurnHighlights = "mip_burn_highlights";
        const string MipFilmIso = "mip_film_iso";
        const string MipFNumber = "mip_f_number";
        const string RprToneMapperEnabled = "rpr_tone_mapper_enabled";
        const string DenoiserAvailable = "post_denoiser_available";
        const string DenoiserEnabled = "post_denoiser_enabled";
        const string DenoiserStartIteration = "post_denoiser_start_iteration";
        const string BloomFiltering = "iray_bloom_filtering";
        const string BloomFilteringRadius = "iray_bloom_filtering_radius";
        const string BloomFilteringThreshold = "iray_bloom_filtering_threshold";
        const string BloomFilteringBrightnessScale = "iray_bloom_filtering_brightness_scale";
        /// <summary>
        /// FStop published when depth of field is off.
        /// </summary>
        const float DisableDoFFStop = float.MaxValue;

        Daldarix.Common.Interfaces.Raytrace.Data.Camera Camera { get; set; }
        string SphericalLensDistortion = "spherical";

        public RprVizCamera(string name, Daldarix.Common.Interfaces.Raytrace.Data.Camera camera, IEventAggregator events) : base(name, events)
        {
            // Builds and publishes all three data sets at construction, with the camera itself
            // serving as the attribute source.
            Update(camera);
        }

        public void Update(Daldarix.Common.Interfaces.Raytrace.Data.Camera camera)
        {
            Camera = camera;
            UpdateCamera();
            UpdateFilters(Camera);
            UpdatePostEffects(Camera);
        }

        public void Update(Options options)
        {
            var data = new FiltersData(_filtersData);

            if (options.HasEntry(DenoiserAvailable))
            {
                _denoiserAvailable = options.GetBool(DenoiserAvailable);
            }

            if (options.HasEntry(DenoiserEnabled))
            {
                _denoiserEnabled = options.GetBool(DenoiserEnabled);
            }

            if (options.HasEntry(DenoiserStartIteration))
            {
                _denoiserStartIteration = options.GetInt(DenoiserStartIteration);
            }

            // Enabled only when available and enabled are both true; enabled true with available
            // false gives Disabled.
            data.Denoiser.State = _denoiserAvailable && _denoiserEnabled ? DenoiserType.Enabled : DenoiserType.Disabled;
            data.Denoiser.StartIteration = _denoiserStartIteration;

            UpdateFiltersData(data);
        }

        public void SetExposure(float exposure)
        {
            _exposure = exposure;
            UpdateCamera();
        }

        public override void SetAttributes(AttributeSet attributes)
        {
            base.SetAttributes(attributes);
            // The MIP keys are read from the given attributes, while backplate tonemapping and
            // focal length still come from Camera.
            UpdateFilters(attributes);
            UpdatePostEffects(attributes);
        }

        protected override void TransformChanged()
        {
            base.TransformChanged();
            UpdateCamera();
        }

        protected override void MotionChanged()
        {
            base.MotionChanged();
            UpdateCamera();
        }

        void UpdateCamera()
        {
            // Skips the rebuild when the resolution is not positive or the aspect is NaN or zero;
            // the previously published camera data stays in place.
            if (Camera.ResolutionX <= 0 || Camera.ResolutionY <= 0 || double.IsNaN(Camera.Aspect) || Camera.Aspect == 0.0)
            {
                return;
            }

            // The camera looks along local -Z with local +Y up: position is the transformed origin
            // and target lies one transformed unit along -Z.
            var position = WorldTransform.TransformPoint(Vector3.Zero);
            var target = position + WorldTransform.TransformVector(-Vector3.ZAxis);
            var upDir = WorldTransform.TransformVector(Vector3.YAxis);
            var cameraMode = GetMode();
            var panoramic = cameraMode == CameraMode.PanoramicStereo;
            var orthographic = cameraMode == CameraMode.Orthographic;
            // The render window is clamped to the image, e.g. WindowXL -5 becomes 0 and WindowXH
            // 2000 at resolution 1920 becomes 1919.
            var min = new Point2(Math.Max(Camera.WindowXL, 0), Math.Max(Camera.WindowYL, 0));
            var max = new Point2(Math.Min(Camera.WindowXH, Camera.ResolutionX - 1), Math.Min(Camera.WindowYH, Camera.ResolutionY - 1));

            // Worked values: focal length 0.05 gives 50, while panoramic stereo fixes it at 10000;
            // with depth of field on, focal length 0.05 and aperture radius 0.01 give FStop
            // 0.05/(2π·0.01)·π = 2.5; stereo offset 0.03 gives Ipd -0.06; OrthoHeight 5 with
            // aspect 1.5 gives OrthoWidth 15; near and far clip come from the camera only in
            // orthographic mode.
            var data = new CameraData
            {
                Mode = cameraMode,
                Position = position,
                Target = target,
                UpDirection = upDir,
                Transform = WorldTransform,
                FocalLength = panoramic ? 10000 : (float)Camera.FocalLength * 1000f,
                DepthOfFieldEnabled = Camera.EnableDepthOfField,
                FocusDistance = Camera.EnableDepthOfField ? Camera.DepthOfFieldDistance : 1f,
                FStop = Camera.EnableDepthOfField ? CalculateFStop() * (float)Math.PI : DisableDoFFStop,
                Exposure = _exposure,
                Ipd = Camera.HasEntry(MipLensStereoOffset) ? -2f * Camera.GetFloat(MipLensStereoOffset) : 0.0f,
                AspectRatio = (float)Camera.Aspect,
                OrthoWidth = (float)(Camera.OrthoHeight * 2 * Camera.Aspect),
                LensShiftX = (float)Camera.OffsetX,
                LensShiftY = (float)Camera.OffsetY,
                NearZ = orthographic ? (float)Camera.ClipMin : 0.001f,
                FarZ = orthographic ? (float)Camera.ClipMax : 10000f,
                Resolution = new Point2(Camera.ResolutionX, Camera.ResolutionY),
                Tile = new Rect2(min, max),
                Motion = WorldMotion
            };

            // Publishes only when the rebuilt data differs from the last published value.
            if (!data.Equals(_cameraData))
            {
                _cameraData = data;

                Events.Publish(new CameraDataChanged(data));
            }
        }

        private void UpdateFilters(AttributeSet attributes)
        {
            // The constructor reaches here with Camera already set; a null camera or attribute set
            // leaves the filters as published.
            if (Camera == null || attributes == null)
            {
                return;
            }

            var data = new FiltersData(_filtersData);
            data.ToneMapper.GeometryOnly = !Camera.BackplateTonemappingEnabled;
            data.ToneMapper.FocalLength = (float)Camera.FocalLength * 10f;

            if (attributes.HasEntry(RprToneMapperEnabled))
            {
                data.ToneMapper.Enabled = attributes.GetBool(RprToneMapperEnabled);
            }

            if (attributes.HasEntry(MipSaturation))
            {
                //This is to map the 0-2 range from MIP to the 0-1 range from RPR
                data.ToneMapper.Saturation = attributes.GetFloat(MipSaturation) / 2f;
            }

            // Example: vignetting 50 at focal length 0.05 gives 0.5 / 0.75 ≈ 0.667.
            if (attributes.HasEntry(MipVignetting))
            {
                //This is to map the 100 range from MIP to the 1 range from RPR
                //This is then scaled by focal length because larger focal lengths require larger vignetting
                data.ToneMapper.Vignette = (attributes.GetFloat(MipVignetting) / 100f) / ((float) Camera.FocalLength * 15f);
            }

            if (attributes.HasEntry(MipCm2Factor))
            {
                //Set the exposure based off the incoming value, multiplier is fit to be close enough to Iray value
                data.ToneMapper.Exposure = attributes.GetFloat(MipCm2Factor) * 1.2f;
            }

            if (attributes.HasEntry(MipWhitePoint))
            {
                data.ToneMapper.WhitePoint = LANLETRA.ProRender.Framework.Maths.Color.FromViz(attributes.GetColor3F(MipWhitePoint));
            }

            if (attributes.HasEntry(MipCrushBlacks))
            {
                data.ToneMapper.Darken = attributes.GetFloat(MipCrushBlacks);
            }

            if (attributes.HasEntry(MipBurnHighlights))
            {
                data.ToneMapper.Lighten = attributes.GetFloat(MipBurnHighlights);
            }

            if (attributes.HasEntry(MipFilmIso))
            {
                // ISO is scaled by 5, so 100 gives 500; the uint cast drops any fraction.
                data.ToneMapper.Iso = (uint)(attributes.GetFloat(MipFilmIso) * 5.0f);
            }

            if (attributes.HasEntry(MipFNumber))
            {
                data.ToneMapper.FStop = attributes.GetFloat(MipFNumber);
            }

            if (attributes.HasEntry(BloomFiltering))
            {
                // When bloom is on, all three bloom values are read in the same call: radius 4
                // becomes 2, threshold 0.5 becomes 1.0, and the brightness scale passes through
                // unchanged.
                if (attributes.GetBool(BloomFiltering))
                {
                   data.Bloom.Enabled = true;
                   //These are scaled differently because while the min/max match, the relative
                   //values and defaults differ.
                   data.Bloom.Radius = attributes.GetFloat(BloomFilteringRadius) / 2.0f;
                   data.Bloom.Threshold = attributes.GetFloat(BloomFilteringThreshold) * 2.0f;
                   data.Bloom.Weight = attributes.GetFloat(BloomFilteringBrightnessScale);
                }
                else
                {
                    data.Bloom.Enabled = false;
                }
            }

            UpdateFiltersData(data);
        }

        private void UpdatePostEffects(AttributeSet attributes)
        {
            // A null attribute set is allowed here: the copy is compared as it stands, and gamma
            // is the only value this method changes.
            var postEffectsData = new PostEffectsData(_postEffectsData);

            if (attributes != null && attributes.HasEntry(MipGamma))
            {
                postEffectsData.GammaCorrection.DisplayGamma = attributes.GetFloat(MipGamma);
            }

            if (!postEffectsData.Equals(_postEffectsData))
            {
                _postEffectsData = postEffectsData;

                Events.Publish(new PostEffectsDataChanged(postEffectsData));
            }
        }

        /// <summary>
        /// Shared publish gate for both the filter update paths.
        /// </summary>
        private void UpdateFiltersData(FiltersData data)
        {
            if (!data.Equals(_filtersData))
            {
                _filtersData = data;
                Events.Publish(new FiltersDataChanged(data));
            }
        }

        CameraMode GetMode()
        {
            // Spherical distortion is checked first, so it wins over the orthographic flag; a
            // positive stereo offset gives PanoramicStereo, while zero or negative gives
            // Panoramic.
            if (Camera.HasEntry(MipLensDistortionType) && Camera.GetString(MipLensDistortionType) == SphericalLensDistortion)
            {
                if (Camera.HasEntry(MipLensStereoOffset) && Camera.GetFloat(MipLensStereoOffset) > 0)
                {
                    return CameraMode.PanoramicStereo;
                }

                return CameraMode.Panoramic;
            }

            if (Camera.Orthographic)
            {
                return CameraMode.Orthographic;
            }

            return CameraMode.Standard;
        }

        float CalculateFStop()
        {
            // Returns FocalLength/(2πr); the multiplication by π where this is called reduces the
            // FStop to FocalLength/(2r).
            return (float)Camera.FocalLength / (2 * (float)Math.PI * Camera.ApertureRadius);
        }
    }
}
