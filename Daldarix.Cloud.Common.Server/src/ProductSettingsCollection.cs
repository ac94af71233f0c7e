namespace Daldarix.Cloud.Common.Server
{
    using System.Configuration;

    /// <summary>
    /// The collection of <see cref="ProductSettings" />, keyed by product code.
    /// </summary>
    public class ProductSettingsCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ProductSettings();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ProductSettings)element).ProductCode;
        }
    }
}
