/*
 * Holds a serializable int default for an animatable property. Equality and hashing use only
 * DefaultValue, so instances differing only in animation data compare equal; ToString appends "
 * (Animated)" when ContainsAnimationData is set.
 */
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types.Animatable
{
	[DataContract]
	public class AnimatableInteger : AnimatableProperty
	{
		[DataMember]
		public int DefaultValue { get; set; }

		public override bool Equals(object obj)
		{
			AnimatableInteger animatableInteger = obj as AnimatableInteger;
			if (animatableInteger == null)
			{
				return false;
			}
			return DefaultValue.Equals(animatableInteger.DefaultValue);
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
