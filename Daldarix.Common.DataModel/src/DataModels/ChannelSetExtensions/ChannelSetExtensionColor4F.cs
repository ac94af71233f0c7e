/*
 * Reads and writes a Color4F as animation channels, using the same suffixes as the Color4 helpers,
 * so either can read what the other wrote under one prefix. Reading uses red, green and blue when
 * all three exist and otherwise edits the previous value in HSV space. Writing stores hue,
 * saturation, value and alpha only.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.DataModels.ChannelSetExtensions
{
    public static class ChannelSetExtensionColor4F
    {
        const string hueSuffix        = "-Hue";

        const string saturationSuffix = "-Saturation";

        const string valueSuffix      = "-Value";


        const string redSuffix        = "-Red";

        const string greenSuffix      = "-Green";

        const string blueSuffix       = "-Blue";


        const string alphaSuffix      = "-Alpha";


        /// <summary>
        /// For example, with "Glow-Red", "Glow-Green" and "Glow-Blue" present but no "Glow-Alpha",
        /// the result takes R, G and B from those channels and A from previousValue; lacking any
        /// one of the three switches to the HSV path.
        /// </summary>
        public static Color4F GetColor4F(this IAnimationKeyframeChannelData channelSet, string channelIdPrefix,
                                         Color4F previousValue)
        {
            if (
                channelSet.ContainsChannelValue(channelIdPrefix + redSuffix) &&
                channelSet.ContainsChannelValue(channelIdPrefix + greenSuffix) &&
                channelSet.ContainsChannelValue(channelIdPrefix + blueSuffix))
            {
                Color4F color = new Color4F();

                color.R = channelSet.GetChannelValue(channelIdPrefix + redSuffix, 0);
                color.G = channelSet.GetChannelValue(channelIdPrefix + greenSuffix, 0);
                color.B = channelSet.GetChannelValue(channelIdPrefix + blueSuffix, 0);

                if (channelSet.ContainsChannelValue(channelIdPrefix + alphaSuffix))
                {
                    color.A = channelSet.GetChannelValue(channelIdPrefix + alphaSuffix, 0);
                }
                else
                {
                    color.A = previousValue.A;
                }

                return color;
            }
            else
            {
                // HSV components without a channel keep the previous color's values, so a key with
                // no color channels returns previousValue converted to HSV and back.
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

                return colorHSV.ToColor4F();
            }
        }

        /// <summary>
        /// Writes four channels on every call; any RGB channels under this prefix stay as they were
        /// and would take precedence in GetColor4F.
        /// </summary>
        public static void SetColor4F(this IAnimationKeyframeChannelSet channelSet, string channelIdPrefix,
                                      Color4F value)
        {
            ColorHSVA colorHSV = new ColorHSVA(value);

            channelSet.SetChannelValue(channelIdPrefix + hueSuffix,        colorHSV.Hue);
            channelSet.SetChannelValue(channelIdPrefix + saturationSuffix, colorHSV.Saturation);
            channelSet.SetChannelValue(channelIdPrefix + valueSuffix,      colorHSV.Value);
            channelSet.SetChannelValue(channelIdPrefix + alphaSuffix,      colorHSV.Alpha);
        }
    }
}
