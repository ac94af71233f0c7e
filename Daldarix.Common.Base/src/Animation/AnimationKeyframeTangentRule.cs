using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.TypeConverters;

namespace Daldarix.Common.Base.Animation
{
    /// <summary>
    ///     Tangent modes for keyframes.
    /// </summary>
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumLocalizedConverter))]
    public enum AnimationKeyframeTangentRule
    {
        /// <summary>
        ///     Follows the general shape of the animation curve.
        /// </summary>
        [Description("EnumResources.EnumResource.AnimationKeyframeTangentRule_Smooth")]
        Smooth = 0,

        /// <summary>
        ///     Locks the tangent to a specific direction.
        /// </summary>
        [Description("EnumResources.EnumResource.AnimationKeyframeTangentRule_Linear")]
        Linear = 1,

        /// <summary>
        ///     Forces the tangent slope to be 0.
        /// </summary>
        [Description("EnumResources.EnumResource.AnimationKeyframeTangentRule_Flat")]
        Flat = 2,

        /// <summary>
        ///     The value of both the in and out tangents is held constant until the next keyframe is reached. The curve jumps at
        ///     that point.
        /// </summary>
        [Description("EnumResources.EnumResource.AnimationKeyframeTangentRule_Jump")]
        Jump = 3,

        /// <summary>
        ///     The tangent handles have a fixed width and may therefore overshoot their target keyframe.
        /// </summary>
        [Description("EnumResources.EnumResource.AnimationKeyframeTangentRule_Fixed")]
        Fixed = 4,

        /// <summary>
        ///     The in and out tangents are kept in line with each other.
        /// </summary>
        LinkedInOut = 5,

        /// <summary>
        ///     Like Smooth, with the tangents set automatically.
        /// </summary>
        AutoSmooth = 6,

        /// <summary>
        ///     No rule: what a set of channels reports when it has none. Never offered for selection.
        /// </summary>
        [Browsable(false)]
        Invalid = -1
    }
}
