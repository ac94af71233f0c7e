/*
 * Length units for import, each shown through a localized Description resource key.
 */
namespace Daldarix.Common.Interfaces.Import
{
    using global::System.ComponentModel;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(Daldarix.Common.Base.TypeConverters.EnumLocalizedConverter))]
    public enum Units
    {
        /// <summary>
        /// Values are set explicitly from 0 to 4 and do not follow size order, so moving members
        /// does not change their numbers.
        /// </summary>
        [Description("EnumResources.EnumResource.Units_Inches")]
        Inches = 0x0,
        [Description("EnumResources.EnumResource.Units_Feet")]
        Feet = 0x1,
        [Description("EnumResources.EnumResource.Units_Centimeters")]
        Centimeters = 0x2,
        [Description("EnumResources.EnumResource.Units_Meters")]
        Meters = 0x3,
        [Description("EnumResources.EnumResource.Units_Millimeters")]
        Millimeters = 0x4
    }
}
