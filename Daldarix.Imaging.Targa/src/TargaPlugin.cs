/*
 * Registers a Targa loader plug-in that reads .tga files into ARGB8 image buffers and refuses to
 * save. Load parses the header, rejects anything but true-color types and skips the ID field. It
 * then hands the stream, now positioned at the pixel data, to either the run-length decoder or the
 * raw reader. Both fill an array of ImageSize bytes in file order. ConvertPixelData then reshapes
 * it according to pixel size and the header's scan flags before it is wrapped in an Image.
 */
using Daldarix.Exchange.Common.Delegates;

using Daldarix.Exchange.Imaging;

using Daldarix.Exchange.Imaging.Interfaces;

using Daldarix.Exchange.Common.PlugIn;

using Daldarix.Exchange.Imaging.Types;
using System;
using System.Windows.Media.Imaging;

using System.IO;

using Daldarix.ImagePlugins.ImagePluginCommon;

namespace Daldarix.Imaging.Targa
{

	[PlugIn("Targa Image PlugIn", Version = "1.0.0.0")]
	public class TargaPlugin : IImagePlugin
	{

		/// <summary>
		/// Shared by all instances; the static constructor adds the *.tga load pattern before first
		/// use.
		/// </summary>
		private static readonly ImagePluginInfo imagePluginInfo = new ImagePluginInfo(true, false);

		/// <summary>
		/// Format given to every buffer these loaders build after ConvertPixelData.
		/// </summary>
		private const ImageBufferFormat loadedImageBufferFormat = ImageBufferFormat.ARGB8;


		static TargaPlugin()
		{
			imagePluginInfo.AddLoadFileTypeDescriptionAndPatternSet("Targa Image", "*.tga");
		}

		public ImagePluginInfo ImagePluginInfo
		{
			get
			{
				return imagePluginInfo;
			}

		}


		public Image Load(string filename, ProgressReportDelegate progressReportDelegate)
		{
			using (var file = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{

				var targaHeader = new TargaHeader(file);

				// Every type other than 2 and 10 is rejected here, including color-mapped and
				// monochrome ones, so the decoders only ever see true-color data.
				if (!targaHeader.IsTrueColor)
				{
					throw new ApplicationException("Incompatible Targa image header.  Only TrueColor modes supported.");
				}

				// skip the optional image ID field that follows the header
				file.Seek(targaHeader.IdLength, SeekOrigin.Current);

				// Both loaders read on from the shared stream position just after the ID field.
				return targaHeader.IsCompressed ? LoadCompressedTarga(file, targaHeader, progressReportDelegate) : LoadUncompressedTarga(file, targaHeader, progressReportDelegate);
			}
		}

		public void Save(string filename, Image image, int formatIndex, ProgressReportDelegate progressReportDelegate, int printDPI, BitmapMetadata metadata = null)
		{

			throw new NotSupportedException();

		}


		private static Image LoadCompressedTarga(Stream file, TargaHeader targaHeader, ProgressReportDelegate progressReportDelegate)
		{

			var pixelData = new byte[targaHeader.ImageSize];
			var packet = new byte[targaHeader.BytesPerPixel];
			// index is the write position in pixelData and always equals pixelCount ×
			// BytesPerPixel.
			var pixelCount = 0;
			var index = 0;

			var totalPixelCount = targaHeader.Width * targaHeader.Height;

			while (pixelCount < totalPixelCount)
			{

				// Progress is reported once per packet as the fraction of pixels done, from 0 up
				// to below 1; the delegate must be non-null on this path.
				progressReportDelegate.Invoke(pixelCount / (float)totalPixelCount, "Loading TGA Image");

				var rlePacketHeader = (byte)file.ReadByte();

				// The packet header's high bit selects raw (clear) or run-length (set); the low
				// seven bits hold the count minus one.
				if (rlePacketHeader < 128)
				{
					// raw packet, a sequence of individual pixel values

					rlePacketHeader++;

					// Header 5 becomes 6 raw pixels; Min stops at the image's last pixel, so an
					// oversized final packet cannot write past pixelData.
					var runLength = Math.Min(rlePacketHeader, totalPixelCount - pixelCount);

					for (var i = 0; i < runLength; i++)
					{

						file.Read(packet, 0, packet.Length);

						foreach (var datum in packet)
						{
							pixelData[index++] = datum;
						}

						pixelCount++;
					}
				}
				else
				{
					// compressed packet, a single pixel value followed by the same pixel repeated for all following pixels

					rlePacketHeader -= 127;

					// One pixel, repeated over and over:
					file.Read(packet, 0, packet.Length);

					// Subtracting 127 turns header 130 into a run of 3 copies of the one pixel
					// just read.
					var runLength = Math.Min(rlePacketHeader, totalPixelCount - pixelCount);

					for (var i = 0; i < runLength; i++)
					{
						foreach (var datum in packet)
						{
							pixelData[index++] = datum;
						}
						pixelCount++;
					}

				}
			}

			pixelData = ConvertPixelData(pixelData, targaHeader);

			var imageBuffer = new ImageBuffer
			{
				Width = targaHeader.Width,
				Height = targaHeader.Height,
				Format = loadedImageBufferFormat,
				PixelData = pixelData
			};

			return new Image
			{
				PrimaryImageBuffer = imageBuffer
			};
		}


		private static Image LoadUncompressedTarga(Stream file, TargaHeader targaHeader, ProgressReportDelegate progressReportDelegate)
		{

			var pixelData = new byte[targaHeader.ImageSize];

			// The whole pixel block is requested in one read, and no progress is reported on this
			// path.
			file.Read(pixelData, 0, pixelData.Length);

			pixelData = ConvertPixelData(pixelData, targaHeader);

			var imageBuffer = new ImageBuffer
			{
				Width = targaHeader.Width,
				Height = targaHeader.Height,
				Format = loadedImageBufferFormat,
				PixelData = pixelData
			};

			return new Image
			{
				PrimaryImageBuffer = imageBuffer
			};
		}


		private static byte[] ConvertPixelData(byte[] pixelData, TargaHeader targaHeader)
		{

			// Dispatch is on bytes per pixel, so 15- and 16-bit images both take the 2-byte path.
			switch (targaHeader.BytesPerPixel)
			{

				case 2:
					return PixelDataConverter.RGB5A1ToARGB8(pixelData, targaHeader.Width, targaHeader.Height, targaHeader.RightToLeft, targaHeader.BottomToTop);

				case 3:
					return PixelDataConverter.RGB8ToARGB8(pixelData, targaHeader.Width, targaHeader.Height, targaHeader.RightToLeft, targaHeader.BottomToTop);

				case 4:

					// 32-bit data is only passed through the converter when the scan order needs
					// mirroring; otherwise the array is returned as read.
					if (targaHeader.RightToLeft || targaHeader.BottomToTop)
					{
						return PixelDataConverter.ARGB8Mirror(pixelData, targaHeader.Width, targaHeader.Height, targaHeader.RightToLeft, targaHeader.BottomToTop);
					}
					else
					{
						break;
					}

				default:
					// One-byte-per-pixel true-color images end here.
					throw new ApplicationException("Unsupported color depth.");
			}
			return pixelData;
		}

	}

}
