/*
 * Choices for how cluster frames are encoded for transfer, shown through EnumLocalizedConverter
 * using the resource name in each Description.
 */
using Daldarix.Common.Base.TypeConverters;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true), TypeConverter(typeof(EnumLocalizedConverter))]
    public enum ClusterTransmissionFormat
    {
        /// <summary>
        /// Values are implicit, 0 to 3 in declaration order, so inserting a member shifts the
        /// numbers of every member after it.
        /// </summary>
        [Description("EnumResources.EnumResource.ClusterTransmissionFormat_Jpg")]
        Jpg,
        [Description("EnumResources.EnumResource.ClusterTransmissionFormat_h264")]
        h264,
        [Description("EnumResources.EnumResource.ClusterTransmissionFormat_Png")]
        Png,
        [Description("EnumResources.EnumResource.ClusterTransmissionFormat_Lossless")]
        Lossless
    }
}
