using System;
using System.Text;

namespace Daldarix.MetadataInjector.ExtensionMethods
{
    /// <summary>
    /// Helpers that read big-endian file data into host values, moving a caller-held index forward.
    /// </summary>
    public static class ByteArrayExtensionMethods
    {
        /// <summary>
        /// Zero point for the seconds counted by ToHsfPlusDateTime.
        /// </summary>
        private static readonly DateTime HsfZeroDateTime = new DateTime(1904, 1, 1);

        private static bool IsLittleEndian => BitConverter.IsLittleEndian;

        /// <summary>
        /// Works on a copy, so the caller's array is never reversed in place.
        /// </summary>
        private static byte[] AdjustForEndinanness(byte[] buffer)
        {
            var newBuff = new byte[buffer.Length];
            Array.Copy(buffer, 0, newBuff, 0, newBuff.Length);

            if (IsLittleEndian)
                Array.Reverse(newBuff);

            return newBuff;
        }

        private static byte[] CopyByteSection(byte[] buffer, int start, int length)
        {
            var newBuff = new byte[length];
            Array.Copy(buffer, start, newBuff, 0, length);
            return newBuff;
        }

        #region int16

        public static short ToInt16(this byte[] buffer)
        {
            return BitConverter.ToInt16(AdjustForEndinanness(buffer), 0);
        }

        public static short ReadInt16(this byte[] buffer, ref int start)
        {
            var bytes = CopyByteSection(buffer, start, 2);
            start += 2;

            return bytes.ToInt16();
        }

        #endregion int16

        #region int32

        public static int ToInt32(this byte[] buffer)
        {
            return BitConverter.ToInt32(AdjustForEndinanness(buffer), 0);
        }

        public static int ReadInt32(this byte[] buffer, ref int start, int length = 4)
        {
            var bytes = CopyByteSection(buffer, start, length);
            start += length;

            // Any length other than 4 is built byte by byte; e.g. length 3 with bytes 01 02 03
            // gives 0x010203 on any host.
            if (length == 4)
                return bytes.ToInt32();

            var v = 0;
            for (var i = 0; i < bytes.Length; i++)
            {
                if (IsLittleEndian)
                    v |= (bytes[i] & 0xFF) << (bytes.Length - i - 1) * 8;
                else
                    v |= (bytes[i] & 0xFF) << (bytes.Length - i - 1) * 8;
            }

            return v;
        }

        #endregion int32

        #region int64

        public static long ToInt64(this byte[] buffer)
        {
            return BitConverter.ToInt64(AdjustForEndinanness(buffer), 0);
        }

        public static long ReadInt64(this byte[] buffer, ref int start)
        {
            var bytes = CopyByteSection(buffer, start, 8);
            start += 8;

            return bytes.ToInt64();
        }

        #endregion int64

        #region uint16

        public static ushort ToUInt16(this byte[] buffer)
        {
            return BitConverter.ToUInt16(AdjustForEndinanness(buffer), 0);
        }

        public static ushort ReadUInt16(this byte[] buffer, ref int start)
        {
            var bytes = CopyByteSection(buffer, start, 2);
            start += 2;

            return bytes.ToUInt16();
        }

        #endregion uint16

        #region uint32

        public static uint ToUInt32(this byte[] buffer)
        {
            return BitConverter.ToUInt32(AdjustForEndinanness(buffer), 0);
        }

        public static uint ReadUInt32(this byte[] buffer, ref int start, int length = 4)
        {
            var bytes = CopyByteSection(buffer, start, length);
            start += length;

            if (length == 4)
                return bytes.ToUInt32();

            // Same byte-by-byte path as ReadInt32 for lengths other than 4.
            uint v = 0;
            for (var i = 0; i < bytes.Length; i++)
            {
                if (IsLittleEndian)
                    v |= (uint)((bytes[i] & 0xFF) << (bytes.Length - i - 1) * 8);
                else
                    v |= (uint)((bytes[i] & 0xFF) << (bytes.Length - i - 1) * 8);
            }

            return v;
        }

        #endregion uint32

        #region uint64

        public static ulong ToUInt64(this byte[] buffer)
        {
            return BitConverter.ToUInt64(AdjustForEndinanness(buffer), 0);
        }

        public static ulong ReadUInt64(this byte[] buffer, ref int start)
        {
            var bytes = CopyByteSection(buffer, start, 8);
            start += 8;

            return bytes.ToUInt64();
        }

        #endregion uint64

        #region float16

        /// <summary>
        /// Not an IEEE half: byte 0 is the whole part and byte 1 is added in 256ths,
        /// so bytes 05 80 give 5.5 on any host.
        /// </summary>
        public static float ToFloat16(this byte[] buffer)
        {
            return Convert.ToInt32(buffer[0]) + (Convert.ToInt32(buffer[1]) / 256f);
        }

