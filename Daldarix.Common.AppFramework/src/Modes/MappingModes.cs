using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;
using System.Windows.Media.TextFormatting;

namespace Daldarix.Common.AppFramework.Modes
{
    /// <summary>
    /// Enum describing the possible mapping modes.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum MappingModes
    {
        /// <summary>
        /// The mapping mode is UV.
        /// </summary>
        [Description("EnumResources.EnumResource.MappingModes_UV")]
        UV,
        /// <summary>
        /// The mapping mode is box.
        /// </summary>
        [Description("EnumResources.EnumResource.MappingModes_Box")]
        Box,
        /// <summary>
        /// The mapping mode is planar.
        /// </summary>
        [Description("EnumResources.EnumResource.MappingModes_Planar")]
        Planar,
        /// <summary>
        /// The mapping mode is spherical.
        /// </summary>
        [Description("EnumResources.EnumResource.MappingModes_Spherical")]
        Spherical,
        /// <summary>
        /// The mapping mode is radial.
        /// </summary>
        [Description("EnumResources.EnumResource.MappingModes_Radial")]
        Radial,
        /// <summary>
        /// The mapping mode is cylindrical.
        /// </summary>
        [Description("EnumResources.EnumResource.MappingModes_Cylindrical")]
        Cylindrical,
        /// <summary>
        /// The mapping mode is perspective.
        /// </summary>
        [Description("EnumResources.EnumResource.MappingModes_Perspective")]
        Perspective
    }
}
