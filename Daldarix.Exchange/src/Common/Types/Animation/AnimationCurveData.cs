using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Daldarix.Exchange.Common.Types.Animation
{
	/// <summary>
	/// The keys of one animated value within one animation set.
	/// </summary>
	[DataContract]
	public class AnimationCurveData
	{
		public AnimationCurveData()
		{
			Keys = new List<AnimationKeyData>();
		}

		[DataMember]
		public List<AnimationKeyData> Keys { get; private set; }
	}
}
