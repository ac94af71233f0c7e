/*
 * Two decal appearance choices, NoAppearance at 0 and CustomAppearance at 1. Each is labelled
 * through the resource key in its Description.
 */
using System.Reflection;
using System.ComponentModel;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    
    /// <summary>
    /// Enumerates the appearance overrian on decals.
    /// </summary>
    
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum DecalAppearanceType
    {
        [Description("CommonResources.CommonResource.C_NoAppearance")]
        NoAppearance,
        [Description("CommonResources.CommonResource.C_CustomAppearance")]
        CustomAppearance,
    }
}
