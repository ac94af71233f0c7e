/*
 * Lists the transmission formats offered for a cluster. Each member carries a resource key in its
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
    public enum ClusterTransmissionFormat
    {
        [Description("EnumResources.EnumResource.ClusterTransmissionFormat_Jpg")]
        Jpg,
        /// <summary>
        /// The member name h264 is lowercase, so code that parses or stores this enum by name must
        /// match that case, since Enum.Parse is case-sensitive by default.
        /// </summary>
        [Description("EnumResources.EnumResource.ClusterTransmissionFormat_h264")]
        h264,
        [Description("EnumResources.EnumResource.ClusterTransmissionFormat_Png")]
        Png,
        [Description("EnumResources.EnumResource.ClusterTransmissionFormat_Lossless")]
        Lossless      
    }
}
