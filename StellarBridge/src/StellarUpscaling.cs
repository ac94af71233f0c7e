/*
 * Upscaling modes, each tagged with a resource-key Description and converted through
 * EnumLocalizedConverter.
 */
using System.ComponentModel;

using Daldarix.Common.Base.TypeConverters;

[TypeConverter(typeof(EnumLocalizedConverter))]
public enum StellarUpscaling
{
    /// <summary>
    /// None is zero and the rest follow implicitly, so Auto is 5.
    /// </summary>
    [Description("CommonResources.CommonResource.C_None")]
    None = 0,
    [Description("CommonResources.CommonResource.C_Quality")]
    Quality,
    [Description("EnumResources.EnumResource.UpscalingModes_Balanced")]
    Balanced,
    [Description("OptionsResources.OptionsResource.OW_Performance_Label")]
    Performance,
    [Description("EnumResources.EnumResource.UpscalingModes_UltraPerformance")]
    UltraPerformance,
    /// <summary>
    /// Auto reuses an automatic render-device label key rather than an upscaling one.
    /// </summary>
    [Description("OptionsResources.OptionsResource.OW_RenderDevice_Automatic_Label")]
    Auto,
}
