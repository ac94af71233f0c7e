/*
 * Modes of cluster transmission: streaming, synchronous or batch, numbered 0 to 2. Each has a
 * Description resource key, read by the localized enum type converter.
 */
namespace Daldarix.Common.Interfaces.Raytrace
{
    using global::System.ComponentModel;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter))]
    public enum ClusterTransmissionMode
    {
        [Description("EnumResources.EnumResource.ClusterTransmissionMode_Streaming")]
        Streaming,
        [Description("EnumResources.EnumResource.ClusterTransmissionMode_Synchronous")]
        Synchronous,
        [Description("EnumResources.EnumResource.ClusterTransmissionMode_Batch")]
        Batch
    }
}
