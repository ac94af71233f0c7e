/*
 * Lists the render modes a cluster can use. Each Description holds a resource key rather than
 * display text, and the enum is bound to a localized enum converter through TypeConverter.
 */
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
    public enum ClusterRenderMode
    {
        /// <summary>
        /// None is the first member, so it has value 0 and is what an unset field of this type
        /// holds.
        /// </summary>
        [Description("CommonResources.CommonResource.C_None")]
        None,
        [Description("EnumResources.EnumResource.ClusterRenderMode_Iray")]
        Iray,
        [Description("EnumResources.EnumResource.ClusterRenderMode_Nitro")]
        Nitro,
        [Description("EnumResources.EnumResource.ClusterRenderMode_Irt")]
        Irt        
    }
}
