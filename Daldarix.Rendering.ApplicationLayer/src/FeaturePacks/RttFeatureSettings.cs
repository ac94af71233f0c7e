/*
 * Turns one flag into RTT-related answers: two of them report the flag directly and one reports
 * its negation.
 */
namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    internal class RttFeatureSettings
    {
        private readonly bool supportFeatures;

        public bool SupportsLook2Materials
        {
            get { return supportFeatures; }
        }

        public bool UseDeltaPixDataDefaults
        {
            get { return supportFeatures; }
        }

        /// <summary>
        /// This answer is inverted: built with true, it returns false.
        /// </summary>
        public bool SupportsIgnoreInvisibleGeometry
        {
            get { return !supportFeatures; }
        }

        public RttFeatureSettings(bool supportFeatures)
        {
            this.supportFeatures = supportFeatures;
        }
    }
}
