namespace Daldarix.Cloud.Common.Server
{
    using System.Configuration;
    using System.Linq;

    /// <summary>
    /// Retrieves the collection of <see cref="InstanceSettings" /> .
    /// </summary>
    public sealed class InstanceConfiguration : ConfigurationSection
    {
        private static InstanceConfiguration instance;

        /// <summary>
        /// The collection of <see cref="InstanceSettings" />.
        /// </summary>
        private static readonly ConfigurationProperty instanceDefinitions =
            new ConfigurationProperty(
                "instanceDefinitions",
                typeof(InstanceSettingsCollection),
                null,
                ConfigurationPropertyOptions.IsDefaultCollection);

        private static readonly ConfigurationPropertyCollection properties = new ConfigurationPropertyCollection
        {
            instanceDefinitions
        };

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static InstanceConfiguration Instance
        {
            get
            {
                // The section is read once and cached in a static field; the null check and
                // assignment are not locked, so concurrent first calls may each read it.
                return instance ?? (instance = 
                    (InstanceConfiguration)ConfigurationManager.GetSection("instanceConfiguration"));
            }
        }
        
        /// <summary>
        /// Gets or sets the collection of <see cref="InstanceSettings" />.
        /// </summary>
        [ConfigurationProperty("instanceDefinitions", Options = ConfigurationPropertyOptions.IsDefaultCollection)]
        public InstanceSettingsCollection InstanceDefinitions
        {
            // Both accessors go through the static ConfigurationProperty, which the Properties
            // override exposes to the configuration system.
            get { return (InstanceSettingsCollection)this[instanceDefinitions]; }
            set { this[instanceDefinitions] = value; }
        }

        /// <summary>
        /// Gets the collection of configuration properties.
        /// </summary>
        /// <returns> The <see cref="ConfigurationPropertyCollection" /> . </returns>
        protected override ConfigurationPropertyCollection Properties
        {
            get { return properties; }
        }

        /// <summary>
        /// Matches the setting whose Specialty string equals the enum name of the step; returns
        /// null when none matches.
        /// </summary>
        public static InstanceSettings GetInstanceSettingsBySpecialty(WorkFlowStep specialty)
        {
            // The collection is only non-generically enumerable, so items are cast to object first
            // and then to InstanceSettings.
            return (InstanceSettings)Instance.InstanceDefinitions.Cast<object>()
                .Where(inst => ((InstanceSettings)inst).Specialty == specialty.ToString()).FirstOrDefault();
        }
    }
}
