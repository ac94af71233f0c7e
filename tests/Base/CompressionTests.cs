using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Compression;
using Xunit;

namespace Daldarix.Tests.Base
{
	public class CompressionTests
	{
		/// <summary>
		/// One channel of a scan line: runs of several lengths between stretches of noise.
		/// </summary>
		private static byte[] ScanLineChannel()
		{
			Random random = new Random(3);
			List<byte> channel = new List<byte>();
			foreach (int runLength in new[] { 1, 2, 3, 4, 126, 127, 128, 129, 300 })
			{
				byte value = (byte)random.Next(256);
				channel.AddRange(Enumerable.Repeat(value, runLength));
				for (int i = 0; i < 140; i++)
				{
					// Neighbours always differ, so the noise holds no run.
					channel.Add((byte)(channel[channel.Count - 1] + 1 + random.Next(200)));
				}
			}
			return channel.ToArray();
		}

		private static byte[] Run(byte value, int length)
		{
			return Enumerable.Repeat(value, length).ToArray();
		}

		[Fact]
		public void RadianceScanLineChannelRoundTripsWithinTheRadianceCountLimits()
		{
			// The Radiance writer encodes with runs of 3 to 127 one-byte elements and writes a run
			// as count + 128 and a literal as its count, so both counts must stay at most 127.
			RunLengthByteEncoder encoder = new RunLengthByteEncoder(3, 127, 1);
			byte[] channel = ScanLineChannel();

			List<RunLengthFragment<RunLengthByteChunk>> fragments = encoder.Encode(channel);

			foreach (RunLengthFragment<RunLengthByteChunk> fragment in fragments)
			{
				if (fragment.RepetitionCount > 1)
				{
					Assert.InRange(fragment.RepetitionCount, 3, 127);
					Assert.Single(fragment.Objects);
				}
				else
				{
					Assert.InRange(fragment.Objects.Count, 1, 127);
				}
			}
			Assert.Equal(channel, encoder.Decode(fragments));
			Assert.True(fragments.Count < channel.Length / 4);
		}

		[Theory]
		[InlineData(126, 1)]
		[InlineData(127, 1)]
		[InlineData(128, 2)]
		[InlineData(254, 2)]
		[InlineData(255, 3)]
		public void RunsLongerThanTheMaximumAreSplit(int length, int expectedFragments)
		{
			RunLengthByteEncoder encoder = new RunLengthByteEncoder(3, 127, 1);

			List<RunLengthFragment<RunLengthByteChunk>> fragments = encoder.Encode(Run(9, length));

			Assert.Equal(expectedFragments, fragments.Count);
			Assert.Equal(length, fragments.Sum(f => f.RepetitionCount * f.Objects.Count));
			Assert.All(fragments, f => Assert.InRange(f.RepetitionCount * f.Objects.Count, 1, 127));
		}

		[Theory]
		[InlineData(127)]
		[InlineData(128)]
		[InlineData(129)]
		[InlineData(130)]
		[InlineData(131)]
		[InlineData(256)]
		[InlineData(257)]
		public void BitPackerRoundTripsRunsAroundTheHeaderLimit(int length)
		{
			byte[] data = Run(0xAB, length);

			byte[] packed = RleBitPacker.Pack(data, 1);

			Assert.Equal(data, RleBitPacker.Unpack(packed, 1));
		}

		[Fact]
		public void BitPackerHeadersAtTheRunLimit()
		{
			// A run of n is the header 257 - n and 128 is the longest run. What is left after it
			// stays literal up to three elements (header count - 1) and is a run from four on.
			Assert.Equal(new byte[] { 129, 7 }, RleBitPacker.Pack(Run(7, 128), 1));
			Assert.Equal(new byte[] { 129, 7, 0, 7 }, RleBitPacker.Pack(Run(7, 129), 1));
			Assert.Equal(new byte[] { 129, 7, 2, 7, 7, 7 }, RleBitPacker.Pack(Run(7, 131), 1));
			Assert.Equal(new byte[] { 129, 7, 253, 7 }, RleBitPacker.Pack(Run(7, 132), 1));
		}

		[Theory]
		[InlineData(128)]
		[InlineData(129)]
		[InlineData(300)]
		public void BitPackerSplitsLongLiteralsAt128(int length)
		{
			byte[] data = Enumerable.Range(0, length).Select(i => (byte)i).ToArray();

			byte[] packed = RleBitPacker.Pack(data, 1);

			Assert.Equal(127, packed[0]);
			Assert.Equal(length + (length + 127) / 128, packed.Length);
			Assert.Equal(data, RleBitPacker.Unpack(packed, 1));
		}

		[Fact]
		public void BitPackerCompressesWholeElementsOfSeveralBytes()
		{
			byte[] pixel = { 10, 20, 30, 255 };
			byte[] other = { 10, 20, 30, 254 };
			List<byte> data = new List<byte>();
			for (int i = 0; i < 5; i++)
				data.AddRange(pixel);
			data.AddRange(other);
			// Equal bytes inside one element are not a run of elements.
			data.AddRange(new byte[] { 1, 1, 1, 1 });

			byte[] packed = RleBitPacker.Pack(data.ToArray(), 4);

			Assert.Equal(new byte[] { 252, 10, 20, 30, 255, 1, 10, 20, 30, 254, 1, 1, 1, 1 }, packed);
			Assert.Equal(data.ToArray(), RleBitPacker.Unpack(packed, 4));
		}

		[Fact]
		public void DataThatIsNotWholeElementsIsRejected()
		{
			RunLengthByteEncoder encoder = new RunLengthByteEncoder(3, 128, 4);

			Assert.Throws<ApplicationException>(() => encoder.Encode(new byte[10]));
		}

		[Fact]
		public void TruncatedPackedDataIsRejected()
		{
			byte[] packed = RleBitPacker.Pack(Enumerable.Range(0, 20).Select(i => (byte)i).ToArray(), 1);

			Assert.Throws<ApplicationException>(() => RleBitPacker.Unpack(packed.Take(packed.Length - 3).ToArray(), 1));
		}
	}
}
