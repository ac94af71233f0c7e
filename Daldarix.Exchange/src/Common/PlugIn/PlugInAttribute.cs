using System;

namespace Daldarix.Exchange.Common.PlugIn
{
    /// <summary>
    /// Marks a class as a plug-in that the plug-in store can find and create. The store reads the
    /// friendly name and version from this attribute without creating the class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class PlugInAttribute : Attribute
    {
        public PlugInAttribute(string friendlyName)
        {
            this.FriendlyName = friendlyName;
        }

        public string FriendlyName { get; private set; }

        /// <summary>
        /// Set as a named argument, for example Version = "1.0.0.0"; null when left out.
        /// </summary>
        public string Version { get; set; }
    }
}
