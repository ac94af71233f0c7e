using System.IO;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Copies between streams and files. A seekable source stream is always read from its start.
    /// </summary>
    public static class StreamOperations
    {
        private const int BufferSize = 81920;

        public static void WriteStreamToFile(this Stream stream, string filePath)
        {
            using (var fileStream = new FileStream(LongFile.ExtendPathIfNeeded(filePath), FileMode.Create, FileAccess.Write))
            {
                WriteStreamToStream(stream, fileStream);
            }
        }

        /// <summary>
        /// Writes the stream to a new temporary file and returns that file's path.
        /// </summary>
        public static string WriteStreamToTempFile(Stream stream)
        {
            var tempFile = Path.GetTempFileName();
            WriteStreamToFile(stream, tempFile);
            return tempFile;
        }

        public static void WriteFileToStream(string filePath, Stream stream)
        {
            using (var fileStream = new FileStream(LongFile.ExtendPathIfNeeded(filePath), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                WriteStreamToStream(fileStream, stream);
            }
        }

        /// <summary>
        /// Copies input from inputPosition (when input can seek) to its end onto output at
        /// output's current position.
        /// </summary>
        public static void WriteStreamToStream(this Stream input, Stream output, long inputPosition = 0)
        {
            if (input.CanSeek)
            {
                input.Position = inputPosition;
            }

            input.CopyTo(output, BufferSize);
            output.Flush();
        }

        public static byte[] StreamToByteArray(Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                WriteStreamToStream(stream, memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// True when the stream starts with the local file header signature of a zip archive.
        /// The stream's position is restored.
        /// </summary>
        public static bool IsStreamZipFile(this Stream stream)
        {
            var position = stream.Position;
            try
            {
                stream.Position = 0;
                var header = new byte[4];
                var read = 0;
                while (read < header.Length)
                {
                    var count = stream.Read(header, read, header.Length - read);
                    if (count == 0)
                    {
                        return false;
                    }

                    read += count;
                }

                return header[0] == 0x50 && header[1] == 0x4B && header[2] == 0x03 && header[3] == 0x04;
            }
            finally
            {
                stream.Position = position;
            }
        }
    }
}
