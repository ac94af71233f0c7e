using System;
using System.Collections.Generic;
using System.IO;

using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Imaging;
using Daldarix.Exchange.Imaging.Interfaces;
using Daldarix.Exchange.Imaging.Types;

using System.Windows.Media.Imaging;
using Daldarix.ImagePlugins.ImagePluginCommon;
using Daldarix.Common.Base.Compression;


namespace Daldarix.Imaging.Radiance
{
	[PlugInAttribute("Radiance Image PlugIn", Version="1.0.0.0")]
	public class RadiancePlugin : IImagePlugin
	{
		static private readonly ImagePluginInfo imagePluginInfo;
		private const string radianceMagicString = "#?RADIANCE";
		/// <summary>
		/// The first line of the file must equal this string or the RADIANCE one exactly; any other
		/// text, including trailing spaces, makes Load throw.
		/// </summary>
		private const string rgbeMagicString = "#?RGBE";
		private const string radianceFormatRgbString = "32-bit_rle_rgbe";
		private const string radianceFormatXyzString = "32-bit_rle_xyze";
		
		// HDR currently only has one loaded buffer format
		private const ImageBufferFormat loadedImageBufferFormat = ImageBufferFormat.RGBE8;
		/// <summary>
		/// Every loaded pixel is one RGBE quad, so the pixel buffer is width * height * 4 bytes.
		/// </summary>
		private const int kLoadedImageBufferFormatBytesPerPixel = 4;

		/// <summary>
		/// Smallest scan line width at which we attempt to compress the scan line data
		/// </summary>
		private const int MinimumCompressableScanLineLength = 8;



		public ImagePluginInfo ImagePluginInfo {
			get {
				return imagePluginInfo; 
			}
		}
		
		
		static RadiancePlugin()
		{
			imagePluginInfo = new ImagePluginInfo(loadCapable: true, saveCapable: true);
			
			imagePluginInfo.AddLoadFileTypeDescriptionAndPatternSet("HDR (Radiance) Image", 
			                                                        new string[] { "*.hdr", "*.pic" });
			imagePluginInfo.AddSaveFileTypeDescriptionAndPatternSet("HDR (Radiance) Image", 
			                                                        new string[] { "*.hdr", "*.pic" });
		}
		
		
		/// <summary>
		/// Load a Radiance HDR (*.hdr) file
		/// </summary>
		public Image Load(string filename, ProgressReportDelegate progressReportDelegate)
		{
			using (FileStream file = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				return Load(file, progressReportDelegate);
			}
		}

