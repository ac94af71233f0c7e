/*
 * Describes a keyframed animation, an animation that also carries visualization settings, with
 * default in and out tangent rules, a collection of keyframe data models, and read-only flags for
 * auto-keyframing, quaternion rotation and fixed timing.
 */
using System.Reflection;
using Daldarix.Common.Base.Animation;
using Daldarix.Common.DataModel.Base;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IKeyframedAnimationDataModel : IAnimationDataModel, IAnimationVisualizable
    {
        AnimationKeyframeTangentRule KeyframeTangentRuleIn { get; }
        AnimationKeyframeTangentRule KeyframeTangentRuleOut { get; }

        IObservableEnumerable<IAnimationKeyframeDataModel> AnimationKeyframes { get; }

        bool EnableAutoKeyframing { get; }
        bool EnableQuaternionRotation { get; }
        float LoopEndSegmentLength { get; }
        bool IsFixedTime { get; }
        string TimeZoneId { get; }
    }
}
