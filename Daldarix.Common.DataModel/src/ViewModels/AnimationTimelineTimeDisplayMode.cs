/*
 * Chooses whether the animation timeline shows time or frames. Each member carries a
 * display-string resource key and a separate TimelineUnits description key, and the type converts
 * through EnumLocalizedConverter.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.Attributes;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.DataModel.ViewModels
{
	[Obfuscation(Exclude = true)]
	[TypeConverter(typeof (EnumLocalizedConverter))]
	public enum AnimationTimelineTimeDisplayMode
	{
		[DisplayString(ResourceKey = "EnumResources.EnumResource.AnimationTimelineTimeDisplayMode_Time")]
		[Description("EnumResources.EnumResource.TimelineUnits_Time")]
		Time,
		[DisplayString(ResourceKey = "EnumResources.EnumResource.AnimationTimelineTimeDisplayMode_Frames")]
		[Description("EnumResources.EnumResource.TimelineUnits_Frames")]
		Frames,
	}
}
