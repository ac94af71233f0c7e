/*
 * Reads and writes DDS images between a stream and an Image whose primary buffer holds the pixels.
 * Save picks a writer from the buffer format: the float formats go to SaveARGB16F, which writes a
 * FourCC header and the raw bytes, while ARGB8 goes through the token overload, which fills a
 * header and can DXT-compress through SquishAdapter. Load(string) opens the file and wraps
 * Load(Stream), which checks the signature and header sizes and then takes one of three paths:
 * DXT1/3/5 decompression, LoadHdr for the float FourCCs, or bit-mask matching of eight
 * uncompressed layouts widened to 4 bytes per pixel. ReadPixelData bounds every read of pixel
 * data.
 */
using System;
using System.IO;
using System.Text;


using Daldarix.Common.Image.DdsSquish;


using Daldarix.Common.Base.Types;

using Daldarix.Exchange.Imaging.Types;

namespace Daldarix.Common.Image.DirectDraw
{
	using Image = Daldarix.Exchange.Imaging.Types.Image;

	/// <summary>
	/// Loads return ARGB8, ARGB16F or ARGB32F buffers.
	/// </summary>
	public static class DirectDrawImageLoadSave
	{
		/// <summary>
		/// Built once in the static constructor with a single "*.dds" entry and then locked, and
		/// the private setter keeps callers from replacing it.
		/// </summary>
		public static FileSupportInfo FileLoadSaveSupportInfo {get; private set; }

		/// <summary>
		/// Load checks this signature and SaveARGB16F writes it. It equals FourCC("DDS "), the four
		/// ASCII bytes packed with the first character in the lowest byte.
		/// </summary>
		private const uint FOURCC_DDS = 0x20534444;
		/// <summary>
		/// The float formats are identified by small numeric FourCC values rather than packed
		/// characters, and Load compares m_fourCC against them directly.
		/// </summary>
		private const uint FOURCC_A16B16G16R16F = 113;
		private const uint FOURCC_A32B32G32R32F = 116;
		/// <summary>
		/// Save starts from this header flag set and then ORs in PITCH for uncompressed formats or
		/// LINEARSIZE for DXT formats. SaveARGB16F adds neither.
		/// </summary>
		private const uint DDS_HEADER_FLAGS_TEXTURE = 0x00001007;
		private const uint DDS_HEADER_FLAGS_PITCH = 0x00000008;
		private const uint DDS_HEADER_FLAGS_LINEARSIZE = 0x00080000;
		private const uint DDS_SURFACE_FLAGS_TEXTURE = 0x00001000;
		/// <summary>
		/// This is a pixel-format flag, not a header flag. When it is set, Load reads m_fourCC and
		/// never reaches the bit-mask matching.
		/// </summary>
		private const uint DDS_COMPRESSED_FOURCC = 0x00000004;
		/// <summary>
		/// Load requires the pixel-format flags to equal RGB, or RGB plus ALPHAPIXELS, exactly, so
		/// any extra bit makes every mask match fail.
		/// </summary>
		private const uint DDS_HEADER_PIXELFORMAT_FLAGS_ALPHAPIXELS = 0x00000001;
		private const uint DDS_HEADER_PIXELFORMAT_FLAGS_RGB = 0x00000040;

		static DirectDrawImageLoadSave()
		{
			FileLoadSaveSupportInfo = new FileSupportInfo();
			FileLoadSaveSupportInfo.Add("DirectX DDS Image", new string[] { "*.dds" });
			FileLoadSaveSupportInfo.Lock();

		}

		/// <summary>
		/// FileMode.Create truncates an existing file, and the using block closes it even when
		/// writing throws.
		/// </summary>
		public static void Save(Image image, string filename)
		{
			using (FileStream file = File.Open(filename, FileMode.Create, FileAccess.Write))
			{
				Save(image, file);
			}
		}

