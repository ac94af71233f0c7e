/*
 * Decodes SGI RGB image files into a 4-byte-per-pixel buffer for the host imaging framework;
 * saving is not supported. Load opens the file, RgbImageHeader parses and validates the big-endian
 * header and leaves the stream at offset 512, and GetRgbaPixelData reads the channel planes,
 * either raw or through the RLE offset and length tables. The planes are then scattered into
 * interleaved pixels by ApplySourceChannelPixelDataToTargetPixelData, with
 * SetChannelPixelsToAlpha255 filling alpha when the file has none. All file fields pass through
 * ReadBackwards so that BitConverter reads them correctly on a little-endian machine.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Imaging;
using Daldarix.Exchange.Imaging.Interfaces;
using Daldarix.Exchange.Imaging.Types;

// ReSharper disable StringLiteralTypo

namespace Daldarix.Imaging.SgiRgb
{
    [PlugIn("SGI RGB Image PlugIn", Version = "1.0.0.0")]
    public class SgiRgbPlugin : IImagePlugin
    {
        /// <summary>
        /// Shared plugin description, built once by the static constructor and returned by every
        /// instance.
        /// </summary>
        static readonly ImagePluginInfo imagePluginInfo;

        static SgiRgbPlugin()
        {
            imagePluginInfo = new ImagePluginInfo(true, false);
            // Registers the extensions offered when loading.
            imagePluginInfo.AddLoadFileTypeDescriptionAndPatternSet("Silicon Graphics RGB Image",
                new[] { "*.sgi", "*.rgb", "*.rgba", "*.bw" });
        }

        public ImagePluginInfo ImagePluginInfo => imagePluginInfo;

        public Image Load(string filename, ProgressReportDelegate progressReportDelegate)
        {
            using (FileStream fileStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // The constructor leaves the stream at offset 512, where the RLE tables or the raw
                // planes begin, so it must run before pixel reading.
                RgbImageHeader rgbImageHeader = new RgbImageHeader(fileStream);
                byte[] rgbaPixelData = GetRgbaPixelData(fileStream, rgbImageHeader);
                Image image = new Image
                {
                    PrimaryImageBuffer = new ImageBuffer
                    {
                        Format = ImageBufferFormat.ARGB8,
                        Width = rgbImageHeader.Width,
                        Height = rgbImageHeader.Height,
                        PixelData = rgbaPixelData
                    }
                };
                return image;
            }
        }

        static byte[] GetRgbaPixelData(Stream fileStream, RgbImageHeader rgbImageHeader)
        {
            // Size of all channel planes together, not of one channel; for example 10×4 with 3
            // channels is 120 bytes. checked makes an overflow throw instead of wrapping.
            int byteCountPerChannel = checked(rgbImageHeader.Width * rgbImageHeader.ChannelCount * rgbImageHeader.ByteCountPerPixelChannel * rgbImageHeader.Height);
            byte[] channelData = new byte[byteCountPerChannel];

            // Output always has 4 bytes per pixel, whatever the channel count.
            int byteCountPerPixelData = checked(rgbImageHeader.Width * 4 * rgbImageHeader.Height);
            byte[] pixelData = new byte[byteCountPerPixelData];

            if (rgbImageHeader.UsesRleCompression)
            {
                // Each table holds one entry per row of each channel.
                int rowTableLength = rgbImageHeader.Height * rgbImageHeader.ChannelCount;
                uint[] startTable = new uint[rowTableLength];
                int[] lengthTable = new int[rowTableLength];
                byte[] tableBuffer = new byte[4];
                int maxLength = 0;

                // The offset table comes first, then the length table, each entry a big-endian
                // 32-bit value.
                for (int i = 0; i < rowTableLength; i++)
                {
                    fileStream.ReadBackwards(tableBuffer, 0, 4);
                    startTable[i] = BitConverter.ToUInt32(tableBuffer, 0);
                }

                for (int i = 0; i < rowTableLength; i++)
                {
                    fileStream.ReadBackwards(tableBuffer, 0, 4);
                    lengthTable[i] = BitConverter.ToInt32(tableBuffer, 0);
                    // Rejecting negative lengths and lengths beyond the file size bounds the size
                    // of the shared RLE buffer.
                    if (lengthTable[i] < 0 || lengthTable[i] > fileStream.Length)
                    {
                        throw new ApplicationException("Invalid RLE row length");
                    }
                    maxLength = Math.Max(maxLength, lengthTable[i]);
                }

                // One buffer sized for the longest row is reused for every row.
                byte[] rleBuffer = new byte[maxLength];

                for (int channelIndex = 0; channelIndex < rgbImageHeader.ChannelCount; channelIndex++)
                {
                    for (int rowIndex = 0; rowIndex < rgbImageHeader.Height; rowIndex++)
                    {
                        // Planes are stored one after another and rows within a plane in file
                        // order; with width 10, height 4, channel 1 and row 2, this gives 40 + 20
                        // = 60, ending at 70.
                        int channelRowDataIndex = rgbImageHeader.Width * rgbImageHeader.Height * rgbImageHeader.ByteCountPerPixelChannel * channelIndex +
                                           rowIndex * rgbImageHeader.Width * rgbImageHeader.ByteCountPerPixelChannel;
                        int channelRowDataEndIndex = channelRowDataIndex + rgbImageHeader.Width * rgbImageHeader.ByteCountPerPixelChannel;

                        // Table entries are channel-major, one per row of each channel plane.
                        int lengthToRead = lengthTable[rowIndex + channelIndex * rgbImageHeader.Height];
                        fileStream.Position = startTable[rowIndex + channelIndex * rgbImageHeader.Height];
                        fileStream.Read(rleBuffer, 0, lengthToRead);

                        // p is the read cursor within this row's compressed bytes.
                        int p = 0;
                        while (p < lengthToRead)
                        {
                            byte rleByte = rleBuffer[p++];
                            // The low 7 bits give the run count; a count of 0 ends the row.
                            int runLength = rleByte & 127;
                            if (runLength == 0)
                            {
                                break;
                            }

                            // A run may not write past the end of this row in its plane.
                            if (channelRowDataIndex + runLength > channelRowDataEndIndex)
                            {
                                throw new ApplicationException("Invalid RLE run length");
                            }

                            // High bit set means a literal run: the next runLength bytes are
                            // copied as they are.
                            if ((rleByte & 128) != 0)
                            {
                                // The literal bytes must all lie within the bytes read for this
                                // row.
                                if (p + runLength > lengthToRead)
                                {
                                    throw new ApplicationException("Invalid RLE run length");
                                }
                                while (runLength-- > 0)
                                {
                                    channelData[channelRowDataIndex++] = rleBuffer[p++];
                                }
                            }
                            else
                            {
                                // High bit clear means a repeat run, which needs one more byte:
                                // the value to repeat.
                                if (p >= lengthToRead)
                                {
                                    throw new ApplicationException("Invalid RLE run length");
                                }
                                byte pixelByte = rleBuffer[p++];
                                while (runLength-- > 0)
                                {
                                    channelData[channelRowDataIndex++] = pixelByte;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Uncompressed files store the planes back to back right after the header.
                fileStream.Read(channelData, 0, channelData.Length);
            }

            // Position i in the array is the output byte offset within each pixel, and the value
            // is the source plane to copy there, or -1 for opaque alpha.
            int[] channelInterleaves;
            switch (rgbImageHeader.ChannelCount)
            {
                case 1:
                    // Grayscale: the single plane fills the first three bytes, and alpha is 255.
                    channelInterleaves = new[] { 0, 0, 0, -1 };
                    break;
                case 2:
                    // Grayscale with alpha: plane 1 goes to byte 3.
                    channelInterleaves = new[] { 0, 0, 0, 1 };
                    break;
                case 3:
                    // Planes 2, 1 and 0 go to bytes 0, 1 and 2, so the first plane lands in byte
                    // 2.
                    channelInterleaves = new[] { 2, 1, 0, -1 };
                    break;
                case 4:
                    channelInterleaves = new[] { 2, 1, 0, 3 };
                    break;
                default:
                    throw new NotSupportedException();
            }

            int targetChannelIndex = 0;
            foreach (int sourceChannelIndex in channelInterleaves)
            {
                // targetChannelIndex advances once per array entry, so it matches the entry's
                // position.
                ApplySourceChannelPixelDataToTargetPixelData(channelData, pixelData, sourceChannelIndex, targetChannelIndex++, rgbImageHeader);
            }

            return pixelData;
        }

        /// <summary>
        /// Copies one source plane into one byte slot of every output pixel, or fills that slot
        /// with 255 when the source index is negative.
        /// </summary>
        static void ApplySourceChannelPixelDataToTargetPixelData(byte[] sourcePixelData, byte[] targetPixelData, int sourceChannelIndex,
            int targetChannelIndex, RgbImageHeader rgbImageHeader)
        {
            if (sourceChannelIndex < 0)
            {
                SetChannelPixelsToAlpha255(targetPixelData, rgbImageHeader);
                return;
            }

            // Start of the chosen plane in the planar buffer.
            int sourceChannelPixelIndex = rgbImageHeader.Width * rgbImageHeader.Height *
                                          rgbImageHeader.ByteCountPerPixelChannel * sourceChannelIndex;

            // Source rows are read in file order while target rows run from last to first, so the
            // first stored row becomes the bottom row of the output.
            for (int rowIndex = rgbImageHeader.Height - 1; rowIndex >= 0; rowIndex--)
            {
                if (rgbImageHeader.ByteCountPerPixelChannel == 1)
                {
                    // Every pixel takes 4 bytes, so a row starts at rowIndex × width × 4, plus the
                    // slot offset.
                    int targetChannelPixelIndex = rowIndex * rgbImageHeader.Width * 4 + targetChannelIndex;
                    for (int columnIndex = 0; columnIndex < rgbImageHeader.Width; columnIndex++)
                    {
                        targetPixelData[targetChannelPixelIndex] = sourcePixelData[sourceChannelPixelIndex++];
                        targetChannelPixelIndex += 4;
                    }
                }
                else
                {
                    throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Writes 255 into byte 3 of every pixel.
        /// </summary>
        static void SetChannelPixelsToAlpha255(byte[] targetPixelData, RgbImageHeader rgbImageHeader)
        {
            for (int rowIndex = 0; rowIndex < rgbImageHeader.Height; rowIndex++)
            {
                int targetChannelPixelIndex = rowIndex * rgbImageHeader.Width * 4 + 3;
                for (int i = 0; i < rgbImageHeader.Width; i++)
                {
                    targetPixelData[targetChannelPixelIndex] = 255;
                    targetChannelPixelIndex += 4;
                }
            }
        }

        public void Save(string filename, Image image, int formatIndex, ProgressReportDelegate progressReportDelegate,
            int printDPI, BitmapMetadata metadata = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Parses the fixed 512-byte header, reading fields in file order and checking each as it
        /// is read; the checks throw on values the decoder cannot handle.
        /// </summary>
        internal class RgbImageHeader
        {
            internal bool UsesRleCompression { get; set; }
            internal int ByteCountPerPixelChannel { get; set; }
            internal int Width { get; set; }
            internal int Height { get; set; }
            internal int ChannelCount { get; set; }
            internal int MinimumPixelValue { get; set; }
            internal int MaximumPixelValue { get; set; }

            public RgbImageHeader(Stream s)
            {
                byte[] buffer = new byte[80];
                s.ReadBackwards(buffer, 0, 2);

                // 474 is the SGI header magic value, so any other value rejects the file.
                if (BitConverter.ToInt16(buffer, 0) != 474)
                {
                    throw new ApplicationException("Unexpected RGB image header magic number.");
                }

                s.ReadBackwards(buffer, 0, 1);
                // A storage byte of 1 selects RLE, and any other value is treated as uncompressed.
                UsesRleCompression = buffer[0] == 1;

                s.ReadBackwards(buffer, 0, 1);
                ByteCountPerPixelChannel = buffer[0];
                if (ByteCountPerPixelChannel != 1)
                {
                    throw new ApplicationException("Unsupported byte count per pixel channel");
                }

                // This two-byte field is read only to move past it; the width follows.
                s.ReadBackwards(buffer, 0, 2);

                s.ReadBackwards(buffer, 0, 2);
                Width = BitConverter.ToInt16(buffer, 0);

                s.ReadBackwards(buffer, 0, 2);
                Height = BitConverter.ToInt16(buffer, 0);
                // Width and height are read as signed 16-bit values, so values above 32767 come
                // out negative and are rejected here.
                if (Width < 1 || Height < 1)
                {
                    throw new ApplicationException("Unsupported image dimensions");
                }

                s.ReadBackwards(buffer, 0, 2);
                ChannelCount = BitConverter.ToInt16(buffer, 0);
                if (ChannelCount < 1 || ChannelCount > 4)
                {
                    throw new ApplicationException("Unsupported channel count");
                }

                // Skips the rest of the 512-byte header, where the RLE tables or the raw pixel
                // data begin.
                s.Position = 512;
            }
        }
    }
}
