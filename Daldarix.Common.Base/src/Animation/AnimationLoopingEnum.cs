/*
 * Lists the ways an animation can repeat, with fixed values 0 to 3. Each member's Description
 * holds a resource key, and the enum is bound to EnumLocalizedConverter for conversion.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Animation
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum AnimationLoopingEnum
    {
        [Description("EnumResources.EnumResource.AnimationLoopingEnum_Clamp")]
        Clamp = 0,

        [Description("EnumResources.EnumResource.AnimationLoopingEnum_Loop")]
        Loop = 1,

        [Description("EnumResources.EnumResource.AnimationLoopingEnum_LoopWithOffset")]
        LoopWithOffset = 2,

        [Description("EnumResources.EnumResource.AnimationLoopingEnum_Mirror")]
        Mirror = 3
    }
}
