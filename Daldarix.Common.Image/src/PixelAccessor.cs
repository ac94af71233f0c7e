using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Imaging.Types;
using System;

namespace Daldarix.Common.Image
{
	/// <summary>
	/// Accessors to allow interaction with pixels based on imagebuffer
	/// </summary>
	public static class PixelAccessor
	{
		/// <summary>
		/// Gets the pixel using bi-linear filter.
		/// </summary>
		/// <param name="imageBuffer">The image buffer.</param>
		/// <param name="xnormalized">The xnormalized.</param>
		/// <param name="ynormalized">The ynormalized.</param>
		/// <returns>Color value</returns>
		public static Color4F GetPixelBilinearFilter(ImageBuffer imageBuffer, float xnormalized, float ynormalized)
		{
			// 1. convert to floating point
			float xf = xnormalized * (imageBuffer.Width - 1);
			// The coordinates are multiplied by the last index with no half-pixel offset, so 0 lands
			// exactly on the first pixel and 1 on the last. For example, width 101 and x 0.255 give
			// xf 25.5, xi 25 and u 0.5. Only the upper edge is clamped, so the coordinates must not
			// be negative.
			float yf = ynormalized * (imageBuffer.Height - 1);

			// 2. Integer parts
			int xi = (int)Math.Floor(xf); // first pixel, x-axis, upper left
			float u = xf - xi;
			// clamp to 1 pixel before edge
			if (xi >= imageBuffer.Width - 1)
			{
				// This keeps xi + 1 inside the row. With u = 1 the last column gets the full
				// weight: width 100 and x 1.0 give xi 98, u 1, which returns pixel 99. The width
				// must be at least 2.
				xi = (imageBuffer.Width - 2);
				u = 1.0f;
			}
			int yi = (int)Math.Floor(yf); // first pixel, y-axis, upper left
			float v = yf - yi;
			// clamp to 1 pixel before edge
			if (yi >= imageBuffer.Height - 1)
			{
				// This clamp works like the one on x: v = 1 returns the last row, and the height
				// must be at least 2.
				yi = (imageBuffer.Height - 2);
				v = 1.0f;
			}

			// 3. Get the four neighbouring pixels
			Color4F topLeft = GetPixel(imageBuffer, xi, yi);
			Color4F topRight = GetPixel(imageBuffer, xi + 1, yi);
			Color4F bottomLeft = GetPixel(imageBuffer, xi, yi + 1);
			Color4F bottomRight = GetPixel(imageBuffer, xi + 1, yi + 1);

			// 4. interpolate
			var inverse_u = (1.0f - u);
			var inverse_v = (1.0f - v);

			// The four weights always sum to 1, so a uniform area keeps its value.
			var pixel = (topLeft * (inverse_u * inverse_v))
						+ (topRight * (u * inverse_v))
						+ (bottomLeft * (inverse_u * v))
						+ (bottomRight * (u * v));

			return pixel;
		}

		/// <summary>
		/// Gets the pixel.
		/// </summary>
		/// <param name="imageBuffer">The image buffer.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <returns>Color value</returns>
		/// <exception cref="System.NotSupportedException"></exception>
		public static Color4F GetPixel(ImageBuffer imageBuffer, int x, int y)
		{
			// No bounds check is done here. x and y must lie inside the buffer, and rows are
			// packed with no padding.
			byte[] pixelData = imageBuffer.PixelData;

			switch (imageBuffer.Format)
			{
				case ImageBufferFormat.ARGB8:
					{
						Color4F color = default(Color4F);
						var offset = (y * imageBuffer.Width + x) * 4;
						color.B = Math.Min(pixelData[offset + 0] / 255.0f, 1.0f);
						color.G = Math.Min(pixelData[offset + 1] / 255.0f, 1.0f);
						color.R = Math.Min(pixelData[offset + 2] / 255.0f, 1.0f);
						color.A = Math.Min(pixelData[offset + 3] / 255.0f, 1.0f);
						return color;
					}
				case ImageBufferFormat.RGBE8:
				{
					// RgbeToFloat4 always returns w = 1, so RGBE8 pixels read back as opaque.
					var offset = (y * imageBuffer.Width + x) * 4;
					var color = PixelDataConverter.RgbeToFloat4(pixelData[offset + 0], pixelData[offset + 1],
						pixelData[offset + 2], pixelData[offset + 3]);
					return new Color4F(color.x, color.y, color.z, color.w);
				}
				case ImageBufferFormat.RGBEA8:
				{
					// RGBEA8 uses 5 bytes per pixel: the 4 RGBE bytes, then a plain alpha byte.
					var offset = (y * imageBuffer.Width + x) * 5;
					var color = PixelDataConverter.RgbeToFloat4(pixelData[offset + 0], pixelData[offset + 1],
						pixelData[offset + 2], pixelData[offset + 3]);
					float alpha = pixelData[offset + 4] / 255.0f;
					return new Color4F(color.x, color.y, color.z, alpha);
				}
				case ImageBufferFormat.ARGB16F:
				{
					Color4F color = default(Color4F);
					// Each pixel is 8 bytes, four half floats stored in R, G, B, A order.
					var offset = (y * imageBuffer.Width + x) * 8;
					color.R = BitConverterHalf.ToSingle(pixelData, offset + 0);
					color.G = BitConverterHalf.ToSingle(pixelData, offset + 2);
					color.B = BitConverterHalf.ToSingle(pixelData, offset + 4);
					color.A = BitConverterHalf.ToSingle(pixelData, offset + 6);
					return color;
				}
				default:
					throw new NotSupportedException();
			}
		}


