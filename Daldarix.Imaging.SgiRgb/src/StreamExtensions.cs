/*
 * Reads up to byteCount bytes from a stream, stores them into the buffer in reverse order and
 * returns the count Stream.Read reported, so big-endian fields become host order.
 */
using System.IO;

namespace Daldarix.Imaging.SgiRgb
{
    static class StreamExtensions
    {
        public static int ReadBackwards(this Stream s, byte[] outputBuffer, int startIndex, int byteCount)
        {
            byte[] buffer = new byte[byteCount];
            int totalCountRead = s.Read(buffer, 0, byteCount);
            for (int i = 0; i < byteCount; i++)
            {
                outputBuffer[startIndex + byteCount - i - 1] = buffer[i];
            }
            return totalCountRead;
        }
    }
}
