/*
 * Holds one keyframe's channel values and curve settings, keyed by channel id, along with a
 * set-wide pair of tangent rules that seed each channel SetChannelValue creates. Channels come in
 * whole through RegisterChannelData, or as bare floats through SetChannelValue, which builds the
 * channel and its curve parameters on first use. The SetAll methods push one curve setting into
 * every channel present. The GetPredominant methods read those settings back as the most frequent
 * value across channels. Clone gives a copy whose dictionary and channels are separate from the
 * source's.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Daldarix.Common.Base.Animation;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Base.General;

namespace Daldarix.Common.DataModel.DataModels
{
	[Serializable, Obfuscation(Exclude = true)]
	public class AnimationKeyframeChannelSet : BindableObject, IAnimationKeyframeChannelSet, ICloneable
	{
        /// <summary>
        /// Last rule passed to SetAllTangentRuleIn, copied into channels SetChannelValue creates
        /// later; tension and ease have no such field, so new channels start those at 0.
        /// </summary>
        private AnimationKeyframeTangentRule tangentRuleIn;
        private AnimationKeyframeTangentRule tangentRuleOut;
        private Dictionary<string, IAnimationKeyframeChannel> channelIdToChannelDataDictionary = new Dictionary<string, IAnimationKeyframeChannel>();

        public IEnumerable<string> GetChannelIds()
        {
            // Returns a snapshot list rather than the live key collection, so a caller may
            // register or deregister channels while iterating the result.
            return new List<string>(channelIdToChannelDataDictionary.Keys);
        }

        public IAnimationKeyframeChannel GetChannelData(string channelId)
        {
            // Unlike GetChannelValue, an unknown id throws KeyNotFoundException here.
            return channelIdToChannelDataDictionary[channelId];
        }

        public bool ContainsChannelData(string channelId)
        {
            return channelIdToChannelDataDictionary.ContainsKey(channelId);
        }

        public void RegisterChannelData(string channelId, IAnimationKeyframeChannel data)
        {
            // Throws ArgumentException if the id is already present; deregister first to replace a
            // channel.
            channelIdToChannelDataDictionary.Add(channelId, data);
        }

        public void DeregisterChannelData(string channelId)
        {
            // Removing an id that is not present does nothing.
            channelIdToChannelDataDictionary.Remove(channelId);
        }

        public bool ContainsChannelValue(string channelId)
        {
            // Checks the same dictionary as ContainsChannelData, so both give the same answer for
            // any id.
            return channelIdToChannelDataDictionary.ContainsKey(channelId);
        }

        public float GetChannelValue(string channelId, float defaultValue = 0.0f)
        {
            // A missing id yields defaultValue instead of throwing, so BakedAnimationData's
            // interpolation reads 0 for a channel the later sample lacks.
            if (!channelIdToChannelDataDictionary.TryGetValue(channelId, out var channel))
                return defaultValue;

            return channel.Value;
        }

        public Quaternion GetChannelQuaternion(string channelId)
        {
            // The id is ignored and each call gets a new quaternion with all four components zero,
            // which is not the identity rotation.
            return new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Like GetChannelQuaternion, a keyframe's channel set keeps no quaternions.
        /// </summary>
        public void SetChannelQuaternion(string channelID, Quaternion value)
        {
        }

        public void SetChannelValue(string channelId, float value)
        {
            // A new id gets an AnimationKeyframeChannel whose curve parameters take the stored
            // tangent rules. An existing id keeps its curve parameters and only has its value
            // replaced, which needs it to be an AnimationKeyframeChannel or the cast throws
            // InvalidCastException.
            if (!channelIdToChannelDataDictionary.ContainsKey(channelId))
            {
                var data = new AnimationKeyframeChannel();
                data.CurveParameters = new AnimationKeyframeCurveParameters
                {
                    TangentRuleIn = tangentRuleIn,
                    TangentRuleOut = tangentRuleOut,
                };
                channelIdToChannelDataDictionary.Add(channelId, data);
            }

            ((AnimationKeyframeChannel)channelIdToChannelDataDictionary[channelId]).Value = value;
        }

        public void SetAllTangentRuleIn(AnimationKeyframeTangentRule rule)
        {
            // Storing the rule first makes channels created later by SetChannelValue match those
            // updated in the loop.
            tangentRuleIn = rule;

            // The loop changes channel properties, not the dictionary, so enumerating Keys stays
            // valid; every CurveParameters must be an AnimationKeyframeCurveParameters or the cast
            // throws.
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                ((AnimationKeyframeCurveParameters)channelIdToChannelDataDictionary[channelId].CurveParameters).TangentRuleIn = rule;
            }
        }

        public void SetAllTangentRuleOut(AnimationKeyframeTangentRule rule)
        {
            // Outgoing counterpart of SetAllTangentRuleIn, also stored for later channels.
            tangentRuleOut = rule;

            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                ((AnimationKeyframeCurveParameters)channelIdToChannelDataDictionary[channelId].CurveParameters).TangentRuleOut = rule;
            }
        }

        /// <summary>
        /// Tension is not stored, so a channel added afterwards by SetChannelValue starts at 0
        /// rather than this value.
        /// </summary>
        public void SetAllTensionIn(float tension)
        {
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                ((AnimationKeyframeCurveParameters)channelIdToChannelDataDictionary[channelId].CurveParameters).TensionIn = tension;
            }
        }

        public void SetAllTensionOut(float tension)
        {
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                ((AnimationKeyframeCurveParameters)channelIdToChannelDataDictionary[channelId].CurveParameters).TensionOut = tension;
            }
        }

        /// <summary>
        /// Ease follows the tension pattern: applied to current channels only.
        /// </summary>
        public void SetAllEaseIn(float ease)
        {
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                ((AnimationKeyframeCurveParameters)channelIdToChannelDataDictionary[channelId].CurveParameters).EaseIn = ease;
            }
        }

        public void SetAllEaseOut(float ease)
        {
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                ((AnimationKeyframeCurveParameters)channelIdToChannelDataDictionary[channelId].CurveParameters).EaseOut = ease;
            }
        }

        public AnimationKeyframeTangentRule GetPredominantTangentRuleIn()
        {
            // Invalid is seeded with count 0, so an empty set returns Invalid.
            AnimationKeyframeTangentRule ret = AnimationKeyframeTangentRule.Invalid;
            Dictionary<AnimationKeyframeTangentRule, int> tangentRuleCounts =
                new Dictionary<AnimationKeyframeTangentRule, int>();

            tangentRuleCounts.Add(ret, 0);
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                // Channels whose rule is Invalid add to the seeded entry and can make Invalid the
                // result.
                AnimationKeyframeTangentRule tangentRule = channelIdToChannelDataDictionary[channelId].CurveParameters.TangentRuleIn;
                if (!tangentRuleCounts.ContainsKey(tangentRule))
                {
                    tangentRuleCounts.Add(tangentRule, 0);
                }

                tangentRuleCounts[tangentRule]++;

                // Strictly greater means a tie keeps the value that reached that count first:
                // rules A, B, B give A after the first channel (1 > 0), keep A on the second (1 is
                // not > 1), then B at 2; A, B alone return A.
                if (tangentRuleCounts[tangentRule] > tangentRuleCounts[ret])
                {
                    ret = tangentRule;
                }
            }

            return ret;
        }

        /// <summary>
        /// Same counting as GetPredominantTangentRuleIn, applied to TangentRuleOut.
        /// </summary>
        public AnimationKeyframeTangentRule GetPredominantTangentRuleOut()
        {
            AnimationKeyframeTangentRule ret = AnimationKeyframeTangentRule.Invalid;
            Dictionary<AnimationKeyframeTangentRule, int> tangentRuleCounts =
                new Dictionary<AnimationKeyframeTangentRule, int>();

            tangentRuleCounts.Add(ret, 0);
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                AnimationKeyframeTangentRule tangentRule = channelIdToChannelDataDictionary[channelId].CurveParameters.TangentRuleOut;
                if (!tangentRuleCounts.ContainsKey(tangentRule))
                {
                    tangentRuleCounts.Add(tangentRule, 0);
                }

                tangentRuleCounts[tangentRule]++;

                if (tangentRuleCounts[tangentRule] > tangentRuleCounts[ret])
                {
                    ret = tangentRule;
                }
            }

            return ret;
        }

        public float GetPredominantTensionIn()
        {
            float ret = 0.0f;
            Dictionary<float, int> tensionCounts = new Dictionary<float, int>();

            // Seeding 0 makes 0 the result for an empty set; channels with tension 0 increment
            // that same entry.
            tensionCounts.Add(ret, 0);
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                float tension = channelIdToChannelDataDictionary[channelId].CurveParameters.TensionIn;
                // Float keys compare exactly, so values differing only in the last bit are counted
                // apart.
                if (!tensionCounts.ContainsKey(tension))
                {
                    tensionCounts.Add(tension, 0);
                }

                tensionCounts[tension]++;

                if (tensionCounts[tension] > tensionCounts[ret])
                {
                    ret = tension;
                }
            }

            return ret;
        }

        public float GetPredominantTensionOut()
        {
            float ret = 0.0f;
            Dictionary<float, int> tensionCounts = new Dictionary<float, int>();

            tensionCounts.Add(ret, 0);
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                float tension = channelIdToChannelDataDictionary[channelId].CurveParameters.TensionOut;
                if (!tensionCounts.ContainsKey(tension))
                {
                    tensionCounts.Add(tension, 0);
                }

                tensionCounts[tension]++;

                if (tensionCounts[tension] > tensionCounts[ret])
                {
                    ret = tension;
                }
            }

            return ret;
        }

        public float GetPredominantEaseIn()
        {
            // Ease uses the same counting, also returning 0 for an empty set.
            float ret = 0.0f;
            Dictionary<float, int> easeCounts = new Dictionary<float, int>();

            easeCounts.Add(ret, 0);
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                float ease = channelIdToChannelDataDictionary[channelId].CurveParameters.EaseIn;
                if (!easeCounts.ContainsKey(ease))
                {
                    easeCounts.Add(ease, 0);
                }

                easeCounts[ease]++;

                if (easeCounts[ease] > easeCounts[ret])
                {
                    ret = ease;
                }
            }

            return ret;
        }

        public float GetPredominantEaseOut()
        {
            float ret = 0.0f;
            Dictionary<float, int> easeCounts = new Dictionary<float, int>();

            easeCounts.Add(ret, 0);
            foreach (var channelId in channelIdToChannelDataDictionary.Keys)
            {
                float ease = channelIdToChannelDataDictionary[channelId].CurveParameters.EaseOut;
                if (!easeCounts.ContainsKey(ease))
                {
                    easeCounts.Add(ease, 0);
                }

                easeCounts[ease]++;

                if (easeCounts[ease] > easeCounts[ret])
                {
                    ret = ease;
                }
            }

            return ret;
        }

        public void Clear()
        {
            // Only channels are removed; the stored tangent rules stay and still seed channels
            // added next.
            channelIdToChannelDataDictionary.Clear();
        }

        public object Clone()
        {
            // MemberwiseClone copies the tangent rule fields but would share the dictionary, so it
            // is replaced below.
            var clone = (AnimationKeyframeChannelSet)MemberwiseClone();

            clone.channelIdToChannelDataDictionary = new Dictionary<string, IAnimationKeyframeChannel>();
            foreach (var v in channelIdToChannelDataDictionary.Keys)
            {
                // Each channel is copied through its own Clone instead of being shared by
                // reference.
                clone.channelIdToChannelDataDictionary.Add(v, (IAnimationKeyframeChannel)channelIdToChannelDataDictionary[v].Clone());
            }

            return clone;
        }
    }
}