        public static float ReadFloat16(this byte[] buffer, ref int start)
        {
            var bytes = CopyByteSection(buffer, start, 2);
            start += 2;

            return bytes.ToFloat16();
        }

        #endregion float16

        #region float32

        public static float ToFloat32(this byte[] buffer)
        {
            return BitConverter.ToSingle(AdjustForEndinanness(buffer), 0);
        }

        public static float ReadFloat32(this byte[] buffer, ref int start)
        {
            var bytes = CopyByteSection(buffer, start, 4);
            start += 4;

            return bytes.ToFloat32();
        }

        #endregion float32

        #region float64

        public static double ToFloat64(this byte[] buffer)
        {
            return BitConverter.ToDouble(AdjustForEndinanness(buffer), 0);
        }

        public static double ReadFloat64(this byte[] buffer, ref int start)
        {
            var bytes = CopyByteSection(buffer, start, 8);
            start += 8;

            return bytes.ToFloat64();
        }

        #endregion float64

        #region special string functions

        /// <summary>
        /// Decodes with Encoding.Default, the system code page, not strict ASCII; with adjustEndian
        /// the bytes are reversed first on little-endian hosts.
        /// </summary>
        public static string ToAscii(this byte[] buffer, bool adjustEndian = true)
        {
            var bytes = adjustEndian ? AdjustForEndinanness(buffer) : buffer;
            return Encoding.Default.GetString(bytes);
        }

        public static string ReadAscii(this byte[] buffer, ref int start, int length, bool adjustEndian = true)
        {
            var bytes = CopyByteSection(buffer, start, length);
            start += length;

            return bytes.ToAscii(adjustEndian);
        }

        /// <summary>
        /// Reads a string starting at +*start* that has a PString format:
        /// a single byte that indicates how many bytes the string takes up
        /// and that will be right next to it.
        ///
        /// The value in *start* gets updated to the position after the
        /// last byte of the string (beginning of the next byte).
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static string ReadPascalString(this byte[] buffer, ref int start)
        {
            // get the size of the string
            var size = buffer[start];
            // The length byte counts only the text, so a size of 0 yields an empty string and
            // start moves by 1.
            start += 1;

            // fetch the string bytes and add to start
            var strBytes = AdjustForEndinanness(buffer.SubArray(start, size));
            start += size;

            return strBytes.ToAscii();
        }

        #endregion special string functions

        #region GUID

        /// <summary>
        /// Parses a Guid from the hexadecimal representation of the bytes in *buffer*.
        /// </summary>
        /// <param name="buffer">Array whose bytes make up the Guid.</param>
        /// <returns></returns>
        public static Guid ToGuid(this byte[] buffer)
        {
            // The bytes are turned into 32 hex digits in order and parsed, so byte 0 becomes the
            // first digit pair of the Guid text.
            var bufferString = "";

            foreach (var b in buffer)
                bufferString += $"{b:x2}";

            return new Guid(bufferString);
        }

        /// <summary>
        /// Retrieves the next 16 bytes and converts them into a Guid.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static Guid ReadGuid(this byte[] buffer, ref int start)
        {
            var guidBuffer = buffer.SubArray(start, 16);
            start += 16;

            return guidBuffer.ToGuid();
        }

        #endregion GUID

        #region generic methods

        /// <summary>
        /// Compares length first, then each byte; two empty arrays are equal.
        /// </summary>
        public static bool Compare(this byte[] a, byte[] b)
        {
            if (a.Length != b.Length)
                return false;

            for (var x = 0; x < a.Length; x++)
                if (a[x] != b[x])
                    return false;

            return true;
        }

        /// <summary>
        /// Same as SubArray but updates start to point to start+length
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static byte[] ReadSubArray(this byte[] buffer, ref int start, int length)
        {
            var result = buffer.SubArray(start, length);
            start += length;
            return result;
        }

        public static byte[] SubArray(this byte[] buffer, int start, int length)
        {
            return CopyByteSection(buffer, start, length);
        }

        /// <summary>
        /// Takes everything from start to the end; start equal to Length gives an empty array.
        /// </summary>
        public static byte[] SubArray(this byte[] buffer, int start)
        {
            var length = buffer.Length - start;
            return buffer.SubArray(start, length);
        }

        #endregion generic methods

        #region DateTime

        /// <summary>
        /// Converts a QuickTime compatible datetime into the C# DateTime construct.
        ///
        /// QuickTime datetimes are in UTC and start at 1.1.1904 instead of 1.1.1970.
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="start"></param>
        /// <returns></returns>
        public static DateTime ToHsfPlusDateTime(this byte[] buffer, ref int start)
        {
            // Reads an unsigned 32-bit count of seconds; e.g. 86400 gives 2 Jan 1904.
            return HsfZeroDateTime.AddSeconds(buffer.ReadUInt32(ref start));
        }

        #endregion

    }
}
