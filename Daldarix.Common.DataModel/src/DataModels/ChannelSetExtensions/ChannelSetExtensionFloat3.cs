/*
 * Stores a Float3 as three channels named by the prefix plus "-X", "-Y" and "-Z". The getter
 * overlays whichever channels exist onto the previous value, and the setter always writes all
 * three.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.DataModel.DataModels.ChannelSetExtensions
{
    public static class ChannelSetExtensionFloat3
    {
        const string xSuffix = "-X";

        const string ySuffix = "-Y";

        const string zSuffix = "-Z";

        /// <summary>
        /// For example, prefix "Pos" with only "Pos-Z" = 2 and previousValue (1, 1, 1) yields (1,
        /// 1, 2).
        /// </summary>
        public static Float3 GetFloat3(this IAnimationKeyframeChannelData channelSet, string channelIdPrefix,
                                       Float3 previousValue)
        {
            Float3 float3 = previousValue;
            
            if (channelSet.ContainsChannelValue(channelIdPrefix + xSuffix))
            {
                float3.X = channelSet.GetChannelValue(channelIdPrefix + xSuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + ySuffix))
            {
                float3.Y = channelSet.GetChannelValue(channelIdPrefix + ySuffix, 0);
            }

            if (channelSet.ContainsChannelValue(channelIdPrefix + zSuffix))
            {
                float3.Z = channelSet.GetChannelValue(channelIdPrefix + zSuffix, 0);
            }

            return float3;
        }

        /// <summary>
        /// Because all three channels are written, the next read for this prefix no longer depends
        /// on its previous value.
        /// </summary>
        public static void SetFloat3(this IAnimationKeyframeChannelSet channelSet, string channelIdPrefix,
                                     Float3 value)
        {
            channelSet.SetChannelValue(channelIdPrefix + xSuffix, value.X);
            channelSet.SetChannelValue(channelIdPrefix + ySuffix, value.Y);
            channelSet.SetChannelValue(channelIdPrefix + zSuffix, value.Z);
        }
    }
}
