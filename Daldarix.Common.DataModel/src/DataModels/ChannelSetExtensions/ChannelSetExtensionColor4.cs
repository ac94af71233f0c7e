/*
 * Reads and writes a Color4 as animation channels named by a prefix plus a component suffix.
 * Reading prefers red, green and blue channels and otherwise builds the color in HSV, taking any
 * missing component from the previous value. Writing always stores hue, saturation, value and
 * alpha.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.DataModels.ChannelSetExtensions
{
    public static class ChannelSetExtensionColor4
    {
        const string hueSuffix        = "-Hue";

        const string saturationSuffix = "-Saturation";

        const string valueSuffix      = "-Value";


        const string redSuffix        = "-Red";

        const string greenSuffix      = "-Green";

        const string blueSuffix       = "-Blue";


        const string alphaSuffix      = "-Alpha";


        /// <summary>
        /// The RGB branch needs all three of red, green and blue. For example, with prefix "Tint"
        /// and only "Tint-Red" present, the red channel is ignored and the HSV branch runs.
        /// </summary>
        public static Color4 GetColor4(this IAnimationKeyframeChannelData channelSet, string channelIdPrefix,
                                       Color4 previousValue)
        {
            if (
                channelSet.ContainsChannelValue(channelIdPrefix + redSuffix) &&
                channelSet.ContainsChannelValue(channelIdPrefix + greenSuffix) &&
                channelSet.ContainsChannelValue(channelIdPrefix + blueSuffix))
            {
                Color4F color4F = new Color4F();

                color4F.R = channelSet.GetChannelValue(channelIdPrefix + redSuffix, 0);
                color4F.G = channelSet.GetChannelValue(channelIdPrefix + greenSuffix, 0);
                color4F.B = channelSet.GetChannelValue(channelIdPrefix + blueSuffix, 0);

                if (channelSet.ContainsChannelValue(channelIdPrefix + alphaSuffix))
                {
                    color4F.A = channelSet.GetChannelValue(channelIdPrefix + alphaSuffix, 0);
                }
                else
                {
                    // Alpha is optional in the RGB branch; without its channel, the previous
                    // color's alpha carries over.
                    color4F.A = previousValue.ToColor4F().A;
                }

                return new Color4(color4F);
            }
            else
            {
                // Starts from the previous color in HSV form and overrides only the components
                // that have channels, so a key holding just "-Hue" changes hue and keeps
                // saturation, value and alpha.
                ColorHSVA colorHSV = new ColorHSVA(previousValue);

                if (channelSet.ContainsChannelValue(channelIdPrefix + hueSuffix))
                {
                    colorHSV.Hue = channelSet.GetChannelValue(channelIdPrefix + hueSuffix, 0);
                }

                if (channelSet.ContainsChannelValue(channelIdPrefix + saturationSuffix))
                {
                    colorHSV.Saturation = channelSet.GetChannelValue(channelIdPrefix + saturationSuffix, 0);
                }

                if (channelSet.ContainsChannelValue(channelIdPrefix + valueSuffix))
                {
                    colorHSV.Value = channelSet.GetChannelValue(channelIdPrefix + valueSuffix, 0);
                }

                if (channelSet.ContainsChannelValue(channelIdPrefix + alphaSuffix))
                {
                    colorHSV.Alpha = channelSet.GetChannelValue(channelIdPrefix + alphaSuffix, 0);
                }

                return colorHSV.ToColor4();
            }
        }

        /// <summary>
        /// Only the HSV and alpha channels are written. Red, green and blue channels already in the
        /// set are left untouched, and since GetColor4 checks those first, they would be read
        /// instead of the values written here.
        /// </summary>
        public static void SetColor4(this IAnimationKeyframeChannelSet channelSet, string channelIdPrefix,
                                     Color4 value)
        {
            ColorHSVA colorHSV = new ColorHSVA(value);

            channelSet.SetChannelValue(channelIdPrefix + hueSuffix,        colorHSV.Hue);
            channelSet.SetChannelValue(channelIdPrefix + saturationSuffix, colorHSV.Saturation);
            channelSet.SetChannelValue(channelIdPrefix + valueSuffix,      colorHSV.Value);
            channelSet.SetChannelValue(channelIdPrefix + alphaSuffix,      colorHSV.Alpha);
        }
    }
}
