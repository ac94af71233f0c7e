/*
 * Holds the settings of one camera as a serializable data model: projection and lens, focus and
 * depth of field, bokeh, motion blur, region rendering, stereo, backplate, output and toon values,
 * plus a list of animations. Every setter stores its value and raises a property-changed
 * notification under the property's name, and none of them validates or clamps its input. LookAt
 * sets the inherited Target and Position together from two points. LinkReferences adds the
 * camera's animations to the base's links. Clone runs the base clone and then replaces the
 * animation list and post-processing data, so the copy does not share them with the source.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Framework;
using System.Windows;

namespace Daldarix.Common.DataModel.DataModels {
    /// <summary>
    /// Camera with lens, focus, blur, region, stereo, backplate and toon settings, plus the
    /// animations that drive it.
    /// </summary>
    [Serializable]
    [Obfuscation( Exclude = true )]
    public class CameraDataModel : AimableDataModel, ICameraDataModel {
        /// <summary>
        /// Replaced with a copy in Clone so a cloned camera does not share its animation list with
        /// the source.
        /// </summary>
        private Daldarix.Common.DataModel.Base.ObservableList<IAnimationDataModel> animations =
            new Daldarix.Common.DataModel.Base.ObservableList<IAnimationDataModel>();

        /// <summary>
        /// Cameras can be moved, rotated and aimed but not scaled. The backplate setters here
        /// override the field initializers, so a new camera starts with both backplate flags off.
        /// </summary>
        public CameraDataModel() {
            IsMovable = true;
            IsRotatable = true;
            IsScalable = false;
            IsAimable = true;
            // Both backplate fields start true, so these false assignments pass the equality guard
            // in their setters and each raises a notification while the constructor runs.
            BackplateTonemappingEnabled = false;
            BackplateLensEffectsEnabled = false;
        }

        /// <summary>
        /// The same list instance backs this property and both AddAnimation and RemoveAnimation, so
        /// observers of the returned collection see those changes; Clone gives a clone its own
        /// instance.
        /// </summary>
        public IObservableEnumerable<IAnimationDataModel> Animations {
            get { return animations; }
        }

        public void AddAnimation( IAnimationDataModel animation ) {
            // No duplicate or null check; LinkReferences skips null entries.
            animations.Add( animation );
        }

        public void RemoveAnimation( IAnimationDataModel animation ) {
            // No notification is raised by this class here; any change event comes from the list
            // itself.
            animations.Remove( animation );
        }

        /// <summary>
        /// Both matrices are built from lookAtPoint: Target holds the aim point as a pure
        /// translation, Position the eye oriented towards it.
        /// </summary>
        public void LookAt( Float3 lookFromPoint, Float3 lookAtPoint ) {
            // Target is assigned before Position, so the aim point is already updated when
            // Position changes. For lookFromPoint (0, 0, 10) and lookAtPoint (0, 0, 0), Target
            // becomes a translation to the origin and Position is built from both points.
            Target = Matrix34.Translation( lookAtPoint );
            Position = Matrix34.LookAt( lookFromPoint, lookAtPoint );
        }

        /// <summary>
        /// Same as the two-point overload, with an explicit up vector controlling the roll around
        /// the view axis.
        /// </summary>
        public void LookAt( Float3 lookFromPoint, Float3 lookAtPoint, Float3 cameraUpVector ) {
            // Same order as the two-point overload; cameraUpVector only reaches Matrix34.LookAt,
            // and the Target matrix ignores it.
            Target = Matrix34.Translation( lookAtPoint );
            Position = Matrix34.LookAt( lookFromPoint, lookAtPoint, cameraUpVector );
        }

        /// <summary>
        /// Starts as Perspective; the setter accepts any enum value and does not reset the
        /// perspective or orthographic fields when the type changes.
        /// </summary>
        private CameraTypes cameraType = CameraTypes.Perspective;

        /// <summary>
        /// 15 degrees stored in radians: 15 * pi / 180 ≈ 0.2618.
        /// </summary>
        private float perspectiveVFieldOfView = (float)( 15 * ( Math.PI / 180.0f ) );

        public CameraTypes CameraType {
            get { return cameraType; }
            set {
                cameraType = value;
                RaiseThisPropertyChanged( "CameraType" );
            }
        }

        /// <summary>
        /// The setter stores the value as given, in the same radians as the field default;
        /// assigning 15 stores 15, not 0.2618.
        /// </summary>
        public float PerspectiveVFieldOfView {
            get { return perspectiveVFieldOfView; }
            set {
                perspectiveVFieldOfView = value;
                RaiseThisPropertyChanged( "PerspectiveVFieldOfView" );
            }
        }

        /// <summary>
        /// Default of 0.004375 as stored; no unit conversion happens in this class.
        /// </summary>
        private float apertureRadius = 0.004375f;

        /// <summary>
        /// Default height 5.0, kept separately from the perspective field of view; both are stored
        /// whatever CameraType is set.
        /// </summary>
        private float orthoHeight = 5.0f;

        public float ApertureRadius {
            get { return apertureRadius; }
            set {
                apertureRadius = value;
                RaiseThisPropertyChanged( "ApertureRadius" );
            }
        }

        public float OrthoHeight {
            get { return orthoHeight; }
            set {
                orthoHeight = value;
                RaiseThisPropertyChanged( "OrthoHeight" );
            }
        }

        private bool enableFocus;

        private Float3 focusPoint = Float3.Origin;

        private bool _enableBokeh;

        /// <summary>
        /// Six blades at angle 0 by default; as a ushort, BladeCount accepts any value from 0 to
        /// 65535 without a check.
        /// </summary>
        private ushort _bladeCount = 6;

        private float _bladeAngle = 0.0f;

        private Float2 projectionOffset = Float2.Origin;

        private float projectionSkew;

        private Float2 shiftCenter = Float2.Origin;

        private Float2 shiftCrop = new Float2( 1.0f, 1.0f );

        /// <summary>
        /// Region defaults span -1 to 1 on both axes: origin (-1, -1) plus dimensions (2, 2)
        /// reaches (1, 1), the full frame.
        /// </summary>
        private Float2 regionOrigin = new Float2( -1.0f, -1.0f );

        private Float2 regionDimensions = new Float2( 2.0f, 2.0f );

        private float shiftSkew;

        private bool allowUnderGround;

        private bool enableDepthOfField = false;

        /// <summary>
        /// Default distance 10.0, stored and kept even while EnableDepthOfField is false.
        /// </summary>
        private float depthOfFieldDistance = 10.0f;

        /// <summary>
        /// Default shutter time 0.01, stored independently of EnableMotionBlur, which starts false.
        /// </summary>
        private float motionBlurShutterTime = 0.01f;

        private bool enableMotionBlur;

        private bool activeInHyperShot;

        /// <summary>
        /// Held as a 16:9 pair rather than one ratio; the quotient is 16 / 9 ≈ 1.778.
        /// </summary>
        private Float2 aspectRatio = new Float2( 16, 9 );

        /// <summary>
        /// Each camera starts with its own CameraPostprocessingData instance, and Clone copies it
        /// so clones do not share it.
        /// </summary>
        private CameraPostprocessingData postProcessingData = new CameraPostprocessingData();

        private bool display3DCameraInformation;

        /// <summary>
        /// Default gamma of 2.2; OutputBrightness of 1 leaves output unscaled.
        /// </summary>
        private float gammaCorrection = 2.2f;

        private float _outputBrightness = 1f;

        /// <summary>
        /// Off by default. The region is held twice, as RegionOrigin with RegionDimensions and as
        /// RegionRectangleRelative; this class stores them independently and never keeps them in
        /// step.
        /// </summary>
        private bool enableRegionRendering;

        private bool alternateNoiseSampling;

        /// <summary>
        /// Relative rectangle (0, 0, 1, 1) covers the whole image by default.
        /// </summary>
        private Rect regionRectangleRelative = new Rect( 0, 0, 1, 1 );

        /// <summary>
        /// Starts at None; the PostProcessingType setter skips the notification when the new value
        /// equals this one.
        /// </summary>
        private PostProcessingType postProcessingType = PostProcessingType.None;

        /// <summary>
        /// No initializer, so stereo mode starts at the enum's zero value.
        /// </summary>
        private CameraStereoTypes stereoMode;


        /// <summary>
        /// Zero offset by default; its setter compares with Float3 equality, so assigning an
        /// identical value raises nothing.
        /// </summary>
        private Float3 _additionalOffset = new Float3( 0, 0, 0 );

        /// <summary>
        /// Initialized to true but the constructor sets both backplate flags to false.
        /// </summary>
        private bool backplateLensEffectsEnabled = true;

        private bool backplateTonemappingEnabled = true;

        private bool previewProjectedImage;


        /// <summary>
        /// Default stereo separation of 0.065, in scene units.
        /// </summary>
        private float interocularDistance = 0.065f;
        /// <summary>
        /// Identity by default; its setter uses a tolerance rather than exact equality.
        /// </summary>
        private Matrix33 sphericalCameraOrientation = Matrix33.Identity;

        private bool _enableToonFilter;

        private Color3F _toonEdgeColor = Color3F.Black;

        /// <summary>
        /// No initializer, so the style starts at the enum's zero value, and ToonBaseCanvas returns
        /// Toon at first only if that zero value is ToonShaded.
        /// </summary>
        private ToonShadingStyles _toonShadingStyle;

        /// <summary>
        /// Starts at 0; the setter compares floats exactly.
        /// </summary>
        private float _toonDetailLevel;

        private bool _toonShadingColorOverrideChecked = false;

        /// <summary>
        /// Starts at the enum's zero value; setting ToonPreset changes no other toon field in this
        /// class.
        /// </summary>
        private ToonPresets _toonPreset;

        /// <summary>
        /// White by default and stored whether or not ToonShadingColorOverrideChecked is set, which
        /// starts false.
        /// </summary>
        private Color3F _toonShadingOverrideColor = Color3F.White;

        public bool EnableFocus {
            get { return enableFocus; }
            set {
                enableFocus = value;
                RaiseThisPropertyChanged( "EnableFocus" );
            }
        }

        public Float3 FocusPoint {
            get { return focusPoint; }
            set {
                focusPoint = value;
                RaiseThisPropertyChanged( "FocusPoint" );
            }
        }

        public bool EnableBokeh {
            get { return _enableBokeh; }
            set {
                _enableBokeh = value;
                RaiseThisPropertyChanged( "EnableBokeh" );
            }
        }

        public ushort BladeCount {
            get { return _bladeCount; }
            set {
                _bladeCount = value;
                RaiseThisPropertyChanged( "BladeCount" );
            }
        }

        public float BladeAngle {
            get { return _bladeAngle; }
            set {
                _bladeAngle = value;
                RaiseThisPropertyChanged( "BladeAngle" );
            }
        }

        public Float2 ProjectionOffset {
            get { return projectionOffset; }
            set {
                projectionOffset = value;
                RaiseThisPropertyChanged( "ProjectionOffset" );
            }
        }

        public float ProjectionSkew {
            get { return projectionSkew; }
            set {
                projectionSkew = value;
                RaiseThisPropertyChanged( "ProjectionSkew" );
            }
        }

        public Float2 ShiftCenter {
            get { return shiftCenter; }
            set {
                shiftCenter = value;
                RaiseThisPropertyChanged( "ShiftCenter" );
            }
        }

        public Float2 ShiftCrop {
            get { return shiftCrop; }
            set {
                shiftCrop = value;
                RaiseThisPropertyChanged( "ShiftCrop" );
            }
        }

        public Float2 RegionOrigin {
            get { return regionOrigin; }
            set {
                this.regionOrigin = value;
                RaiseThisPropertyChanged( "RegionOrigin" );
            }
        }

        public Float2 RegionDimensions {
            get { return regionDimensions; }
            set {
                this.regionDimensions = value;
                RaiseThisPropertyChanged( "RegionDimensions" );
            }
        }

        public float ShiftSkew {
            get { return shiftSkew; }
            set {
                shiftSkew = value;
                RaiseThisPropertyChanged( "ShiftSkew" );
            }
        }

        public bool AllowUnderGround {
            get { return allowUnderGround; }
            set {
                allowUnderGround = value;
                RaiseThisPropertyChanged( "AllowUnderGround" );
            }
        }

        public bool EnableDepthOfField {
            get { return enableDepthOfField; }
            set {
                enableDepthOfField = value;
                RaiseThisPropertyChanged( "EnableDepthOfField" );
            }
        }

        public float DepthOfFieldDistance {
            get { return depthOfFieldDistance; }
            set {
                depthOfFieldDistance = value;
                RaiseThisPropertyChanged( "DepthOfFieldDistance" );
            }
        }

        public float MotionBlurShutterTime {
            get { return motionBlurShutterTime; }
            set {
                motionBlurShutterTime = value;
                RaiseThisPropertyChanged( "MotionBlurShutterTime" );
            }
        }

        public bool EnableMotionBlur {
            get { return enableMotionBlur; }
            set {
                enableMotionBlur = value;
                RaiseThisPropertyChanged( "EnableMotionBlur" );
            }
        }

        public bool ActiveInHyperShot {
            get { return activeInHyperShot; }
            set {
                this.activeInHyperShot = value;
                RaiseThisPropertyChanged( "ActiveInHyperShot" );
            }
        }

        public Float2 AspectRatio {
            get { return aspectRatio; }
            set {
                aspectRatio = value;
                RaiseThisPropertyChanged( "AspectRatio" );
            }
        }

        /// <summary>
        /// Replaced by a clone in Clone when not null; the setter accepts null.
        /// </summary>
        public CameraPostprocessingData PostProcessingData {
            get { return postProcessingData; }
            set {
                postProcessingData = value;
                RaiseThisPropertyChanged( "PostProcessingData" );
            }
        }

        public bool Display3DCameraInformation {
            get { return display3DCameraInformation; }
            set {
                display3DCameraInformation = value;
                RaiseThisPropertyChanged( "Display3DCameraInformation" );
            }
        }

        public float GammaCorrection {
            get { return gammaCorrection; }
            set {
                gammaCorrection = value;
                RaiseThisPropertyChanged( "GammaCorrection" );
            }
        }

        public float OutputBrightness {
            get { return _outputBrightness; }
            set {
                _outputBrightness = value;
                RaiseThisPropertyChanged( "OutputBrightness" );
            }
        }

        public bool EnableRegionRendering {
            get { return enableRegionRendering; }
            set {
                enableRegionRendering = value;
                RaiseThisPropertyChanged( "EnableRegionRendering" );
            }
        }

        public bool AlternateNoiseSampling {
            get { return alternateNoiseSampling; }
            set {
                alternateNoiseSampling = value;
                RaiseThisPropertyChanged( "AlternateNoiseSampling" );
            }
        }

        public Rect RegionRectangleRelative {
            get { return regionRectangleRelative; }
            set {
                regionRectangleRelative = value;
                RaiseThisPropertyChanged( "RegionRectangleRelative" );
            }
        }

        /// <summary>
        /// Setters from here on skip the notification when the value is unchanged; the ones above
        /// raise it on every assignment.
        /// </summary>
        public PostProcessingType PostProcessingType {
            get { return postProcessingType; }
            set {
                // Enum equality: assigning the current value returns before any notification.
                if( value == postProcessingType )
                    return;

                postProcessingType = value;
                RaiseThisPropertyChanged( "PostProcessingType" );
            }
        }
        
        public Float3 AdditionalOffset {
            get { return _additionalOffset; }
            set {
                // Exact equality: a Float3 that differs by any tiny amount counts as a change,
                // unlike SphericalCameraOrientation, which uses a tolerance.
                if( value == _additionalOffset )
                    return;
                _additionalOffset = value;
                RaiseThisPropertyChanged( "AdditionalOffset" );
            }
        }

        public bool BackplateLensEffectsEnabled {
            get { return backplateLensEffectsEnabled; }
            set {
                if( value == backplateLensEffectsEnabled )
                    return;
                backplateLensEffectsEnabled = value;
                RaiseThisPropertyChanged("BackplateLensEffectsEnabled");
            }
        }

        public bool BackplateTonemappingEnabled {
            get { return backplateTonemappingEnabled; }
            set {
                if( value == backplateTonemappingEnabled )
                    return;
                backplateTonemappingEnabled = value;
                RaiseThisPropertyChanged( "BackplateTonemappingEnabled" );
            }
        }

        public CameraStereoTypes StereoMode {
            get { return stereoMode; }
            set {
                if( value == stereoMode )
                    return;
                stereoMode = value;
                RaiseThisPropertyChanged( "StereoMode" );
            }
        }

        public float InterocularDistance {
            get { return interocularDistance; }
            set {
                // Exact float comparison: assigning 0.065 over 0.065 stays silent, while 0.0650001
                // stores and notifies.
                if( value == interocularDistance )
                    return;
                interocularDistance = value;
                RaiseThisPropertyChanged( "InterocularDistance" );
            }
        }

        public Matrix33 SphericalCameraOrientation {
            get { return sphericalCameraOrientation; }
            set {
                // Compared with a tolerance of 0.0001, so tiny numeric drift neither stores a new
                // matrix nor raises a notification.
                if( Matrix33.Matches( sphericalCameraOrientation, value, 0.0001f ) )
                    return;
                sphericalCameraOrientation = value;
                RaiseThisPropertyChanged( "SphericalCameraOrientation" );
            }
        }

        public bool PreviewProjectedImage {
            get { return previewProjectedImage; }
            set {
                if( previewProjectedImage == value )
                    return;
                previewProjectedImage = value;
                RaiseThisPropertyChanged( "PreviewProjectedImage" );
            }
        }

        public bool ToonEnabled {
            get { return _enableToonFilter; }
            set {
                if( _enableToonFilter == value )
                    return;
                _enableToonFilter = value;
                RaiseThisPropertyChanged( "ToonEnabled" );
            }
        }

        public Color3F ToonEdgeColor {
            get { return _toonEdgeColor; }
            set {
                // Color3F values are compared with ==, so only an exact match skips the
                // notification.
                if( _toonEdgeColor == value )
                    return;
                _toonEdgeColor = value;
                RaiseThisPropertyChanged( "ToonEdgeColor" );
            }
        }

        public ToonShadingStyles ToonShadingStyle {
            get { return _toonShadingStyle; }
            set {
                // An unchanged style returns before either notification, so ToonBaseCanvas is
                // announced only when the style actually changes.
                if( _toonShadingStyle == value )
                    return;
                _toonShadingStyle = value;
                RaiseThisPropertyChanged( "ToonShadingStyle" );
                // ToonBaseCanvas is derived from ToonShadingStyle and has no setter, so its change
                // must be announced here.
                RaisePropertyChanged( "ToonBaseCanvas" );
            }
        }

        /// <summary>
        /// HighContrast renders on the toon shading mask; every other style uses the default RGB
        /// layer.
        /// </summary>
        public RenderLayers ToonBaseCanvas {
            get {
                // Only ToonShaded selects RenderLayers.Toon; every other style returns
                // RenderLayers.Beauty. The value is read through the ToonShadingStyle property
                // each time and is never stored.
                return ToonShadingStyle == ToonShadingStyles.ToonShaded
                    ? RenderLayers.Toon
                    : RenderLayers.Beauty;
            }
        }

        public float ToonDetailLevel {
            get { return _toonDetailLevel; }
            set {
                // Exact float comparison; 0.5 over 0.5 is silent, and any other value notifies.
                if( _toonDetailLevel == value )
                    return;
                _toonDetailLevel = value;
                RaiseThisPropertyChanged( "ToonDetailLevel" );
            }
        }
        public bool ToonShadingColorOverrideChecked {
            get { return _toonShadingColorOverrideChecked; }
            set {
                // Only a real change of the check state notifies; the override colour is left as
                // it is either way.
                if( _toonShadingColorOverrideChecked == value )
                    return;
                _toonShadingColorOverrideChecked = value;
                RaiseThisPropertyChanged( "ToonShadingColorOverrideChecked" );
            }
        }
        public ToonPresets ToonPreset {
            get { return _toonPreset; }
            set {
                // Enum equality guard; an equal preset raises nothing.
                if( _toonPreset == value )
                    return;
                _toonPreset = value;
                RaiseThisPropertyChanged( "ToonPreset" );
            }
        }
        public Color3F ToonShadingOverrideColor {
            get { return _toonShadingOverrideColor; }
            set {
                // Exact Color3F comparison, as for ToonEdgeColor.
                if( _toonShadingOverrideColor == value )
                    return;
                _toonShadingOverrideColor = value;
                RaiseThisPropertyChanged( "ToonShadingOverrideColor" );
            }
        }

        /// <summary>
        /// Yields the base link references first, then the camera's animations, skipping null
        /// entries.
        /// </summary>
        public override IEnumerable<IBaseDataModel> LinkReferences {
            get {
                // As a yield iterator, nothing runs until enumeration, and the animation list is
                // read when enumeration reaches it, so animations added before that point are
                // included.
                foreach( var aim in base.LinkReferences ) {
                    yield return aim;
                }
                // Duplicates added through AddAnimation are yielded once for each entry.
                foreach( var animation in this.Animations ) {
                    if( animation != null ) {
                        yield return animation;
                    }

                    
                }
            }
        }

        /// <summary>
        /// The base clone shares reference fields, so the animation list and post-processing data
        /// are copied here to keep the clone independent of the source.
        /// </summary>
        public override object Clone( bool replaceGuid ) {
            // Relies on base.Clone returning a CameraDataModel; the as-cast yields null for any
            // other type, and the next line would then throw a NullReferenceException.
            CameraDataModel clone = base.Clone( replaceGuid ) as CameraDataModel;
            // Copies the list container; whether the animations in it are copied depends on
            // ObservableList.Clone.
            clone.animations = ( Daldarix.Common.DataModel.Base.ObservableList<IAnimationDataModel> )this.animations.Clone();

            // A null postProcessingData is skipped, and the clone keeps whatever value the base
            // clone gave that field.
            if( this.postProcessingData != null ) {
                // The clone receives the instance returned by CameraPostprocessingData.Clone, so
                // replacing or editing it on the clone leaves the source's object in place, to the
                // depth that Clone copies.
                clone.postProcessingData = ( CameraPostprocessingData )this.postProcessingData.Clone();                
            }
            // Returned as object, so callers cast back to CameraDataModel or ICameraDataModel.
            return clone;
        }
    }
}
