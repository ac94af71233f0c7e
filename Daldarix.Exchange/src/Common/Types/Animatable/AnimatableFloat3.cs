using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace Daldarix.Exchange.Common.Types.Animatable
{
	[DataContract]
	public class AnimatableFloat3 {
		[DataContract]
		[Obfuscation(Exclude = true)]
		public enum ColorModes {
			[EnumMember]
			None,
			[EnumMember]
			Rgb,
			[EnumMember]
			Hsv
		}

		[DataMember]
		public AnimatableFloat X { get; set; }

		[DataMember]
		public AnimatableFloat Y { get; set; }

		[DataMember]
		public AnimatableFloat Z { get; set; }

		[DataMember]
		public ColorModes ColorMode { get; set; }

		/// <summary>
		/// Reads and writes the default values of X, Y and Z, which must not be null.
		/// </summary>
		public Float3 DefaultValue {
			get {
				return new Float3(X.DefaultValue, Y.DefaultValue, Z.DefaultValue);
			}
			set {
				X.DefaultValue = value.X;
				Y.DefaultValue = value.Y;
				Z.DefaultValue = value.Z;
			}
		}

		/// <summary>
		/// True if any non-null component is animated.
		/// </summary>
		public bool ContainsAnimationData {
			get {
				if (X != null && X.ContainsAnimationData)
					return true;
				if (Y != null && Y.ContainsAnimationData)
					return true;
				if (Z != null && Z.ContainsAnimationData)
					return true;

				return false;
			}
		}

		public AnimatableFloat3() {
			X = new AnimatableFloat();
			Y = new AnimatableFloat();
			Z = new AnimatableFloat();

			ColorMode = ColorModes.None;
		}

		#region Equals and GetHashCode Implementation

		/// <summary>
		/// Compares only the default values of the three components; ColorMode and animation
		/// curves are ignored.
		/// </summary>
		public override bool Equals(object obj) {
			if (!(obj is AnimatableFloat3))
				return false;

			AnimatableFloat3 other = (AnimatableFloat3)obj;

			if (!this.X.Equals(other.X))
				return false;

			if (!this.Y.Equals(other.Y))
				return false;

			if (!this.Z.Equals(other.Z))
				return false;

			return true;
		}

		public override int GetHashCode() {
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
		}

		#endregion

		public override string ToString()
		{
			return string.Format("({0}, {1}, {2}){3}{4}", X.DefaultValue, Y.DefaultValue, Z.DefaultValue, ContainsAnimationData ? " (Animated)" : string.Empty, ColorMode == ColorModes.None ? string.Empty : Enum.GetName(typeof(ColorModes), ColorMode));
		}
	}
}
