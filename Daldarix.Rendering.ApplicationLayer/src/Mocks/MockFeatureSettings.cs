/*
 * Supplies an IFeatureSettings whose values are all fixed in code, with no packs, constructor
 * arguments or nullable overrides behind them. Each getter returns a constant or an auto-property
 * that nothing in the class assigns, so reading one switch never affects another, and no call
 * order is required. SupportsPlatform is the only member a caller can change, and changing it
 * affects nothing else. Most switches are non-virtual, so a subclass can change only the few
 * members marked virtual; every other value stays as written here.
 */
namespace Daldarix.Rendering.ApplicationLayer.Mocks
{
    using System.Reflection;

    using Daldarix.Common.Interfaces.System;

    /// <summary>
    /// Every switch here reports false except SupportsPaletteFiles, so consumers see the most
    /// restricted edition, with palette files still on.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MockFeatureSettings : IFeatureSettings
    {
        #region Implementation of IFeatureSettings

        /// <summary>
        /// Fixed false; unlike the composite settings, this value does not depend on any pack.
        /// </summary>
        public bool SupportsQueue
        {
            // Because this returns false, the composite rule that stellar is the inverse of queue
            // would give true, yet SupportsStellar below reads false; the two values are not
            // linked in this class.
            get
            {
                return false;
            }
        }

        public bool SupportsSteroscopy
        {
            get
            {
                return false;
            }
        }

        public bool SupportsMiExport
        {
            get
            {
                return false;
            }
        }

        public bool SupportAutomaticallyOpenOutputVideoFiles
        {
            get
            {
                return false;
            }
        }

        public bool SupportsShadowCatchers
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Save and export both report false here, whereas the composite returns fixed true for
        /// both and never reads the trial pack's save and export flags.
        /// </summary>
        public bool SupportsProjectSave
        {
            get
            {
                return false;
            }
        }

        public bool SupportsProjectExport
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fixed false, so the defaults that flag selects are never applied through this class.
        /// </summary>
        public bool UseDeltaPixDataDefaults
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Model sets and scenes are both off here; in the composite they follow different packs
        /// (zoom and pro), so they can differ there but never here.
        /// </summary>
        public bool SupportsMultipleModelSets
        {
            get
            {
                return false;
            }
        }

        public bool SupportsMultipleScenes
        {
            get
            {
                return false;
            }
        }

        public bool SupportsTurntables
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fixed false, so animation features stay off whatever is dragged or configured.
        /// </summary>
        public bool SupportsAnimation
        {
            get
            {
                return false;
            }
        }

        public bool SupportsConfigurations
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Physics and automobile modes are non-virtual constants with no protected setter, so
        /// unlike the composite they cannot follow a drive-license pack or be overridden in a
        /// subclass.
        /// </summary>
        public bool SupportsPhysics
        {
            get
            {
                return false;
            }
        }

        public bool SupportsAutomobileModes
        {
            get
            {
                return false;
            }
        }

        public bool SupportsSkyFeatures
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The composite hard-codes this switch to true, so this is one of the values that can
        /// differ between the two implementations whatever the composite was constructed with.
        /// </summary>
        public bool SupportsAdvancedCameraParameters
        {
            get
            {
                return false;
            }
        }

        public bool SupportsCameraPostProcesses
        {
            get
            {
                return false;
            }
        }

        public bool SupportsRenderOutputPasses
        {
            get
            {
                return false;
            }
        }

        public bool SupportsHdrOutput
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Here the value does not depend on the rtt feature flag; in the composite, enabling rtt
        /// features also turns this switch off, so an rtt-enabled composite and this class both
        /// report false.
        /// </summary>
        public bool SupportsIgnoreInvisibleGeometry
        {
            get
            {
                return false;
            }
        }

        public bool SupportsDecals
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fixed false; light-related features stay off.
        /// </summary>
        public bool SupportsLights
        {
            get
            {
                return false;
            }
        }

        public bool SupportsPanoramic
        {
            get
            {
                return false;
            }
        }

        public bool SupportsPartsReload
        {
            get
            {
                return false;
            }
        }

        public bool SupportsPresentationModes
        {
            get
            {
                return false;
            }
        }

        public bool SupportsMetallicFlakes
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Fixed false directly, not derived from the three viewport switches below, although those
        /// are also false.
        /// </summary>
        public bool SupportsMultiViewports
        {
            get
            {
                return false;
            }
        }

        public bool SupportsDualHorizontalViewports
        {
            get
            {
                return false;
            }
        }

        public bool SupportsQuadOrthoViewports
        {
            get
            {
                return false;
            }
        }

        public bool SupportsQuadViewports
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Regions, like most render-output switches here, follow the pro pack in the composite; a
        /// composite built with supportPro false reads false for them too.
        /// </summary>
        public bool SupportsRegions
        {
            get
            {
                return false;
            }
        }

        public bool SupportsBakedLighting
        {
            get
            {
                return false;
            }
        }

        public bool SupportsGroundShadowIntensity
        {
            get
            {
                return false;
            }
        }

        public bool SupportsLocalLightingAndReflection
        {
            get
            {
                return false;
            }
        }

        public bool SupportsUseGlossMapBins
        {
            get
            {
                return false;
            }
        }

        public bool SupportsCameraGammaPostProcessing
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Turntable presentation is non-virtual in both classes, but the composite can still
        /// change it through its protected setter; this class has no setter for it.
        /// </summary>
        public bool SupportsTurntablePresentation
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// This class never assigns these auto-properties, so they keep the default false.
        /// </summary>
        public bool SupportsClusterRendering { get; private set; }

        public bool SupportsPowerboostRendering { get; private set; }

        public bool SupportsCameraMatching { get; private set; }

        /// <summary>
        /// Multi-layer materials, offline raster rendering, decals, metallic flakes, ground shadow
        /// intensity and parts reload are fixed true in the composite, so these false values hold
        /// only for this class.
        /// </summary>
        public bool SupportsMultiLayerMaterials
        {
            get
            {
                return false;
            }
        }

        public bool SupportsAccumulationInRaster
        {
            get
            {
                return false;
            }
        }

        public bool SupportsDirectionalCullingInRaster
        {
            get
            {
                return false;
            }
        }

        public bool SupportsAccurateBakedLighting
        {
            get
            {
                return false;
            }
        }

        public bool SupportsApproximateBakedLighting
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// No pack feeds this switch in either class, so the value returned here is the only thing
        /// that decides it.
        /// </summary>
        public bool SupportsOfflineRasterRendering
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The only getter here that returns true.
        /// </summary>
        public bool SupportsPaletteFiles
        {
            get
            {
                // In the composite this switch forwards to the pro pack, so with supportPro false
                // the composite depends on that pack's value while this class still reports true.
                return true;
            }
        }

        public bool SupportsCameraMotionBlur
        {
            get
            {
                return false;
            }
        }

        public bool SupportsDaldarixRays
        {
            get
            {
                return false;
            }
        }

        public bool SupportsLook2Materials
        {
            get
            {
                return false;
            }
        }

        public bool SupportsAutomaticPainting
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Virtual so a subclass can turn these switches on while the rest stay off.
        /// </summary>
        public virtual bool SupportsFormations
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// UV editing is a read-only constant here, while the composite exposes it as an
        /// auto-property with a protected setter that a subclass may assign.
        /// </summary>
        public bool SupportsUvEditing
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Camera aim and follow follows the zoom pack in the composite; here it stays false unless
        /// a subclass overrides this getter.
        /// </summary>
        public virtual bool SupportsCameraAimAndFollow
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// This is virtual here, although the composite's version is non-virtual and fixed true, so
        /// a subclass of this class can override it while a subclass of the composite cannot.
        /// </summary>
        public virtual bool SupportsHdrLightStudioIntegration
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// These read as false because nothing in this class assigns them.
        /// </summary>
        public bool SupportsStellar { get; private set; }
        /// <summary>
        /// The composite returns fixed true for material assignment preview and the denoiser, so
        /// the default false left here is the one difference for these two switches.
        /// </summary>
        public bool SupportsMaterialAssignmentPreview { get; private set; }
        public bool SupportsIrayDenoiser { get; private set; }
        /// <summary>
        /// The only writable switch here; it starts false and callers may set it.
        /// </summary>
        public bool SupportsPlatform { get; set; }

        #endregion Implementation of IFeatureSettings
    }
}
