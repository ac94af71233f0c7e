/*
 * Checks how RadiancePlugin reads and writes .hdr files. It covers round trips of ARGB8 and RGBE8
 * images, hand-built flat files including one with the old repeat code, files stored top-first and
 * bottom-first, and a bad header. Each test instance gets its own temporary folder, which Dispose
 * deletes. Quads splits pixel bytes into 4-byte groups so whole pixels can be compared.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.ImagePlugins.ImagePluginCommon;
using Daldarix.Imaging.Radiance;
using Xunit;

namespace Daldarix.Tests.Imaging
{
	public class RadiancePluginTests : IDisposable
	{
		private readonly string _dir = Path.Combine(Path.GetTempPath(), "hdr-" + Guid.NewGuid().ToString("N"));

		public RadiancePluginTests()
		{
			Directory.CreateDirectory(_dir);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// The callback returns the four bytes of pixel (x, y) in buffer order, and they are copied
		/// to offset (y * width + x) * 4.
		/// </summary>
		private static Image Argb8Image(int width, int height, Func<int, int, byte[]> bgra)
		{
			var buffer = new ImageBuffer(ImageBufferFormat.ARGB8, width, height);
			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					bgra(x, y).CopyTo(buffer.PixelData, (y * width + x) * 4);
				}
			}
			return new Image { PrimaryImageBuffer = buffer };
		}

		[Fact]
		public void SaveArgb8_ThenLoad_GivesSamePixels()
		{
			// Runs and literal stretches in every channel, and rows that differ, so both RLE codes
			// and the row order are checked.
			var image = Argb8Image(20, 3, (x, y) => x < 12
				? new byte[] { (byte)(40 * y), 120, 255, 255 }
				: new byte[] { (byte)(x * 9), (byte)(200 - x * 7), (byte)(x * 3 + y), 255 });
			var path = Path.Combine(_dir, "render.hdr");
			var plugin = new RadiancePlugin();

			plugin.Save(path, image, 0, null, 96, null);
			var loaded = plugin.Load(path, null);

			Assert.Equal(ImageBufferFormat.RGBE8, loaded.PrimaryImageBuffer.Format);
			Assert.Equal(20, loaded.Width);
			Assert.Equal(3, loaded.Height);
			// 20 * 3 * 4 = 240 bytes is the raw pixel size, so a smaller file shows the lines were
			// run-length coded.
			Assert.True(new FileInfo(path).Length < 20 * 3 * 4);
			// Converts the RGBE result back to ARGB8 so it can be compared byte by byte with the
			// source.
			var back = PixelDataConverter.RGBE8ToARGB8(loaded.PrimaryImageBuffer.PixelData, 20, 3);
			for (int i = 0; i < back.Length; i++)
			{
				// RGBE keeps 8 bits of mantissa per pixel, so a channel may come back one lower.
				Assert.InRange((int)back[i], image.PrimaryImageBuffer.PixelData[i] - 1, image.PrimaryImageBuffer.PixelData[i]);
			}
		}

		[Fact]
		public void SaveFlatRgbe8_ThenLoad_GivesSameBytes()
		{
			// 64 pixels is well over the 8-pixel width below which lines are stored flat, and a
			// run of 64 equal bytes fits one run code.
			var buffer = new ImageBuffer(ImageBufferFormat.RGBE8, 64, 4);
			for (int i = 0; i < buffer.PixelData.Length; i += 4)
			{
				new byte[] { 200, 100, 50, 131 }.CopyTo(buffer.PixelData, i);
			}
			var path = Path.Combine(_dir, "flat.hdr");
			var plugin = new RadiancePlugin();

			plugin.Save(path, new Image { PrimaryImageBuffer = buffer }, 0, null, 96, null);
			var loaded = plugin.Load(path, null);

			Assert.Equal(buffer.PixelData, loaded.PrimaryImageBuffer.PixelData);
			// Each channel of a row is one run, a count byte and a value byte, so the file is far
			// smaller than the 1024 pixel bytes.
			Assert.True(new FileInfo(path).Length < 256);
		}

		[Fact]
		public void Load_FlatScanLines_RepeatCodeCopiesPreviousPixel_FirstLineFirst()
		{
			var header = Encoding.ASCII.GetBytes("#?RADIANCE\nFORMAT=32-bit_rle_rgbe\n\n-Y 2 +X 4\n");
			byte[] a = { 10, 20, 30, 128 }, b = { 40, 50, 60, 129 }, c = { 1, 2, 3, 130 }, d = { 4, 5, 6, 130 }, e = { 7, 8, 9, 130 }, f = { 9, 9, 9, 130 };
			var path = Path.Combine(_dir, "old.hdr");
			using (var file = File.Create(path))
			{
				file.Write(header, 0, header.Length);
				// A quad whose colour bytes are 1, 1, 1 is the old repeat code, and its fourth
				// byte, 2, is the count. So b is copied twice, and seven quads fill the 2 x 4 = 8
				// pixels as a, b, b, b, c, d, e, f.
				foreach (var quad in new[] { a, b, new byte[] { 1, 1, 1, 2 }, c, d, e, f })
				{
					file.Write(quad, 0, 4);
				}
			}

			var loaded = new RadiancePlugin().Load(path, null);

			Assert.Equal(new[] { a, b, b, b, c, d, e, f }, Quads(loaded.PrimaryImageBuffer.PixelData));
		}

		[Fact]
		public void Load_StandardTopFirstFile_PutsFirstScanLineInTopRow()
		{
			// "-Y 2" stores the top line first, and the loader keeps that order in the buffer.
			var header = Encoding.ASCII.GetBytes("#?RADIANCE\nFORMAT=32-bit_rle_rgbe\n\n-Y 2 +X 1\n");
			byte[] top = { 10, 20, 30, 128 }, bottom = { 40, 50, 60, 129 };
			var path = Path.Combine(_dir, "standard.hdr");
			File.WriteAllBytes(path, header.Concat(top).Concat(bottom).ToArray());

			var loaded = new RadiancePlugin().Load(path, null);

			Assert.Equal(new[] { top, bottom }, Quads(loaded.PrimaryImageBuffer.PixelData));
		}

		[Fact]
		public void Load_BottomFirstFile_PutsLastScanLineInTopRow()
		{
			// "+Y" stores the bottom line first, so the file is written bottom then top, and the
			// loader reverses the lines to put top first.
			var header = Encoding.ASCII.GetBytes("#?RADIANCE\nFORMAT=32-bit_rle_rgbe\n\n+Y 2 +X 1\n");
			byte[] top = { 10, 20, 30, 128 }, bottom = { 40, 50, 60, 129 };
			var path = Path.Combine(_dir, "bottom-first.hdr");
			File.WriteAllBytes(path, header.Concat(bottom).Concat(top).ToArray());

			var loaded = new RadiancePlugin().Load(path, null);

			Assert.Equal(new[] { top, bottom }, Quads(loaded.PrimaryImageBuffer.PixelData));
		}

		[Fact]
		public void Load_ThenSave_ThenLoad_KeepsRowOrder()
		{
			// Flat 9x2 file, stored top row first ("-Y"); every pixel differs so no quad is a run code.
			var header = Encoding.ASCII.GetBytes("#?RADIANCE\nFORMAT=32-bit_rle_rgbe\n\n-Y 2 +X 9\n");
			// The bytes are 10 + i, 20 + i and 30 + i with exponent 130. No colour triple is 1, 1,
			// 1, and the first line does not open with the 2, 2 of a run-coded line.
			var pixels = new byte[9 * 2 * 4];
			for (int i = 0; i < pixels.Length; i += 4)
			{
				new byte[] { (byte)(10 + i), (byte)(20 + i), (byte)(30 + i), 130 }.CopyTo(pixels, i);
			}
			var path = Path.Combine(_dir, "top.hdr");
			File.WriteAllBytes(path, header.Concat(pixels).ToArray());
			var plugin = new RadiancePlugin();

			var loaded = plugin.Load(path, null);
			var resaved = Path.Combine(_dir, "resaved.hdr");
			plugin.Save(resaved, loaded, 0, null, 96, null);
			var reloaded = plugin.Load(resaved, null);

			// The buffer holds the rows top to bottom as the file stores them; saving writes them so again.
			Assert.Equal(pixels, loaded.PrimaryImageBuffer.PixelData);
			Assert.Equal(loaded.PrimaryImageBuffer.PixelData, reloaded.PrimaryImageBuffer.PixelData);
		}

		[Fact]
		public void SaveNarrowImage_WritesFlatScanLines_ThatLoadBack()
		{
			// Four pixels wide, under the 8-pixel width needed for run-length lines, so the last 4
			// x 2 x 4 = 32 bytes of the file are the pixel quads.
			var buffer = new ImageBuffer(ImageBufferFormat.RGBE8, 4, 2);
			for (int i = 0; i < buffer.PixelData.Length; i += 4)
			{
				new byte[] { (byte)(50 + i), 60, (byte)(70 + i), 129 }.CopyTo(buffer.PixelData, i);
			}
			var path = Path.Combine(_dir, "narrow.hdr");
			var plugin = new RadiancePlugin();

			plugin.Save(path, new Image { PrimaryImageBuffer = buffer }, 0, null, 96, null);
			var loaded = plugin.Load(path, null);

			Assert.Equal(buffer.PixelData, loaded.PrimaryImageBuffer.PixelData);
			// Lines under 8 pixels hold the plain quads, 4 bytes per pixel and no line header, top
			// (first buffer) row first.
			var file = File.ReadAllBytes(path);
			Assert.Equal(buffer.PixelData, file.Skip(file.Length - 32));
		}

		[Fact]
		public void Load_BadMagic_Throws()
		{
			var path = Path.Combine(_dir, "bad.hdr");
			// The space after "#?RADIANCE" makes the first line differ from the magic string, so
			// loading stops with this exact message.
			File.WriteAllText(path, "#?RADIANCE \nFORMAT=32-bit_rle_rgbe\n\n-Y 1 +X 1\n\x01\x02\x03\x80");

			var e = Assert.Throws<ApplicationException>(() => new RadiancePlugin().Load(path, null));

			Assert.Equal("Invalid Radiance file magic string", e.Message);
		}

		private static byte[][] Quads(byte[] data)
		{
			// Integer division drops any trailing bytes short of a whole pixel. Assert.Equal then
			// compares the 4-byte arrays one by one.
			var quads = new byte[data.Length / 4][];
			for (int i = 0; i < quads.Length; i++)
			{
				quads[i] = new byte[4];
				Array.Copy(data, i * 4, quads[i], 0, 4);
			}
			return quads;
		}
	}
}
