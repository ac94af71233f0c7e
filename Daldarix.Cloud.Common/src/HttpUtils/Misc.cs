/*
 * Byte-level helpers: a search for a byte pattern inside a buffer, and a reader that copies a
 * stream to its end into an array.
 */
using System;
using System.IO;
using System.Web;

namespace HttpUtils
{
    public static class Misc
    {
        /// <summary>
        /// Returns the first position at or after startIndex where serachFor occurs in full, or -1;
        /// serachFor must be non-empty because its first byte is read up front.
        /// </summary>
        public static int IndexOf(byte[] searchWithin, byte[] serachFor, int startIndex)
        {
            int index = 0;
            int startPos = Array.IndexOf(searchWithin, serachFor[0], startIndex);

            if (startPos != -1)
            {
                while ((startPos + index) < searchWithin.Length)
                {
                    if (searchWithin[startPos + index] == serachFor[index])
                    {
                        index++;
                        if (index == serachFor.Length)
                        {
                            return startPos;
                        }
                    }
                    else
                    {
                        // On a mismatch the search restarts at the next occurrence of the first
                        // byte. For example, finding [1,2,3] in [1,2,1,2,3] fails at index 2,
                        // restarts there and returns 2.
                        startPos = Array.IndexOf<byte>(searchWithin, serachFor[0], startPos + 1);
                        if (startPos == -1)
                        {
                            return -1;
                        }
                        index = 0;
                    }
                }
            }
            return -1;
        }

        public static byte[] ToByteArray(Stream stream)
        {
            byte[] buffer = new byte[32768];
            byte[] result;
            using (MemoryStream ms = new MemoryStream())
            {
                while (true)
                {
                    // Reads 32 KB chunks from the stream's current position until Read returns 0;
                    // the stream is neither rewound nor closed.
                    int read = stream.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        result = ms.ToArray();
                        break;
                    }
                    ms.Write(buffer, 0, read);
                }
            }
            return result;
        }
    }
}
