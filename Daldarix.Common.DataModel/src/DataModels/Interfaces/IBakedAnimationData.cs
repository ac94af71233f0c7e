/*
 * Animation stored as samples at a samples-per-second rate, fetched by index, by time, or
 * interpolated at a time.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    public interface IBakedAnimationData
    {
        int SampleCount { get; }

        float SamplesPerSecond { get; }

        IAnimationKeyframeChannelSet GetSampleAtTime(float time);

        IAnimationKeyframeChannelSet GetSampleAtTimeInterpolated(float time);

        IAnimationKeyframeChannelSet GetSampleByIndex(int index);
    }
}
