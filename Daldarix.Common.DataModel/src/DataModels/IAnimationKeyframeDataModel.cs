/*
 * A keyframe as an aimable world data model, holding its Time as a float, its channel set and a
 * Hidden flag.
 */
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationKeyframeDataModel : IWorldAimableDataModel
    {
        float Time { get; }
        IAnimationKeyframeChannelSet ChannelData { get; }
        bool Hidden { get; }
    }
}
