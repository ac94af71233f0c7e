/*
 * Float channels of a keyframe looked up by string id. GetChannelValue takes a defaultValue that
 * is 0.0f unless the caller passes another.
 */
using Daldarix.Common.Base.Types;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationKeyframeChannelData
    {
        bool ContainsChannelValue(string channelId);
        float GetChannelValue(string channelId, float defaultValue = 0.0f);
        Quaternion GetChannelQuaternion(string channelId);

        void SetChannelValue(string channelId, float value);
    }
}
