/*
 * Contract for values carrying animation curves keyed by animation set name, with a presence flag.
 */
using System.Collections.Generic;
using Daldarix.Exchange.Common.Types.Animation;

namespace Daldarix.Exchange.Common.Interfaces {
	public interface IAnimatableDataType
	{
		bool ContainsAnimationData { get; }

		IDictionary<string, AnimationCurveData> AnimationSetNameToAnimationCurveDataDictionary { get; set; }
	}
}
