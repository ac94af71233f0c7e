/*
 * Parses the fixed 18-byte Targa header from the stream's current position into read-only fields.
 * It also derives pixel size, buffer size, image-type classes and scan order from those fields.
 * The loader builds it first and then reads on from wherever it leaves the stream.
 */
using System.IO;

using System;

namespace Daldarix.Imaging.Targa
{

	internal class TargaHeader
	{

		public readonly int IdLength;

		public readonly bool ColorMapPresent;

		public readonly int ImageType;

		public readonly int ColorMapFirstEntryOffset;

		public readonly int ColorMapLength;

		public readonly int ColorMapEntrySize;

		public readonly int ImageOriginX;

		public readonly int ImageOriginY;

		public readonly int Width;

		public readonly int Height;

		public readonly int BitsPerPixel;

		public readonly byte ImageDescriptor;


		public bool RightToLeft
		{
			get
			{
				// Bit 0x10 of the descriptor set means the pixels in each row run right to left.
				return (ImageDescriptor & 0x10) > 0;
			}

		}

		public bool BottomToTop
		{
			get
			{
				// Bit 0x20 clear means rows are stored starting from the bottom; set means the top
				// row comes first.
				return (ImageDescriptor & 0x20) == 0;
			}

		}

		public int BytesPerPixel
		{
			get
			{
				// Rounds bits up to whole bytes: 15 or 16 bits give 2, 24 give 3, 32 give 4.
				return (BitsPerPixel + 7) / 8;
			}

		}

		public int ImageSize
		{
			get
			{
				// Byte length of the unpacked pixels, e.g. 100 × 50 at 3 bytes per pixel is 15000.
				return Width * Height * BytesPerPixel;
			}

		}

		public bool IsTrueColor
		{
			get
			{
				return ImageType == 2 || ImageType == 10;
			}

		}

		public bool IsColorMapped
		{
			get
			{
				return ImageType == 1 || ImageType == 9;
			}

		}

		public bool IsMonochrome
		{
			get
			{
				return ImageType == 3 || ImageType == 11;
			}

		}

		public bool IsCompressed
		{
			get
			{
				// The run-length types 9, 10 and 11 pair with the plain types 1, 2 and 3 tested
				// above.
				return ImageType == 9 || ImageType == 10 || ImageType == 11;
			}

		}


		public TargaHeader(Stream s)
		{
			byte[] data = new byte[18];
			// The offsets below follow the 18-byte layout; two-byte fields go through
			// BitConverter, one-byte fields are taken directly.
			s.Read(data, 0, 18);

			IdLength = data[0];
			ColorMapPresent = data[1] != 0;
			ImageType = data[2];
			ColorMapFirstEntryOffset = BitConverter.ToUInt16(data, 3);
			ColorMapLength = BitConverter.ToUInt16(data, 5);
			ColorMapEntrySize = data[7];
			ImageOriginX = BitConverter.ToUInt16(data, 8);
			ImageOriginY = BitConverter.ToUInt16(data, 10);
			Width = BitConverter.ToUInt16(data, 12);
			Height = BitConverter.ToUInt16(data, 14);
			BitsPerPixel = data[16];
			ImageDescriptor = data[17];
		}
	}

}
