/*
 * Checks the image layer end to end. ImageManager loads and saves through plug-ins found in the
 * build's plug-ins folder, and PNG goes through System.Drawing. DirectDrawImageLoadSave, the
 * cropper, flipper, resizer, normal-map check and bitmap translator are called directly. Argb8
 * builds the test images by writing each pixel's 32-bit ARGB value little-endian, so a pixel lies
 * in memory as blue, green, red, alpha; Pixel reads that same layout back. Each ImageManagerTests
 * instance works in its own temporary folder, created in the constructor and deleted with its
 * contents in Dispose.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Common.Image.DdsSquish;
using Daldarix.Common.Image.DirectDraw;
using Daldarix.Common.Interfaces.Plugins;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Tests.PlugIns;
using Xunit;
using Image = Daldarix.Exchange.Imaging.Types.Image;

namespace Daldarix.Tests.Images
{
	public class ImageManagerTests : IDisposable
	{
		/// <summary>
		/// Points the manager's plug-in search at the build's plug-ins folder and gives no
		/// platform-connector folder.
		/// </summary>
		private class BuildPlugInPath : IPluginPathProvider
		{
			public string PluginPath => PlugInStoreTests.BuildPlugInsFolder;
			public string PlatformConnectorPluginPath => null;
		}

		private readonly string _dir = Path.Combine(Path.GetTempPath(), "img-" + Guid.NewGuid().ToString("N"));
		private readonly ImageManager _manager;

		public ImageManagerTests()
		{
			Directory.CreateDirectory(_dir);
			// The translators are WPF's (BitmapSource); none of the paths run here reaches them.
			_manager = new ImageManager(null, null, new BuildPlugInPath());
			// The tests call OnBuiltUp once here, before any load or save goes through the
			// manager.
			_manager.OnBuiltUp(null);
		}

		public void Dispose()
		{
			Directory.Delete(_dir, true);
		}

		/// <summary>
		/// Fills a new ARGB8 buffer row by row, with pixel (x, y) starting at byte (y * width + x)
		/// * 4. In a 2-wide image pixel (1, 0) is bytes 4 to 7, and 0xFF0000FF is stored there as
		/// FF 00 00 FF.
		/// </summary>
		internal static Image Argb8(int width, int height, Func<int, int, uint> argb)
		{
			var buffer = new ImageBuffer(ImageBufferFormat.ARGB8, width, height);
			for (int y = 0; y < height; y++)
				for (int x = 0; x < width; x++)
					BitConverter.GetBytes(argb(x, y)).CopyTo(buffer.PixelData, (y * width + x) * 4);
			return new Image { PrimaryImageBuffer = buffer };
		}

		private static uint Pixel(Image image, int x, int y)
		{
			return BitConverter.ToUInt32(image.PrimaryImageBuffer.PixelData, (y * image.Width + x) * 4);
		}

		[Fact]
		public void LoadImage_Tga_GoesThroughTheTargaPlugIn()
		{
			// Uncompressed 24-bit true colour, 2x1, top-down: blue pixel, then red.
			var path = Path.Combine(_dir, "two.tga");
			// An 18-byte TGA header (image type 2, width 2, height 1, 24 bits, descriptor 0x20 for
			// a top-left origin) followed by the pixels in blue, green, red order, so 255, 0, 0 is
			// the blue pixel.
			File.WriteAllBytes(path, new byte[] { 0, 0, 2, 0, 0, 0, 0, 0, 0, 0, 0, 0, 2, 0, 1, 0, 24, 0x20, 255, 0, 0, 0, 0, 255 });

			var image = _manager.LoadImage(path, new DummyProgressState());

			Assert.Equal(ImageBufferFormat.ARGB8, image.PrimaryImageBuffer.Format);
			// The 24-bit pixels come back with alpha set to 0xFF, so blue read as a little-endian
			// uint is 0xFF0000FF.
			Assert.Equal(0xFF0000FFu, Pixel(image, 0, 0));
			Assert.Equal(0xFFFF0000u, Pixel(image, 1, 0));
		}

		[Fact]
		public void SaveImage_Png_FallsBackToSystemDrawing()
		{
			var path = Path.Combine(_dir, "out", "plain.png");
			// Row 0 is opaque and row 1 has alpha 0x80. The exact colours asserted below show the
			// PNG keeps an alpha channel that is not premultiplied.
			var image = Argb8(3, 2, (x, y) => y == 0 ? 0xFF102030u : 0x80C08040u);

			_manager.SaveImage(image, path, 1f, null);

			using (var bitmap = new Bitmap(path))
			{
				Assert.Equal(3, bitmap.Width);
				Assert.Equal(Color.FromArgb(255, 0x10, 0x20, 0x30), bitmap.GetPixel(2, 0));
				Assert.Equal(Color.FromArgb(0x80, 0xC0, 0x80, 0x40), bitmap.GetPixel(0, 1));
			}
		}

		[Fact]
		public void SaveImage_Png_ToAFileNameWithoutFolder_SavesInTheWorkingFolder()
		{
			var workingFolder = Environment.CurrentDirectory;
			// The current directory is process-wide, so it is set back in finally even if saving
			// throws; the bare file name resolves against it.
			Environment.CurrentDirectory = _dir;
			try
			{
				_manager.SaveImage(Argb8(2, 2, (x, y) => 0xFF102030u), "plain.png", 1f, null);
			}
			finally
			{
				Environment.CurrentDirectory = workingFolder;
			}

			using (var bitmap = new Bitmap(Path.Combine(_dir, "plain.png")))
				Assert.Equal(Color.FromArgb(255, 0x10, 0x20, 0x30), bitmap.GetPixel(1, 1));
		}

		[Fact]
		public void CreateImageFromColor_StoresTheColorAsArgb8()
		{
			// Pixel (1, 0) is read as well, so the image is at least two pixels wide, and every
			// pixel checked holds opaque red.
			var image = _manager.CreateImageFromColor(new Color4F(1, 0, 0, 1));

			Assert.Equal(0xFFFF0000u, Pixel(image, 0, 0));
			Assert.Equal(0xFFFF0000u, Pixel(image, 1, 0));
		}

		[Fact]
		public void SaveImage_Hdr_ThenLoad_GoesThroughTheRadiancePlugIn()
		{
			var path = Path.Combine(_dir, "sky.hdr");

			// The .hdr file is written by the Radiance plug-in, as its header shows, so the ARGB8
			// image is stored as RGBE and loads back as RGBE8 with the same size.
			_manager.SaveImage(Argb8(4, 3, (x, y) => 0xFF808080u), path, 1f, null);
			var loaded = _manager.LoadImage(path, new DummyProgressState());

			Assert.StartsWith("#?RADIANCE", File.ReadAllText(path));
			Assert.Equal(ImageBufferFormat.RGBE8, loaded.PrimaryImageBuffer.Format);
			Assert.Equal(4, loaded.Width);
			Assert.Equal(3, loaded.Height);
		}

		[Fact]
		public void SaveImage_Dds_ThenLoad_GivesSamePixels()
		{
			var path = Path.Combine(_dir, "plain.dds");
			// Every pixel has a different colour and alpha 0x80; the assert needs a lossless round
			// trip, with every byte coming back unchanged.
			var image = Argb8(5, 3, (x, y) => 0x80000000u | (uint)(x * 40 << 16 | y * 70 << 8 | x + y));

			_manager.SaveImage(image, path, 1f, null);
			var loaded = _manager.LoadImage(path, new DummyProgressState());

			Assert.Equal(image.PrimaryImageBuffer.PixelData, loaded.PrimaryImageBuffer.PixelData);
		}

		[Fact]
		public void LoadImage_UnknownFormat_NoPlugInReadsIt()
		{
			var path = Path.Combine(_dir, "noise.xyz");
			File.WriteAllBytes(path, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });

			Assert.Throws<NotSupportedException>(() => _manager.LoadImage(path, new DummyProgressState()));
			// An unrecognised file that exists gives NotSupportedException, while a path with no
			// file gives FileNotFoundException.
			Assert.Throws<FileNotFoundException>(() => _manager.LoadImage(Path.Combine(_dir, "missing.xyz"), new DummyProgressState()));
		}
	}

	public class DirectDrawTests
	{
		[Fact]
		public void SaveDxt5_ThenLoad_GivesBlockCompressedPixels()
		{
			// Two flat 4x4 blocks side by side, so each block compresses without loss.
			var image = ImageManagerTests.Argb8(8, 4, (x, y) => x < 4 ? 0xFF2040F0u : 0x80F08010u);
			var stream = new MemoryStream();

			DirectDrawImageLoadSave.Save(image, stream, new DdsSaveConfigToken(DdsFileFormat.DDS_FORMAT_DXT5, 0, 0, false, false));
			byte[] file = stream.ToArray();
			var loaded = DirectDrawImageLoadSave.Load(new MemoryStream(file));

			// The file is the 4-byte "DDS " magic, the 124-byte header and one 16-byte DXT5 block
			// per 4x4 tile: 4 + 124 + 32 = 160 bytes. The fourCC sits at header offset 80, which
			// is file offset 84.
			Assert.Equal(4 + 124 + 2 * 16, file.Length);
			Assert.Equal("DXT5", System.Text.Encoding.ASCII.GetString(file, 84, 4));
			// Each byte may differ by 4, leaving room for the 5:6:5 rounding of a block's
			// end-point colours.
			for (int i = 0; i < loaded.PrimaryImageBuffer.PixelData.Length; i++)
				Assert.InRange(loaded.PrimaryImageBuffer.PixelData[i], image.PrimaryImageBuffer.PixelData[i] - 4, image.PrimaryImageBuffer.PixelData[i] + 4);
		}

		[Fact]
		public void Load_NonSquareWithLinearSizeFlag_GivesSamePixels()
		{
			var image = ImageManagerTests.Argb8(3, 2, (x, y) => 0xFF000000u | (uint)(x * 40 << 16 | y * 70));
			var stream = new MemoryStream();
			DirectDrawImageLoadSave.Save(image, stream);
			byte[] file = stream.ToArray();
			// Header flags: the pitch flag becomes the linear-size flag, and the field holds pitch * height.
			BitConverter.GetBytes(0x00001007u | 0x00080000u).CopyTo(file, 8);
			// Offset 20 is the pitch-or-linear-size field: 3 pixels * 4 bytes * 2 rows = 24.
			BitConverter.GetBytes(3u * 4 * 2).CopyTo(file, 20);

			var loaded = DirectDrawImageLoadSave.Load(new MemoryStream(file));

			Assert.Equal(image.PrimaryImageBuffer.PixelData, loaded.PrimaryImageBuffer.PixelData);
		}

		[Fact]
		public void SaveArgb32F_ThenLoad_GivesSameFloats()
		{
			var buffer = new ImageBuffer(ImageBufferFormat.ARGB32F, 2, 1);
			// Eight floats 0, 0.25 … 1.75 fill the two 16-byte pixels; comparing the raw bytes
			// checks that the floats are stored bit for bit.
			for (int i = 0; i < 8; i++)
				BitConverter.GetBytes(i * 0.25f).CopyTo(buffer.PixelData, i * 4);
			var stream = new MemoryStream();

			DirectDrawImageLoadSave.Save(new Image { PrimaryImageBuffer = buffer }, stream);
			var loaded = DirectDrawImageLoadSave.Load(new MemoryStream(stream.ToArray()));

			Assert.Equal(ImageBufferFormat.ARGB32F, loaded.PrimaryImageBuffer.Format);
			Assert.Equal(buffer.PixelData, loaded.PrimaryImageBuffer.PixelData);
		}

		[Fact]
		public void Load_TruncatedFile_IsReportedAsCorrupt()
		{
			var stream = new MemoryStream();
			DirectDrawImageLoadSave.Save(ImageManagerTests.Argb8(4, 4, (x, y) => 0xFFFFFFFFu), stream);
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".dds");
			// Keeps the magic, the header and only 20 of the 64 pixel bytes. The load reports the
			// short read as a FileLoadException wrapping a FormatException.
			File.WriteAllBytes(path, stream.ToArray().AsSpan(0, 4 + 124 + 20).ToArray());
			try
			{
				var e = Assert.Throws<FileLoadException>(() => DirectDrawImageLoadSave.Load(path));
				Assert.IsType<FormatException>(e.InnerException);
			}
			finally
			{
				File.Delete(path);
			}
		}
	}

	public class ImageOperationTests
	{
		[Fact]
		public void Crop_RemovesTheMarginsOfEachSide()
		{
			// Each pixel's value is y * 10 + x, so a value names its position: 11 is x 1, y 1.
			var image = ImageManagerTests.Argb8(4, 3, (x, y) => (uint)(y * 10 + x));

			// With the arguments read as left, top, right and bottom margins, the width is 4 - 1 -
			// 0 = 3 and the height 3 - 1 - 1 = 1. That keeps row 1 from x 1 to 3, as the values
			// 11, 12, 13 show.
			var cropped = ImageCropper.Crop(image, 1, 1, 0, 1);

			Assert.Equal(3, cropped.Width);
			Assert.Equal(1, cropped.Height);
			Assert.Equal(new[] { 11u, 12u, 13u }, Enumerable.Range(0, 3).Select(i => BitConverter.ToUInt32(cropped.PrimaryImageBuffer.PixelData, i * 4)));
		}

		[Fact]
		public void FlipY_Rgbea8_SwapsWholeRows()
		{
			// RGBEA8 uses five bytes per pixel, so a 2x2 image is 20 bytes with 10 per row;
			// flipping moves bytes 10..19 ahead of 0..9.
			var image = new Image { PrimaryImageBuffer = new ImageBuffer { Format = ImageBufferFormat.RGBEA8, Width = 2, Height = 2, PixelData = Enumerable.Range(0, 20).Select(i => (byte)i).ToArray() } };

			ImageTransformerFlipY.FlipY(image);

			Assert.Equal(Enumerable.Range(10, 10).Concat(Enumerable.Range(0, 10)).Select(i => (byte)i), image.PrimaryImageBuffer.PixelData);
		}

		[Fact]
		public void ResizeBilinearly_SpreadsTheSourceColumnsEvenly()
		{
			// The blue bytes are 0, 50, …, 250 across six columns, and the end columns map onto
			// each other. Destination x samples source x * 5 / 10 and gets x * 25; x 3 falls
			// halfway between 50 and 100 and gives 75.
			var image = ImageManagerTests.Argb8(6, 2, (x, y) => 0xFF000000u | (uint)(x * 50));

			var resized = ImageBufferResizer.ResizeBilinearly(image.PrimaryImageBuffer, 11, 2, new DummyProgressState());

			for (int x = 0; x < 11; x++)
				Assert.InRange(resized.PixelData[x * 4], x * 25 - 1, x * 25 + 1);
		}

		[Fact]
		public void NormalMapHeuristic_NormalMapOfASlopeFacingDown_NeedsNoConversion()
		{
			// Every texel holds the unit normal (0, -0.8, 0.6).
			var normalMap = ImageManagerTests.Argb8(8, 8, (x, y) => 0xFF801ACCu);

			Assert.False(NormalMapHeuristicAnalyzer.DoesRequireNormalConversion(normalMap));
		}

		[Fact]
		public void Translate_ImageToBitmapAndBack()
		{
			var translator = new ImageTranslatorBitmap();
			var image = ImageManagerTests.Argb8(2, 1, (x, y) => x == 0 ? 0xFF112233u : 0xFF445566u);

			using (var bitmap = translator.Translate(image, new DummyProgressState(), 96))
			{
				// The bitmap is translated back before it is disposed, and the round trip must
				// keep the ARGB8 bytes unchanged.
				var back = translator.Translate(bitmap, new DummyProgressState(), 96);

				Assert.Equal(Color.FromArgb(255, 0x44, 0x55, 0x66), bitmap.GetPixel(1, 0));
				Assert.Equal(image.PrimaryImageBuffer.PixelData, back.PrimaryImageBuffer.PixelData);
			}
		}

		[Fact]
		public void HalfAndFullFloatImages_TranslateToBitmap_KeepingRedAndBlue()
		{
			// 0xD2 is 210 and 0x32 is 50, which 0.8235 and 0.196 times 255 also give. The
			// half-float conversion and the float image should both land within one step of those
			// values.
			var half = ImageManagerTests.Argb8(1, 1, (x, y) => 0xFFD28C32u).Convert(ImageBufferFormat.ARGB16F);
			var full = new Image { PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB32F, 1, 1) };
			Buffer.BlockCopy(new[] { 0.8235f, 0.549f, 0.196f, 1f }, 0, full.PrimaryImageBuffer.PixelData, 0, 16);

			foreach (var image in new[] { half, full })
			using (var bitmap = new ImageTranslatorBitmap().Translate(image, new DummyProgressState(), 96))
			{
				var pixel = bitmap.GetPixel(0, 0);
				Assert.InRange(pixel.R, 209, 210);
				Assert.InRange(pixel.B, 49, 50);
			}
		}

		[Fact]
		public void TranslateRgbe8ToBitmap_DecodesTheExponent()
		{
			// Mantissas 204, 0, 102 with exponent 128 decode to about 0.8, 0, 0.4.
			var image = new Image { PrimaryImageBuffer = new ImageBuffer { Format = ImageBufferFormat.RGBE8, Width = 1, Height = 1, PixelData = new byte[] { 204, 0, 102, 128 } } };

			// Exponent 128 scales by 2 to the power 128 - 136, which is 1/256. 204/256 * 255 =
			// 203.2 gives 203, and 102/256 * 255 = 101.6 rounds to 102, as asserted.
			using (var bitmap = new ImageTranslatorBitmap().Translate(image, new DummyProgressState(), 96))
				Assert.Equal(Color.FromArgb(255, 203, 0, 102), bitmap.GetPixel(0, 0));
		}
	}
}