        /// <summary>
        /// Parses the text header, then decodes scan lines from the byte position just past the
        /// blank line and the resolution line. The position is counted by hand because StreamReader
        /// reads ahead and leaves the stream position past the header.
        /// </summary>
        public Image Load(Stream file, ProgressReportDelegate progressReportDelegate)
        {
			// load the data into a StreamReader for line-by-line text parsing
			StreamReader fileReader = new StreamReader(file);
			
			long position = file.Position;
			
			// first line of file has to be a magic header string
			string curLine = fileReader.ReadLine();
			
			if (curLine != radianceMagicString && curLine != rgbeMagicString)
			{
				throw new ApplicationException("Invalid Radiance file magic string");
			}
			
			// track beginning of pixel data
			position += (curLine.Length+1);
			
			

			string formatString = string.Empty;
			
			// loop through comment and command lines looking for required format string
			while (position < file.Length)
			{
				curLine = fileReader.ReadLine();
				// The +1 counts a single '\n' terminator, so a header with "\r\n" line ends would
				// leave the count one byte short per line and misplace the start of the pixel
				// data.
				position += (curLine.Length+1);
				
				// empty line ends the comment and command lines
				if (curLine.Length == 0)
					break;

				// Only the last line starting with "format" in any case is kept; the code after it
				// assumes the 7 characters "format=" come before the value.
				if (curLine.ToLowerInvariant().StartsWith("format"))
					formatString = curLine;
			}
			
			if (formatString.Length == 0)
				throw new ApplicationException("Radiance format string not found.");

			// should be "format=32-bit_rle_rgbe"
			formatString = formatString.Substring(7);

			if (formatString != radianceFormatRgbString && 
			    formatString != radianceFormatXyzString)
				throw new ApplicationException("Invalid Radiance format string.");
			
			// next line is resolution string
			//	The resolution string has the form "±Y 241 ±X 342", which determines the width and height(in pixels) of the image
			// and the order in which scanlines are stored. 
			
			// valid strings are "+Y####", "-Y####", "+X####", "-X####" where #### is the dimension
			string resolutionLine = fileReader.ReadLine();
			
			bool  reverse        = false;
			int   width          = 0;
			int   height         = 0;
			// A resolution line starting with "+X" or "-X" means scan lines run along the other
			// axis, so each stored line holds 'height' pixels and there are 'width' lines.
			bool  heightSerial   = (resolutionLine[1] == 'X');
			bool  isWidth        = heightSerial;
			int   resolutionPos  = 0;
			
			position += (resolutionLine.Length+1);
			
			// loop through the resolution line twice for the two dimensions
			for (int i=0; i < 2; i++)
			{
				// Each dimension has the form "±A n"; the number starts 3 characters after the
				// sign, skipping the sign, the axis letter and the blank.
				bool bReverse = (resolutionLine[resolutionPos] == '-');

				// in case the same character is used twice in a row, search after the current character
				int nextSignPos = resolutionLine.IndexOfAny(new char[] { '+', '-' }, resolutionPos+1); 
				
				// Only the second dimension may run to the end of the line; the first must be
				// followed by another sign.
				if (nextSignPos < 0)
				{
					if (i == 0)
						throw new ApplicationException("Invalid Radiance resolution string.");
					else
						// if '+' or '-' is not found, just use the rest of the string
						nextSignPos = resolutionLine.Length;
				}
				
				// parse the resolution dimension int
				int dimValue = int.Parse(resolutionLine.Substring(resolutionPos+3, nextSignPos-resolutionPos-3).Trim());
				
				// The first dimension becomes the width only when the line is X-first; for "-Y 241
				// +X 342" the first value sets height = 241 and reverse = false, the second sets
				// width = 342.
				if (isWidth) {
					width = dimValue;
				} else {
					height = dimValue;
					// set reverse scanlines flag: "-Y" stores the top row first, "+Y" the bottom row
					reverse = !bReverse;
				}
				
				resolutionPos = nextSignPos;
				isWidth = !isWidth;
			}

			// The long product catches sizes whose byte count would overflow int before the buffer
			// is allocated, e.g. 40000 x 20000 x 4 = 3.2e9.
			if (width <= 0 || height <= 0 ||
			    (long)width * height * kLoadedImageBufferFormatBytesPerPixel > int.MaxValue)
				throw new ApplicationException("Invalid Radiance image dimensions.");

			// set the file position to the beginning of the scanline data
			file.Position = position;

			// allocate a buffer to populate with decompressed pixel data
			byte[] decompressedBuffer = new byte[width * height * kLoadedImageBufferFormatBytesPerPixel];
			
			// if the image height will be mirrored vertically, set the scanmline output
			// write position to the end of the argb data buffer
			int scanlinePos   = (reverse) ? decompressedBuffer.Length - (width*kLoadedImageBufferFormatBytesPerPixel) : 0;
			// Scan lines are read until the stream ends, so trailing data after the last line is
			// treated as more scan lines and fails the count check below.
			int scanlineCount = 0;

			// loop through every scanline
			while (file.Position < file.Length)
			{
				// report progress
				if (progressReportDelegate != null)
    				progressReportDelegate(((float)file.Position / file.Length), "Loading HDR Image");

				// In X-first files each stored line is 'height' pixels long, but it is still
				// copied into the buffer as a contiguous block.
				byte[] decompScanlineData = ReadScanLine(file, (heightSerial) ? height : width);
				
				// copy the scanline data into the output buffer
				decompScanlineData.CopyTo(decompressedBuffer, scanlinePos);
				
				// advance or retreat the scanline pos. if mirrored.
				scanlinePos += (reverse) ? -decompScanlineData.Length : decompScanlineData.Length;
				
				scanlineCount++;
			}


			// check
			if (scanlineCount != ((heightSerial) ? width : height))
				throw new ApplicationException("Scan line count did not match expected line count.");

			// check
			if (scanlinePos != ((reverse) ? (-width * kLoadedImageBufferFormatBytesPerPixel) : decompressedBuffer.Length))
				throw new ApplicationException("Scan line data retrieved is not equal to length of expected pixel data.");

			ImageBuffer decodedBuffer = new ImageBuffer() {
				Width = width, 
				Height = height, 
				PixelData = decompressedBuffer, 
				Format = loadedImageBufferFormat
			};

			return new Image() {
				PrimaryImageBuffer = decodedBuffer
			};
        }

