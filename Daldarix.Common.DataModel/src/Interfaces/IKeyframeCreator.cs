/*
 * Declares keyframe creation for animatable data models. It writes their state at a given time
 * either into a new keyframed animation, returned through the out parameter, or into an existing
 * one. It also reports whether a named parameter is animated.
 */
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IKeyframeCreator
    {
        void UpdateAnimatedDataModelAtTime(IAnimatableDataModel animationDataModel, float animationTime, out IKeyframedAnimationDataModel newAnimationDataModel);

        void UpdateAnimatedDataModelAtTimeInAnimation(IAnimatableDataModel dataSource, float animationTime, IKeyframedAnimationDataModel animationDataModel);

        bool IsParameterAnimated(IAnimatableDataModel animationDataModel, string parameter);
    }
}
