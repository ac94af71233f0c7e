/*
 * Compresses and decompresses DXT1/3/5 blocks through BCnEncoder, with squish-style bit flags
 * choosing the format and quality.
 */
using System;
using BCnEncoder.Decoder;
using BCnEncoder.Encoder;
using BCnEncoder.Shared;

namespace Daldarix.Common.Image.DdsSquish
{
	/// <summary>
	/// DXT1/3/5 block compression of RGBA pixels (4 bytes per pixel, R first), taking squish's flags.
	/// </summary>
	public static class SquishAdapter
	{
		public const int kDxt1 = 1 << 0;
		public const int kDxt3 = 1 << 1;
		public const int kDxt5 = 1 << 2;
		public const int kColourClusterFit = 1 << 3;
		public const int kColourRangeFit = 1 << 4;
		public const int kColourIterativeClusterFit = 1 << 8;

		public static byte[] CompressImage(byte[] rgba, int width, int height, int flags)
		{
			var encoder = new BcEncoder(GetFormat(flags));
			encoder.OutputOptions.GenerateMipMaps = false;
			// Range fit wins over iterative cluster fit; with neither set, the encoder's default
			// quality stays.
			if ((flags & kColourRangeFit) != 0)
				encoder.OutputOptions.Quality = CompressionQuality.Fast;
			else if ((flags & kColourIterativeClusterFit) != 0)
				encoder.OutputOptions.Quality = CompressionQuality.BestQuality;
			// Mipmaps are off, so the first entry is the only level.
			return encoder.EncodeToRawBytes(rgba, width, height, PixelFormat.Rgba32)[0];
		}

		public static byte[] DecompressImage(byte[] blocks, int width, int height, int flags)
		{
			// Decoded pixels are repacked four bytes each as r, g, b, a.
			ColorRgba32[] pixels = new BcDecoder().DecodeRaw(blocks, width, height, GetFormat(flags));
			var rgba = new byte[pixels.Length * 4];
			for (int i = 0; i < pixels.Length; i++)
			{
				rgba[i * 4 + 0] = pixels[i].r;
				rgba[i * 4 + 1] = pixels[i].g;
				rgba[i * 4 + 2] = pixels[i].b;
				rgba[i * 4 + 3] = pixels[i].a;
			}
			return rgba;
		}

		private static CompressionFormat GetFormat(int flags)
		{
			// The first format bit found wins, checked as DXT1, then DXT3, then DXT5; flags 1 | 4
			// select Bc1WithAlpha.
			if ((flags & kDxt1) != 0)
				return CompressionFormat.Bc1WithAlpha;
			if ((flags & kDxt3) != 0)
				return CompressionFormat.Bc2;
			if ((flags & kDxt5) != 0)
				return CompressionFormat.Bc3;
			throw new ArgumentException("No DXT format in the squish flags", "flags");
		}
	}
}
