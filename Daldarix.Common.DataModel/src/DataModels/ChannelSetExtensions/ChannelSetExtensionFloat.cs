/*
 * Reads one float channel, falling back to the caller's previous value when the channel is absent,
 * and writes one unconditionally.
 */
namespace Daldarix.Common.DataModel.DataModels.ChannelSetExtensions
{
    public static class ChannelSetExtensionFloat
    {
        /// <summary>
        /// For example, a key lacking an "Opacity" channel returns previousValue unchanged.
        /// </summary>
        public static float GetFloat(this IAnimationKeyframeChannelData channelSet, string channelId,
                                     float previousValue)
        {
            if (channelSet.ContainsChannelValue(channelId))
            {
                return channelSet.GetChannelValue(channelId, 0);
            }
            else
            {
                return previousValue;
            }
        }

        public static void SetFloat(this IAnimationKeyframeChannelSet channelSet, string channelId, float value)
        {
            channelSet.SetChannelValue(channelId, value);
        }
    }
}
