using System;

namespace Daldarix.Exchange.Common.PlugIn {
    /// <summary>
    /// Plugins with this attribute will be ignored when used in the OfflineRenderer application.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public class IgnoreForOfflineRendererAttribute : Attribute {
        /// <summary>
        /// This attribute is a marker with no data. Only its presence on the assembly matters.
        /// </summary>
        public IgnoreForOfflineRendererAttribute() {
        }
    }
}