		/// <summary>
		/// Only format index 0 is accepted. Pixels are converted to RGBE8, whose rows run top to
		/// bottom as Load gives them, then written with a "-Y h +X w" header, so the first buffer
		/// row goes first. Rows of 8 or more pixels are each split into four channel planes with
		/// run-length coding; narrower rows are written as plain RGBE quads.
		/// </summary>
		public void Save(string filename, 
	                     Image image, 
	                     int formatIndex, 
	                     ProgressReportDelegate progressReportDelegate, 
	                     int printDPI, 
	                     BitmapMetadata metadata)
	    {
			if (formatIndex != 0) {
				throw new ArgumentOutOfRangeException("formatIndex", "Invalid image save format index");
			}
			
			// verify parameters
			if (image == null || image.PrimaryImageBuffer == null || image.PrimaryImageBuffer.PixelData == null) {
				throw new ArgumentNullException();
			}

			// pixel data should be yielded in raw bytes
			byte[] pixelData;
			
			// convert LDR images to intermediate HDR format RGBE8 for saving
			if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB8) {
				pixelData = PixelDataConverter.ARGB8ToRGBE8(image.PrimaryImageBuffer.PixelData, 
					image.PrimaryImageBuffer.Width, 
					image.PrimaryImageBuffer.Height,
					reverseByteOrder: false, 
					premultipliedAlpha: false);
				
			} else if (image.PrimaryImageBuffer.Format == ImageBufferFormat.ARGB16F) {
				pixelData = PixelDataConverter.ARGB16FToRGBE8(image.PrimaryImageBuffer.PixelData, 
					image.PrimaryImageBuffer.Width, 
					image.PrimaryImageBuffer.Height,
					reverseByteOrder: false, 
					premultipliedAlpha: false);
				
			} else if (image.PrimaryImageBuffer.Format == ImageBufferFormat.RGBE8) {
				pixelData = image.PrimaryImageBuffer.PixelData;
				
			} else {
				throw new NotImplementedException("Unsupported image format for HDR Save.");
			}			
			
			#region Write File

			string directory = Path.GetDirectoryName(filename);
			if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
				Directory.CreateDirectory(directory);
			
			// Radiance output data
			FileStream file = File.Open(filename, FileMode.Create, FileAccess.Write);
			
