using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.Animation;

namespace Daldarix.Common.Interfaces.Animation
{
    [Obfuscation(Exclude = true)]
    public interface IAnimationSettings : INotifyPropertyChanged
    {

        /// <summary>
        /// default AnimationKeyframeTangentRule for In value in the motion editing window
        /// </summary>
        AnimationKeyframeTangentRule DefaultAnimationTangentRuleIn { get; set; }

        /// <summary>
        /// default AnimationKeyframeTangentRule for Out value in the motion editing window
        /// </summary>
        AnimationKeyframeTangentRule DefaultAnimationTangentRuleOut { get; set; }

        /// <summary>
        /// default AnimationKeyframeTensionValue when the keyframe tension is on
        /// </summary>
        float DefaultTensionIn { get; set; }


        /// <summary>
        /// default Out AnimationKeyframeTensionValue when the keyframe tension is on
        /// </summary>
        float DefaultTensionOut { get; set; }

        /// <summary>
        /// default AnimationKeyframeMotionEaseValue In when the motion ease is on
        /// </summary>
        float DefaultMotionEaseIn { get; set; }
        /// <summary>
        /// default AnimationKeyframeMotionEaseValue Out when the motion ease is on
        /// </summary>
        float DefaultMotionEaseOut { get; set; }

        /// <summary>
        /// default timeline max value
        /// </summary>
        double DefaultTimelineMaxDuration { get; }

        /// <summary>
        /// default animation full loop
        /// </summary>
        bool EnableLoopingByDefault { get; set; }

        /// <summary>
        /// Has no summary; it only toggles whether the advanced timeline options are shown.
        /// </summary>
        bool ShowAdvancedTimelineOptions { get; set; }

        /// <summary>
        /// determines if a keyframe is created automatically when a camera is added to a product or preset
        /// </summary>
        bool CanCreateAutoKeyframeForCameraSequence { get; set; }

        /// <summary>
        /// Persists the current defaults, so changes made through the setters are kept only after
        /// Save is called.
        /// </summary>
        void Save();
    }
}
