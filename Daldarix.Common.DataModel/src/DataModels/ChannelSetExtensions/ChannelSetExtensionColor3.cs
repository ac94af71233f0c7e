/*
 * Stores colors in animation channels named by a caller-given prefix plus a component suffix; for
 * example, prefix "Light" gives "Light-Hue". The setters always write hue, saturation and value.
 * The getters take red, green and blue directly only when all three RGB channels exist, and
 * otherwise build an HSV color from the previous value and override each HSV component whose
 * channel is present. A color written by these setters is therefore read back through the HSV path
 * unless RGB channels were also written under the same prefix. The Color3 and Color3F classes
 * repeat the same logic for the two color types.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.DataModels.ChannelSetExtensions
{
    public static class ChannelSetExtensionColor3
    {
        /// <summary>
        /// The suffixes are appended directly to the prefix, so the prefix passed to the setter
        /// must match the one passed to the getter exactly.
        /// </summary>
        private const string hueSuffix = "-Hue";
        private const string saturationSuffix = "-Saturation";
        private const string valueSuffix = "-Value";
        private const string redSuffix = "-Red";
        private const string greenSuffix = "-Green";
        private const string blueSuffix = "-Blue";

        public static Color3 GetColor3(this IAnimationKeyframeChannelData channelSet, string channelIdPrefix, Color3 previousValue)
        {
            // All three RGB channels must be present. If only some exist, for example red and
            // green, they are ignored and the HSV path below is used instead.
            if (channelSet.ContainsChannelValue(channelIdPrefix + redSuffix)
                && channelSet.ContainsChannelValue(channelIdPrefix + greenSuffix)
                && channelSet.ContainsChannelValue(channelIdPrefix + blueSuffix)
            )
            {
                // Fast path for RGB stored colors -- no conversions, might be more accurate
                var color3F = new Color3F
                {
                    R = channelSet.GetChannelValue(channelIdPrefix + redSuffix, 0),
                    G = channelSet.GetChannelValue(channelIdPrefix + greenSuffix, 0),
                    B = channelSet.GetChannelValue(channelIdPrefix + blueSuffix, 0)
                };
                return new Color3(color3F);
            }
            else
            {
                // Starting from the previous value lets a partial HSV set work: if only "-Hue"
                // exists, saturation and value keep the previous color's components. If none of
                // the HSV channels exist, the result is the previous color converted to HSV and
                // back.
                var hsvColor = new ColorHSVA(previousValue, 1.0f);
                if (channelSet.ContainsChannelValue(channelIdPrefix + hueSuffix))
                {
                    hsvColor.Hue = channelSet.GetChannelValue(channelIdPrefix + hueSuffix, 0);
                }
                if (channelSet.ContainsChannelValue(channelIdPrefix + saturationSuffix))
                {
                    hsvColor.Saturation = channelSet.GetChannelValue(channelIdPrefix + saturationSuffix, 0);
                }
                if (channelSet.ContainsChannelValue(channelIdPrefix + valueSuffix))
                {
                    hsvColor.Value = channelSet.GetChannelValue(channelIdPrefix + valueSuffix, 0);
                }

                // Alpha was fixed at 1.0 when the HSV color was built and is dropped here, so only
                // the three color components matter.
                return hsvColor.ToColor3();
            }
        }

        /// <summary>
        /// Only HSV channels are written, and any RGB channels already in the set are left
        /// unchanged. Because GetColor3 prefers RGB when all three are present, existing RGB
        /// channels under this prefix would take priority over the values written here.
        /// </summary>
        public static void SetColor3(this IAnimationKeyframeChannelSet channelSet, string channelIdPrefix, Color3 value)
        {
            var hsvColor = new ColorHSVA(value, 1.0f);
            channelSet.SetChannelValue(channelIdPrefix + hueSuffix, hsvColor.Hue);
            channelSet.SetChannelValue(channelIdPrefix + saturationSuffix, hsvColor.Saturation);
            channelSet.SetChannelValue(channelIdPrefix + valueSuffix, hsvColor.Value);
        }
    }

    /// <summary>
    /// Same channel layout and lookup order as ChannelSetExtensionColor3, but it works on Color3F
    /// and passes through Color4F to reach ColorHSVA.
    /// </summary>
    public static class ChannelSetExtensionColor3F
    {
        private const string hueSuffix = "-Hue";
        private const string saturationSuffix = "-Saturation";
        private const string valueSuffix = "-Value";
        private const string redSuffix = "-Red";
        private const string greenSuffix = "-Green";
        private const string blueSuffix = "-Blue";

        public static Color3F GetColor3F(this IAnimationKeyframeChannelData channelSet, string channelIdPrefix, Color3F previousValue)
        {
            if (channelSet.ContainsChannelValue(channelIdPrefix + redSuffix)
                && channelSet.ContainsChannelValue(channelIdPrefix + greenSuffix)
                && channelSet.ContainsChannelValue(channelIdPrefix + blueSuffix)
            )
            {
                // In the RGB path the channel floats are returned as they are, with no HSV round
                // trip, so no conversion rounding is applied.
                return new Color3F
                {
                    R = channelSet.GetChannelValue(channelIdPrefix + redSuffix, 0),
                    G = channelSet.GetChannelValue(channelIdPrefix + greenSuffix, 0),
                    B = channelSet.GetChannelValue(channelIdPrefix + blueSuffix, 0)
                };
            }
            else
            {
                var hsvColor = new ColorHSVA(new Color4F(previousValue, 1.0f));
                // Alpha is set to 1.0 again after construction, and ToColor3F then drops it.
                hsvColor.Alpha = 1.0f;
                if (channelSet.ContainsChannelValue(channelIdPrefix + hueSuffix))
                {
                    hsvColor.Hue = channelSet.GetChannelValue(channelIdPrefix + hueSuffix, 0);
                }
                if (channelSet.ContainsChannelValue(channelIdPrefix + saturationSuffix))
                {
                    hsvColor.Saturation = channelSet.GetChannelValue(channelIdPrefix + saturationSuffix, 0);
                }
                if (channelSet.ContainsChannelValue(channelIdPrefix + valueSuffix))
                {
                    hsvColor.Value = channelSet.GetChannelValue(channelIdPrefix + valueSuffix, 0);
                }

                // Converts the merged HSV values back to Color3F, so components from the previous
                // value still go through the HSV round trip.
                return hsvColor.ToColor3F();
            }
        }

        public static void SetColor3F(this IAnimationKeyframeChannelSet channelSet, string channelIdPrefix, Color3F value)
        {
            // The Color3F is wrapped in an opaque Color4F only because ColorHSVA is built from a
            // four-component color here; alpha is never stored.
            var hsvColor = new ColorHSVA(new Color4F(value, 1.0f));
            channelSet.SetChannelValue(channelIdPrefix + hueSuffix, hsvColor.Hue);
            channelSet.SetChannelValue(channelIdPrefix + saturationSuffix, hsvColor.Saturation);
            channelSet.SetChannelValue(channelIdPrefix + valueSuffix, hsvColor.Value);
        }
    }
}
