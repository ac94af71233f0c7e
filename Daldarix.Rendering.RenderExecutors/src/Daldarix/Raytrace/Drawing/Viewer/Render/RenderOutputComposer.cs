using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Raytrace.Drawing.Viewer.Interfaces;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Image = Daldarix.Exchange.Imaging.Types.Image;

namespace Daldarix.Raytrace.Drawing.Viewer.Render
{
	/// <summary>
	/// Copies the render target into images, one per canvas and layer, and burns the watermark
	/// in. HDR colour canvases become ARGB16F images, every other canvas ARGB8.
	/// </summary>
	public class RenderOutputComposer : IRenderOutputComposer
	{
		private readonly IWatermarkImage watermarkImage;
		private Image scaledWatermarkImage;
		private byte[] hdrConversionBuffer;

		public RenderOutputComposer(IWatermarkImage watermarkImage)
		{
			this.watermarkImage = watermarkImage;
		}

		public IComposedPixelDataList PixelDataList { get; } = new PixelDataList();

		/// <summary>
		/// Writes every layer of every canvas into its own image, keeping the images of an
		/// earlier compose where canvas, size and format still match, so tiles add up.
		/// </summary>
		public void Compose(IRenderTarget target, Int2 blpixel, Int2 trpixel)
		{
			if (target == null || target.Width == 0 || target.Height == 0)
			{
				return;
			}

			lock (target)
			{
				for (int i = 0; i < target.CanvasCount; i++)
				{
					if (PixelDataList.Count <= i || PixelDataList[i].RenderLayer != target.Canvas(i))
					{
						ComposedPixelData pass = new ComposedPixelData(target.Canvas(i));
						if (PixelDataList.Count <= i)
						{
							PixelDataList.Add(pass);
						}
						else
						{
							PixelDataList[i] = pass;
						}
					}

					IComposedPixelData pixelData = PixelDataList[i];
					ImageBufferFormat format = target.GetPixelFormat(i) == PixelFormats.Rgba_32F ? ImageBufferFormat.ARGB16F : ImageBufferFormat.ARGB8;
					int layerCount = target.GetLayerCount(i);
					for (int j = 0; j < layerCount; j++)
					{
						while (pixelData.Layers.Count <= j)
						{
							pixelData.Layers.Add(null);
						}

						Image image = pixelData.Layers[j];
						if (image == null || image.Width != target.Width || image.Height != target.Height || image.PrimaryImageBuffer.Format != format)
						{
							image = new Image { PrimaryImageBuffer = new ImageBuffer(format, target.Width, target.Height) };
							pixelData.Layers[j] = image;
						}

						CopyImagePart(target, blpixel, trpixel, i, j, image);

						// The watermark is blended after the copy so it sits on top of the freshly
						// written pixels.
						if (watermarkImage != null && watermarkImage.Watermark != null)
						{
							AddWatermark(image);
						}
					}

					pixelData.Layers.RemoveRange(layerCount, pixelData.Layers.Count - layerCount);
				}

				// Remove passes not used
				while (PixelDataList.Count > target.CanvasCount)
				{
					PixelDataList.RemoveAt(PixelDataList.Count - 1);
				}
			}
		}

		/// <summary>
		/// Coordinates are bottom-up render coordinates; each image is flipped to top-down rows
		/// before the operation runs, so with height 100 the range y 10..30 becomes rows 70..90.
		/// </summary>
		public void ModifyPixels(Int2 blpixel, Int2 trpixel, ImageTransformerPerColor.PixelOperatorDelegate operation)
		{
			foreach (IComposedPixelData pixelData in PixelDataList)
			{
				foreach (Image img in pixelData.Layers)
				{
					if (trpixel.X > img.Width || trpixel.Y > img.Height)
					{
						throw new ArgumentOutOfRangeException("trpixel");
					}

					var fbl = new Int2(blpixel.x, img.Height - trpixel.y);
					var ftr = new Int2(trpixel.x, img.Height - blpixel.y);
					ImageTransformerPerColor.ModifyPixels(img.PrimaryImageBuffer, fbl, ftr, operation);
				}
			}
		}

