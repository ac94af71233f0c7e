namespace Daldarix.Cloud.Common.Server
{
    using System.Configuration;

    /// <summary>
    /// Defines the InstanceSettings type to store the cloud instance used for one workflow step.
    /// </summary>
    public class InstanceSettings : ConfigurationElement
    {
        /// <summary>
        /// Gets or sets the Name property.
        /// </summary>
        [ConfigurationProperty("name", DefaultValue = "", IsRequired = true, IsKey = true)]
        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        /// <summary>
        /// Gets or sets the Specialty property, the name of the WorkFlowStep.
        /// </summary>
        [ConfigurationProperty("specialty", DefaultValue = "", IsRequired = true)]
        public string Specialty
        {
            get { return (string)this["specialty"]; }
            set { this["specialty"] = value; }
        }

        /// <summary>
        /// Gets or sets the ImageId property.
        /// </summary>
        [ConfigurationProperty("imageId", DefaultValue = "")]
        public string ImageId
        {
            get { return (string)this["imageId"]; }
            set { this["imageId"] = value; }
        }

        /// <summary>
        /// Gets or sets the Size property, the instance type.
        /// </summary>
        [ConfigurationProperty("size", DefaultValue = "")]
        public string Size
        {
            get { return (string)this["size"]; }
            set { this["size"] = value; }
        }

        /// <summary>
        /// Gets or sets the Zone property, the availability zone.
        /// </summary>
        [ConfigurationProperty("zone", DefaultValue = "")]
        public string Zone
        {
            get { return (string)this["zone"]; }
            set { this["zone"] = value; }
        }

        /// <summary>
        /// Gets or sets the SecurityGroup property.
        /// </summary>
        [ConfigurationProperty("securityGroup", DefaultValue = "")]
        public string SecurityGroup
        {
            get { return (string)this["securityGroup"]; }
            set { this["securityGroup"] = value; }
        }
    }
}
