/*
 * Reports one fixed flag as support for physics, automobile modes, wheel building and turntable
 * presentation. The composite uses these answers as fallbacks while its own nullable overrides are
 * unset.
 */
namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    public class DriveLicenseFeatureSettings
    {
        private readonly bool supportFeatures;

        public DriveLicenseFeatureSettings(bool supportFeatures)
        {
            this.supportFeatures = supportFeatures;
        }

        public bool SupportsPhysics
        {
            get { return supportFeatures; }
        }

        public bool SupportsAutomobileModes
        {
            get { return supportFeatures; }
        }

        public bool SupportsWheelBuilding
        {
            get { return supportFeatures; }
        }

        public bool SupportsTurntablePresentation
        {
            get { return supportFeatures; }
        }
    }
}
