using System;

namespace Daldarix.Exchange.Common.PlugIn {
    /// <summary>
    /// By providing this attribute you can specify to load the assembly from the location specified in the environment variable.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class DllResolveAttribute : Attribute {
        public string PluginIdentifier { get; }

        /// <summary>
        /// The identifier is only stored here. How it maps to an environment variable is decided by
        /// the loader that reads this attribute.
        /// </summary>
        public DllResolveAttribute(string pluginIdentifier) {
            this.PluginIdentifier = pluginIdentifier;
        }
    }
}
