/*
 * Which decal faces apply: front, back or both. FrontAndBack is its own value 2, not a bit
 * combination of Front 0 and Back 1.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum DecalFaceType
    {
        [Description("DecalResources.DecalResource.DV_Front")]
        Front,
        [Description("DecalResources.DecalResource.DV_Back")]
        Back,
        [Description("DecalResources.DecalResource.DV_FrontAndBack")]
        FrontAndBack
    }
}
