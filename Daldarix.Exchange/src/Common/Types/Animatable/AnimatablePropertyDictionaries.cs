/*
 * Holds three tables from channel id to animatable float, bool and integer values; each starts
 * empty and cannot be replaced.
 */
using System.Collections.Generic;

namespace Daldarix.Exchange.Common.Types.Animatable {
	public class AnimatablePropertyDictionaries {
		public IDictionary<string, AnimatableFloat> ChannelIdToFloat { get; } = new Dictionary<string, AnimatableFloat>();
		public IDictionary<string, AnimatableBool> ChannelIdToBool { get; } = new Dictionary<string, AnimatableBool>();
		public IDictionary<string, AnimatableInteger> ChannelIdToInteger { get; } = new Dictionary<string, AnimatableInteger>();
	}
}
