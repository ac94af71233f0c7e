/*
 * Holds a default Matrix34 plus optional sequences of sampled matrices keyed by animation set
 * name, with a sample rate of 60 per second unless changed.
 */
using System.Collections.Generic;

namespace Daldarix.Exchange.Common.Types.Animatable
{
	public class AnimatableMatrix34
	{
		public Matrix34 DefaultValue { get; set; }
		public IDictionary<string, IList<Matrix34>> AnimationSetNameToMatrixSequenceDictionary { get; set; }
		public float MatrixSamplesPerSecond { get; set; }
		/// <summary>
		/// True only when the dictionary is non-null and holds at least one set; ToString then
		/// appends " (Animated)".
		/// </summary>
		public bool ContainsAnimationData { get { return (AnimationSetNameToMatrixSequenceDictionary != null) && (AnimationSetNameToMatrixSequenceDictionary.Keys.Count > 0); } }

		public AnimatableMatrix34()
		{
			AnimationSetNameToMatrixSequenceDictionary = new Dictionary<string, IList<Matrix34>>();
			MatrixSamplesPerSecond = 60.0f;
		}

		public override string ToString()
		{
			return string.Format("{0}{1}", DefaultValue, (ContainsAnimationData ? " (Animated)" : string.Empty));
		}
	}
}
