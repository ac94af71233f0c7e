/*
 * Two color picker enums: the color model shown, RGB, HSV or CMYK, each with a label resource key,
 * and the picker's tabs.
 */
using System.Reflection;
using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Specifies the color picker mode.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum ColorPickerMode
    {
        [Description("EnumResources.EnumResource.ColorPickerMode_RGB")]
        RGB,

        [Description("EnumResources.EnumResource.ColorPickerMode_HSV")]
        HSV,

        [Description("EnumResources.EnumResource.ColorPickerMode_CMYK")]
        CMYK
    }

    /// <summary>
    /// Uses the plain EnumConverter, so tab values display as their member names rather than
    /// localized text.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum ColorPickerTabItem
    {
        Color,
        Swatches
    }
}
