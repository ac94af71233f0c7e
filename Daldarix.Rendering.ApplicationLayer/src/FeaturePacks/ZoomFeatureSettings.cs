/*
 * Reports one fixed flag under several names. The composite reads baked lighting, approximate
 * baked lighting, quad ortho viewports, camera aim and follow, multiple model sets and
 * presentation modes from it, so all of these follow the zoom flag.
 */
namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    internal class ZoomFeatureSettings
    {
        private readonly bool supportFeatures;

        public bool SupportsBakedLighting
        {
            get { return supportFeatures; }
        }

        public bool SupportsApproximateBakedLighting
        {
            get { return supportFeatures; }
        }

        public bool SupportsAutomaticPainting
        {
            get { return supportFeatures; }
        }

        public bool SupportsQuadOrthoViewports
        {
            get { return supportFeatures; }
        }

        public bool SupportsFormations
        {
            get { return supportFeatures; }
        }

        public bool SupportsCameraAimAndFollow
        {
            get { return supportFeatures; }
        }

        public bool SupportsMultipleModelSets
        {
            get { return supportFeatures; }
        }

        public bool SupportsPresentationModes
        {
            get { return supportFeatures; }
        }

        /// <summary>
        /// The flag can't change later, so the composite's SwitchOnDriveFeatures replaces the whole
        /// object with an enabled one.
        /// </summary>
        public ZoomFeatureSettings(bool supportFeatures)
        {
            this.supportFeatures = supportFeatures;
        }
    }
}
