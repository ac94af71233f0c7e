/*
 * Bit flags naming which render passes to output. Members combine with bitwise OR, and each one
 * has a Description resource name for display.
 */
using Daldarix.Common.Base.TypeConverters;
using System;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Interfaces.Offline
{
    [Flags, Obfuscation(Exclude = true), TypeConverter(typeof(EnumLocalizedConverter))]
    public enum RenderPassesOptions
    {
        /// <summary>
        /// None is 0, the empty set, so test for a pass with (value &amp; Specular) != 0 rather
        /// than with equality.
        /// </summary>
        [Description("CommonResources.CommonResource.C_None")]
        None = 0x0,
        /// <summary>
        /// Each member is a single bit. For example, Beauty | Depth gives 0x401, and adding Clown
        /// (0x800) gives 0xC01; this works because no two members share a bit.
        /// </summary>
        [Description("EnumResources.EnumResource.RenderPassesOptions_Beauty")]
        Beauty = 0x01,
        [Description("EnumResources.EnumResource.RenderPassesOptions_Gloss")]
        Gloss = 0x02,
        [Description("EnumResources.EnumResource.RenderPassesOptions_Specular")]
        Specular = 0x04,
        [Description("EnumResources.EnumResource.RenderPassesOptions_BlackPaint")]
        BlackPaint = 0x08,
        [Description("EnumResources.EnumResource.RenderPassesOptions_Roughness")]
        Roughness = 0x10,
        [Description("EnumResources.EnumResource.RenderPassesOptions_Incandescence")]
        Incandescence = 0x20,
        [Description("EnumResources.EnumResource.RenderPassesOptions_AmbientOcclusion")]
        AmbientOcclusion = 0x40,
        /// <summary>
        /// GroundShadow takes its Description from the node properties resources, not the enum
        /// resources the other members use.
        /// </summary>
        [Description("NodePropertiesResources.NodePropertiesResource.BNV_Floor_Shadow_Label")]
        GroundShadow = 0x80,
        [Description("EnumResources.EnumResource.RenderPassesOptions_GlobalIllumination")]
        GlobalIllumination = 0x100,
        [Description("EnumResources.EnumResource.RenderPassesOptions_Object")]
        Object = 0x200,
        [Description("EnumResources.EnumResource.RenderPassesOptions_Depth")]
        Depth = 0x400,
        [Description("EnumResources.EnumResource.RenderPassesOptions_Clown")]
        Clown = 0x800,
    }
}
