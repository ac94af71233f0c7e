using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.Project.Nodes
{
    /// <summary>
    /// Camera node. The parent transform (only when set) and the animation nodes are its only
    /// reported references.
    /// </summary>
    [Serializable]
    [Obfuscation(Exclude = true)]
    public class CameraNode : AimableNode
    {
        /// <summary>
        /// XmlSerializer writes only public members, so these two private fields are not saved with
        /// the project.
        /// </summary>
        private Guid parentTransformGuid = Guid.Empty;
        private Guid aimParentTransformGuid = Guid.Empty;

        public CameraNode()
        {
            IsMovable = true;
            IsRotatable = true;
            // A camera can move, rotate and aim, but not scale.
            IsScalable = false;
            IsAimable = true;
            CameraType = CameraTypes.Perspective;
            ShiftCenter = Float2.Origin;
            ShiftCrop = new Float2(1.0f, 1.0f);
            // The region starts at -1 and spans 2 on each axis, so it covers -1 to 1 on both axes,
            // the whole image. For example, -1 + 2 = 1 for the far edge.
            RegionOrigin = new Float2(-1.0f, -1.0f);
            RegionDimensions = new Float2(2.0f, 2.0f);
            RenderSafeAreaPixelEdge = 20.0f;
            // .01f is standard because we want shutter duration to be a hundredth a second.
            MotionBlurShutterTime = 0.01f;
            ActiveInHyperShot = true;
            AnimationNodeGuidList = new GuidList();
            // Stored as a ratio pair, not a resolution.
            AspectRatio = new Float2(16, 9);
            PostprocessingData = new CameraPostprocessingData();
            EnableRegionRendering = false;
            // Covers the full image in relative units, so turning on region rendering without
            // editing this still renders everything.
            RegionRectangleRelative = new Rect(0, 0, 1, 1);
            GammaCorrection = 2.2f;
            OutputBrightness = 1.0f;
            EnableFocus = false;
            FocusPoint = Float3.Origin;
            DepthOfFieldDistance = 10.0f;
            // Six blades gives hexagonal bokeh. A value below 3 gives round highlights.
            BladeCount = 6;
            BladeAngle = 0.0f;
            AlternateNoiseSampling = false;
            PostProcessingType = PostProcessingType.None;
            AdditionalOffset = new Float3(0.0f, 0.0f, 0.0f);
            BackplateLensEffectsEnabled = true;
            BackplateTonemappingEnabled = true;
            StereoMode = CameraStereoTypes.Mono;
            InterocularDistance = 0.065f; // 65 milli-meter
            // Identity is orthonormal, which meets the rule stated on SphericalCameraOrientation.
            SphericalCameraOrientation = Matrix33.Identity;
            PreviewProjectedImage = false;
            EnableToonFilter = false;
            ToonEdgeColor = Color3F.Black;
            ToonShadingStyle = ToonShadingStyles.Normal;
            ToonDetailLevel = 0.0f;
            ToonShadingColorOverrideChecked = false;
            ToonPreset = ToonPresets.Custom;
            ToonShadingOverrideColor = Color3F.White;
        }

        /// <summary>
        /// A collection of guids for animated nodes that are targeting this camera.
        /// Any action that adds or removes an animation node must update this list.
        /// </summary>
        public GuidList AnimationNodeGuidList { get; set; }
        /// <summary>
        /// Perspective or Orthographic.
        /// </summary>
        public CameraTypes CameraType { get; set; }
        /// <summary>
        /// The vertical field of view in radians (for perspective camera).
        /// </summary>
        [Animatable]
        public float PerspectiveVFieldOfView { get; set; }

        public float ApertureRadius { get; set; }

        public float OrthoHeight { get; set; }
        /// <summary>
        /// True to use “focus until” Depth of Field instead of a focus distance.
        /// </summary>
        public bool EnableFocus { get; set; }
        /// <summary>
        /// Target for “focus until” DOF.
        /// </summary>
        public Float3 FocusPoint { get; set; }

        public Float2 ShiftCenter { get; set; }

        public Float2 ShiftCrop { get; set; }

        public Float2 RegionOrigin { get; set; }

        public Float2 RegionDimensions { get; set; }

        /// <summary>
        /// True to allow rays to go under the primary geometry underlay.
        /// It restricts rays to a minimum position on the y-axis though.
        /// </summary>
        public bool AllowUnderGround { get; set; }
        /// <summary>
        /// True for depth of field blur.
        /// </summary>
        public bool EnableDepthOfField { get; set; }
        /// <summary>
        /// Gets/sets the distance where things should be perfectly in focus.
        /// </summary>
        public float DepthOfFieldDistance { get; set; }
        /// <summary>
        /// True to build depth of field bokeh using #blades below (DOF rendered using ray distribution, not in post-render).
        /// </summary>
        public bool EnableBokeh { get; set; }
        /// <summary>
        /// Shape of bokeh highlights (5=pentagon, 6=hexagon, 7=septagon, etc. for polygons; spheres if less than 3).
        /// </summary>
        public ushort BladeCount { get; set; }
        /// <summary>
        /// Rotation angle of bokeh shape (0-1, 1 rotates through entire circle).
        /// </summary>
        public float BladeAngle { get; set; }
        /// <summary>
        /// Amount of time to calculate motion blur for the current frame. (seconds)
        /// </summary>
        public float MotionBlurShutterTime { get; set; }
        /// <summary>
        /// True to enable motion blur in the scene.
        /// </summary>
        public bool EnableMotionBlur { get; set; }
        /// <summary>
        /// True to show in motion blur and render this camera in HyperShots.
        /// </summary>
        public bool ActiveInHyperShot { get; set; }

        /// <summary>
        /// True to enable region rendering (render only the section of the image defined by zones).
        /// </summary>
        public bool EnableRegionRendering { get; set; }

        /// <summary>
        /// Relative bounding rect for the currently active region.
        /// </summary>
        public Rect RegionRectangleRelative { get; set; }

        /// <summary>
        /// The pixels on either edge to draw in the safe area rendering when this camera is used.
        /// </summary>
        [XmlIgnore]
        public float RenderSafeAreaPixelEdge { get; set; }
        /// <summary>
        /// Data for the postprocessing of the rendered image.
        /// </summary>
        public CameraPostprocessingData PostprocessingData { get; set; }
        /// <summary>
        /// Show in info in the 3D Viewport.
        /// </summary>
        public bool Display3DCameraInformation { get; set; }
        /// <summary>
        /// The camera gamma applied to rendered results to resolve a correct brightness for particular cameras.
        /// This is not scene gamma, this is more like the gamma gesture that would be performed after tone mapping
        /// in the post-processing backplate/html/js.
        /// </summary>
        public float GammaCorrection { get; set; }
        /// <summary>
        /// The output brightness scale for the image.
        /// </summary>
        public float OutputBrightness { get; set; }
        /// <summary>
        /// This is used with orthographic cameras to determine the distance where the "sensor chip" is located in relation to the camera lens.
        /// For orthographic cameras it basically scales the final image rendered as that basic plane gets closer.
        /// </summary>
        public float FocalLength { get; set; }
        /// <summary>
        /// This skews, or “shear” rays based on their position in the viewport (0.0 to 1.0 vertical position).  It is ignored in viewport
        /// display, radiosity view-dependent, and spectral view-dependent.
        /// </summary>
        public float ShiftSkew { get; set; }

        /// <summary>
        /// This shear 2d representation to the projection matrix of the camera.  Sometimes this value has very large numbers so
        /// it is recommended that people who use this use very fine increment values on the UI sliders.
        /// </summary>
        public float ProjectionSkew { get; set; }

        /// <summary>
        /// This provides an offset (say horizontal and vertical along the image plane) to the actual ray direction of each ray.  For example, a 0 vector
        /// would mean that the direction of rays were not shifted off axis and the x, and y of the shift represent shifts along the plane space
        /// whereas Z represents long the shifted z axis (perpendicular to the offset plane).
        /// </summary>
        public Float2 ProjectionOffset { get; set; }

        /// <summary>
        /// The aspect ratio that all the camera operations happen in so the image determines what it thinks is in the approproiate "rectangle" not
        /// the absolute resolution of the image.
        /// </summary>
        public Float2 AspectRatio { get; set; }
        /// <summary>
        /// This leverages an extension to the current loss noise filter we use.  In practice, what this does is minimize distortion
        /// introduced in the image by the filter.  Each video card is a little different both in clock speed and algorithms, so
        /// images can get distorted just by changing GPUS.
        ///     This option was introduced for tiled rendering to retain appearance consistency across all video cards on the network.
        /// </summary>
        public bool AlternateNoiseSampling { get; set; }
        /// <summary>
        /// The rendering method/post processing that is used to render this image.
        /// </summary>
        public PostProcessingType PostProcessingType { get; set; }
        public Float3 AdditionalOffset { get; set; }
        /// <summary>
        /// This value determines wether lens effects on a backplate should be done when rendered. This is not exposed to users
        /// and by default will be set to True. This parameter only has an effect when rendering using Post Processing Type: Visual
        /// because this is currently, the only rendering type utilizing a backplate. It is used by Omniverse Extension for the purpose
        /// of dynamically disabling backplate lens effects via render options, instead of directly adding a node to the project file.
        /// </summary>
        public bool BackplateLensEffectsEnabled { get; set; }
        /// <summary>
        /// This value determines wether tonemapping on a backplate should be done when rendered. This is not exposed to users
        /// and by default will be set to True. This parameter only has an effect when rendering using Post Processing Type: Visual
        /// because this is currently, the only rendering type utilizing a backplate. It is used by Omniverse Extension for the purpose
        /// of dynamically disabling backplate tonemapping via render options, instead of directly adding a node to the project file.
        /// </summary>
        public bool BackplateTonemappingEnabled { get; set; }
        /// <summary>
        /// The way this camera renders (by default, it is a normal camera)
        /// Used for VR360 (stereo cameras).
        /// </summary>
        public CameraStereoTypes StereoMode { get; set; }
        /// <summary>
        /// Separation of the two eyes in a stereo camera (analogous to negative screen parallax)
        /// </summary>
        public float InterocularDistance { get; set; }
        /// <summary>
        /// Orientiation for a spherical stereo camera.  Must be an orthonormal basis.
        /// </summary>
        public Matrix33 SphericalCameraOrientation { get; set; }
        /// <summary>
        /// Show the image as a projective overlay as an approximation helper for rotoscoping at a per camera level.
        /// </summary>
        public bool PreviewProjectedImage { get; set; }
        /// <summary>
        /// On/Off cartoon filter for the scene.
        /// </summary>
        public bool EnableToonFilter { get; set; }
        /// <summary>
        /// The color of the lines that are drawn in the cartoon filter for the scene.
        /// </summary>
        public Color3F ToonEdgeColor { get; set; }
        /// <summary>
        /// The shading style of the cartoon filter for the scene.
        /// </summary>
        public ToonShadingStyles ToonShadingStyle { get; set; }
        /// <summary>
        /// The level of lines that get drawn in the cartoon filter for the scene.
        /// </summary>
        public float ToonDetailLevel { get; set; }
        /// <summary>
        /// Render cartoon with a color override (instead of preset or UV colors).
        /// </summary>
        public bool ToonShadingColorOverrideChecked { get; set; }
        /// <summary>
        /// A preset shading value that sets the default edge colors for eyes, lips, eyebrows, etc.
        /// </summary>
        public ToonPresets ToonPreset { get; set; }
        /// <summary>
        /// A color override used in the toon filter.
        /// </summary>
        public Color3F ToonShadingOverrideColor { get; set; }
        
        #region IBaseNode Members

        /// <summary>
        /// AnimationNodeGuidList must not be null here. aimParentTransformGuid is not reported,
        /// although ChangeGuidReference swaps it.
        /// </summary>
        public override IList<Guid> GetAllReferencedNodes()
        {
            var allGuids = new List<Guid>();

            if (parentTransformGuid != Guid.Empty)
                allGuids.Add(parentTransformGuid);

            // Add in the animated values as well.
            allGuids.AddRange(AnimationNodeGuidList);

            return allGuids;
        }

        /// <summary>
        /// Both transform fields are checked on every call. In the animation list only the first
        /// matching entry is replaced.
        /// </summary>
        public override void ChangeGuidReference(Guid oldGuid, Guid newGuid)
        {
            if (parentTransformGuid == oldGuid)
                parentTransformGuid = newGuid;

            if (aimParentTransformGuid == oldGuid)
                aimParentTransformGuid = newGuid;

            for (int i = 0; i < AnimationNodeGuidList.Count; i++)
            {
                if (AnimationNodeGuidList[i] != oldGuid) continue;
                AnimationNodeGuidList[i] = newGuid;
                // Returns after the first match, so any later duplicate of oldGuid in the list
                // keeps its old value.
                return;
            }
        }

        #endregion
    }
}
