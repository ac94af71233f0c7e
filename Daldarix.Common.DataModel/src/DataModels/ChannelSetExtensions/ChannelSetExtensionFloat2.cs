/*
 * Stores a Float2 as two channels, the prefix plus "-X" and "-Y", and reads each component on its
 * own.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.DataModels.ChannelSetExtensions
{
    public static class ChannelSetExtensionFloat2
    {
        const string xSuffix = "-X";

        const string ySuffix = "-Y";

        /// <summary>
        /// Each component falls back separately: with only "Uv-X" present, X comes from the channel
        /// and Y from previousValue.
        /// </summary>
        public static Float2 GetFloat2(this IAnimationKeyframeChannelData channelSet, string channelIdPrefix,
                                       Float2 previousValue)
        {
            Float2 float2 = previousValue;

            if (channelSet.ContainsChannelValue(channelIdPrefix + xSuffix))
            {
                float2.X = channelSet.GetChannelValue(channelIdPrefix + xSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + ySuffix))
            {
                float2.Y = channelSet.GetChannelValue(channelIdPrefix + ySuffix, 0);
            }

            return float2;
        }

        /// <summary>
        /// Both channels are always written, so a later read under the same prefix finds both.
        /// </summary>
        public static void SetFloat2(this IAnimationKeyframeChannelSet channelSet, string channelIdPrefix,
                                     Float2 value)
        {
            channelSet.SetChannelValue(channelIdPrefix + xSuffix, value.X);
            channelSet.SetChannelValue(channelIdPrefix + ySuffix, value.Y);
        }
    }
}