		/// <summary>
		/// Sets the pixel.
		/// </summary>
		/// <param name="imageBuffer">The image buffer.</param>
		/// <param name="x">The x.</param>
		/// <param name="y">The y.</param>
		/// <param name="pixel">The pixel.</param>
		/// <exception cref="System.NotSupportedException"></exception>
		public static void SetPixel(this ImageBuffer imageBuffer, int x, int y, Color4F pixel)
		{
			var pixelData = imageBuffer.PixelData;
			switch (imageBuffer.Format)
			{
				case ImageBufferFormat.ARGB8:
					{
					// Channels are written B, G, R, A, the order GetPixel reads them, so a set then
					// get round-trips. Values are clamped only from above.
					var offset = (y * imageBuffer.Width + x) * 4;
					pixelData[offset++] = (byte)(Math.Min(pixel.B * 255, 255));
					pixelData[offset++] = (byte)(Math.Min(pixel.G * 255, 255));
					pixelData[offset++] = (byte)(Math.Min(pixel.R * 255, 255));
					pixelData[offset] = (byte)(Math.Min(pixel.A * 255, 255));
					break;
				}
				case ImageBufferFormat.RGBE8:
					{
						var offset = (y * imageBuffer.Width + x) * 4;
						// Float4ToRgbe reads only X, Y and Z, so the alpha passed here is dropped.
						PixelDataConverter.Float4ToRgbe(new Float4(pixel.r, pixel.g, pixel.b, pixel.a), out pixelData[offset], out pixelData[offset + 1], out pixelData[offset + 2], out pixelData[offset + 3]);
						break;
					}
				case ImageBufferFormat.RGBEA8:
					{
						var offset = (y * imageBuffer.Width + x) * 5;
						PixelDataConverter.Float4ToRgbe(new Float4(pixel.r, pixel.g, pixel.b, pixel.a), out pixelData[offset], out pixelData[offset + 1], out pixelData[offset + 2], out pixelData[offset + 3]);
						// The fifth byte is the only place RGBEA8 keeps alpha.
						pixelData[offset + 4] = (byte)(Math.Min(pixel.A * 255, 255));
						break;
					}
				case ImageBufferFormat.ARGB16F:
					{
						var offset = (y * imageBuffer.Width + x) * 8;
						// The R, G, B, A half-float order must match the ARGB16F branch of
						// GetPixel.
						CopyBytes(BitConverterHalf.GetBytes(pixel.R), pixelData, offset + 0);
						CopyBytes(BitConverterHalf.GetBytes(pixel.G), pixelData, offset + 2);
						CopyBytes(BitConverterHalf.GetBytes(pixel.B), pixelData, offset + 4);
						CopyBytes(BitConverterHalf.GetBytes(pixel.A), pixelData, offset + 6);
						break;
					}
				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// The target must have room for all of source from targetIndex on.
		/// </summary>
		private static void CopyBytes(byte[] source, byte[] target, int targetIndex)
		{
			for (var i = 0; i < source.Length; ++i)
			{
				target[targetIndex++] = source[i];
			}
		}
	}
}
