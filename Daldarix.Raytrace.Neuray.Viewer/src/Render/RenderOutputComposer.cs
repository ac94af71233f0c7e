/*
 * Copies the buffers of a render target into managed images. Compose walks every layer of every
 * buffer and gives each one a slot in ComposedPixelData, in order. A slot's image is reallocated
 * when the size or the HDR setting changes. Compose then copies the requested pixel rectangle,
 * flipped vertically, and blends a watermark into the bottom-right corner. Slots left unused are
 * trimmed. ModifyPixels later applies a per-pixel operation to the same rectangle on every
 * composed image. The HDR conversion buffer and the scaled watermark are kept between calls.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Neuray;
using Daldarix.Common.Interfaces.System;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.Neuray.Mapper;
using Daldarix.Raytrace.Neuray.Mapper.Interfaces;
using Daldarix.Raytrace.Neuray.Viewer.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Image = Daldarix.Exchange.Imaging.Types.Image;

namespace Daldarix.Raytrace.Neuray.Viewer.Render
{
	public class RenderOutputComposer : IRenderOutputComposer
	{
		/// <summary>
		/// Maps a depth f to f/(f+10) on each of red, green and blue, with alpha 1. For example,
		/// f=0 gives 0, f=10 gives 0.5, f=30 gives 0.75, and larger values approach 1.
		/// </summary>
		public static FloatTargetResolutionDelegate FloatTargetResolver_Depth = delegate(float f)
		{
			float range = 10f;
			return new Common.Base.Types.Color4F(f / (f + range), f / (f + range), f / (f + range), 1f);
		};
		/// <summary>
		/// Passes the float value unchanged into red, green and blue.
		/// </summary>
		public static FloatTargetResolutionDelegate FloatTargetResolver_Linear = (float f) => new Common.Base.Types.Color4F(f, f, f, 1f);
		private readonly IWatermarkImage WatermarkImage;
		/// <summary>
		/// Used only for float render targets. The constructor sets it to the depth resolver.
		/// </summary>
		public FloatTargetResolutionDelegate FloatTargetResolver { get; set; }

		public List<Image> ComposedPixelData { get; } = new List<Exchange.Imaging.Types.Image>();


		private Image scaledWatermarkImage;
		/// <summary>
		/// Holds width*height*16 bytes, which is four 4-byte floats per pixel. It is reallocated
		/// only when the target size changes.
		/// </summary>
		private byte[] hdrConversionBuffer;

		public RenderOutputComposer(IRenderingProductSettings productSettings, IWatermarkImage watermarkImage)
		{
			WatermarkImage = watermarkImage;
			FloatTargetResolver = FloatTargetResolver_Depth;
		}

		public bool WatermarkVerticallyInvertedFromRenderBuffer { get; set; }
		public void Compose(IRenderTargetData target, Int2 blpixel, Int2 trpixel)
		{
			// An empty or null target returns early and leaves the previously composed images in
			// place.
			if (target == null || target.Width == 0 || target.Height == 0)
			{
				return;
			}
			// Lock the target for coherence
			lock (target)
			{

				// Slots are numbered across buffers. For example, buffer 0 with two layers and
				// buffer 1 with one layer fill slots 0, 1 and 2.
				int mergedImageIndex = 0;

				for (int i = 0; i < target.GetBufferCount(); i++)
				{
					for (int j = 0; j < target.GetLayerCount(i); j++)
					{
						int slotIndex = mergedImageIndex;
						mergedImageIndex++;

						while (ComposedPixelData.Count <= slotIndex)
						{
							// Reserve a slot for the image
							ComposedPixelData.Add(null);
						}

						// The cached image is reused only when its size matches the target and its
						// format is ARGB32F exactly when the target is HDR. Otherwise a new image
						// replaces it.
						Image composedImage = ComposedPixelData[slotIndex];

						// Check if it is allocated yet. We alloc the output buffer fit to the first buffer
						if (composedImage == null || composedImage.PrimaryImageBuffer.Width != target.Width || composedImage.PrimaryImageBuffer.Height != target.Height
							|| (composedImage.PrimaryImageBuffer.Format == Exchange.Imaging.Types.ImageBufferFormat.ARGB32F && !target.IsHDR) || (composedImage.PrimaryImageBuffer.Format != Exchange.Imaging.Types.ImageBufferFormat.ARGB32F && target.IsHDR))
						{
							// Alloc new image
							composedImage = new Image();
							if (target.IsHDR)
							{
								composedImage.PrimaryImageBuffer = new ImageBuffer(Exchange.Imaging.Types.ImageBufferFormat.ARGB32F, target.Width, target.Height);
							}
							else
							{
								composedImage.PrimaryImageBuffer = new ImageBuffer(Exchange.Imaging.Types.ImageBufferFormat.ARGB8, target.Width, target.Height);
							}
							ComposedPixelData[slotIndex] = composedImage;
						}
						CopyImagePart(target, blpixel, trpixel, i, j, composedImage);

						// The watermark is blended over each composed image after every copy.
						if (WatermarkImage.Watermark != null)
						{
							// Draws the watermark over the image
							AddWatermark(composedImage);
						}
					}
				}

				// Remove images not used
				while (ComposedPixelData.Count > mergedImageIndex)
				{
					// Drops the images of layers that no longer exist, for example after the
					// buffer count shrinks.
					ComposedPixelData.RemoveAt(ComposedPixelData.Count - 1);
				}

			}
		}

		/// <summary>
		/// Throws if the top-right corner lies outside any image. The rectangle is flipped in Y to
		/// match the stored rows. For example, with height 100, rows 10 to 30 become rows 70 to 90.
		/// </summary>
		public void ModifyPixels(Int2 blpixel, Int2 trpixel, Common.Image.ImageTransformerPerColor.PixelOperatorDelegate operation)
		{
			foreach (Image img in ComposedPixelData)
			{
				if (trpixel.X > img.Width || trpixel.Y > img.Height)
				{
					throw new ArgumentOutOfRangeException( "trpixel");
				}
				// Flipped Y cords
				var fbl = new Int2(blpixel.x, img.Height - trpixel.y);
				var ftr = new Int2(trpixel.x, img.Height - blpixel.y);
				Common.Image.ImageTransformerPerColor.ModifyPixels(img.PrimaryImageBuffer, fbl, ftr, operation);
			}
		}

		private void CopyImagePart(IRenderTargetData target, Int2 blpixel, Int2 trpixel, int bufferIndex, int layerIndex, Image intoImage)
		{
			// Gather the target data
			IntPtr dataPtr = target.GetData(bufferIndex, layerIndex);
			// A null data pointer leaves the image unchanged.
			if (dataPtr == IntPtr.Zero)
			{
				return;
			}

			if (target.IsHDR)
			{
				// Allocte the conversion buffer if it does not fit
				if (hdrConversionBuffer == null || hdrConversionBuffer.Length != target.Width * target.Height * 4 * 4)
				{
					hdrConversionBuffer = new byte[target.Width * target.Height * 4 * 4];
				}
			}

			// A float target has one float per pixel. Each float goes through FloatTargetResolver
			// and is written as four bytes into the row (height − y − 1). For example, y=0 in a
			// 100-row image lands on row 99.
			if (target.IsFloat)
			{
				// Handling of Float Render Target Type
				int targetWidth = target.Width;

				// Copy from buffer to array
				float[] buffer = new float[target.Width * target.Height];
				Marshal.Copy(dataPtr, buffer, 0, buffer.Length);

				// Convert from FLoatTarget -> PixelBuffer : Convert one to four and handle flipped y-coordinates in this process
				for (int y = blpixel.y; y < trpixel.y; y++)
				{
					int intoY = intoImage.PrimaryImageBuffer.Height - y - 1;

					for (int x = blpixel.x; x < trpixel.x; x++)
					{
						// Convert pixel
						Color4 color = FloatTargetResolver(buffer[y * targetWidth + x]).ToColor4();

						// Copy components
						intoImage.PrimaryImageBuffer.PixelData[(intoY * targetWidth + x) * 4] = color.R;
						intoImage.PrimaryImageBuffer.PixelData[(intoY * targetWidth + x) * 4 + 1] = color.G;
						intoImage.PrimaryImageBuffer.PixelData[(intoY * targetWidth + x) * 4 + 2] = color.B;
						intoImage.PrimaryImageBuffer.PixelData[(intoY * targetWidth + x) * 4 + 3] = color.A;
					}
				}
			}
			else
			{
				// The HDR converter performs the flip itself and is given both the target size and
				// the image size.
				if (target.IsHDR)
				{
					// Copy into a managed buffer
					Marshal.Copy(dataPtr, hdrConversionBuffer, 0, hdrConversionBuffer.Length);
					// Convert the data
					Common.Image.PixelDataConverter.RGBA32FToARGB16FAndFlipInline(hdrConversionBuffer,
						intoImage.PrimaryImageBuffer.PixelData, target.Width, target.Height, intoImage.Width, intoImage.Height, blpixel, trpixel);
				}
				else
				{
					// Copy only the wanted lines
					for (int y = blpixel.y; y < trpixel.y; y++)
					{
						// The 8-bit path copies 4*(trpixel.x − blpixel.x) bytes of each row into
						// the mirrored row. Red and blue are then swapped within the same flipped
						// rectangle.
						int intoY = intoImage.Height - y - 1;
						Marshal.Copy(IntPtr.Add(dataPtr, 4 * (y * target.Width + blpixel.x)), intoImage.PrimaryImageBuffer.PixelData, 4 * (intoY * target.Width + blpixel.x), 4 * (trpixel.x - blpixel.x));
					}

					var fbl = new Common.Base.Types.Int2(blpixel.x, target.Height - trpixel.y);
					var ftr = new Common.Base.Types.Int2(trpixel.x, target.Height - blpixel.y);
					Common.Image.ImageTransformerFlipRB.FlipRB(intoImage, fbl, ftr);
				}
			}
		}

		/// <summary>
		/// The watermark is scaled only when it is wider than the target, keeping its aspect ratio.
		/// For example, a 400x100 watermark on a 200-wide target gives a ratio of 0.5 and a size of
		/// 200x50. The resized copy is reused while that size stays the same.
		/// </summary>
		private void AddWatermark(Image target)
		{
			Image sourceImage = WatermarkImage.Watermark;
			if (sourceImage != null)
			{
				// Create an adjusted watermark to fit the target, when needed.
				if (sourceImage.Width > target.Width)
				{
					// We need to create a scaled image to fit the resolution, but only if it has changed
					float ratio = target.Width / ((float)sourceImage.Width);
					var newSize = new Common.Base.Types.Int2((int)(sourceImage.Width * ratio), (int)(sourceImage.Height * ratio));
					if (scaledWatermarkImage == null || scaledWatermarkImage.Width != newSize.x || scaledWatermarkImage.Height != newSize.y)
					{
						scaledWatermarkImage = Common.Image.ImageTransformerBlender.ResizeBilinear(sourceImage, newSize);
					}
					sourceImage = scaledWatermarkImage;
				}

				// Position at the bottom right corner
				Rectangle boundingBox = new Rectangle(0, 0, sourceImage.Width, sourceImage.Height);
				// The offsets width − w and height − h place the watermark flush against the right
				// and bottom edges of the target.
				boundingBox.X = target.Width - boundingBox.Width;
				boundingBox.Y = target.Height - boundingBox.Height;

				// Blend that
				Common.Image.ImageTransformerBlender.BlendImage(target, sourceImage, boundingBox, false);
			}
		}
	}
}
