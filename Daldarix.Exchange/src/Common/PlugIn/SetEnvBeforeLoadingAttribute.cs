using System;

namespace Daldarix.Exchange.Common.PlugIn {
    /// <summary>
    /// Attribute to be applied to an assembly to specify that an enviornment variable must be set to a given value (and overridden in the process of it already being set to something else) before loading that assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true, Inherited = false)]
    public class SetEnvBeforeLoadingAttribute : Attribute {
        /// <summary>
        /// Attribute to specify that the environment variable called <paramref name="envVariableName"/> must be set to <paramref name="value"/> before attempting to load the assembly containing this assembly.
        /// </summary>
        /// <param name="envVariableName"></param>
        /// <param name="value"></param>
        public SetEnvBeforeLoadingAttribute(string envVariableName, string value) {
            // AllowMultiple is true, so an assembly can declare several variables. Values are
            // stored as given, with no check for an empty name.
            this.EnvVariableName = envVariableName;
            this.Value = value;
        }

        /// <summary>
        /// The setters are private, so values come only from the attribute declaration.
        /// </summary>
        public string EnvVariableName { get; private set; }
        public string Value { get; private set; }
    }
}
