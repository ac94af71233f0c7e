/*
 * Serializes an Image into a nested chunk format: an outer Image chunk whose payload is a run of
 * pixel chunks, one for each non-null LDR, RGBE and HDR buffer, in that order. Every chunk is an
 * int id, an int version that is always 0, an int payload length, and then the payload bytes. Each
 * payload is built first in a MemoryStream, so its length is known before the header is written.
 * Each pixel payload starts with the X and Y resolution, followed by the pixel data.
 */
using System.IO;
using Daldarix.Common.Interfaces.Raytrace.Data;

namespace Daldarix.Common.Interfaces.Iray
{
    using Image = Daldarix.Common.Interfaces.Raytrace.Data.Image;

    public static class ImageIO
    {
        public static void WriteImage( Image image, string filename )
        {
            // FileMode.Create truncates an existing file, so a write that throws partway leaves a
            // partial file behind.
            using (global::System.IO.Stream stream = global::System.IO.File.Open(filename, FileMode.Create, FileAccess.Write))
            {
                WriteImage(image, stream);
            }
        }

        const int kAllChunkVersion = 0;

        [global::System.Reflection.Obfuscation( Exclude=true )]
        enum ChunkIds
        {
            Image = 0x30404D42,
            LDRPixels = 0x30404D43,
            RGBEPixels = 0x30404D44,
            HDRPixels = 0x30404D45
        }

        /// <summary>
        /// The BinaryWriter around the caller's stream is never disposed, so the stream stays open
        /// for the caller to manage.
        /// </summary>
        public static void WriteImage( Image image, Stream stream )
        {
            using (var imageStreamMem = new MemoryStream())
            {
                BinaryWriter imageChunkWriter = new BinaryWriter(imageStreamMem);
                WriteImageChunkData(image, imageChunkWriter);

                WriteChunk(ChunkIds.Image, new BinaryWriter(stream), imageStreamMem);
            }
        }

        private static void WriteImageChunkData(Image image, BinaryWriter imageChunkWriter)
        {
            if (image.LDRColorData != null)
            {
                using (var ldrStreamMem = new MemoryStream())
                {
                    BinaryWriter ldrChunkWriter = new BinaryWriter(ldrStreamMem);
                    WriteLDRChunkData(image, ldrChunkWriter);

                    WriteChunk(ChunkIds.LDRPixels, imageChunkWriter, ldrStreamMem);
                }
            }

            if (image.RGBEColorData != null)
            {
                using (var rgbeStreamMem = new MemoryStream())
                {
                    BinaryWriter rgbeChunkWriter = new BinaryWriter(rgbeStreamMem);
                    WriteRGBEChunkData(image, rgbeChunkWriter);

                    WriteChunk(ChunkIds.RGBEPixels, imageChunkWriter, rgbeStreamMem);
                }
            }

            if (image.HDRColorData != null)
            {
                using (var hdrStreamMem = new MemoryStream())
                {
                    BinaryWriter hdrChunkWriter = new BinaryWriter(hdrStreamMem);
                    WriteHDRChunkData(image, hdrChunkWriter);

                    WriteChunk(ChunkIds.HDRPixels, imageChunkWriter, hdrStreamMem);
                }
            }
        }

        private static void WriteChunk(ChunkIds chunkId, BinaryWriter chunkWriter, MemoryStream memoryStream)
        {
            chunkWriter.Write((int)chunkId);
            chunkWriter.Write(kAllChunkVersion);
            // Position gives the payload size, and it equals the written length because these
            // writers only append. GetBuffer returns the internal array, which can be longer than
            // the data, so only the first Position bytes are copied. Example: a 24-byte payload is
            // written as id, 0, 24 and the 24 bytes, 36 bytes in all.
            chunkWriter.Write((int)memoryStream.Position);
            chunkWriter.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Position);
        }

        private static void WriteLDRChunkData(Image image, BinaryWriter chunkWriter)
        {
            chunkWriter.Write(image.Resolution.X);
            chunkWriter.Write(image.Resolution.Y);
            // The buffer is written with no length prefix, so a reader must rely on the chunk
            // length or the resolution to find its end.
            chunkWriter.Write(image.LDRColorData);
        }

        private static void WriteRGBEChunkData(Image image, BinaryWriter chunkWriter)
        {
            chunkWriter.Write(image.Resolution.X);
            chunkWriter.Write(image.Resolution.Y);
            chunkWriter.Write(image.RGBEColorData);
        }

        private static void WriteHDRChunkData(Image image, BinaryWriter chunkWriter)
        {
            chunkWriter.Write(image.Resolution.X);
            chunkWriter.Write(image.Resolution.Y);
            // Elements are written one at a time with no count, so the chunk length is the only
            // size marker.
            foreach (var f in image.HDRColorData)
            {
                chunkWriter.Write(f);
            }
        }
    }
}
