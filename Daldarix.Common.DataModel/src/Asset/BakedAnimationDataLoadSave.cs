/*
 * Reads and writes baked animation in a small binary format. The layout is the ASCII tag "ani1",
 * an int32 sample count, a float samples-per-second rate, an int32 channel count, and the channel
 * ids as length-prefixed strings. Then, for each sample, it holds one float per channel in
 * channel-id order. Save and Load must keep this field order identical. Both wrap the stream in a
 * BinaryWriter or BinaryReader, whose disposal also closes the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;

namespace Daldarix.Common.DataModel.Asset
{
    public static class BakedAnimationDataLoadSave
    {
        public static IBakedAnimationData Load(Stream stream)
        {
            byte[] two4 = new byte[4];

            stream.Read(two4, 0, 4);

            // A wrong tag returns null before the reader is created, so on that path the stream
            // stays open.
            if (Encoding.ASCII.GetString(two4) != "ani1")
                return null;

            using (BinaryReader reader = new BinaryReader(stream))
            {
                List<string>                       channelIds = new List<string>();
                List<IAnimationKeyframeChannelSet> samples    = new List<IAnimationKeyframeChannelSet>();

                int   sampleCount      = reader.ReadInt32();
                float samplesPerSecond = reader.ReadSingle();

                int   channelCount = reader.ReadInt32();

                for (int i = 0; i < channelCount; i ++)
                {
                    channelIds.Add(reader.ReadString());
                }

                for (int i = 0; i < sampleCount; i ++)
                {
                    AnimationKeyframeChannelSet channelSet = new AnimationKeyframeChannelSet();

                    // Values are read in the order the ids were listed; for example, two samples
                    // over channels "a" and "b" come as a0, b0, a1, b1.
                    foreach (string channelId in channelIds)
                        channelSet.SetChannelValue(channelId, reader.ReadSingle());

                    samples.Add(channelSet);
                }

                return new BakedAnimationData(samples, samplesPerSecond);
            }
        }

        public static void Save(Stream stream, IBakedAnimationData bakedAnimationData)
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(Encoding.ASCII.GetBytes("ani1"), 0, 4);

                writer.Write(bakedAnimationData.SampleCount);
                writer.Write(bakedAnimationData.SamplesPerSecond);

                List<string> channelIds = new List<string>();

                // The channel list is taken from the first sample alone, so every sample is
                // written with that set and order; a channel present only in later samples is not
                // saved.
                IAnimationKeyframeChannelSet first = bakedAnimationData.GetSampleByIndex(0);

                channelIds.AddRange(first.GetChannelIds());

                writer.Write(channelIds.Count);

                foreach (string channelId in channelIds)
                {
                    writer.Write(channelId);
                }

                for (int i = 0; i < bakedAnimationData.SampleCount; i ++)
                {
                    IAnimationKeyframeChannelSet sample = bakedAnimationData.GetSampleByIndex(i);

                    foreach (string channelId in channelIds)
                        writer.Write(sample.GetChannelValue(channelId, 0));
                }
            }
        }
    }
}