		/// <summary>
		/// Copies only the region from blpixel (inclusive) to trpixel (exclusive) and flips rows,
		/// because the render buffer is bottom-up and the image is top-down.
		/// </summary>
		private void CopyImagePart(IRenderTarget target, Int2 blpixel, Int2 trpixel, int canvasIndex, int layerIndex, Image intoImage)
		{
			IntPtr dataPtr = target.GetData(canvasIndex, layerIndex);
			// A layer without data leaves the previous contents of intoImage untouched.
			if (dataPtr == IntPtr.Zero)
			{
				return;
			}

			int width = target.Width;
			int height = target.Height;
			PixelFormats pixelFormat = target.GetPixelFormat(canvasIndex);
			byte[] into = intoImage.PrimaryImageBuffer.PixelData;

			if (pixelFormat == PixelFormats.Rgba_32F)
			{
				if (hdrConversionBuffer == null || hdrConversionBuffer.Length != width * height * 16)
				{
					hdrConversionBuffer = new byte[width * height * 16];
				}

				Marshal.Copy(dataPtr, hdrConversionBuffer, 0, hdrConversionBuffer.Length);
				PixelDataConverter.RGBA32FToARGB16FAndFlipInline(hdrConversionBuffer, into, width, height, width, height, blpixel, trpixel);
				return;
			}

			if (pixelFormat == PixelFormats.Rgba_8 || pixelFormat == PixelFormats.Rgba0_8)
			{
				for (int y = blpixel.y; y < trpixel.y; y++)
				{
					int intoY = height - y - 1;
					Marshal.Copy(IntPtr.Add(dataPtr, 4 * (y * width + blpixel.x)), into, 4 * (intoY * width + blpixel.x), 4 * (trpixel.x - blpixel.x));
				}

				ImageTransformerFlipRB.FlipRB(intoImage, new Int2(blpixel.x, height - trpixel.y), new Int2(trpixel.x, height - blpixel.y));
				return;
			}

			int components = target.GetComponentsPerPixel(canvasIndex);
			int bytesPerPixel = components * target.GetBytesPerComponent(canvasIndex);
			byte[] source = new byte[width * height * bytesPerPixel];
			Marshal.Copy(dataPtr, source, 0, source.Length);

			for (int y = blpixel.y; y < trpixel.y; y++)
			{
				int intoY = height - y - 1;
				for (int x = blpixel.x; x < trpixel.x; x++)
				{
					int from = (y * width + x) * bytesPerPixel;
					Color4 color = ResolvePixel(pixelFormat, source, from).ToColor4();
					int to = (intoY * width + x) * 4;
					into[to] = color.B;
					into[to + 1] = color.G;
					into[to + 2] = color.R;
					into[to + 3] = color.A;
				}
			}
		}

		/// <summary>
		/// Depth d is shown as grey d/(d+10), so 0 is black and far depths approach white; object
		/// ids as the colour of their bytes; scalars and vectors as they are.
		/// </summary>
		private static Color4F ResolvePixel(PixelFormats pixelFormat, byte[] source, int offset)
		{
			switch (pixelFormat)
			{
				case PixelFormats.Depth_32F:
					float depth = BitConverter.ToSingle(source, offset);
					return new Color4F(depth / (depth + 10f), depth / (depth + 10f), depth / (depth + 10f), 1f);
				case PixelFormats.Scalar_32F:
					return new Color4F(BitConverter.ToSingle(source, offset));
				case PixelFormats.ObjectId1_32Int:
					int id = BitConverter.ToInt32(source, offset);
					return new Color4F(((id >> 16) & 0xff) / 255f, ((id >> 8) & 0xff) / 255f, (id & 0xff) / 255f, 1f);
				case PixelFormats.Rgb_8:
					return new Color4F(source[offset] / 255f, source[offset + 1] / 255f, source[offset + 2] / 255f, 1f);
				default:
					return new Color4F(BitConverter.ToSingle(source, offset), BitConverter.ToSingle(source, offset + 4), BitConverter.ToSingle(source, offset + 8), 1f);
			}
		}

		private void AddWatermark(Image target)
		{
			Image sourceImage = watermarkImage.Watermark;

			// Create an adjusted watermark to fit the target, when needed.
			if (sourceImage.Width > target.Width)
			{
				float ratio = target.Width / ((float)sourceImage.Width);
				var newSize = new Int2((int)(sourceImage.Width * ratio), (int)(sourceImage.Height * ratio));
				// The resize is cached and redone only when the needed size changes.
				if (scaledWatermarkImage == null || scaledWatermarkImage.Width != newSize.x || scaledWatermarkImage.Height != newSize.y)
				{
					scaledWatermarkImage = ImageTransformerBlender.ResizeBilinear(sourceImage, newSize);
				}

				sourceImage = scaledWatermarkImage;
			}

			// Position at the bottom right corner
			Rectangle boundingBox = new Rectangle(target.Width - sourceImage.Width, target.Height - sourceImage.Height, sourceImage.Width, sourceImage.Height);
			ImageTransformerBlender.BlendImage(target, sourceImage, boundingBox, false);
		}
	}
}
