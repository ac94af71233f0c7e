using System;

namespace Daldarix.Exchange.Common.PlugIn {
    /// <summary>
    /// Flag that plugin is compatible with remote crunch execution.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public class RemotePluginAttribute : Attribute {
        public RemotePluginAttribute() {
            // This is off by default and becomes true only when the named argument is set on the
            // attribute.
            this.ResetEnvironmentVars = false;
        }
        public bool ResetEnvironmentVars { get; set; }

        /// <summary>
        /// nameof keeps this string, "ResetEnvironmentVars", in step with the property name when it
        /// is matched against named attribute arguments.
        /// </summary>
        public static readonly string RESET_ENVIRONMENT_VARS_ARG = nameof(ResetEnvironmentVars);
    }
}
