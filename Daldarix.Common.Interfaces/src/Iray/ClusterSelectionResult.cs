using System.Reflection;
using Daldarix.Common.Base;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LocalizationResources;
using System.ComponentModel;

namespace Daldarix.Common.Interfaces.Iray
{              
    /// <summary>
    /// These are the options the user can select for the render device
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(Base.TypeConverters.EnumLocalizedConverter))]
    public enum ClusterSelectionResult
    {
        /// <summary>
        /// No Description attributes, so the localized converter has no resource keys to show for
        /// these values.
        /// </summary>
        VCA, 
        Boost, 
        None       
    }
}
