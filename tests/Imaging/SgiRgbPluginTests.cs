/*
 * Tests the SGI RGB reader with hand-built files: verbatim and RLE-packed four-channel images. The
 * files have a 512-byte header with the width, height and RLE flag, followed by channel planes or
 * RLE offset and length tables. The reader must return top-down ARGB8, stored as B, G, R, A bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Imaging.SgiRgb;
using Xunit;

namespace Daldarix.Tests.Imaging
{
	public class SgiRgbPluginTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "sgi-" + Guid.NewGuid().ToString("N"));

		public SgiRgbPluginTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Width and height are each written into a single byte, so they must stay below 256. The
		/// rest is zero-padded to 512 bytes.
		/// </summary>
		private static List<byte> Header(bool rle, int width, int height)
		{
			var header = new List<byte> { 0x01, 0xDA, (byte)(rle ? 1 : 0), 1, 0, 3, 0, (byte)width, 0, (byte)height, 0, 4 };
			header.AddRange(new byte[512 - header.Count]);
			return header;
		}

		private static void AddBigEndian(List<byte> file, int value)
		{
			file.AddRange(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
		}

		[Fact]
		public void Load_VerbatimRgba_GivesTopDownBgraPixels()
		{
			// Planes R, G, B, A; each holds its rows bottom first.
			var file = Header(false, 2, 2);
			file.AddRange(new byte[] { 10, 11, 12, 13 });
			file.AddRange(new byte[] { 20, 21, 22, 23 });
			file.AddRange(new byte[] { 30, 31, 32, 33 });
			file.AddRange(new byte[] { 40, 41, 42, 43 });
			var path = Path.Combine(_dir, "verbatim.rgba");
			File.WriteAllBytes(path, file.ToArray());

			var image = new SgiRgbPlugin().Load(path, null);

			Assert.Equal(ImageBufferFormat.ARGB8, image.PrimaryImageBuffer.Format);
			Assert.Equal(2, image.Width);
			Assert.Equal(2, image.Height);
			// The top row comes from each plane's second row, so the first pixel is B 32, G 22, R
			// 12, A 42.
			Assert.Equal(new byte[] { 32, 22, 12, 42, 33, 23, 13, 43, 30, 20, 10, 40, 31, 21, 11, 41 }, image.PrimaryImageBuffer.PixelData);
		}

		[Fact]
		public void Load_RleRgba_DecodesRunsAndLiterals()
		{
			// One row of 5 pixels; each channel row is a run packet, a literal packet and the 0 end.
			var rows = new[]
			{
				new byte[] { 0x03, 7, 0x82, 1, 2, 0 },
				new byte[] { 0x85, 1, 2, 3, 4, 5, 0 },
				new byte[] { 0x05, 9, 0 },
				new byte[] { 0x02, 255, 0x83, 0, 128, 64, 0 },
			};
			var file = Header(true, 5, 1);
			// Row data starts after the header and two tables of four 4-byte entries: the offsets,
			// then the lengths.
			int offset = 512 + 2 * 4 * 4;
			foreach (var row in rows)
			{
				AddBigEndian(file, offset);
				offset += row.Length;
			}
			foreach (var row in rows)
			{
				AddBigEndian(file, row.Length);
			}
			foreach (var row in rows)
			{
				file.AddRange(row);
			}
			var path = Path.Combine(_dir, "rle.rgba");
			File.WriteAllBytes(path, file.ToArray());

			var image = new SgiRgbPlugin().Load(path, null);

			Assert.Equal(ImageBufferFormat.ARGB8, image.PrimaryImageBuffer.Format);
			Assert.Equal(new byte[]
			{
				9, 1, 7, 255,
				9, 2, 7, 255,
				9, 3, 7, 0,
				9, 4, 1, 128,
				9, 5, 2, 64,
			}, image.PrimaryImageBuffer.PixelData);
		}

		[Fact]
		public void Load_RleSeveralRows_ReadsTheOffsetTablesChannelByChannel()
		{
			// 2 x 2 pixels; the tables hold every row of the R plane, then G, B and A.
			var file = Header(true, 2, 2);
			// Two tables of eight entries, for 2 rows in each of 4 channels. Every row takes 3
			// bytes, so entry e starts at 576 + 3e.
			int offset = 512 + 2 * 8 * 4;
			for (int entry = 0; entry < 8; entry++)
			{
				AddBigEndian(file, offset + 3 * entry);
			}
			for (int entry = 0; entry < 8; entry++)
			{
				AddBigEndian(file, 3);
			}
			for (int channel = 0; channel < 4; channel++)
			{
				for (int row = 0; row < 2; row++)
				{
					file.AddRange(new byte[] { 0x02, (byte)(10 * (channel + 1) + row), 0 });
				}
			}
			var path = Path.Combine(_dir, "rows.rgba");
			File.WriteAllBytes(path, file.ToArray());

			var image = new SgiRgbPlugin().Load(path, null);

			// Channel c row r holds 10(c + 1) + r. The top image row is file row 1, so it reads B
			// 31, G 21, R 11, A 41.
			Assert.Equal(new byte[] { 31, 21, 11, 41, 31, 21, 11, 41, 30, 20, 10, 40, 30, 20, 10, 40 }, image.PrimaryImageBuffer.PixelData);
		}
	}
}
