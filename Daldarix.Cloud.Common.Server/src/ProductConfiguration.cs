/*
 * Exposes the "productConfiguration" section as a lazily loaded singleton and offers lookups over
 * its product settings. Each lookup scans the settings in order and returns the first match, or
 * null when nothing matches. The static constructor builds a product-code-to-name dictionary
 * through Instance. The section is therefore read as soon as any static member of the type is
 * first used. Any failure there, such as a missing section leaving Instance null, surfaces as a
 * TypeInitializationException.
 */
namespace Daldarix.Cloud.Common.Server
{
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;

    /// <summary>
    /// Defines the ProductConfiguration type to store product configuration information.
    /// </summary>
    public sealed class ProductConfiguration : ConfigurationSection
    {
        /// <summary>
        /// Cached by Instance after the first GetSection call.
        /// </summary>
        private static ProductConfiguration instance;

        /// <summary>
        /// The ProductSettings property.
        /// </summary>
        private static readonly ConfigurationProperty productSettings =
            new ConfigurationProperty(
                "productSettings",
                typeof(ProductSettingsCollection),
                null,
                ConfigurationPropertyOptions.IsDefaultCollection);

        /// <summary>
        /// Built once in the static constructor, keyed by ProductCode, with ProductName as the
        /// value.
        /// </summary>
        private static readonly Dictionary<string, string> products;

        /// <summary>
        /// Must be initialized before the static constructor body runs. Loading the section there
        /// calls Properties on the new instance. Field initializers guarantee this order.
        /// </summary>
        private static readonly ConfigurationPropertyCollection properties = new ConfigurationPropertyCollection
        {
            productSettings
        };

        static ProductConfiguration()
        {
            products = InitializeProductDictionary();
        }

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static ProductConfiguration Instance
        {
            get
            {
                return instance ?? (instance =
                    (ProductConfiguration)ConfigurationManager.GetSection("productConfiguration"));
            }
        }

        /// <summary>
        /// Every caller receives the same dictionary object, so any change made through it is seen
        /// everywhere.
        /// </summary>
        public static Dictionary<string, string> ProductDictionary
        {
            get { return products; }
        }

        /// <summary>
        /// Gets or sets the collection of product settings.
        /// </summary>
        [ConfigurationProperty("productSettings", Options = ConfigurationPropertyOptions.IsDefaultCollection)]
        public ProductSettingsCollection ProductSettings
        {
            get { return (ProductSettingsCollection)this[productSettings]; }
            set { this[productSettings] = value; }
        }

        /// <summary>
        /// Gets the collection of configuration properties.
        /// </summary>
        /// <returns> The <see cref="ConfigurationPropertyCollection" /> . </returns>
        protected override ConfigurationPropertyCollection Properties
        {
            get { return properties; }
        }


        public static string GetPartNumberByProductCode(string productCode)
        {
            // For example, a code matching no element yields null, not an exception.
            return Instance.ProductSettings.Cast<object>().Where(
                prod => ((ProductSettings)prod).ProductCode == productCode).
                Select(prod => ((ProductSettings)prod).PartNumber).FirstOrDefault();
        }

        public static string GetProductNameByProductId(string productId)
        {
            // Compares productId with PartNumber, not ProductCode. Since PartNumber defaults to
            // "", passing "" matches the first product that has no partNumber set.
            return Instance.ProductSettings.Cast<object>().Where(
                prod => ((ProductSettings)prod).PartNumber == productId).
                Select(prod => ((ProductSettings)prod).ProductName).FirstOrDefault();
        }

        private static Dictionary<string, string> InitializeProductDictionary()
        {
           // ToDictionary throws ArgumentException if two settings share the same ProductCode.
           return Instance.ProductSettings.Cast<object>().ToDictionary(
                prod => ((ProductSettings)prod).ProductCode,
                prod => ((ProductSettings)prod).ProductName);
            
        }
    }
}
