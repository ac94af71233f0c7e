/*
 * Answers a long list of feature names from one flag fixed at construction, and the composite
 * settings forwards most of its professional-feature queries here. Every getter returns that flag
 * except SupportsDecals, which always returns true. The composite can't change the flag;
 * SwitchOnDriveFeatures builds a new instance with true instead.
 */
namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    internal class ProFeatureSettings
    {
        /// <summary>
        /// This is set once in the constructor, so an instance's answers never change.
        /// </summary>
        private readonly bool supportFeatures;

        public bool SupportsSkyFeatures
        {
            get { return supportFeatures; }
        }

        public bool SupportsAdvancedCameraParameters
        {
            get { return supportFeatures; }
        }

        public bool SupportsCameraPostProcesses
        {
            get { return supportFeatures; }
        }

        public bool SupportsHdrOutput
        {
            get { return supportFeatures; }
        }

        /// <summary>
        /// This ignores the stored flag, so decals read true even when the object was built with
        /// false.
        /// </summary>
        public bool SupportsDecals
        {
            get { return true; }
        }

        public bool SupportsMultipleScenes
        {
            get { return supportFeatures; }
        }

        public bool SupportsCameraMotionBlur
        {
            get { return supportFeatures; }
        }

        public bool SupportsDaldarixRays
        {
            get { return supportFeatures; }
        }

        /// <summary>
        /// The composite derives SupportsStellar as the negation of this value, so when this is
        /// true Stellar support is false.
        /// </summary>
        public bool SupportsQueue
        {
            get { return supportFeatures; }
        }

        public bool SupportsSteroscopy
        {
            get { return supportFeatures; }
        }

        public bool SupportsMiExport
        {
            get { return supportFeatures; }
        }

        public bool SupportAutomaticallyOpenOutputVideoFiles
        {
            get { return supportFeatures; }
        }

        public bool SupportsShadowCatchers
        {
            get { return supportFeatures; }
        }

        public bool SupportsRenderOutputPasses
        {
            get { return supportFeatures; }
        }

        public bool SupportsDualHorizontalViewports
        {
            get { return supportFeatures; }
        }

        public bool SupportsMultilayerMaterials
        {
            get { return supportFeatures; }
        }

        public bool SupportsRegions
        {
            get { return supportFeatures; }
        }

        public bool SupportsMetallicFlakes
        {
            get { return supportFeatures; }
        }

        public bool SupportsGroundShadowIntensity
        {
            get { return supportFeatures; }
        }

        public bool SupportsPanoramic
        {
            get { return supportFeatures; }
        }

        public bool SupportsPaletteFiles
        {
            get { return supportFeatures; }
        }

        public bool SupportsPartsReload
        {
            get { return supportFeatures; }
        }

        public bool SupportsTurntables
        {
            get { return supportFeatures; }
        }

        /// <summary>
        /// The composite's SupportsFormations reads this singular-named property.
        /// </summary>
        public bool SupportsFormation
        {
            get { return supportFeatures; }
        }

        public ProFeatureSettings(bool supportFeatures)
        {
            this.supportFeatures = supportFeatures;
        }
    }
}
