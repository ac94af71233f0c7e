/*
 * Converts raw pixel buffers between layouts: 8-bit channels, half floats at 2 bytes per channel,
 * 32-bit floats at 4 bytes per channel, and RGBE, where three 8-bit mantissas share one exponent
 * byte. Most methods allocate a new array sized from width and height. The Inline methods instead
 * write a rectangle into a buffer the caller supplies. Several methods also flip rows vertically
 * or reorder channels, so the byte order each one writes must match whatever reads it next.
 * RgbeToFloat4 and Float4ToRgbe are the per-pixel RGBE codec; PixelAccessor also calls them, and
 * Float4ToRgbe relies on SplitMantissaAndExponent.
 */
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using System;
using System.Runtime.InteropServices;

namespace Daldarix.Common.Image
{
	/// <summary>
	/// Conversion helper class to be moved to main library to support conversions a la SetPixel(PixelData)
	/// </summary>
	public static class PixelDataConverter
	{
		/// <summary>
		/// A static auto-property, so it is null until a caller assigns a converter.
		/// </summary>
		public static Func<byte[], int, int, float[]> ConvertHDRPixelData { get; set; }

		/// <summary>
		/// Expands 3-byte pixels to 4 bytes, keeping the three source bytes in order and appending
		/// 0xff as the fourth. The source should hold exactly 3 * width * height bytes, so that the
		/// loop fills the 4 * width * height output exactly.
		/// </summary>
		public static unsafe byte[] RGB8ToARGB8(byte[] pixelData, int width, int height)
		{
			byte[] data = new byte[width * height * 4];

			// Both arrays are pinned so the garbage collector cannot move them while the raw
			// pointers walk over them.
			var pointerSource = GCHandle.Alloc(pixelData, GCHandleType.Pinned);
			var pointerTarget = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				var pinnedPointerSource = (byte*)pointerSource.AddrOfPinnedObject();
				var pinnedPointerTarget = (byte*)pointerTarget.AddrOfPinnedObject();

				// The loop steps through the source three bytes at a time, and the target pointer
				// advances four bytes per step.
				for (int i = 0; i < pixelData.Length; i += 3)
				{
					*pinnedPointerTarget++ = *pinnedPointerSource++;
					*pinnedPointerTarget++ = *pinnedPointerSource++;
					*pinnedPointerTarget++ = *pinnedPointerSource++;
					*pinnedPointerTarget++ = 0xff;
				}
			}
			finally
			{
				// The handles are freed in finally, so the arrays are unpinned even if the copy
				// throws.
				pointerSource.Free();
				pointerTarget.Free();
			}
			return data;
		}

