/*
 * Holds one computed pose as two separate maps keyed by channel id, one for scalar values and one
 * for quaternions. The setters insert or overwrite, and the getters fall back to a default when
 * the id is absent. ContainsChannelValue checks both maps, so a channel that exists only as a
 * quaternion counts as present while GetChannelValue still returns the default for it.
 */
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.Animation.AnimationCore.Posers
{
    public class KeyframeAnimationPose : IAnimationKeyframeChannelData
    {
        private Dictionary<string, float> floatData = new Dictionary<string, float>();
        private Dictionary<string, Quaternion> quatData = new Dictionary<string, Quaternion>();

        public bool ContainsChannelValue(string channelId)
        {
            return floatData.ContainsKey(channelId) || quatData.ContainsKey(channelId);
        }

        public float GetChannelValue(string channelId, float defaultValue = 0.0f)
        {
            float value;
            if (floatData.TryGetValue(channelId, out value)) return value;
            return defaultValue;
        }

        public Quaternion GetChannelQuaternion(string channelId)
        {
            Quaternion value;
            if (quatData.TryGetValue(channelId, out value)) return value;
            // An absent quaternion channel yields an all-zero quaternion. This value is not a
            // valid rotation, and callers cannot tell it apart from stored data without calling
            // ContainsChannelValue first.
            return new Quaternion(0,0,0,0);
        }

        public void SetChannelValue(string channel, float value)
        {
            if (floatData.ContainsKey(channel))
                floatData[channel] = value;
            else
                floatData.Add(channel, value);
        }

        public void SetChannelQuaternion(string channel, Quaternion value)
        {
            if (quatData.ContainsKey(channel))
                quatData[channel] = value;
            else
                quatData.Add(channel, value);
        }
    }
}
