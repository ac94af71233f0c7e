/*
 * Formats for cluster transmission: Jpg, h264, Png and Lossless, numbered 0 to 3. Each member has
 * a Description resource key that the localized enum converter reads for its display name.
 */
namespace Daldarix.Common.Interfaces.Raytrace
{
    using global::System.ComponentModel;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter))]
    public enum ClusterTransmissionFormat
    {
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
