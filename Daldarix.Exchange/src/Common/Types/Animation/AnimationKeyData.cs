using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types.Animation
{
	/// <summary>
	/// One key of an animation curve: a value at a time in seconds, with the tangent shape on
	/// both sides of the key.
	/// </summary>
	[DataContract]
	public class AnimationKeyData
	{
		/// <summary>
		/// How the curve leaves a key. Fixed uses the given slopes, Weighted also the weights, and
		/// Infer lets the reader compute the tangents.
		/// </summary>
		[DataContract]
		public enum CurveInterpolationType
		{
			[EnumMember]
			Fixed,
			[EnumMember]
			Weighted,
			[EnumMember]
			Infer
		}

		[DataMember]
		public float Time { get; set; }

		[DataMember]
		public float Value { get; set; }

		[DataMember]
		public CurveInterpolationType InterpolationType { get; set; }

		[DataMember]
		public float SlopeIn { get; set; }

		[DataMember]
		public float SlopeOut { get; set; }

		[DataMember]
		public float WeightIn { get; set; }

		[DataMember]
		public float WeightOut { get; set; }

		[DataMember]
		public float VelocityIn { get; set; }

		[DataMember]
		public float VelocityOut { get; set; }
	}
}
