/*
 * Keeps keyframe channel data keyed by string channel id. Channels are registered and deregistered
 * by id and their data objects fetched, while plain float values are checked, read and written
 * through separate methods.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Interfaces;

namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationKeyframeChannelSetDataModel : IBaseDataModel, ICloneableWithGuids
    {
        IEnumerable<string> GetChannelIds();

        IAnimationKeyframeChannel GetChannelData(string channelId);

        bool ContainsChannelData(string channelId);

        void RegisterChannelData(string channelId, IAnimationKeyframeChannel data);

        void DeregisterChannelData(string channelId);

        bool ContainsChannelValue(string channelId);

        float GetChannelValue(string channelId);

        void SetChannelValue(string channelId, float value);
    }
}