			try {
				StreamWriter fileWriter = new StreamWriter(file);

				//	Info Header 
				fileWriter.Write(radianceMagicString);
				fileWriter.Write("\n");
				// Header lines starting with '#' are skipped by readers; the blank line written
				// after FORMAT ends the header.
				fileWriter.Write("# FILE CREATED BY DALDARIX RADIANCE IMAGE PLUG-IN. 4LL #41L Q7\n");
				fileWriter.Write("FORMAT={0}\n\n", radianceFormatRgbString);

				// The resolution string has the form "+Y 241 +X 342", which determines the width and height (in pixels) of the image and the order in which scanlines are stored. 
				// The format begins with a sign and either an X or a Y, followed by an integer, a blank, another sign and another character, and a final integer. 
				fileWriter.Write("-Y {0} +X {1}\n", image.PrimaryImageBuffer.Height, image.PrimaryImageBuffer.Width);

				// The header goes through the StreamWriter buffer while the scan lines are written
				// straight to the FileStream, so it must be flushed first or the bytes would come
				// out of order.
				fileWriter.Flush();


				RunLengthByteEncoder rleByteEncoder = new RunLengthByteEncoder(minRun:          3, 
                                                                               maxRun:          127, 
                                                                               bytesPerElement: 1);

				// The 2,2 prefix marks a run-length scan line and is followed by the width as
				// big-endian bytes; width 342 gives 1, 86.
				byte[] decompressedScanlineHeader = new byte[4] {2,2, (byte)(image.PrimaryImageBuffer.Width/256), (byte)(image.PrimaryImageBuffer.Width & 255)};

				int decompScanlineSourceOffset        = 0;
				int decompScanlineSourceOffsetStride  = image.PrimaryImageBuffer.Width * kLoadedImageBufferFormatBytesPerPixel; // RGBE
				byte[] decompressedScanlineBuffer     = new byte[decompScanlineSourceOffsetStride];
				
				// loop through and write out every scanline
				for (int h=0; h < image.PrimaryImageBuffer.Height; h++)
				{
					// lines shorter than 8 pixels are never run-length coded
					if (image.PrimaryImageBuffer.Width < MinimumCompressableScanLineLength)
					{
						file.Write(pixelData, decompScanlineSourceOffset, decompScanlineSourceOffsetStride);
						decompScanlineSourceOffset += decompScanlineSourceOffsetStride;
						continue;
					}

					// write decompressed scanline header
					file.Write(decompressedScanlineHeader, 0, decompressedScanlineHeader.Length);

					// fetch the pixel data for the scanline
					Array.Copy(pixelData, decompScanlineSourceOffset, decompressedScanlineBuffer, 0, decompScanlineSourceOffsetStride);
					decompScanlineSourceOffset += decompScanlineSourceOffsetStride;

					byte[] curChannelBuffer = new byte[image.PrimaryImageBuffer.Width];

					// loop this scanline in separate channels with optional RLE compression
					for (int nRGBEOffset = 0; nRGBEOffset < kLoadedImageBufferFormatBytesPerPixel; nRGBEOffset++)
					{
						// fetch a single channel worth of data from the scanline
						for (int nWidthPos=0; nWidthPos < image.PrimaryImageBuffer.Width; nWidthPos++)
						{
							curChannelBuffer[nWidthPos] = decompressedScanlineBuffer[nWidthPos*kLoadedImageBufferFormatBytesPerPixel + nRGBEOffset];
						}

						// encode with rle
						foreach (RunLengthFragment<RunLengthByteChunk> nextFragment in rleByteEncoder.Encode(curChannelBuffer))
						{
							// A run byte is count + 128 followed by one value, e.g. 5 repeats give
							// 133; a literal byte is its count followed by that many values. The
							// 127 maximum keeps run bytes in the 130..255 range.
							if (nextFragment.RepetitionCount > 1)
							{
								// output repeated string
								file.WriteByte((byte)(nextFragment.RepetitionCount + 128));
							} else {
								// unrepeated single byte
								file.WriteByte((byte)(nextFragment.Objects.Count));
							}

							foreach (RunLengthByteChunk nextChunk in nextFragment.Objects)
							{
								file.Write(nextChunk.Data, 0, nextChunk.Data.Length);
							}
						}
					}
				}
			} finally {
				file.Close();
			}
			
			#endregion 
	    }
		
		/// <summary>
		/// Decompress and read the next scan line of data, or read pixel data per scanline if shorter than 8 pixels long
		/// </summary>
		/// <param name="file">input pixel data stream</param>
		/// <param name="length">length in pixels</param>
		private static byte[] ReadScanLine(Stream file, int length)
		{
			// Lines under 8 pixels are never run-length coded, so the 4-byte check for a 2,2
			// prefix is skipped for them.
			if (length < MinimumCompressableScanLineLength)
				// no rle when line shorter than 8
				return ReadOldStyleScanLine(file, length);
			
			// attempt to read the rle values to figure out which format we're in

			byte[] rleBuffer = new byte[4];
			
			ReadFully(file, rleBuffer);
			
			if (rleBuffer[0] == 2 && rleBuffer[1] == 2)
			{
				// line 0,0 actual start
				int detectedLength = (rleBuffer[2]<<8)|rleBuffer[3];
				
				// bad scanline length
				if (length != detectedLength)
					throw new ApplicationException("Scanline length mismatch.");
				
				return ReadNewStyleScanLine(file, length);
			} else {
				// format not RLE.  put the format sniff back in the stream.
				file.Position -= 4;
				return ReadOldStyleScanLine(file, length);
			}
		}
		
