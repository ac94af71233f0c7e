namespace Daldarix.Cloud.Common.Server
{
    using System.Configuration;

    /// <summary>
    /// Defines the ProductSettings type to store configuration information.
    /// </summary>
    public class ProductSettings : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the PartNumber property
        /// </summary>
        [ConfigurationProperty("partNumber", DefaultValue = "")]
        public string PartNumber
        {
            // Defaults to an empty string when the attribute is absent, so lookups by part number
            // can match entries without one.
            get { return (string)this["partNumber"]; }
            set { this["partNumber"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProductName property.
        /// </summary>
        [ConfigurationProperty("productName", DefaultValue = "", IsRequired = true)]
        public string ProductName
        {
            get { return (string)this["productName"]; }
            set { this["productName"] = value; }
        }

        /// <summary>
        /// Gets or sets the ProductCode property.
        /// </summary>
        [ConfigurationProperty("productCode", DefaultValue = "", IsRequired = true, IsKey = true)]
        public string ProductCode
        {
            // ProductCode is the collection key, so it identifies each entry and is required in
            // configuration.
            get { return (string)this["productCode"]; }
            set { this["productCode"] = value; }
        }
    }
}
