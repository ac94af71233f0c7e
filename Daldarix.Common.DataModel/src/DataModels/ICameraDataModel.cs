/*
 * A camera as an animatable, aimable data model, so it has both Animations and the Target and
 * AimParentTransform of IAimableDataModel. Its getters cover projection type and size, focus and
 * bokeh, lens shift and region rendering, depth of field and motion blur, stereo output, spherical
 * orientation, post-processing and toon shading.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using System;
using System.Windows;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface ICameraDataModel : IAnimatableDataModel, IAimableDataModel
    {
        CameraTypes CameraType { get; }
        /// <summary>
        /// PerspectiveVFieldOfView and OrthoHeight sit side by side, one size measure per
        /// projection style that CameraType can name.
        /// </summary>
        float PerspectiveVFieldOfView { get; }
        float ApertureRadius { get; }
        float OrthoHeight { get; }
        bool EnableFocus { get; }
        Float3 FocusPoint { get; }
        bool EnableBokeh { get; }
        /// <summary>
        /// BladeCount is a UInt16, so it ranges from 0 to 65535 and can never be negative.
        /// </summary>
        UInt16 BladeCount { get; }
        float BladeAngle { get; }
        Float2 ProjectionOffset { get; }
        float ProjectionSkew { get; }
        Float2 ShiftCenter { get; }
        Float2 ShiftCrop { get; }
        float ShiftSkew { get; }
        Float2 RegionOrigin { get; }
        Float2 RegionDimensions { get; }
        bool AllowUnderGround { get; }
        bool EnableDepthOfField { get; }
        float DepthOfFieldDistance { get; }
        float MotionBlurShutterTime { get; }
        bool EnableMotionBlur { get; }
        bool ActiveInHyperShot { get; }
        Float2 AspectRatio { get; }
        CameraPostprocessingData PostProcessingData { get; }
        bool Display3DCameraInformation { get; }
        float GammaCorrection { get; }
        float OutputBrightness { get; }
        bool EnableRegionRendering { get; }
        bool AlternateNoiseSampling { get; }
        /// <summary>
        /// RegionRectangleRelative uses Rect from System.Windows, whereas RegionOrigin and
        /// RegionDimensions hold the region as Float2 pairs.
        /// </summary>
        Rect RegionRectangleRelative { get; }
        PostProcessingType PostProcessingType { get; }
        Float3 AdditionalOffset { get; }
        bool BackplateLensEffectsEnabled { get; }
        bool BackplateTonemappingEnabled { get; }
        /// <summary>
        /// StereoMode and InterocularDistance appear together, and SphericalCameraOrientation is a
        /// Matrix33 rather than the Matrix34 used for Target.
        /// </summary>
        CameraStereoTypes StereoMode { get; }
        float InterocularDistance { get; }
        Matrix33 SphericalCameraOrientation { get; }
        bool PreviewProjectedImage { get; }
        /// <summary>
        /// The toon members group an enable flag, edge and override colors, a shading style, base
        /// canvas, detail level and a preset.
        /// </summary>
        bool ToonEnabled { get; }
        Color3F ToonEdgeColor { get; }
        ToonShadingStyles ToonShadingStyle { get; }
        RenderLayers ToonBaseCanvas { get; }
        float ToonDetailLevel { get; }
        bool ToonShadingColorOverrideChecked { get; }
        ToonPresets ToonPreset { get; }
        Color3F ToonShadingOverrideColor { get; }
    }
}
