/*
 * Lists the transmission modes offered for a cluster. Each member carries a resource key in its
 * Description attribute, and the enum is bound to a localized enum converter.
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
    public enum ClusterTransmissionMode
    {
        /// <summary>
        /// Streaming is member 0, so it is the value of an unset field of this type.
        /// </summary>
        [Description("EnumResources.EnumResource.ClusterTransmissionMode_Streaming")]
        Streaming,        
        [Description("EnumResources.EnumResource.ClusterTransmissionMode_Synchronous")]        
        Synchronous,
        [Description("EnumResources.EnumResource.ClusterTransmissionMode_Batch")]
        Batch
    }
}
