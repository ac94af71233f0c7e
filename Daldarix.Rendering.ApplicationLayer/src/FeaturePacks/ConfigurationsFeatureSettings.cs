namespace Daldarix.Rendering.ApplicationLayer.FeaturePacks
{
    /// <summary>
    /// One switch for the configurations pack, fixed at construction.
    /// </summary>
    internal class ConfigurationsFeatureSettings
    {
        private readonly bool supportFeatures;

        public bool SupportsConfigurations
        {
            get { return supportFeatures; }
        }

        public ConfigurationsFeatureSettings(bool supportFeatures)
        {
            this.supportFeatures = supportFeatures;
        }
    }
}
