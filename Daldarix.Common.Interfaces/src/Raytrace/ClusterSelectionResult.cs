/*
 * Result of a cluster selection: VCA, Boost or None, shown through the localized enum converter.
 */
namespace Daldarix.Common.Interfaces.Raytrace
{
    using global::System.ComponentModel;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter))]
    public enum ClusterSelectionResult
    {
        VCA,
        Boost,
        None
    }
}