		/// <summary>
		/// Reads the halves in R, G, B, A order, the same order PixelAccessor reads ARGB16F. It
		/// writes bytes in B, G, R, A order, which matches how PixelAccessor reads ARGB8.
		/// </summary>
		public static byte[] ARGB16FToARGB8(byte[] pixelData, int width, int height)
		{
			byte[] data = new byte[width * height * 4];
			int inputBufferIndex = 0;
			int outputBufferIndex = 0;

			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x ++)
				{
					float r = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 0);
					float g = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 2);
					float b = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 4);
					float a = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 6);
					inputBufferIndex += 8;
					// Values above 1 saturate at 255 in ConvertFloatToByte.
					data[outputBufferIndex++] = ConvertFloatToByte(b);
					data[outputBufferIndex++] = ConvertFloatToByte(g);
					data[outputBufferIndex++] = ConvertFloatToByte(r);
					data[outputBufferIndex++] = ConvertFloatToByte(a);
				}
			}
			return data;
		}

		/// <summary>
		/// Takes the same half-float input, but writes the bytes in A, B, G, R order.
		/// </summary>
		public static byte[] ARGB16FToBGRA8(byte[] pixelData, int width, int height)
		{
			byte[] data = new byte[width * height * 4];
			int inputBufferIndex = 0;
			int outputBufferIndex = 0;

			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					float r = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 0);
					float g = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 2);
					float b = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 4);
					float a = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 6);
					inputBufferIndex += 8;
					data[outputBufferIndex++] = ConvertFloatToByte(a);
					data[outputBufferIndex++] = ConvertFloatToByte(b);
					data[outputBufferIndex++] = ConvertFloatToByte(g);
					data[outputBufferIndex++] = ConvertFloatToByte(r);
				}
			}
			return data;
		}

		/// <summary>
		/// Takes the same half-float input, but writes the bytes in R, G, B, A order, unchanged
		/// from the source.
		/// </summary>
		public static byte[] ARGB16FToABGR8(byte[] pixelData, int width, int height)
		{
			byte[] data = new byte[width * height * 4];
			int inputBufferIndex = 0;
			int outputBufferIndex = 0;

			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					float r = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 0);
					float g = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 2);
					float b = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 4);
					float a = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 6);
					inputBufferIndex += 8;
					data[outputBufferIndex++] = ConvertFloatToByte(r);
					data[outputBufferIndex++] = ConvertFloatToByte(g);
					data[outputBufferIndex++] = ConvertFloatToByte(b);
					data[outputBufferIndex++] = ConvertFloatToByte(a);
				}
			}
			return data;
		}

		/// <summary>
		/// All four input bytes, alpha included, pass through a 1/2.2 power before storing, so 0.5
		/// becomes about 0.73. ARGB8's B, G, R, A bytes are read into a, r, g, b, so the halves
		/// are written R, G, B, A.
		/// </summary>
		public static byte[] ARGB8ToARGB16F(byte[] pixelData, int width, int height)
		{
			// The output uses 8 bytes per pixel, four halves, against 4 input bytes per pixel.
			byte[] data = new byte[width * height * 8];
			int inputBufferIndex = 0;
			int outputBufferIndex = 0;

			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					float a = ConvertByteToFloat(pixelData[inputBufferIndex++]);
					float r = ConvertByteToFloat(pixelData[inputBufferIndex++]);
					float g = ConvertByteToFloat(pixelData[inputBufferIndex++]);
					float b = ConvertByteToFloat(pixelData[inputBufferIndex++]);

					// do some gamma correction
					var a2 = GetToneMappedValue(a);
					r = GetToneMappedValue(r);
					g = GetToneMappedValue(g);
					b = GetToneMappedValue(b);

					BitConverterHalf.GetBytes(g).CopyTo(data, outputBufferIndex);
					BitConverterHalf.GetBytes(r).CopyTo(data, outputBufferIndex + 2);
					BitConverterHalf.GetBytes(a2).CopyTo(data, outputBufferIndex + 4);
					BitConverterHalf.GetBytes(b).CopyTo(data, outputBufferIndex + 6);
					outputBufferIndex += 8;
				}
			}
			return data;
		}

		/// <summary>
		/// Each pixel is 16 bytes of four 32-bit floats. The channel order is kept and each float
		/// is narrowed to a half.
		/// </summary>
		public static byte[] ARGB32FToARGB16F(byte[] pixelData, int width, int height)
		{
			byte[] data = new byte[width * height * 8];

			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					// Offsets are recomputed from x and y for every pixel instead of being carried
					// along, so the two strides, 16 and 8, stay independent.
					int inputBufferIndex = (y * width + x) * 16;
					int outputBufferIndex = (y * width + x) * 8;

					var r = BitConverter.ToSingle(pixelData, inputBufferIndex); // red
					var g = BitConverter.ToSingle(pixelData, inputBufferIndex + 4); // green
					var b = BitConverter.ToSingle(pixelData, inputBufferIndex + 8); // blue
					var a = BitConverter.ToSingle(pixelData, inputBufferIndex + 12); // alpha

					BitConverterHalf.GetBytes(r).CopyTo(data, outputBufferIndex);
					BitConverterHalf.GetBytes(g).CopyTo(data, outputBufferIndex + 2);
					BitConverterHalf.GetBytes(b).CopyTo(data, outputBufferIndex + 4);
					BitConverterHalf.GetBytes(a).CopyTo(data, outputBufferIndex + 6);
				}
			}
			return data;
		}

		public static byte[] RGBA32FToBGRA16F(byte[] pixelData, int width, int height)
		{
			byte[] data = new byte[width * height * 8];

			// The rectangle passed is the whole image, (0,0) up to (width,height), with equal
			// input and output widths.
			RGBA32FToBGRA16FInline(pixelData, data, width, height, width, height, new Int2(0, 0), new Int2(width, height));

			return data;
		}

		/// <summary>
		/// Converts the pixels with blpixel.x &lt;= x &lt; trpixel.x and blpixel.y &lt;= y &lt;
		/// trpixel.y, exclusive at the upper bounds. Each pixel keeps the same x and y in both
		/// buffers, and only the row strides differ. For example, with inputWidth 10 and
		/// outputWidth 20, pixel (2,1) reads input byte 192 and writes output byte 176. Output
		/// pixels outside the rectangle are left untouched.
		/// </summary>
		public static void RGBA32FToBGRA16FInline(byte[] input, byte[] outputBuffer, int inputWidth, int inputHeight, int outputWidth, int outputHeight, Int2 blpixel, Int2 trpixel)
		{
			for (var y = blpixel.y; y < trpixel.y; y++)
			{
				for (var x = blpixel.x; x < trpixel.x; x++)
				{
					int inputBufferIndex = ((y * inputWidth + x) * 16);
					int outputBufferIndex = ((y * outputWidth + x) * 8);

					float r = BitConverter.ToSingle(input, inputBufferIndex);
					float g = BitConverter.ToSingle(input, inputBufferIndex + 4);
					float b = BitConverter.ToSingle(input, inputBufferIndex + 8);
					float a = BitConverter.ToSingle(input, inputBufferIndex + 12);

					// Halves are written B, G, R, A, reversing the first three 32-bit channels.
					BitConverterHalf.GetBytes(b).CopyTo(outputBuffer, outputBufferIndex);
					BitConverterHalf.GetBytes(g).CopyTo(outputBuffer, outputBufferIndex + 2);
					BitConverterHalf.GetBytes(r).CopyTo(outputBuffer, outputBufferIndex + 4);
					BitConverterHalf.GetBytes(a).CopyTo(outputBuffer, outputBufferIndex + 6);
				}
			}
		}

		public static void RGBA32FToARGB16FAndFlipInline(byte[] input, byte[] outputBuffer, int inputWidth, int inputHeight, int outputWidth, int outputHeight, Int2 blpixel, Int2 trpixel)
		{
			for (var y = blpixel.y; y < trpixel.y; y++)
			{
				// Source row y lands on output row outputHeight - y - 1; with outputHeight 4, row
				// 0 goes to row 3. The channel order is kept.
				var flipY = outputHeight - y - 1;
				for (var x = blpixel.x; x < trpixel.x; x++)
				{
					int inputBufferIndex = ((y * inputWidth + x) * 16);
					int outputBufferIndex = ((flipY * outputWidth + x) * 8);

					var r = BitConverter.ToSingle(input, inputBufferIndex);
					var g = BitConverter.ToSingle(input, inputBufferIndex + 4);
					var b = BitConverter.ToSingle(input, inputBufferIndex + 8);
					var a = BitConverter.ToSingle(input, inputBufferIndex + 12);

					BitConverterHalf.GetBytes(r).CopyTo(outputBuffer, outputBufferIndex);
					BitConverterHalf.GetBytes(g).CopyTo(outputBuffer, outputBufferIndex + 2);
					BitConverterHalf.GetBytes(b).CopyTo(outputBuffer, outputBufferIndex + 4);
					BitConverterHalf.GetBytes(a).CopyTo(outputBuffer, outputBufferIndex + 6);
				}
			}
		}

		/// <summary>
		/// Rows are flipped, the first three halves are kept in order, and the fourth is dropped.
		/// </summary>
		public static float[] RGBA16FToRGB32FAndFlip(byte[] pixelData, int width, int height)
		{
			var numcomponents = 3;
			float[] data = new float[width * height * numcomponents];
			int inputBufferIndex = 0;

			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					// The input is read sequentially while the output row is mirrored. With height
					// 3, input row 0 lands on output row 2.
					int outputBufferIndex = ((height - 1 - y) * width + x) * numcomponents;
					data[outputBufferIndex] = BitConverterHalf.ToSingle(pixelData, inputBufferIndex);
					data[outputBufferIndex + 1] = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 2);
					data[outputBufferIndex + 2] = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 4);

					inputBufferIndex += 8;
				}
			}
			return data;
		}

		/// <summary>
		/// Keeps all four halves in source order, with no flip, widening each to a float.
		/// </summary>
		public static float[] ARGB16FToRGBA32F(byte[] pixelData, int width, int height)
		{
			var numcomponents = 4;
			float[] data = new float[width * height * numcomponents];
			int inputBufferIndex = 0;

			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					int outputBufferIndex = (y * width + x) * numcomponents;
					data[outputBufferIndex] = BitConverterHalf.ToSingle(pixelData, inputBufferIndex);
					data[outputBufferIndex + 1] = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 2);
					data[outputBufferIndex + 2] = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 4);
					data[outputBufferIndex + 3] = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 6);

					inputBufferIndex += 8;
				}
			}
			return data;
		}

		/// <summary>
		/// Same as ARGB16FToRGBA32F, but the fourth half of each 8-byte pixel is skipped.
		/// </summary>
		public static float[] ARGB16FToRGB32F(byte[] pixelData, int width, int height)
		{
			float[] data = new float[width * height * 3];
			int inputBufferIndex = 0;

			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					int outputBufferIndex = (y * width + x) * 3;
					data[outputBufferIndex] = BitConverterHalf.ToSingle(pixelData, inputBufferIndex);
					data[outputBufferIndex + 1] = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 2);
					data[outputBufferIndex + 2] = BitConverterHalf.ToSingle(pixelData, inputBufferIndex + 4);

					inputBufferIndex += 8;
				}
			}
			return data;
		}

		public static byte[] RGBE8ToARGB8(byte[] pixelData, int width, int height, bool flipRB = false)
		{
			const int r = 2, g = 1;
			const int b = 0, a = 3;

			// Without flipRB, the output bytes are 0 blue (z), 1 green (y), 2 red (x) and 3 alpha,
			// the order PixelAccessor reads ARGB8. With flipRB the indices swap, giving bytes 0
			// red, 1 green and 2 blue.
			int srcR = r, targetR = b;
			if (flipRB)
			{
				var t = targetR;
				targetR = srcR;
				srcR = t;
			}

			byte[] data = new byte[width * height * 4];

			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					// Source rows are read bottom-up, so the output is vertically flipped. Alpha
					// is always 255, because RgbeToFloat4 sets w to 1.
					var pixel = ((height - 1 - y) * width + x) * 4;
					var outpixel = (y * width + x) * 4;
					var converted = RgbeToFloat4(pixelData[pixel], pixelData[pixel + 1], pixelData[pixel + 2], pixelData[pixel + 3]);
					data[outpixel + targetR] = ConvertFloatToByte(converted.z);
					data[outpixel + g] = ConvertFloatToByte(converted.y);
					data[outpixel + srcR] = ConvertFloatToByte(converted.x);
					data[outpixel + a] = ConvertFloatToByte(converted.w);
				}
			}
			return data;
		}

		public static byte[] RGBEA8ToARGB8(byte[] pixelData, int width, int height)
		{
			// The source has 5 bytes per pixel: four RGBE bytes plus a separate alpha byte.
			const int r = 0, g = 1, b = 2, a = 3;

			byte[] data = new byte[width * height * 4];

			for (var y = 0; y < height; y++)
			{
				for (var x = 0; x < width; x++)
				{
					var pixel = ((height - 1 - y) * width + x) * 5;
					var outpixel = (y * width + x) * 4;
					var converted = RgbeToFloat4(pixelData[pixel], pixelData[pixel + 1], pixelData[pixel + 2], pixelData[pixel + 3]);
					// Output byte 0 receives z and byte 2 receives x, so the bytes come out in the
					// same blue, green, red order as the unflipped RGBE8 path.
					data[outpixel + r] = ConvertFloatToByte(converted.z);
					data[outpixel + g] = ConvertFloatToByte(converted.y);
					data[outpixel + b] = ConvertFloatToByte(converted.x);
					// Alpha is copied as the raw byte, with no float conversion.
					data[outpixel + a] = pixelData[pixel + 4];
				}
			}
			return data;
		}

		private static byte ConvertFloatToByte(float v)
		{
			// Values above 1 saturate at 255, and the rest are truncated rather than rounded: 0.5
			// gives 127.5, which becomes 127.
			return ((byte)Math.Min((v * 255.0f), 255));
		}

		private static float ConvertByteToFloat(byte v)
		{
			return (v / 255.0f);
		}

		private static float GetToneMappedValue(float f)
		{
			// 0 and 1 map to themselves, and values between them are raised.
			return (float)Math.Pow(f, 1.0 / 2.2);
		}

		/// <summary>
		/// Converts a single pixel. float16 needs at least 8 bytes, and the alpha half is always 1.
		/// </summary>
		public static void RgbeBytesToRGBA16FBytes(byte[] rgbe, byte[] float16)
		{
			var rgba = RgbeToFloat4(rgbe[0], rgbe[1], rgbe[2], rgbe[3]);
			BitConverterHalf.GetBytes(rgba.X).CopyTo(float16, 0);
			BitConverterHalf.GetBytes(rgba.Y).CopyTo(float16, 2);
			BitConverterHalf.GetBytes(rgba.Z).CopyTo(float16, 4);
			BitConverterHalf.GetBytes(1.0f).CopyTo(float16, 6);
		}

		/// <summary>
		/// RGBE to floats.
		/// </summary>
		public static Float4 RgbeToFloat4(byte r, byte g, byte b, byte e)
		{
			// An exponent byte of 0 means black, returned as (0, 0, 0, 1).
			var color = new Float4(0, 0, 0, 1);
			if (e != 0)
			{
				// The scale is 2^(e - 136), and each mantissa gets a 0.5 offset to sit in the
				// middle of its quantisation step. For example, e = 128 and r = 255 decode to
				// 255.5 / 256, about 0.998. Alpha is always 1.
				var f = (float)Math.Pow(2, e - (128 + 8.0f));
				color.X = f * (r + 0.5f);
				color.Y = f * (g + 0.5f);
				color.Z = f * (b + 0.5f);
			}
			return color;
		}

		/// <summary>
		/// Floats to RGBE. 
		/// </summary>
		public static void Float4ToRgbe(Float4 color, out byte r, out byte g, out byte b, out byte e)
		{
			// The shared exponent is chosen from the largest of X, Y and Z. Alpha is not encoded.
			var m = Math.Max(color.X, Math.Max(color.Y, color.Z));

			// Near-zero colours become all-zero bytes, which RgbeToFloat4 decodes as black.
			if (m < 1e-32)
			{
				r = g = b = e = 0; // Make value black
				return;
			}
			// calculate mantisa & exponent
			float mantissa;
			int exponent;
			SplitMantissaAndExponent(m, out mantissa, out exponent);

			// Since m = mantissa * 2^exponent, mul works out to 256 / 2^exponent. For m = 1, the
			// mantissa is 1 and the exponent 0, so mul is 256 and the largest channel clamps to
			// 255. The mantissa may be exactly 1, which is why the Min is needed.
			float mul = (mantissa * 256.0f) / m;

			r = (byte)Math.Min(color.X * mul, 255);
			g = (byte)Math.Min(color.Y * mul, 255);
			b = (byte)Math.Min(color.Z * mul, 255);
			// The 128 bias here pairs with the e - (128 + 8) in RgbeToFloat4, so the 256 factor in
			// mul cancels on decode.
			e = (byte)(exponent + 128);
		}

		private static void SplitMantissaAndExponent(float val, out float mantissa, out int exponent)
		{
			var bytes = BitConverter.GetBytes(val);

			// On a little-endian machine, bytes 3 and 2 hold the float's 8-bit biased exponent
			// after the sign bit; 127 is subtracted to unbias it. For 1.0f the bytes are 0x3F and
			// 0x80, giving 126 + 1 - 127 = 0.
			exponent = ((bytes[3] & 0x7F) << 1) + (bytes[2] >> 7) - 127;
			mantissa = val / (float)(Math.Pow(2.0f, exponent));
			// normalise result
			while (true)
			{
				// An infinite or NaN input can never be normalised, so it raises
				// ApplicationException instead of looping forever.
				if (float.IsInfinity(mantissa) || float.IsNaN(mantissa))
				{
					throw new ApplicationException("Infinite mantissa");
				}

				// Loops until the mantissa is in [0.5, 1], adjusting the exponent so that mantissa
				// * 2^exponent still equals val.
				if (mantissa < 0.5f)
				{
					mantissa *= 2.0f;
					exponent -= 1;
				}
				else if (mantissa > 1.0f)
				{
					mantissa *= 0.5f;
					exponent++;
				}
				else
				{
					break;
				}
			}
		}
	}
}
