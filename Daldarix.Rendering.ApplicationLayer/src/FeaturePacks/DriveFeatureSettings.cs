/*
 * Exposes one constructor flag under several feature names, and every getter returns the same
 * stored value. The composite settings uses it to answer quad viewports, local lighting,
 * retessellation and several raster queries from the drive flag. The flag can't change after
 * construction, so the composite replaces the whole object instead.
 */
namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    public class DriveFeatureSettings
    {
        private readonly bool supportFeatures;

        public bool SupportsDualVerticalViewports
        {
            get { return supportFeatures; }
        }

        public bool SupportsQuadViewports
        {
            get { return supportFeatures; }
        }

        public bool SupportsLocalLightingAndReflection
        {
            get { return supportFeatures; }
        }

        public bool SupportsUseGlossMapBins
        {
            get { return supportFeatures; }
        }

        public bool SupportsCameraGammaPostProcessing
        {
            get { return supportFeatures; }
        }

        public bool SupportsRetessellation
        {
            get { return supportFeatures; }
        }

        public bool SupportsDirectionalCullingInRaster
        {
            get { return supportFeatures; }
        }

        public bool SupportsAccumulationInRaster
        {
            get { return supportFeatures; }
        }

        public bool SupportsAccurateBakedLighting
        {
            get { return supportFeatures; }
        }

        public DriveFeatureSettings(bool supportFeatures)
        {
            this.supportFeatures = supportFeatures;
        }
    }
}
