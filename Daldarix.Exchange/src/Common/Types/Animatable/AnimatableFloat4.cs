/*
 * Groups four animatable floats into one vector or color value tagged with a color mode. The
 * composite default reads and writes through the components, and the value counts as animated if
 * any component carries curves. Equality and hashing delegate to the components.
 */
using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace Daldarix.Exchange.Common.Types.Animatable
{
	[DataContract]
	public class AnimatableFloat4 {
		[DataContract]
		[Obfuscation(Exclude = true)]
		public enum ColorModes {
			[EnumMember]
			None,
			[EnumMember]
			Rgba,
			[EnumMember]
			Hsva
		}


		[DataMember]
		public AnimatableFloat X { get; set; }

		[DataMember]
		public AnimatableFloat Y { get; set; }

		[DataMember]
		public AnimatableFloat Z { get; set; }

		[DataMember]
		public AnimatableFloat W { get; set; }

		[DataMember]
		public ColorModes ColorMode { get; set; }

		public Float4 DefaultValue {
			get {
				// A new Float4 is built on each read, so changing the returned fields does not
				// write back; assign a whole value instead.
				return new Float4(X.DefaultValue, Y.DefaultValue, Z.DefaultValue, W.DefaultValue);
			}
			set {
				X.DefaultValue = value.X;
				Y.DefaultValue = value.Y;
				Z.DefaultValue = value.Z;
				W.DefaultValue = value.W;
			}
		}

		public bool ContainsAnimationData {
			get {
				// Null components are skipped, and the first component found with curves makes the
				// whole value animated.
				if (X != null && X.ContainsAnimationData)
					return true;
				if (Y != null && Y.ContainsAnimationData)
					return true;
				if (Z != null && Z.ContainsAnimationData)
					return true;
				if (W != null && W.ContainsAnimationData)
					return true;

				return false;
			}
		}

		public AnimatableFloat4() {
			X = new AnimatableFloat();
			Y = new AnimatableFloat();
			Z = new AnimatableFloat();
			W = new AnimatableFloat();

			ColorMode = ColorModes.None;
		}

		#region Equals and GetHashCode Implementation

		public override bool Equals(object obj) {
			if (!(obj is AnimatableFloat4))
				return false;

			AnimatableFloat4 other = (AnimatableFloat4)obj;

			// ColorMode is not compared, so Rgba and Hsva values with equal components are equal.
			if (!this.X.Equals(other.X))
				return false;

			if (!this.Y.Equals(other.Y))
				return false;

			if (!this.Z.Equals(other.Z))
				return false;

			if (!this.W.Equals(other.W))
				return false;

			return true;
		}

		public override int GetHashCode() {
			// XOR of the component hashes, which like Equals ignores ColorMode.
			return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode() ^ W.GetHashCode();
		}

		#endregion

		/// <summary>
		/// Returns a <see cref="System.String" /> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String" /> that represents this instance.
		/// </returns>
		public override string ToString()
		{
			// Example output: "(1, 0, 0, 1) (Animated)Rgba"; the mode name follows with no
			// separator and is left out for None.
			return string.Format("({0}, {1}, {2}, {3}){4}{5}", X.DefaultValue, Y.DefaultValue, Z.DefaultValue, W.DefaultValue, ContainsAnimationData ? " (Animated)" : string.Empty, ColorMode == ColorModes.None ? string.Empty : Enum.GetName(typeof(ColorModes), ColorMode));
		}
	}
}