		/// <summary>
		/// Read scanline data generated by either the GS-165 Radiance release or early in BSD
		/// </summary>
		/// <param name="file">Input Stream</param>
		/// <param name="length">Length in pixels</param>
		private static byte[] ReadOldStyleScanLine(Stream file, int length)
		{
			byte[] scanLineBuffer = new byte[length*4];
			
			byte[] nextByteQuadBuffer	= new byte[4];
			byte[] previousPixel		= new byte[4];
			
			int shiftAmount	= 0;
			int scanPos		= 0;

			while (length > 0)
			{
				ReadFully(file, nextByteQuadBuffer);
				
				// A 1,1,1 quad repeats the previous pixel; a fourth byte of 3 right after a run of
				// 2 shifts to 3<<8, so the two codes together add 2 + 768 pixels.
				if (nextByteQuadBuffer[0] == 1 && 
				    nextByteQuadBuffer[1] == 1 && 
				    nextByteQuadBuffer[2] == 1)
				{
					// A run before any real pixel repeats the all-zero start value of
					// previousPixel.
					int repetitionCount = nextByteQuadBuffer[3]<<shiftAmount;
					if (repetitionCount < 0 || repetitionCount > length)
						throw new ApplicationException("Radiance scan line run exceeds scan line length.");

					// if true, we've run into a repetition indicator
					for (int i = repetitionCount; i > 0; i--)
					{
						previousPixel.CopyTo(scanLineBuffer, scanPos);
						scanPos += previousPixel.Length;
						length--;
					}

					// consecutive repetition codes extend the count by a further byte
					shiftAmount += 8;
				} else {
					// no repetition indicator
					nextByteQuadBuffer.CopyTo(scanLineBuffer, scanPos);
					nextByteQuadBuffer.CopyTo(previousPixel, 0);
					scanPos += nextByteQuadBuffer.Length;
					length--;
					
					// every time a non-repetition code is detected, repetition shift resets to 0
					shiftAmount = 0;
				}
			}
			
			return scanLineBuffer;
		}
		

		/// <summary>
		///  Read scan line data generated by latest versions of Radiance
		/// </summary>
		/// <param name="file">Input Stream</param>
		/// <param name="length">Length in pixels</param>
		private static byte[] ReadNewStyleScanLine(Stream file, int length)
		{
			// storage for decompressed data
			byte[] scanLineBuffer = new byte[length*4];
			
			// The four channels are stored one after another, each as its own run of 'length'
			// bytes, and are interleaved here into RGBE quads.
			for (int i=0; i < 4; i++) // unpack components
			{
				int dataOffset = 0;
				
				while (dataOffset < length) // unpack scanline
				{
					int nextData = file.ReadByte();
					
					if (nextData < 0)
						throw new ApplicationException("Unexpected end of Radiance scan line data.");
					
					// A value of exactly 128 falls through to the literal branch and is read as
					// 128 literal bytes.
					if (nextData > 128)
					{
						// repetition flag
						int repetitionByte = file.ReadByte();
						if (repetitionByte < 0)
							throw new ApplicationException("Unexpected end of Radiance scan line data.");
						byte repetitionCode = (byte)repetitionByte;

						nextData &= 127;
						
						if (nextData > length - dataOffset)
							throw new ApplicationException("Radiance scan line run exceeds scan line length.");
						
						while ((nextData -= 1) >= 0)
						{
							scanLineBuffer[dataOffset*4+i] = repetitionCode;
							dataOffset++;
						}
					} else {
						if (nextData > length - dataOffset)
							throw new ApplicationException("Radiance scan line run exceeds scan line length.");
						
						while (nextData-- > 0) 
						{
							int value = file.ReadByte();
							if (value < 0)
								throw new ApplicationException("Unexpected end of Radiance scan line data.");
							scanLineBuffer[dataOffset*4+i] = (byte)value;
							dataOffset++;
						}
					}
				}
			}

			// create permutations of scanline for RGBE byte ordering
			byte[] rgbe    = new byte[4];
			byte[] quadBuf = new byte[length*4];
			
			for (int x=0; x < length; x++)  
			{
				for (int rgbeI=0; rgbeI < 4; rgbeI++)
					rgbe[rgbeI] = scanLineBuffer[x*4+rgbeI];
					
					rgbe.CopyTo(quadBuf, x*4);
			}

			return quadBuf;
		}

		/// <summary>
		/// Stream.Read may return fewer bytes than asked, so it loops until the buffer is full and
		/// throws at end of stream.
		/// </summary>
		private static void ReadFully(Stream file, byte[] buffer)
		{
			int offset = 0;
			while (offset < buffer.Length)
			{
				int read = file.Read(buffer, offset, buffer.Length - offset);
				if (read <= 0)
					throw new ApplicationException("Unexpected end of Radiance scan line data.");
				offset += read;
			}
		}

	        
	}
}
