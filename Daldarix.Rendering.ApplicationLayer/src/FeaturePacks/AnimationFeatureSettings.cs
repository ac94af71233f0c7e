/*
 * Holds one flag fixed at construction and reports it as animation support, which the composite
 * settings reads for its own animation answer.
 */
namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    internal class AnimationFeatureSettings
    {
        private readonly bool supportFeatures;

        public bool SupportsAnimation
        {
            get { return supportFeatures; }
        }

        public AnimationFeatureSettings(bool supportFeatures)
        {
            this.supportFeatures = supportFeatures;
        }
    }
}
