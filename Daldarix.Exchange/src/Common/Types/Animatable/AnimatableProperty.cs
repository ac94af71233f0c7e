/*
 * Base for animatable values: holds a dictionary from animation set name to curve data and derives
 * the animated flag from it.
 */
using Daldarix.Exchange.Common.Types.Animation;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Daldarix.Exchange.Common.Interfaces;

namespace Daldarix.Exchange.Common.Types.Animatable
{
    [DataContract]
    public abstract class AnimatableProperty : IAnimatableDataType
    {
        [DataMember]
        public IDictionary<string, AnimationCurveData> AnimationSetNameToAnimationCurveDataDictionary { get; set; }

        public bool ContainsAnimationData
        {
            get
            {
                // A null dictionary, possible through the public setter, counts as not animated,
                // and so does an empty one.
                return AnimationSetNameToAnimationCurveDataDictionary != null && AnimationSetNameToAnimationCurveDataDictionary.Keys.Count > 0;
            }
        }

        protected AnimatableProperty()
        {
            AnimationSetNameToAnimationCurveDataDictionary = new Dictionary<string, AnimationCurveData>();
        }
    }
}
