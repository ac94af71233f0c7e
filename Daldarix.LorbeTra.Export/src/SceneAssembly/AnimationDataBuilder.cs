using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Exchange.Common.Types.Animatable;
using Daldarix.Exchange.Common.Types.Animation;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.LorbeTra.Export.SceneAssembly
{
    /// <summary>
    /// Carries the keyframed animation channels of the data models over to the animation curves of
    /// exchange values, one curve per animation, keyed by the animation's name as its animation set.
    /// </summary>
    public class AnimationDataBuilder
    {
        private const string HueSuffix = "-Hue";
        private const string SaturationSuffix = "-Saturation";
        private const string ValueSuffix = "-Value";
        private const string AlphaSuffix = "-Alpha";

        /// <summary>
        /// Splits an affine matrix into translation, scale (the row lengths, a mirror put into the
        /// y scale) and the rotation left once the scale is divided out.
        /// </summary>
        public static void DecompAffine(Matrix34 matrix, ref Quaternion q, ref Float3 tra, ref Float3 scl)
        {
            Float3 rotation;
            Matrix34.Decompose(matrix, out tra, out scl, out rotation);

            Matrix34 rotationMatrix = matrix;
            if (scl.Y < 0)
            {
                rotationMatrix.b = rotationMatrix.b * -1f;
            }
            q = Quaternion.Normalize(new Quaternion(rotationMatrix));
        }

        /// <summary>
        /// The matrix becomes the inheritable transformation. The animations of the object are
        /// exported as animation nodes of their own, sampled against this transformation.
        /// </summary>
        public void BuildLocalTransformationAnimationData(LocalTransformationData localTransformationData, Daldarix.Exchange.Common.Types.Matrix34 matrix, IEnumerable<IAnimationDataModel> animations)
        {
            localTransformationData.InheritableTransformationMatrix.DefaultValue = matrix;
        }

        /// <summary>
        /// Adds a curve per keyframed animation that keys the channel; a value the channel lacks is
        /// read as defaultValue.
        /// </summary>
        public void BuildAnimationData(AnimatableFloat animatableFloat, string channelId, float defaultValue, IEnumerable<IAnimationDataModel> animations)
        {
            foreach (IKeyframedAnimationDataModel animation in animations.OfType<IKeyframedAnimationDataModel>())
            {
                AddCurve(animatableFloat, animation, channelId, defaultValue);
            }
        }

        /// <summary>
        /// Adds the hue, saturation, value and alpha curves of the colour channels with the prefix.
        /// Once any is animated the colour is in HSVA, its default value included.
        /// </summary>
        public void BuildHsvaColorAnimationData(AnimatableFloat4 animatableFloat4, string channelIdPrefix, float defaultValue, IEnumerable<IAnimationDataModel> animations)
        {
            bool animated = false;
            foreach (IKeyframedAnimationDataModel animation in animations.OfType<IKeyframedAnimationDataModel>())
            {
                animated |= AddCurve(animatableFloat4.X, animation, channelIdPrefix + HueSuffix, defaultValue);
                animated |= AddCurve(animatableFloat4.Y, animation, channelIdPrefix + SaturationSuffix, defaultValue);
                animated |= AddCurve(animatableFloat4.Z, animation, channelIdPrefix + ValueSuffix, defaultValue);
                animated |= AddCurve(animatableFloat4.W, animation, channelIdPrefix + AlphaSuffix, defaultValue);
            }

            if (animated && animatableFloat4.ColorMode != AnimatableFloat4.ColorModes.Hsva)
            {
                Daldarix.Exchange.Common.Types.Float4 rgba = animatableFloat4.DefaultValue;
                ColorHSVA hsva = new ColorHSVA(new Color4F(rgba.X, rgba.Y, rgba.Z, rgba.W));
                animatableFloat4.DefaultValue = new Daldarix.Exchange.Common.Types.Float4(hsva.Hue, hsva.Saturation, hsva.Value, hsva.Alpha);
                animatableFloat4.ColorMode = AnimatableFloat4.ColorModes.Hsva;
            }
        }

        /// <summary>
        /// One key per keyframe that holds the channel, in time order; the reader infers the
        /// tangents. Returns false when no keyframe holds it.
        /// </summary>
        private static bool AddCurve(AnimatableFloat animatableFloat, IKeyframedAnimationDataModel animation, string channelId, float defaultValue)
        {
            AnimationCurveData curve = new AnimationCurveData();
            foreach (IAnimationKeyframeDataModel keyframe in animation.AnimationKeyframes.OrderBy(k => k.Time))
            {
                if (keyframe.ChannelData != null && keyframe.ChannelData.ContainsChannelValue(channelId))
                {
                    curve.Keys.Add(new AnimationKeyData
                    {
                        Time = keyframe.Time,
                        Value = keyframe.ChannelData.GetChannelValue(channelId, defaultValue),
                        InterpolationType = AnimationKeyData.CurveInterpolationType.Infer
                    });
                }
            }

            if (curve.Keys.Count == 0)
            {
                return false;
            }

            animatableFloat.AnimationSetNameToAnimationCurveDataDictionary[animation.Name] = curve;
            return true;
        }
    }
}
