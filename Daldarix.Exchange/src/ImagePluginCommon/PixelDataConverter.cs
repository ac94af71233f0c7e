using System;
using Daldarix.Common.Base.Maths;

namespace Daldarix.ImagePlugins.ImagePluginCommon
{
	/// <summary>
	/// Pixel conversions shared by the image plug-ins. ARGB8 pixels are stored B, G, R, A; RGBE8
	/// pixels R, G, B, E; ARGB16F pixels as the half floats R, G, B, A.
	/// </summary>
	public static class PixelDataConverter
	{
		/// <summary>
		/// Encodes ARGB8 pixels as RGBE8, whose rows run bottom to top as the Radiance plug-in loads
		/// and saves them; alpha is dropped. reverseByteOrder reads the pixels as R, G, B, A;
		/// premultipliedAlpha divides the colour by alpha first.
		/// </summary>
		public static byte[] ARGB8ToRGBE8(byte[] pixelData, int width, int height, bool reverseByteOrder, bool premultipliedAlpha)
		{
			int r = reverseByteOrder ? 0 : 2;
			int b = reverseByteOrder ? 2 : 0;
			const int g = 1, a = 3;

			byte[] data = new byte[width * height * 4];

			for (int pixel = 0; pixel < width * height; pixel++)
			{
				int offset = pixel * 4;
				float scale = 1.0f / 255.0f;
				if (premultipliedAlpha && pixelData[offset + a] != 0)
				{
					scale = 1.0f / pixelData[offset + a];
				}

				FloatToRgbe(pixelData[offset + r] * scale, pixelData[offset + g] * scale, pixelData[offset + b] * scale, data, TargetPixelIndex(pixel % width, pixel / width, width, height, false, true) * 4);
			}
			return data;
		}

		/// <summary>
		/// Encodes ARGB16F pixels as RGBE8, whose rows run bottom to top as the Radiance plug-in
		/// loads and saves them; alpha is dropped. reverseByteOrder reads the halves as B, G, R, A;
		/// premultipliedAlpha divides the colour by alpha first.
		/// </summary>
		public static byte[] ARGB16FToRGBE8(byte[] pixelData, int width, int height, bool reverseByteOrder, bool premultipliedAlpha)
		{
			int r = reverseByteOrder ? 4 : 0;
			int b = reverseByteOrder ? 0 : 4;
			const int g = 2, a = 6;

			byte[] data = new byte[width * height * 4];

			for (int pixel = 0; pixel < width * height; pixel++)
			{
				int offset = pixel * 8;
				float scale = 1.0f;
				if (premultipliedAlpha)
				{
					float alpha = BitConverterHalf.ToSingle(pixelData, offset + a);
					if (alpha > 0.0f)
					{
						scale = 1.0f / alpha;
					}
				}

				FloatToRgbe(BitConverterHalf.ToSingle(pixelData, offset + r) * scale,
				            BitConverterHalf.ToSingle(pixelData, offset + g) * scale,
				            BitConverterHalf.ToSingle(pixelData, offset + b) * scale,
				            data, TargetPixelIndex(pixel % width, pixel / width, width, height, false, true) * 4);
			}
			return data;
		}

