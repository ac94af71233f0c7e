/*
 * Stores a Matrix34 transform as nine animation channels under a prefix: translation, Euler
 * rotation and scale, each on X, Y and Z. Reading decomposes the previous matrix and overrides
 * each part that has a channel, with a single "-Quaternion" channel taking precedence over the
 * three rotation angles. Writing decomposes the new matrix and writes all nine channels. When the
 * set already holds translate data, the angles are first shifted to lie within half a turn of the
 * stored ones, so successive keys do not jump by a full turn.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.DataModels.ChannelSetExtensions
{
    public static class ChannelSetExtensionMatrix34
    {
        /// <summary>
        /// Suffixes are appended to the caller's prefix; for example, "Obj" + "-TranslateX" gives
        /// "Obj-TranslateX". IsRotationChannel relies on the rotation suffixes being "-Rotate" plus
        /// one letter.
        /// </summary>
        const string   translateXSuffix = "-TranslateX";

        const string   translateYSuffix = "-TranslateY";

        const string   translateZSuffix = "-TranslateZ";

        const string   rotateXSuffix    = "-RotateX";

        const string   rotateYSuffix    = "-RotateY";

        const string   rotateZSuffix    = "-RotateZ";


        static readonly string[] rotationSuffices =
        {
            rotateXSuffix, rotateYSuffix, rotateZSuffix
        };

        const string scaleXSuffix    = "-ScaleX";

        const string scaleYSuffix    = "-ScaleY";

        const string scaleZSuffix    = "-ScaleZ";


        /// <summary>
        /// Matches ids whose last seven characters are "Rotate" plus one more character. For
        /// example, "Obj-RotateX" has length 11, so the six characters from index 4 are "Rotate"
        /// and it matches, while "Obj-ScaleX" gives "-Scale" and does not. Ids shorter than 8
        /// characters return false, so a bare "RotateX" is not matched.
        /// </summary>
        public static bool IsRotationChannel(string channelId)
        {
            if (channelId.Length < 8)
                return false;
            
            return channelId.Substring(channelId.Length - 7, 6) == "Rotate";
        }

        /// <summary>
        /// Only the translate-X channel is checked as the marker that matrix channels exist for
        /// this prefix.
        /// </summary>
        public static bool HasMatrixData(this IAnimationKeyframeChannelData channelSet, string channelIdPrefix)
        {
            return channelSet.ContainsChannelValue(channelIdPrefix + translateXSuffix);
        }

        public static Matrix34 GetMatrix34(this IAnimationKeyframeChannelData channelSet, string channelIdPrefix,
                                           Matrix34 previousValue)
        {
            Float3 translate;
            Float3 rotate;
            Float3 scale;

            // Decompose hands back the angles in z, x, y argument order, and both Compose calls
            // below take them in the same order, so a key with no channels is recomposed from
            // previousValue's own parts.
            Matrix34.Decompose(previousValue, out translate, out scale,
                               out rotate.z, out rotate.x, out rotate.y);

            if (channelSet.ContainsChannelValue(channelIdPrefix + translateXSuffix))
            {
                translate.X = channelSet.GetChannelValue(channelIdPrefix + translateXSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + translateYSuffix))
            {
                translate.Y = channelSet.GetChannelValue(channelIdPrefix + translateYSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + translateZSuffix))
            {
                translate.Z = channelSet.GetChannelValue(channelIdPrefix + translateZSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + scaleXSuffix))
            {
                scale.X = channelSet.GetChannelValue(channelIdPrefix + scaleXSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + scaleYSuffix))
            {
                scale.Y = channelSet.GetChannelValue(channelIdPrefix + scaleYSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + scaleZSuffix))
            {
                scale.Z = channelSet.GetChannelValue(channelIdPrefix + scaleZSuffix, 0);
            }

            // When a quaternion channel exists, it supplies the whole rotation and any RotateX,
            // RotateY and RotateZ channels are ignored; the translation and scale overrides above
            // still apply.
            if (channelSet.ContainsChannelValue(channelIdPrefix + "-Quaternion"))
            {
                Quaternion q = channelSet.GetChannelQuaternion(channelIdPrefix + "-Quaternion");
                return Matrix34.Compose(translate, scale, q);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + rotateXSuffix))
            {
                rotate.X = channelSet.GetChannelValue(channelIdPrefix + rotateXSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + rotateYSuffix))
            {
                rotate.Y = channelSet.GetChannelValue(channelIdPrefix + rotateYSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + rotateZSuffix))
            {
                rotate.Z = channelSet.GetChannelValue(channelIdPrefix + rotateZSuffix, 0);
            }

            // Angles without channels keep the values decomposed from previousValue.
            return Matrix34.Compose(translate, scale, rotate.z, rotate.x, rotate.y);
        }

        /// <summary>
        /// The incremental path is chosen by ContainsChannelData on translate-X, not by
        /// ContainsChannelValue as in the readers. Without that data, the freshly decomposed angles
        /// are written as they are, with no shifting.
        /// </summary>
        public static void SetMatrix34(this IAnimationKeyframeChannelSet channelSet, string channelIdPrefix,
                                       Matrix34 value)
        {
            if (channelSet.ContainsChannelData(channelIdPrefix + translateXSuffix))
            {
                UpdateMatrix34Incremental(channelSet, channelIdPrefix, value);
                return;
            }

            Float3 translate;
            Float3 rotate;
            Float3 scale;

            Matrix34.Decompose(value, out translate, out scale,
                               out rotate.z, out rotate.x, out rotate.y);

            channelSet.SetChannelValue(channelIdPrefix + translateXSuffix, translate.x);
            channelSet.SetChannelValue(channelIdPrefix + translateYSuffix, translate.y);
            channelSet.SetChannelValue(channelIdPrefix + translateZSuffix, translate.z);

            channelSet.SetChannelValue(channelIdPrefix + rotateXSuffix, rotate.x);
            channelSet.SetChannelValue(channelIdPrefix + rotateYSuffix, rotate.y);
            channelSet.SetChannelValue(channelIdPrefix + rotateZSuffix, rotate.z);

            channelSet.SetChannelValue(channelIdPrefix + scaleXSuffix, scale.x);
            channelSet.SetChannelValue(channelIdPrefix + scaleYSuffix, scale.y);
            channelSet.SetChannelValue(channelIdPrefix + scaleZSuffix, scale.z);
        }

        /// <summary>
        /// Reads the stored components, starting each at Float3.Origin where a channel is missing,
        /// and decomposes the new matrix. It then shifts each new angle by whole turns until it
        /// lies within half a turn of the stored angle, and overwrites all nine channels.
        /// </summary>
        static void UpdateMatrix34Incremental(IAnimationKeyframeChannelSet channelSet,
                                              string channelIdPrefix, Matrix34 value)
        {
            Float3 oldTranslate = Float3.Origin;
            Float3 oldRotate    = Float3.Origin;
            Float3 oldScale     = Float3.Origin;

            if (channelSet.ContainsChannelValue(channelIdPrefix + translateXSuffix))
            {
                oldTranslate.X = channelSet.GetChannelValue(channelIdPrefix + translateXSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + translateYSuffix))
            {
                oldTranslate.Y = channelSet.GetChannelValue(channelIdPrefix + translateYSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + translateZSuffix))
            {
                oldTranslate.Z = channelSet.GetChannelValue(channelIdPrefix + translateZSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + rotateXSuffix))
            {
                oldRotate.X = channelSet.GetChannelValue(channelIdPrefix + rotateXSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + rotateYSuffix))
            {
                oldRotate.Y = channelSet.GetChannelValue(channelIdPrefix + rotateYSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + rotateZSuffix))
            {
                oldRotate.Z = channelSet.GetChannelValue(channelIdPrefix + rotateZSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + scaleXSuffix))
            {
                oldScale.X = channelSet.GetChannelValue(channelIdPrefix + scaleXSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + scaleYSuffix))
            {
                oldScale.Y = channelSet.GetChannelValue(channelIdPrefix + scaleYSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + scaleZSuffix))
            {
                oldScale.Z = channelSet.GetChannelValue(channelIdPrefix + scaleZSuffix, 0);
            }

            Float3 newTranslate;
            Float3 newRotate;
            Float3 newScale;

            Matrix34.Decompose(value, out newTranslate, out newScale,
                               out newRotate.z, out newRotate.x, out newRotate.y);

            // For example, take a stored Z of 3.0 and a decomposed Z of -3.0. Since -3.0 is below
            // 3.0 - π ≈ -0.14, 2π is added, giving about 3.28, which lies within half a turn of
            // 3.0. That value is written instead of -3.0, a step of 0.28 rather than 6. The loops
            // repeat, so a stored angle several turns away pulls the new one by as many turns.
            float HALF_TURN = (float) System.Math.PI;

            while (newRotate.z < oldRotate.z - HALF_TURN) newRotate.z += (float) System.Math.PI * 2.0f;
            while (newRotate.z > oldRotate.z + HALF_TURN) newRotate.z -= (float) System.Math.PI * 2.0f;

            while (newRotate.y < oldRotate.y - HALF_TURN) newRotate.y += (float) System.Math.PI * 2.0f;
            while (newRotate.y > oldRotate.y + HALF_TURN) newRotate.y -= (float) System.Math.PI * 2.0f;

            while (newRotate.x < oldRotate.x - HALF_TURN) newRotate.x += (float) System.Math.PI * 2.0f;
            while (newRotate.x > oldRotate.x + HALF_TURN) newRotate.x -= (float) System.Math.PI * 2.0f;


            // Translation and scale are written straight from the new decomposition; only the
            // angles are adjusted.
            channelSet.SetChannelValue(channelIdPrefix + translateXSuffix, newTranslate.x);
            channelSet.SetChannelValue(channelIdPrefix + translateYSuffix, newTranslate.y);
            channelSet.SetChannelValue(channelIdPrefix + translateZSuffix, newTranslate.z);

            channelSet.SetChannelValue(channelIdPrefix + rotateXSuffix, newRotate.x);
            channelSet.SetChannelValue(channelIdPrefix + rotateYSuffix, newRotate.y);
            channelSet.SetChannelValue(channelIdPrefix + rotateZSuffix, newRotate.z);

            channelSet.SetChannelValue(channelIdPrefix + scaleXSuffix, newScale.x);
            channelSet.SetChannelValue(channelIdPrefix + scaleYSuffix, newScale.y);
            channelSet.SetChannelValue(channelIdPrefix + scaleZSuffix, newScale.z);
        }
    }
}
