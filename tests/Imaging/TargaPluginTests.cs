/*
 * Checks that the Targa loader turns true-colour files into a top-down ARGB8 buffer, whether the
 * pixels are raw or run-length encoded and stored top-down or bottom-up, and that it rejects a
 * colour-mapped file. Each test builds its file byte by byte in a temporary directory that belongs
 * to the test instance and is removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Imaging.Targa;
using Xunit;

namespace Daldarix.Tests.Imaging
{
	public class TargaPluginTests : IDisposable
	{
		/// <summary>
		/// The name is new for each instance, and xUnit makes one instance per test, so tests never
		/// share files.
		/// </summary>
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "tga-" + Guid.NewGuid().ToString("N"));

		public TargaPluginTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		// B, G, R, A of a 3x2 image, top row first; the top row is one colour so RLE gets a run.
		private static readonly byte[][] TopDownPixels =
		{
			new byte[] { 1, 2, 3, 200 }, new byte[] { 1, 2, 3, 200 }, new byte[] { 1, 2, 3, 200 },
			new byte[] { 10, 20, 30, 40 }, new byte[] { 50, 60, 70, 80 }, new byte[] { 90, 100, 110, 120 },
		};

		/// <summary>
		/// Builds the pixel data section. Raw data is the pixels back to back. RLE packs a run of
		/// equal pixels as one header byte 0x80 | (count - 1) followed by the pixel, and a lone
		/// pixel as a raw packet with header 0 followed by the pixel. Example: the three equal
		/// top-row pixels give 0x82 and then one pixel.
		/// </summary>
		private static byte[] Encode(List<byte[]> pixels, bool rle)
		{
			if (!rle)
			{
				return pixels.SelectMany(p => p).ToArray();
			}
			var data = new List<byte>();
			int i = 0;
			while (i < pixels.Count)
			{
				int run = 1;
				while (i + run < pixels.Count && pixels[i + run].SequenceEqual(pixels[i]))
				{
					run++;
				}
				if (run > 1)
				{
					data.Add((byte)(0x80 | (run - 1)));
					data.AddRange(pixels[i]);
				}
				else
				{
					data.Add(0);
					data.AddRange(pixels[i]);
				}
				i += run;
			}
			return data.ToArray();
		}

		[Theory]
		[InlineData(24, false, false)]
		[InlineData(24, false, true)]
		[InlineData(24, true, false)]
		[InlineData(24, true, true)]
		[InlineData(32, false, false)]
		[InlineData(32, false, true)]
		[InlineData(32, true, false)]
		[InlineData(32, true, true)]
		public void Load_TrueColor_GivesTopDownArgb8(int bits, bool rle, bool topDown)
		{
			int bytes = bits / 8;
			var rows = new[] { TopDownPixels.Take(3), TopDownPixels.Skip(3) };
			// A bottom-up file stores the bottom row first, and 24-bit pixels drop their alpha
			// byte; the loader has to undo both for the expected buffer to match.
			var stored = (topDown ? rows : Enumerable.Reverse(rows)).SelectMany(r => r).Select(p => p.Take(bytes).ToArray()).ToList();
			// Targa header: ID length 2, image type 10 for RLE or 2 for raw true-colour, width 3
			// and height 2 as little-endian shorts, then the bit depth. The descriptor byte sets
			// 0x20 for a top-left origin and 8 alpha bits for 32-bit.
			var file = new List<byte> { 2, 0, (byte)(rle ? 10 : 2), 0, 0, 0, 0, 0, 0, 0, 0, 0, 3, 0, 2, 0, (byte)bits, (byte)((topDown ? 0x20 : 0) | (bits == 32 ? 8 : 0)) };
			// These are the two ID bytes the header announces; the loader must skip them by the ID
			// length to reach the pixels.
			file.AddRange(new byte[] { 0xAB, 0xCD });
			file.AddRange(Encode(stored, rle));
			var path = Path.Combine(_dir, "image.tga");
			File.WriteAllBytes(path, file.ToArray());

			var image = new TargaPlugin().Load(path, (value, message) => { });

			Assert.Equal(ImageBufferFormat.ARGB8, image.PrimaryImageBuffer.Format);
			Assert.Equal(3, image.Width);
			Assert.Equal(2, image.Height);
			// A 24-bit file has no alpha, so the loader must supply 255.
			var expected = TopDownPixels.SelectMany(p => bits == 32 ? p : new[] { p[0], p[1], p[2], (byte)255 }).ToArray();
			Assert.Equal(expected, image.PrimaryImageBuffer.PixelData);
		}

		[Fact]
		public void Load_ColorMapped_Throws()
		{
			var path = Path.Combine(_dir, "mapped.tga");
			// This header does not describe a true-colour image, so Load must throw before it
			// reads any pixels.
			File.WriteAllBytes(path, new byte[] { 0, 1, 1, 0, 0, 2, 0, 24, 0, 0, 0, 0, 1, 0, 1, 0, 8, 0, 0, 0, 0, 0, 0, 0, 0 });

			var e = Assert.Throws<ApplicationException>(() => new TargaPlugin().Load(path, (value, message) => { }));

			Assert.Contains("Only TrueColor", e.Message);
		}
	}
}
