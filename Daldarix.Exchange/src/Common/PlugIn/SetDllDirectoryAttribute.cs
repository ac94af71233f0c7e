using System;

namespace Daldarix.Exchange.Common.PlugIn
{
    /// <summary>
    /// By providing this attribute you can specify to load the assembly from the specified directory.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class SetDllDirectoryAttribute : Attribute
    {
        /// <summary>
        /// This holds the directory exactly as given, with no validation or normalization.
        /// </summary>
        public string Directory { get; private set; }

        public SetDllDirectoryAttribute(string directory)
        {
            this.Directory = directory;
        }
    }
}
