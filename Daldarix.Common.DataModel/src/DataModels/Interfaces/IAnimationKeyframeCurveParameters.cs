/*
 * Holds the curve shape around a keyframe as paired in and out values in three groups: tangent
 * rule and tangent, tension, and easing. It is cloneable, and all members are read-only.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    #region using

    using System;
    using System.Reflection;
    using Daldarix.Common.Base.Animation;
    using Daldarix.Common.Base.Types;

    #endregion

    [Obfuscation(Exclude = true)]
    public interface IAnimationKeyframeCurveParameters : ICloneable
    {
        #region pin and tangent properties
        /// <summary>
        /// Same enum type as the default tangent rules on IKeyframedAnimationDataModel.
        /// </summary>
        AnimationKeyframeTangentRule TangentRuleIn { get; }

        AnimationKeyframeTangentRule TangentRuleOut { get; }

        float TangentIn { get; }

        float TangentOut { get; }
        #endregion

        #region tension properties
        float TensionIn { get; }

        float TensionOut { get; }
        #endregion

        #region easing properties
        float EaseIn { get; }

        float EaseOut { get; }
        #endregion
    }
}
