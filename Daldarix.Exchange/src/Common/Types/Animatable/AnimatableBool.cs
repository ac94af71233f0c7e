/*
 * Holds a serializable bool default for an animatable property. Equality and hashing use only
 * DefaultValue, so instances differing only in animation data compare equal; ToString appends "
 * (Animated)" when ContainsAnimationData is set.
 */
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types.Animatable
{
	[DataContract]
	public class AnimatableBool : AnimatableProperty
	{
		[DataMember]
		public bool DefaultValue { get; set; }

		public override bool Equals(object obj)
		{
			AnimatableBool animatableBool = obj as AnimatableBool;
			if (animatableBool == null)
			{
				return false;
			}
			return DefaultValue.Equals(animatableBool.DefaultValue);
		}

		public override int GetHashCode()
		{
			return DefaultValue.GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}{1}", DefaultValue, ContainsAnimationData ? " (Animated)" : string.Empty);
		}
	}
}
