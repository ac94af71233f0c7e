/*
 * Answers the application's feature-support queries by combining several single-flag settings
 * objects with constants and optional overrides. The constructor turns each boolean argument into
 * settings objects, and most properties forward to one of them, so many answers share a single
 * flag. A derived class can later call SwitchOnDriveFeatures to replace six of those objects with
 * enabled ones. It can also set the protected nullable overrides, which take precedence over the
 * drive-license object. The getters read the fields on every call, so a change made either way
 * shows in all later queries.
 */
namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    using Daldarix.Common.Interfaces.System;

    public abstract class CompositeBaseFeatureSettings : IFeatureSettings
    {
        /// <summary>
        /// These fields are not readonly because SwitchOnDriveFeatures swaps in new instances. Each
        /// object never changes after it is built, so replacing it is the only way to change its
        /// answers.
        /// </summary>
        private AnimationFeatureSettings animationFeatureSettings;

        private DriveLicenseFeatureSettings driveLicenseFeatureSettings;

        private ProFeatureSettings proFeatureSettings;

        private DriveFeatureSettings driveFeatureSettings;

        private RttFeatureSettings rttFeatureSettings;

        private TrialRestrictedFeatureSettings trialRestrictedFeatureSettings;

        private ConfigurationsFeatureSettings configurationsFeatureSettings;

        private LightsFeatureSettings lightsFeatureSettings;

        private ZoomFeatureSettings zoomFeatureSettings;

        /// <summary>
        /// Null means no override, and the matching getter then falls back to the drive-license
        /// object. A value set through the protected setter wins from then on. The setters take a
        /// plain bool, so they can't put an override back to null.
        /// </summary>
        private bool? supportsAutomobileModes;

        private bool? supportsPhysics;

        private bool? supportsTurntablePresentation;

        /// <summary>
        /// Cluster and powerboost rendering have no fallback object, so they read false until a
        /// derived class sets them.
        /// </summary>
        private bool supportsClusterRendering;

        private bool supportsPowerboostRendering;

        private bool? supportsWheelBuilding;

        /// <summary>
        /// Each flag feeds only the objects built from it: supportDrive feeds both the drive and
        /// the drive-license object, and every other flag feeds one. None of the objects reads
        /// another, so the construction order has no effect.
        /// </summary>
        protected CompositeBaseFeatureSettings(
            bool isTrial,
            bool supportAnimation,
            bool supportPro,
            bool supportDrive,
            bool supportRttFeatures,
            bool supportConfigurations,
            bool supportLights,
            bool supportZoom)
        {
            proFeatureSettings = new ProFeatureSettings(supportPro);
            driveFeatureSettings = new DriveFeatureSettings(supportDrive);
            animationFeatureSettings = new AnimationFeatureSettings(supportAnimation);
            // This passes supportDrive again, so the drive-license answers start out following the
            // same flag as the drive object.
            driveLicenseFeatureSettings = new DriveLicenseFeatureSettings(supportDrive);
            rttFeatureSettings = new RttFeatureSettings(supportRttFeatures);
            configurationsFeatureSettings = new ConfigurationsFeatureSettings(supportConfigurations);
            lightsFeatureSettings = new LightsFeatureSettings(supportLights);
            trialRestrictedFeatureSettings = new TrialRestrictedFeatureSettings(isTrial);
            zoomFeatureSettings = new ZoomFeatureSettings(supportZoom);
        }

        /// <summary>
        /// Replaces the animation, pro, drive, lights, zoom and configurations objects with enabled
        /// ones and leaves the drive-license, RTT and trial objects as the constructor built them.
        /// After this call SupportsQueue is true and SupportsStellar false, while SupportsPhysics
        /// still follows supportDrive unless its override was set. Example: built with supportPro
        /// false, SupportsSkyFeatures reads false before the call and true after it.
        /// </summary>
        protected void SwitchOnDriveFeatures()
        {
            animationFeatureSettings = new AnimationFeatureSettings(true);
            proFeatureSettings = new ProFeatureSettings(true);
            driveFeatureSettings = new DriveFeatureSettings(true);
            lightsFeatureSettings = new LightsFeatureSettings(true);
            zoomFeatureSettings = new ZoomFeatureSettings(true);
            configurationsFeatureSettings = new ConfigurationsFeatureSettings(true);
        }

        #region Implementation of IFeatureSettings

        public virtual bool SupportsAnimation
        {
            get
            {
                return animationFeatureSettings.SupportsAnimation;
            }
        }

        /// <summary>
        /// The ?? picks the override once one has been set. With none set and supportDrive false
        /// this returns false. After a derived class sets it to true it returns true, whatever
        /// supportDrive was.
        /// </summary>
        public virtual bool SupportsAutomobileModes
        {
            get
            {
                return supportsAutomobileModes ?? driveLicenseFeatureSettings.SupportsAutomobileModes;
            }
            protected set
            {
                supportsAutomobileModes = value;
            }
        }

        public virtual bool SupportsPhysics
        {
            get
            {
                return supportsPhysics ?? driveLicenseFeatureSettings.SupportsPhysics;
            }
            protected set
            {
                supportsPhysics = value;
            }
        }

        /// <summary>
        /// Unlike its neighbours this property is not virtual, so a derived class can change its
        /// answer only through the protected setter.
        /// </summary>
        public bool SupportsTurntablePresentation
        {
            get
            {
                return supportsTurntablePresentation ?? driveLicenseFeatureSettings.SupportsTurntablePresentation;
            }
            protected set
            {
                supportsTurntablePresentation = value;
            }
        }

        public virtual bool SupportsClusterRendering
        {
            get
            {
                return supportsClusterRendering;
            }
            protected set
            {
                supportsClusterRendering = value;
            }
        }

        public virtual bool SupportsPowerboostRendering
        {
            get
            {
                return supportsPowerboostRendering;
            }
            protected set
            {
                supportsPowerboostRendering = value;
            }
        }

        /// <summary>
        /// These auto-properties have no backing object, so they read false until a derived class
        /// assigns them.
        /// </summary>
        public virtual bool SupportsCameraMatching { get; protected set; }

        public virtual bool SupportsUvEditing { get; protected set; }

        public virtual bool SupportsWheelBuilding
        {
            get
            {
                return supportsWheelBuilding ?? driveLicenseFeatureSettings.SupportsWheelBuilding;
            }
            protected set
            {
                supportsWheelBuilding = value;
            }
        }

        /// <summary>
        /// Many properties below forward to the pro object, so supportPro alone switches sky,
        /// post-process, output-pass, panoramic, queue and other answers together.
        /// </summary>
        public virtual bool SupportsSkyFeatures
        {
            get
            {
                return proFeatureSettings.SupportsSkyFeatures;
            }
        }

        /// <summary>
        /// Constant answers like this one ignore every constructor flag, so only an override in a
        /// derived class can make them return false.
        /// </summary>
        public virtual bool SupportsAdvancedCameraParameters
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsCameraPostProcesses
        {
            get
            {
                return proFeatureSettings.SupportsCameraPostProcesses;
            }
        }

        public virtual bool SupportsRenderOutputPasses
        {
            get
            {
                return proFeatureSettings.SupportsRenderOutputPasses;
            }
        }

        public virtual bool SupportsHdrOutput
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsDecals
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsLights
        {
            get
            {
                return lightsFeatureSettings.SupportsLights;
            }
        }

        public virtual bool SupportsPanoramic
        {
            get
            {
                return proFeatureSettings.SupportsPanoramic;
            }
        }

        public virtual bool SupportsQueue
        {
            get
            {
                return proFeatureSettings.SupportsQueue;
            }
        }

        public virtual bool SupportsSteroscopy
        {
            get
            {
                return proFeatureSettings.SupportsSteroscopy;
            }
        }

        public virtual bool SupportsMiExport
        {
            get
            {
                return proFeatureSettings.SupportsMiExport;
            }
        }

        public virtual bool SupportAutomaticallyOpenOutputVideoFiles
        {
            get
            {
                return proFeatureSettings.SupportAutomaticallyOpenOutputVideoFiles;
            }
        }

        public virtual bool SupportsShadowCatchers
        {
            get
            {
                return proFeatureSettings.SupportsShadowCatchers;
            }
        }

        public virtual bool SupportsTurntables
        {
            get
            {
                return proFeatureSettings.SupportsTurntables;
            }
        }

        /// <summary>
        /// Multiple model sets come from the zoom object, so supportZoom decides this answer and
        /// supportPro does not.
        /// </summary>
        public virtual bool SupportsMultipleModelSets
        {
            get
            {
                return zoomFeatureSettings.SupportsMultipleModelSets;
            }
        }

        public virtual bool SupportsMultipleScenes
        {
            get
            {
                return proFeatureSettings.SupportsMultipleScenes;
            }
        }

        public virtual bool SupportsConfigurations
        {
            get
            {
                return configurationsFeatureSettings.SupportsConfigurations;
            }
        }

        public virtual bool SupportsCameraMotionBlur
        {
            get
            {
                return proFeatureSettings.SupportsCameraMotionBlur;
            }
        }

        public virtual bool SupportsDaldarixRays
        {
            get
            {
                return proFeatureSettings.SupportsDaldarixRays;
            }
        }

        public virtual bool SupportsAutomaticPainting
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsPresentationModes
        {
            get
            {
                return zoomFeatureSettings.SupportsPresentationModes;
            }
        }

        public virtual bool SupportsMetallicFlakes
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// True when any one of three layouts is supported, and each layout comes from a different
        /// flag: pro for dual horizontal, zoom for quad ortho and drive for quad. Example:
        /// supportPro and supportZoom false with supportDrive true gives true through
        /// SupportsQuadViewports. All three are virtual, so a derived override of any of them also
        /// changes this result.
        /// </summary>
        public virtual bool SupportsMultiViewports
        {
            get
            {
                return SupportsDualHorizontalViewports || SupportsQuadOrthoViewports || SupportsQuadViewports;
            }
        }

        public virtual bool SupportsDualHorizontalViewports
        {
            get
            {
                return proFeatureSettings.SupportsDualHorizontalViewports;
            }
        }

        public virtual bool SupportsQuadOrthoViewports
        {
            get
            {
                return zoomFeatureSettings.SupportsQuadOrthoViewports;
            }
        }

        public virtual bool SupportsQuadViewports
        {
            get
            {
                return driveFeatureSettings.SupportsQuadViewports;
            }
        }

        public virtual bool SupportsRegions
        {
            get
            {
                return proFeatureSettings.SupportsRegions;
            }
        }

        public virtual bool SupportsBakedLighting
        {
            get
            {
                return zoomFeatureSettings.SupportsBakedLighting;
            }
        }

        public virtual bool SupportsGroundShadowIntensity
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsPartsReload
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsLocalLightingAndReflection
        {
            get
            {
                return driveFeatureSettings.SupportsLocalLightingAndReflection;
            }
        }

        public virtual bool SupportsUseGlossMapBins
        {
            get
            {
                return driveFeatureSettings.SupportsUseGlossMapBins;
            }
        }

        public virtual bool SupportsCameraGammaPostProcessing
        {
            get
            {
                return driveFeatureSettings.SupportsCameraGammaPostProcessing;
            }
        }

        public virtual bool SupportsMultiLayerMaterials
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsProjectSave
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsProjectExport
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// This property and the next two follow supportRttFeatures, and the first two report that
        /// flag directly.
        /// </summary>
        public virtual bool UseDeltaPixDataDefaults
        {
            get
            {
                return rttFeatureSettings.UseDeltaPixDataDefaults;
            }
        }

        public virtual bool SupportsLook2Materials
        {
            get
            {
                return rttFeatureSettings.SupportsLook2Materials;
            }
        }

        /// <summary>
        /// This reads an inverted flag: with supportRttFeatures true it returns false, and with it
        /// false it returns true.
        /// </summary>
        public virtual bool SupportsIgnoreInvisibleGeometry
        {
            get
            {
               return rttFeatureSettings.SupportsIgnoreInvisibleGeometry;
            }
        }

        public virtual bool SupportsApproximateBakedLighting
        {
            get
            {
                return zoomFeatureSettings.SupportsApproximateBakedLighting;
            }
        }

        public virtual bool SupportsRetessellation
        {
            get
            {
                return driveFeatureSettings.SupportsRetessellation;
            }
        }

        public virtual bool SupportsDirectionalCullingInRaster
        {
            get
            {
                return driveFeatureSettings.SupportsDirectionalCullingInRaster;
            }
        }

        public virtual bool SupportsAccumulationInRaster
        {
            get
            {
                return driveFeatureSettings.SupportsAccumulationInRaster;
            }
        }

        public virtual bool SupportsOfflineRasterRendering
        {
            get
            {
                return true;
            }
        }

        public virtual bool SupportsAccurateBakedLighting
        {
            get
            {
                return driveFeatureSettings.SupportsAccurateBakedLighting;
            }
        }

        public virtual bool SupportsPaletteFiles
        {
            get
            {
                return proFeatureSettings.SupportsPaletteFiles;
            }
        }

        /// <summary>
        /// Formations come from the pro object's singular-named property, so supportPro decides
        /// this answer and supportZoom has no effect on it.
        /// </summary>
        public virtual bool SupportsFormations
        {
            get
            {
                return proFeatureSettings.SupportsFormation;
            }
        }

        public virtual bool SupportsCameraAimAndFollow
        {
            get
            {
                return zoomFeatureSettings.SupportsCameraAimAndFollow;
            }
        }

        /// <summary>
        /// This is the negation of the virtual SupportsQueue, so a derived override of
        /// SupportsQueue flips this answer too. Example: supportPro false gives SupportsQueue
        /// false, so this returns true.
        /// </summary>
        public bool SupportsStellar
        {
            get
            {
                return !SupportsQueue;
            }
        }

        public bool SupportsMaterialAssignmentPreview
        {
            get
            {
                return true;
            }
        }

        public bool SupportsHdrLightStudioIntegration
        {
            get
            {
                return true;
            }
        }

        public bool SupportsIrayDenoiser
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// A plain public auto-property that starts false; any caller, not only a derived class,
        /// can set it.
        /// </summary>
        public virtual bool SupportsPlatform { get; set; }

        #endregion Implementation of IFeatureSettings
    }
}
