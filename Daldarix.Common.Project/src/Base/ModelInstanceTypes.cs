using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Project.Base
{
    /// <summary>
    /// An enumeration that designates the type of instance that will be loaded.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public enum ModelInstanceTypes
    {
        /// <summary>
        /// The kind of instance that is loaded.
        /// </summary>
        Car,
        Prop,
        Model,
        Turntable,
    }
}
