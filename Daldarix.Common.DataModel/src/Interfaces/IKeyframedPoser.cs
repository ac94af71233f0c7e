/*
 * Extends IPoser by computing the keyframe channel data at a given time.
 */
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Interfaces
{
    public interface IKeyframedPoser : IPoser
    {
        IAnimationKeyframeChannelData ComputeChannelSetAtTime(float time);
    }
}
