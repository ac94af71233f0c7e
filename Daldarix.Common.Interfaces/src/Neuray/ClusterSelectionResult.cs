/*
 * Names which cluster kind was picked: VCA, Boost or None.
 */
using Daldarix.Common.Base.TypeConverters;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true), TypeConverter(typeof(EnumLocalizedConverter))]
    public enum ClusterSelectionResult
    {
        VCA,
        Boost,
        /// <summary>
        /// None has implicit value 2, so default(ClusterSelectionResult) is VCA, not None.
        /// </summary>
        None
    }
}
