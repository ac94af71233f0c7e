/*
 * Extends channel value access into a full channel set: it lists channel ids and returns,
 * registers and deregisters per-channel data objects. SetChannelQuaternion pairs with the
 * inherited GetChannelQuaternion, and the set also raises property change notifications and clones
 * through ICloneable.
 */
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationKeyframeChannelSet : IAnimationKeyframeChannelData, INotifyPropertyChanged, ICloneable
    {
        IEnumerable<string> GetChannelIds();
        IAnimationKeyframeChannel GetChannelData(string channelId);
        bool ContainsChannelData(string channelId);
        void RegisterChannelData(string channelId, IAnimationKeyframeChannel data);
        void DeregisterChannelData(string channelId);
        void SetChannelQuaternion(string channelID, Quaternion value);

    }
}
