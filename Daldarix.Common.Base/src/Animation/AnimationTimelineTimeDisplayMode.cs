/*
 * Chooses whether timeline positions are shown as time or as frame numbers.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.Attributes;

namespace Daldarix.Common.Base.Animation
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(TypeConverters.EnumLocalizedConverter))]
    public enum AnimationTimelineTimeDisplayMode
    {
        /// <summary>
        /// Each member carries two resource keys. Description points to a TimelineUnits entry,
        /// while DisplayString sets only ResourceKey, so that attribute's Value stays null.
        /// </summary>
        [Description("EnumResources.EnumResource.TimelineUnits_Time")]
        [DisplayString(ResourceKey = "EnumResources.EnumResource.AnimationTimelineTimeDisplayMode_Time")]
        Time = 0,

        [Description("EnumResources.EnumResource.TimelineUnits_Frames")]
        [DisplayString(ResourceKey = "EnumResources.EnumResource.AnimationTimelineTimeDisplayMode_Frames")] 
        Frames = 1
    }
}
