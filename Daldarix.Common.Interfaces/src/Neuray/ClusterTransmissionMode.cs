/*
 * Choices for how results move from a cluster, displayed through EnumLocalizedConverter.
 */
using Daldarix.Common.Base.TypeConverters;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Neuray
{
    [Obfuscation(Exclude = true), TypeConverter(typeof(EnumLocalizedConverter))]
    public enum ClusterTransmissionMode
    {
        /// <summary>
        /// Implicit values run from 0 to 2, so Streaming is the default value of the type.
        /// </summary>
        [Description("EnumResources.EnumResource.ClusterTransmissionMode_Streaming")]
        Streaming,
        [Description("EnumResources.EnumResource.ClusterTransmissionMode_Synchronous")]
        Synchronous,
        [Description("EnumResources.EnumResource.ClusterTransmissionMode_Batch")]
        Batch
    }
}