		/// <summary>
		/// Decodes RGBE8 pixels to opaque ARGB8. The source rows run bottom to top, as the Radiance
		/// plug-in loads them, and the result runs top to bottom; values above 1 are clipped.
		/// </summary>
		public static byte[] RGBE8ToARGB8(byte[] pixelData, int width, int height)
		{
			byte[] data = new byte[width * height * 4];

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int source = ((height - 1 - y) * width + x) * 4;
					int target = (y * width + x) * 4;

					byte exponent = pixelData[source + 3];
					if (exponent != 0)
					{
						float f = (float)Math.Pow(2.0, exponent - (128 + 8));
						data[target + 2] = FloatToByte((pixelData[source + 0] + 0.5f) * f);
						data[target + 1] = FloatToByte((pixelData[source + 1] + 0.5f) * f);
						data[target + 0] = FloatToByte((pixelData[source + 2] + 0.5f) * f);
					}
					data[target + 3] = 255;
				}
			}
			return data;
		}

		/// <summary>
		/// Expands 16-bit pixels (little-endian words: alpha bit 15, then 5 bits each of red, green
		/// and blue) to ARGB8 running left to right and top to bottom.
		/// </summary>
		public static byte[] RGB5A1ToARGB8(byte[] pixelData, int width, int height, bool rightToLeft, bool bottomToTop)
		{
			byte[] data = new byte[width * height * 4];

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int source = (y * width + x) * 2;
					int target = TargetPixelIndex(x, y, width, height, rightToLeft, bottomToTop) * 4;

					int word = pixelData[source] | (pixelData[source + 1] << 8);
					data[target + 0] = Expand5To8(word & 0x1F);
					data[target + 1] = Expand5To8((word >> 5) & 0x1F);
					data[target + 2] = Expand5To8((word >> 10) & 0x1F);
					data[target + 3] = (byte)((word & 0x8000) != 0 ? 255 : 0);
				}
			}
			return data;
		}

		/// <summary>
		/// Adds an opaque alpha to 3-byte B, G, R pixels and orders them left to right and top to
		/// bottom.
		/// </summary>
		public static byte[] RGB8ToARGB8(byte[] pixelData, int width, int height, bool rightToLeft, bool bottomToTop)
		{
			byte[] data = new byte[width * height * 4];

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					int source = (y * width + x) * 3;
					int target = TargetPixelIndex(x, y, width, height, rightToLeft, bottomToTop) * 4;

					data[target + 0] = pixelData[source + 0];
					data[target + 1] = pixelData[source + 1];
					data[target + 2] = pixelData[source + 2];
					data[target + 3] = 255;
				}
			}
			return data;
		}

		/// <summary>
		/// Reorders ARGB8 pixels stored right to left and/or bottom to top so they run left to right
		/// and top to bottom.
		/// </summary>
		public static byte[] ARGB8Mirror(byte[] pixelData, int width, int height, bool rightToLeft, bool bottomToTop)
		{
			byte[] data = new byte[width * height * 4];

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					Array.Copy(pixelData, (y * width + x) * 4, data, TargetPixelIndex(x, y, width, height, rightToLeft, bottomToTop) * 4, 4);
				}
			}
			return data;
		}

		private static int TargetPixelIndex(int x, int y, int width, int height, bool rightToLeft, bool bottomToTop)
		{
			int targetX = rightToLeft ? width - 1 - x : x;
			int targetY = bottomToTop ? height - 1 - y : y;
			return targetY * width + targetX;
		}

		private static byte Expand5To8(int value)
		{
			return (byte)((value << 3) | (value >> 2));
		}

		/// <summary>
		/// Truncates, clipping at 255: 1.0 gives 255, 0.5 gives 127.
		/// </summary>
		private static byte FloatToByte(float value)
		{
			return (byte)Math.Min(value * 255.0f, 255.0f);
		}

		/// <summary>
		/// The three channels share the exponent of the largest: with v = m * 2^e and m in [0.5, 1),
		/// each channel is stored as channel * 256 / 2^e and the exponent as e + 128. A largest
		/// channel below 1e-32 (or negative) gives black, all four bytes 0.
		/// </summary>
		private static void FloatToRgbe(float red, float green, float blue, byte[] target, int offset)
		{
			float max = Math.Max(red, Math.Max(green, blue));
			if (!(max >= 1e-32f))
			{
				target[offset + 0] = target[offset + 1] = target[offset + 2] = target[offset + 3] = 0;
				return;
			}

			int exponent = (int)Math.Floor(Math.Log(max, 2.0)) + 1;
			double scale = Math.Pow(2.0, -exponent);
			// Rounding in Log can leave max * scale just outside [0.5, 1).
			if (max * scale >= 1.0)
			{
				exponent++;
				scale *= 0.5;
			}
			else if (max * scale < 0.5)
			{
				exponent--;
				scale *= 2.0;
			}

			scale *= 256.0;
			target[offset + 0] = (byte)Math.Max(0.0, red * scale);
			target[offset + 1] = (byte)Math.Max(0.0, green * scale);
			target[offset + 2] = (byte)Math.Max(0.0, blue * scale);
			target[offset + 3] = (byte)(exponent + 128);
		}
	}
}
