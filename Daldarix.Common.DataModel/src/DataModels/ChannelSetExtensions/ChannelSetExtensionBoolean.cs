/*
 * Reads and writes true/false flags stored as float animation channels: a flag is written as 1 or
 * 0, and is read back by comparing the channel's float against fixed points, falling back to the
 * caller's previous value when the channel is absent.
 */
using Daldarix.Common.Base.Maths;

namespace Daldarix.Common.DataModel.DataModels.ChannelSetExtensions
{
    public static class ChannelSetExtensionBoolean
    {
        /// <summary>
        /// Only the 0.5 threshold decides the flag, so interpolated values such as 0.7 read as true
        /// and 0.3 as false; exactly 0.5 reads as false because the test is strict.
        /// </summary>
        public static bool GetBoolean(this IAnimationKeyframeChannelData channelSet, string channelId, bool previousValue)
        {
            var result = previousValue;
            if (channelSet.ContainsChannelValue(channelId))
            {
                result = channelSet.GetChannelValue(channelId, 0) > 0.5f;
            }
            return result;
        }

        /// <summary>
        /// Gives true only when the value is neither 0 nor 1 within MathHelpers.FloatingEqual
        /// tolerance. For example, 0.4 gives true, while 0 and 1 both give false.
        /// </summary>
        public static bool GetBooleanBetweenTrueFalse(this IAnimationKeyframeChannelData channelSet, string channelId, bool previousValue)
        {
            var result = previousValue;
            var channelValue = channelSet.GetChannelValue(channelId, 0);
            if (channelSet.ContainsChannelValue(channelId))
            {
                result = !MathHelpers.FloatingEqual(channelValue, 0f) && !MathHelpers.FloatingEqual(channelValue, 1f);
            }
            return result;
        }

        public static void SetBoolean(this IAnimationKeyframeChannelSet channelSet, string channelId, bool value)
        {
            channelSet.SetChannelValue(channelId, value ? 1 : 0);
        }
    }
}
