/*
 * Exposes the animation defaults as typed properties over ApplicationSettingsBase. Each accessor
 * routes through Get or Set, which take the calling property's own name as the settings key.
 * Because of that, the property names are also the stored keys, and renaming one orphans any saved
 * value. When nothing is stored, the DefaultSettingValue text is converted to the property's type.
 */
using System.Configuration;
using System.Runtime.CompilerServices;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.Interfaces.Animation;

namespace Daldarix.Common.Animation.AnimationCore
{
	/// <summary>
	/// The animation defaults in the .NET settings store (the program's user.config). A value changes
	/// in memory and raises PropertyChanged; Save writes the store. The timeline's default length is
	/// application-scoped, read from the program's configuration.
	/// </summary>
	public class AnimationSettings : ApplicationSettingsBase, IAnimationSettings
	{
		/// <summary>
		/// The default text must be a member name of AnimationKeyframeTangentRule, since the
		/// settings system converts it to the enum.
		/// </summary>
		[UserScopedSetting, DefaultSettingValue("Smooth")] public AnimationKeyframeTangentRule DefaultAnimationTangentRuleIn { get => Get<AnimationKeyframeTangentRule>(); set => Set(value); }
		[UserScopedSetting, DefaultSettingValue("Smooth")] public AnimationKeyframeTangentRule DefaultAnimationTangentRuleOut { get => Get<AnimationKeyframeTangentRule>(); set => Set(value); }
		[UserScopedSetting, DefaultSettingValue("0")] public float DefaultTensionIn { get => Get<float>(); set => Set(value); }
		[UserScopedSetting, DefaultSettingValue("0")] public float DefaultTensionOut { get => Get<float>(); set => Set(value); }
		[UserScopedSetting, DefaultSettingValue("0")] public float DefaultMotionEaseIn { get => Get<float>(); set => Set(value); }
		[UserScopedSetting, DefaultSettingValue("0")] public float DefaultMotionEaseOut { get => Get<float>(); set => Set(value); }
		/// <summary>
		/// Application-scoped, so there is no setter here and Save does not write it.
		/// </summary>
		[ApplicationScopedSetting, DefaultSettingValue("10")] public double DefaultTimelineMaxDuration => Get<double>();
		[UserScopedSetting, DefaultSettingValue("False")] public bool EnableLoopingByDefault { get => Get<bool>(); set => Set(value); }
		[UserScopedSetting, DefaultSettingValue("False")] public bool ShowAdvancedTimelineOptions { get => Get<bool>(); set => Set(value); }
		[UserScopedSetting, DefaultSettingValue("True")] public bool CanCreateAutoKeyframeForCameraSequence { get => Get<bool>(); set => Set(value); }

		/// <summary>
		/// Must be called from inside a property accessor so that CallerMemberName supplies that
		/// property's name. The cast fails if the stored value is of another type than T.
		/// </summary>
		private T Get<T>([CallerMemberName] string name = null)
		{
			return (T)this[name];
		}

		/// <summary>
		/// Called from any method other than a setting's setter, name would not match a defined
		/// setting and the indexer would reject it.
		/// </summary>
		private void Set(object value, [CallerMemberName] string name = null)
		{
			this[name] = value;
		}
	}
}
