/*
 * Holds one fixed flag reported as light support, which the composite settings reads for its
 * SupportsLights answer.
 */
namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    internal class LightsFeatureSettings
    {
        private readonly bool supportFeatures;

        public bool SupportsLights
        {
            get { return supportFeatures; }
        }

        public LightsFeatureSettings(bool supportFeatures)
        {
            this.supportFeatures = supportFeatures;
        }
    }
}