		public static void Save(Image image, Stream output)
		{
			// Any buffer format other than these three falls through every branch, and nothing is
			// written to the stream.
			if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F)
			{
				SaveARGB16F(image, output);
			}
			else if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB8)
			{
				// The default ARGB8 token is uncompressed A8R8G8B8, so the buffer bytes are
				// written unchanged after the header.
				Save(image, output, new DdsSaveConfigToken(DdsFileFormat.DDS_FORMAT_A8R8G8B8, 0, 0, false, false));
			}
			else if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB32F)
			{
				// ARGB32F shares the float writer, which chooses the 't' FourCC from the buffer
				// format.
				SaveARGB16F(image, output);
			}
		}

		/// <summary>
		/// Only DXT1, DXT3 and DXT5 are compressed, and those need an ARGB8 source. That check runs
		/// after the signature and header have been written, so a rejected image leaves them in the
		/// stream.
		/// </summary>
		public static void Save(Image image, Stream output, DdsSaveConfigToken ddsToken)
		{
			int bytesPerPixel = 0;

			// This one test drives both the header flag choice and whether the pitch field holds a
			// linear size or a row pitch.
			bool compressed = (ddsToken.m_fileFormat == DdsFileFormat.DDS_FORMAT_DXT1 || ddsToken.m_fileFormat == DdsFileFormat.DDS_FORMAT_DXT3 || ddsToken.m_fileFormat == DdsFileFormat.DDS_FORMAT_DXT5);

			DdsHeader ddsHeader = new DdsHeader();

			ddsHeader.m_size = ddsHeader.Size();

			ddsHeader.m_headerFlags = DDS_HEADER_FLAGS_TEXTURE;

			if (compressed)
			{
				ddsHeader.m_headerFlags |= DDS_HEADER_FLAGS_LINEARSIZE;
			}
			else
			{
				ddsHeader.m_headerFlags |= DDS_HEADER_FLAGS_PITCH;
			}

			ddsHeader.m_height = (uint)image.PrimaryImageBuffer.Height;
			ddsHeader.m_width = (uint)image.PrimaryImageBuffer.Width;

			if (compressed)
			{
				// Blocks cover 4x4 pixels, rounded up on each axis. A 10x6 image needs 3*2 = 6
				// blocks, which is 48 bytes for DXT1 at 8 bytes a block, or 96 for DXT3 and DXT5.
				int numBlocks = ((image.PrimaryImageBuffer.Width + 3) / 4) * ((image.PrimaryImageBuffer.Height + 3) / 4);
				int blockSize = ddsToken.m_fileFormat == DdsFileFormat.DDS_FORMAT_DXT1 ? 8 : 16;

				ddsHeader.m_pitchOrLinearSize = (uint)(numBlocks * blockSize);
			}
			else
			{
				// Formats not listed here leave bytesPerPixel at 0, so the stored pitch becomes 0.
				switch (ddsToken.m_fileFormat)
				{
					case DdsFileFormat.DDS_FORMAT_A8R8G8B8:
					case DdsFileFormat.DDS_FORMAT_X8R8G8B8:
					case DdsFileFormat.DDS_FORMAT_A8B8G8R8:
					case DdsFileFormat.DDS_FORMAT_X8B8G8R8:
						bytesPerPixel = 4;
						break;
					case DdsFileFormat.DDS_FORMAT_A1R5G5B5:
					case DdsFileFormat.DDS_FORMAT_A4R4G4B4:
					case DdsFileFormat.DDS_FORMAT_R5G6B5:
						bytesPerPixel = 2;
						break;
					case DdsFileFormat.DDS_FORMAT_R8G8B8:
						bytesPerPixel = 3;
						break;
				}
				// The row pitch in bytes has no padding, so 100 pixels at 4 bytes gives 400.
				ddsHeader.m_pitchOrLinearSize = ddsHeader.m_width * (uint)bytesPerPixel;
			}

			ddsHeader.m_depth = 0;
			ddsHeader.m_mipMapCount = 0;
			ddsHeader.m_reserved1_0 = 0;
			ddsHeader.m_reserved1_1 = 0;
			ddsHeader.m_reserved1_2 = 0;
			ddsHeader.m_reserved1_3 = 0;
			ddsHeader.m_reserved1_4 = 0;
			ddsHeader.m_reserved1_5 = 0;
			ddsHeader.m_reserved1_6 = 0;
			ddsHeader.m_reserved1_7 = 0;
			ddsHeader.m_reserved1_8 = 0;
			ddsHeader.m_reserved1_9 = 0;
			ddsHeader.m_reserved1_10 = 0;
			// The pixel-format block is filled by m_pixelFormat.Initialise from the token's
			// format, not field by field as in SaveARGB16F.
			ddsHeader.m_pixelFormat.Initialise(ddsToken.m_fileFormat);
			ddsHeader.m_surfaceFlags = DDS_SURFACE_FLAGS_TEXTURE;
			ddsHeader.m_cubemapFlags = 0;
			ddsHeader.m_reserved2_0 = 0;
			ddsHeader.m_reserved2_1 = 0;
			ddsHeader.m_reserved2_2 = 0;

			// The writer is never disposed, so the caller's stream stays open after the write.
			BinaryWriter binWriter = new BinaryWriter(output);
			
			// file signature
			binWriter.Write(0x20534444); // 'DDS ' obviously...

			// write header data
			ddsHeader.Write(binWriter);

			{
				// extract image buffer data
				int squishFlags = ddsToken.GetSquishFlags();
				// Holds either the compressed blocks or the buffer's own array, written unchanged
				// after the header.
				byte[] newPixelData;

				// do compression
				if ((int)ddsToken.m_fileFormat >= (int)DdsFileFormat.DDS_FORMAT_DXT1 && (int)ddsToken.m_fileFormat <= (int)DdsFileFormat.DDS_FORMAT_DXT5)
				{
					// The range test above relies on the DXT enum values lying between
					// DDS_FORMAT_DXT1 and DDS_FORMAT_DXT5 in declaration order.
					ImageBuffer imageBuffer = image.PrimaryImageBuffer;

					if (imageBuffer.Format != ImageBufferFormat.ARGB8)
						throw new ApplicationException("Can't compress DDS images that are not in ARGB8 format!");

					// translate from ARGB to BGRA
					byte[] argbBuffer = new byte[imageBuffer.PixelData.Length];
					// The full copy keeps bytes 1 and 3 of each pixel, which the loop never
					// touches, and leaves the image's own buffer unmodified.
					System.Array.Copy(imageBuffer.PixelData, argbBuffer, imageBuffer.PixelData.Length);

					// Swaps bytes 0 and 2 of every 4-byte pixel, so a pixel stored as 10 20 30 40
					// reaches the compressor as 30 20 10 40.
					for (int index = 0; index < imageBuffer.PixelData.Length; index += 4)
					{
						argbBuffer[index + 0] = imageBuffer.PixelData[index + 2];
						argbBuffer[index + 2] = imageBuffer.PixelData[index + 0];
					}

					// The token's squish flags select the DXT variant for the compressor, and the
					// result is the block data for the whole image.
					newPixelData = SquishAdapter.CompressImage(argbBuffer, imageBuffer.Width, imageBuffer.Height, squishFlags);
				}
				else
				{
					// just pass through
					newPixelData = image.PrimaryImageBuffer.PixelData;
				}

				// write final pixel data
				binWriter.Write(newPixelData, 0, newPixelData.GetLength(0));
			}
		}

		/// <summary>
		/// Writes neither the PITCH nor the LINEARSIZE flag and a pitch of 0. The pixel data is
		/// written as stored, and the loader reads it back at 8 bytes per pixel, or 16 for ARGB32F.
		/// </summary>
		public static void SaveARGB16F(Image image, Stream output)
		{
			DdsHeader ddsHeader = new DdsHeader();

			ddsHeader.m_size = ddsHeader.Size();

			ddsHeader.m_headerFlags = DDS_HEADER_FLAGS_TEXTURE;

			ddsHeader.m_height = (uint)image.PrimaryImageBuffer.Height;
			ddsHeader.m_width = (uint)image.PrimaryImageBuffer.Width;

			ddsHeader.m_pitchOrLinearSize = 0;
			ddsHeader.m_depth = 0;
			ddsHeader.m_mipMapCount = 0;
			ddsHeader.m_reserved1_0 = 0;
			ddsHeader.m_reserved1_1 = 0;
			ddsHeader.m_reserved1_2 = 0;
			ddsHeader.m_reserved1_3 = 0;
			ddsHeader.m_reserved1_4 = 0;
			ddsHeader.m_reserved1_5 = 0;
			ddsHeader.m_reserved1_6 = 0;
			ddsHeader.m_reserved1_7 = 0;
			ddsHeader.m_reserved1_8 = 0;
			ddsHeader.m_reserved1_9 = 0;
			ddsHeader.m_reserved1_10 = 0;

			// The pixel-format size comes from its own Size method, just as the header's size does
			// above.
			ddsHeader.m_pixelFormat.m_size = ddsHeader.m_pixelFormat.Size();
			// With only the FourCC flag set and every mask zero, Load takes its FourCC branch and
			// hands the file to LoadHdr.
			ddsHeader.m_pixelFormat.m_flags = DDS_COMPRESSED_FOURCC;
			ddsHeader.m_pixelFormat.m_rgbBitCount = 0;
			ddsHeader.m_pixelFormat.m_rBitMask = 0;
			ddsHeader.m_pixelFormat.m_gBitMask = 0;
			ddsHeader.m_pixelFormat.m_bBitMask = 0;
			ddsHeader.m_pixelFormat.m_aBitMask = 0;

			ImageBuffer imageBuffer = image.PrimaryImageBuffer;

			// Any format other than ARGB16F gets the 32-bit FourCC. Save only sends ARGB16F or
			// ARGB32F here.
			if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F)
			{
				ddsHeader.m_pixelFormat.m_fourCC = FOURCC_A16B16G16R16F; // 'q'
			}
			else
			{
				ddsHeader.m_pixelFormat.m_fourCC = FOURCC_A32B32G32R32F; // 't'
			}

			ddsHeader.m_surfaceFlags = DDS_SURFACE_FLAGS_TEXTURE;
			ddsHeader.m_cubemapFlags = 0;
			ddsHeader.m_reserved2_0 = 0;
			ddsHeader.m_reserved2_1 = 0;
			ddsHeader.m_reserved2_2 = 0;

			BinaryWriter binWriter = new BinaryWriter(output);

			// file signature
			binWriter.Write(FOURCC_DDS);

			// write header data
			ddsHeader.Write(binWriter);

			// write final pixel data
			binWriter.Write(imageBuffer.PixelData, 0, imageBuffer.PixelData.Length);
		}

		public static Image Load(string filename)
		{
			Image image = null;


			// The existence check runs outside the try, so its FileLoadException reaches the
			// caller unwrapped.
			if (!File.Exists(filename))
			{
				throw new FileLoadException("File '" + filename + "' does not exist", filename);
			}

			// Every other failure, including the FormatExceptions from Load(Stream), is rethrown
			// as a FileLoadException carrying the file name, with the original as the inner
			// exception.
			try
			{
				using (FileStream fileStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					image = Load(fileStream);
				}
			}
			catch (IndexOutOfRangeException e)
			{
				throw new FileLoadException("File '" + filename + "' may be corrupt or in an unsupported format", e);
			}
			catch (OutOfMemoryException)
			{
				// Out-of-memory is passed through unchanged, so it is not reported as a corrupt
				// file.
				throw;
			}
			catch (Exception e)
			{
				throw new FileLoadException("File '" + filename + "' may be corrupt or in an unsupported format", e);
			}

			return image;
		}

		/// <summary>
		/// Packs four ASCII bytes with the first character lowest, matching how a little-endian
		/// uint is read, so "DXT1" gives 0x31545844. A string that doesn't encode to exactly four
		/// bytes throws.
		/// </summary>
		private static uint FourCC(string s)
		{
			byte[] b = Encoding.ASCII.GetBytes(s);
			if (b.Length != 4)
				throw new ApplicationException("String byte length must be 4");
			return (((uint)b[3]) << 24) | (((uint)b[2]) << 16) | (((uint)b[1]) << 8) | ((uint)b[0]);
		}

		public static Image Load(Stream input)
		{
			// Disposing the reader also closes the input stream, so the caller's stream is closed
			// once Load returns or throws.
			using (BinaryReader reader = new BinaryReader(input))
			{
				uint file_signature = reader.ReadUInt32();
				if (file_signature != FOURCC_DDS)
					throw new FormatException("File does not appear to be a DDS image");
				// read in header section
				DdsHeader ddsHeader = new DdsHeader();
				ddsHeader.Read(reader);

				// Both dimensions must fit in an int, and so must width times height times 4,
				// because the output holds 4 bytes per pixel in one array. For example, 32768 by
				// 16384 needs 2^31 bytes and is rejected.
				if (ddsHeader.m_width > int.MaxValue || ddsHeader.m_height > int.MaxValue ||
					(long)ddsHeader.m_width * ddsHeader.m_height * 4 > int.MaxValue)
					throw new FormatException("DDS image dimensions are out of range");

				DdsFileFormat dff = DdsFileFormat.DDS_FORMAT_INVALID;

				// With the FourCC flag set, every outcome inside this block returns or throws, so
				// only files without it reach the mask matching.
				if ((ddsHeader.m_pixelFormat.m_flags & DDS_COMPRESSED_FOURCC) != 0)
				{
					// Codes 1, 2 and 4 are passed to DecompressImage as its format value. Bit 1 is
					// set only for DXT1, which selects 8-byte blocks below.
					int fourCC = 0;
					if (ddsHeader.m_pixelFormat.m_fourCC == FourCC("DXT1"))
						fourCC = 1;
					else if (ddsHeader.m_pixelFormat.m_fourCC == FourCC("DXT3"))
						fourCC = 2;
					else if (ddsHeader.m_pixelFormat.m_fourCC == FourCC("DXT5"))
						fourCC = 4;
					else if (ddsHeader.m_pixelFormat.m_fourCC == FOURCC_A16B16G16R16F)
						return LoadHdr(reader, ddsHeader);
					else if (ddsHeader.m_pixelFormat.m_fourCC == FOURCC_A32B32G32R32F)
						return LoadHdr(reader, ddsHeader);
					else
						throw new FormatException("File is not a supported DDS format");

					if (fourCC > 0)
					{
						// Computed in long so that large dimensions can't overflow before
						// ReadPixelData range-checks the size.
						long numBlocks = (((long)ddsHeader.m_width + 3) / 4) * (((long)ddsHeader.m_height + 3) / 4);
						int blockSize = ((fourCC & 1) != 0) ? 8 : 16;

						byte[] compressedData = ReadPixelData(reader, numBlocks * blockSize);

						// The output has 4 bytes per pixel for the full width and height, and the
						// loop below swaps its bytes in place.
						byte[] decompressedData = DdsSquish.SquishAdapter.DecompressImage(compressedData, (int)ddsHeader.m_width, (int)ddsHeader.m_height, fourCC);

						// translate from BGRA to ARGB
						for (int index = 0; index < decompressedData.Length; index += 4)
						{
							byte temp = decompressedData[index + 0];
							decompressedData[index + 0] = decompressedData[index + 2];
							decompressedData[index + 2] = temp;
						}

						// This is the same layout the uncompressed path builds, so DXT files and
						// mask-matched files both come back as ARGB8.
						ImageBuffer compressedImageBuffer = new ImageBuffer();

						compressedImageBuffer.Width = (int)ddsHeader.m_width;
						compressedImageBuffer.Height = (int)ddsHeader.m_height;
						compressedImageBuffer.Format = ImageBufferFormat.ARGB8;
						compressedImageBuffer.PixelData = decompressedData;

						return new Image() { PrimaryImageBuffer = compressedImageBuffer };
					}
				}

				// Each layout needs the flags, the bit count and all four masks to match exactly.
				// A file whose header matches none of the eight ends in the FormatException below.
				if (dff == DdsFileFormat.DDS_FORMAT_INVALID)
				{
					// check to see if we can get a 'rgb mask' match
					if (ddsHeader.m_pixelFormat.m_flags == (DDS_HEADER_PIXELFORMAT_FLAGS_ALPHAPIXELS | DDS_HEADER_PIXELFORMAT_FLAGS_RGB) &&
						ddsHeader.m_pixelFormat.m_rgbBitCount == 32 &&
						ddsHeader.m_pixelFormat.m_rBitMask == 0x00ff0000 &&
						ddsHeader.m_pixelFormat.m_gBitMask == 0x0000ff00 &&
						ddsHeader.m_pixelFormat.m_bBitMask == 0x000000ff &&
						ddsHeader.m_pixelFormat.m_aBitMask == 0xff000000)
					{
						dff = DdsFileFormat.DDS_FORMAT_A8R8G8B8;
					}
					else if (ddsHeader.m_pixelFormat.m_flags == DDS_HEADER_PIXELFORMAT_FLAGS_RGB &&
						ddsHeader.m_pixelFormat.m_rgbBitCount == 32 &&
						ddsHeader.m_pixelFormat.m_rBitMask == 0x00ff0000 &&
						ddsHeader.m_pixelFormat.m_gBitMask == 0x0000ff00 &&
						ddsHeader.m_pixelFormat.m_bBitMask == 0x000000ff &&
						ddsHeader.m_pixelFormat.m_aBitMask == 0x00000000)
					{
						dff = DdsFileFormat.DDS_FORMAT_X8R8G8B8;
					}
					else if (ddsHeader.m_pixelFormat.m_flags == (DDS_HEADER_PIXELFORMAT_FLAGS_ALPHAPIXELS | DDS_HEADER_PIXELFORMAT_FLAGS_RGB) &&
						ddsHeader.m_pixelFormat.m_rgbBitCount == 32 &&
						ddsHeader.m_pixelFormat.m_rBitMask == 0x000000ff &&
						ddsHeader.m_pixelFormat.m_gBitMask == 0x0000ff00 &&
						ddsHeader.m_pixelFormat.m_bBitMask == 0x00ff0000 &&
						ddsHeader.m_pixelFormat.m_aBitMask == 0xff000000)
					{
						dff = DdsFileFormat.DDS_FORMAT_A8B8G8R8;
					}
					else if (ddsHeader.m_pixelFormat.m_flags == DDS_HEADER_PIXELFORMAT_FLAGS_RGB &&
						ddsHeader.m_pixelFormat.m_rgbBitCount == 32 &&
						ddsHeader.m_pixelFormat.m_rBitMask == 0x000000ff &&
						ddsHeader.m_pixelFormat.m_gBitMask == 0x0000ff00 &&
						ddsHeader.m_pixelFormat.m_bBitMask == 0x00ff0000 &&
						ddsHeader.m_pixelFormat.m_aBitMask == 0x00000000)
					{
						dff = DdsFileFormat.DDS_FORMAT_X8B8G8R8;
					}
					else if (ddsHeader.m_pixelFormat.m_flags == (DDS_HEADER_PIXELFORMAT_FLAGS_ALPHAPIXELS | DDS_HEADER_PIXELFORMAT_FLAGS_RGB) &&
						ddsHeader.m_pixelFormat.m_rgbBitCount == 16 &&
						ddsHeader.m_pixelFormat.m_rBitMask == 0x00007c00 &&
						ddsHeader.m_pixelFormat.m_gBitMask == 0x000003e0 &&
						ddsHeader.m_pixelFormat.m_bBitMask == 0x0000001f &&
						ddsHeader.m_pixelFormat.m_aBitMask == 0x00008000)
					{
						dff = DdsFileFormat.DDS_FORMAT_A1R5G5B5;
					}
					else if (ddsHeader.m_pixelFormat.m_flags == (DDS_HEADER_PIXELFORMAT_FLAGS_ALPHAPIXELS | DDS_HEADER_PIXELFORMAT_FLAGS_RGB) &&
						ddsHeader.m_pixelFormat.m_rgbBitCount == 16 &&
						ddsHeader.m_pixelFormat.m_rBitMask == 0x00000f00 &&
						ddsHeader.m_pixelFormat.m_gBitMask == 0x000000f0 &&
						ddsHeader.m_pixelFormat.m_bBitMask == 0x0000000f &&
						ddsHeader.m_pixelFormat.m_aBitMask == 0x0000f000)
					{
						dff = DdsFileFormat.DDS_FORMAT_A4R4G4B4;
					}
					else if (ddsHeader.m_pixelFormat.m_flags == DDS_HEADER_PIXELFORMAT_FLAGS_RGB &&
						ddsHeader.m_pixelFormat.m_rgbBitCount == 24 &&
						ddsHeader.m_pixelFormat.m_rBitMask == 0x00ff0000 &&
						ddsHeader.m_pixelFormat.m_gBitMask == 0x0000ff00 &&
						ddsHeader.m_pixelFormat.m_bBitMask == 0x000000ff &&
						ddsHeader.m_pixelFormat.m_aBitMask == 0x00000000)
					{
						dff = DdsFileFormat.DDS_FORMAT_R8G8B8;
					}
					else if (ddsHeader.m_pixelFormat.m_flags == DDS_HEADER_PIXELFORMAT_FLAGS_RGB &&
						ddsHeader.m_pixelFormat.m_rgbBitCount == 16 &&
						ddsHeader.m_pixelFormat.m_rBitMask == 0x0000f800 &&
						ddsHeader.m_pixelFormat.m_gBitMask == 0x000007e0 &&
						ddsHeader.m_pixelFormat.m_bBitMask == 0x0000001f &&
						ddsHeader.m_pixelFormat.m_aBitMask == 0x00000000)
					{
						dff = DdsFileFormat.DDS_FORMAT_R5G6B5;
					}

					if (dff == DdsFileFormat.DDS_FORMAT_INVALID)
						throw new FormatException("File is not a supported DDS format");
				}

				// A bit count of 32, 24 or 16 gives 4, 3 or 2 bytes, and the mask matches above
				// guarantee one of these.
				int bytesPerPixel = (int)ddsHeader.m_pixelFormat.m_rgbBitCount / 8;
				int scanLineWidth = 0;

				// some DDS exporters set DDS_HEADER_FLAGS_LINEARSIZE and DDS_HEADER_FLAGS_PITCH wrong (pitch when they should specify linearsize)
				if ((ddsHeader.m_headerFlags & DDS_HEADER_FLAGS_PITCH) != 0)
				{
					scanLineWidth = (int)ddsHeader.m_pitchOrLinearSize;
				}
				else if ((ddsHeader.m_headerFlags & DDS_HEADER_FLAGS_LINEARSIZE) != 0)
				{
					// The linear size is treated as the whole surface, so 4096 bytes over 32 rows
					// gives 128 bytes per row. A height of 0 here throws DivideByZeroException,
					// which Load(string) wraps.
					scanLineWidth = (int)ddsHeader.m_pitchOrLinearSize / (int)ddsHeader.m_height;
				}
				else
				{
					// When neither flag is set, rows are assumed to be tightly packed.
					scanLineWidth = (int)ddsHeader.m_width * bytesPerPixel;
				}

				// Rows may be wider than their pixels but never narrower, which keeps every
				// pixelPos read inside rawData.
				if (scanLineWidth < (long)ddsHeader.m_width * bytesPerPixel)
					throw new FormatException("DDS scan line width is smaller than the image width");

				// read in the image data
				byte[] rawData = ReadPixelData(reader, (long)scanLineWidth * ddsHeader.m_height);

				// This size fits in an int because of the dimension check made right after the
				// header is read.
				byte[] newData = new byte[(ddsHeader.m_width * ddsHeader.m_height) * 4];

				// render
				for (int y = 0; y < ddsHeader.m_height; y++)
				{
					for (int x = 0; x < ddsHeader.m_width; x++)
					{
						// For a 400-byte row at 4 bytes per pixel, pixel x=2, y=1 starts at 400 +
						// 8 = 408.
						int pixelPos = (y * scanLineWidth) + (x * bytesPerPixel);
						UInt32 pixel = 0;
						UInt32 red = 0;
						UInt32 green = 0;
						UInt32 blue = 0;
						UInt32 alpha = 0;

						// generate pixel data
						for (int byteToRead = 0; byteToRead < bytesPerPixel; byteToRead++)
						{
							// Bytes are joined little-endian, so 0x11 0x22 0x33 at 3 bytes per
							// pixel give 0x332211.
							pixel |= ((UInt32)rawData[pixelPos + byteToRead]) << (8 * byteToRead);
						}
						switch (dff)
						{
							case DdsFileFormat.DDS_FORMAT_A8R8G8B8:
								{
									alpha = ((pixel & 0xff000000) >> 24);
									red = ((pixel & 0x00ff0000) >> 16);
									green = ((pixel & 0x0000ff00) >> 8);
									blue = ((pixel & 0x000000ff));
									break;
								}
							case DdsFileFormat.DDS_FORMAT_X8R8G8B8:
								{
									alpha = 255;
									red = ((pixel & 0x00ff0000) >> 16);
									green = ((pixel & 0x0000ff00) >> 8);
									blue = ((pixel & 0x000000ff));
									break;
								}
							case DdsFileFormat.DDS_FORMAT_A8B8G8R8:
								{
									alpha = ((pixel & 0xff000000) >> 24);
									red = ((pixel & 0x000000ff));
									green = ((pixel & 0x0000ff00) >> 8);
									blue = ((pixel & 0x00ff0000) >> 16);
									break;
								}
							case DdsFileFormat.DDS_FORMAT_X8B8G8R8:
								{
									alpha = 255;
									red = ((pixel & 0x000000ff));
									green = ((pixel & 0x0000ff00) >> 8);
									blue = ((pixel & 0x00ff0000) >> 16);
									break;
								}
							case DdsFileFormat.DDS_FORMAT_A1R5G5B5:
								{
									// The single alpha bit becomes either 0 or 255.
									alpha = ((pixel & 0x00008000) >> 15) * 0xff;
									red = ((pixel & 0x00007c00) >> 10);
									green = ((pixel & 0x000003e0) >> 5);
									blue = ((pixel & 0x0000001f));
									// map to full bitrate
									red = (red << 3) | (red >> 2);
									green = (green << 3) | (green >> 2);
									blue = (blue << 3) | (blue >> 2);
									break;
								}
							case DdsFileFormat.DDS_FORMAT_A4R4G4B4:
								{
									alpha = ((pixel & 0x0000f000) >> 12);
									red = ((pixel & 0x00000f00) >> 8);
									green = ((pixel & 0x000000f0) >> 4);
									blue = ((pixel & 0x0000000f));
									// map to full bitrate
									alpha = (alpha << 4) | alpha;
									red = (red << 4) | red;
									green = (green << 4) | green;
									blue = (blue << 4) | blue;
									break;
								}
							case DdsFileFormat.DDS_FORMAT_R8G8B8:
								{
									alpha = 255;
									red = ((pixel & 0x00ff0000) >> 16);
									green = ((pixel & 0x0000ff00) >> 8);
									blue = ((pixel & 0x000000ff));
									break;
								}
							case DdsFileFormat.DDS_FORMAT_R5G6B5:
								{
									alpha = 255;
									red = ((pixel & 0x0000f800) >> 11);
									green = ((pixel & 0x000007e0) >> 5);
									blue = ((pixel & 0x0000001f));
									// map to full bitrate
									red = (red << 3) | (red >> 2);
									// Six-bit green repeats its top two bits, so 63 becomes 252 |
									// 3 = 255.
									green = (green << 2) | (green >> 4);
									blue = (blue << 3) | (blue >> 2);
									break;
								}

							default:
								throw new ApplicationException("Unsupported DDS Format.");
						}

						// write pixel data
						int newPixelPos = (y * (int)ddsHeader.m_width * 4) + (x * 4);
						// Blue is stored first and alpha last. After its byte swap, the DXT path
						// produces the same layout under ARGB8.
						newData[newPixelPos + 0] = (byte)blue;
						newData[newPixelPos + 1] = (byte)green;
						newData[newPixelPos + 2] = (byte)red;
						newData[newPixelPos + 3] = (byte)alpha;
					}
				}
				ImageBuffer imageBuffer = new ImageBuffer();

				imageBuffer.Width = (int)ddsHeader.m_width;
				imageBuffer.Height = (int)ddsHeader.m_height;
				imageBuffer.Format = ImageBufferFormat.ARGB8;
				imageBuffer.PixelData = newData;

				return new Image() { PrimaryImageBuffer = imageBuffer };
			}
		}

		/// <summary>
		/// Copies the file bytes for either float FourCC unchanged. The header's pitch and flags
		/// are ignored, and rows are taken as tightly packed.
		/// </summary>
		private static Image LoadHdr(BinaryReader reader, DdsHeader ddsHeader)
		{
			#region ARGB16F and ARGB32F formats
			if (ddsHeader.m_pixelFormat.m_fourCC == FOURCC_A16B16G16R16F || ddsHeader.m_pixelFormat.m_fourCC == FOURCC_A32B32G32R32F)
			{
				ImageBufferFormat format = ddsHeader.m_pixelFormat.m_fourCC == FOURCC_A16B16G16R16F ? ImageBufferFormat.ARGB16F : ImageBufferFormat.ARGB32F;
				// Eight bytes per pixel, as four 16-bit values, or 16 as four 32-bit values. For
				// example, 4 x 2 half-float pixels is 64 bytes.
				byte[] imgData = ReadPixelData(reader, (long)ddsHeader.m_width * ddsHeader.m_height * format.BytesPerPixel());

				ImageBuffer imageBuffer = new ImageBuffer();

				imageBuffer.Width = (int)ddsHeader.m_width;
				imageBuffer.Height = (int)ddsHeader.m_height;
				imageBuffer.Format = format;
				imageBuffer.PixelData = imgData;

				return new Image() { PrimaryImageBuffer = imageBuffer };
			}
			#endregion
			else
				throw new FormatException("File is not a supported DDS format");
		}

		/// <summary>
		/// This is the shared guard for pixel reads. The requested length must be a valid array
		/// size, and on a seekable stream it must not exceed the bytes left after the header.
		/// </summary>
		private static byte[] ReadPixelData(BinaryReader reader, long length)
		{
			if (length < 0 || length > int.MaxValue)
				throw new FormatException("DDS image dimensions are out of range");

			Stream stream = reader.BaseStream;
			if (stream.CanSeek && length > stream.Length - stream.Position)
				throw new FormatException("DDS image data is shorter than its header declares");

			byte[] data = new byte[length];
			reader.Read(data, 0, data.Length);
			return data;
		}
	}
}
