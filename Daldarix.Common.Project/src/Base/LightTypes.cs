/*
 * Lists the kinds of light a project can contain: area, directional, spot, IES profile and point.
 * Because of the TypeConverter attribute, TypeConverter users such as property grids get
 * EnumLocalizedConverter for this enum rather than the default enum converter.
 */
using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Project.Base
{
    /// <summary>
    /// The Description strings are resource keys localized by EnumLocalizedConverter.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum LightTypes
    {
        [Description("EnumResources.EnumResource.LightTypes_Area")]
        Area,
        [Description("EnumResources.EnumResource.LightTypes_Directional")]
        Directional,
        [Description("EnumResources.EnumResource.LightTypes_Spot")]
        Spot,
        [Description("EnumResources.EnumResource.LightTypes_IESProfile")]
        IESProfile,
        [Description("EnumResources.EnumResource.LightTypes_Point")]
        Point
    }
}
