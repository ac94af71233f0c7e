using System;

namespace Daldarix.MetadataInjector.ExtensionMethods
{
    /// <summary>
    /// Turns integers into bytes, by default in host order.
    /// </summary>
    public static class IntExtensionMethods
    {
        /// <summary>
        /// Reverses the byte order of *buffer* if the system is little endian and *check* is set to true.
        /// </summary>
        /// <param name="buffer">The bytes to adjust</param>
        /// <param name="check">If this function should reverse the byte order if the system is little endian.</param>
        /// <returns></returns>
        private static byte[] AdjustForEndianness(byte[] buffer, bool check = false)
        {
            if (BitConverter.IsLittleEndian & check)
                Array.Reverse(buffer, 0, buffer.Length);
            return buffer;
        }

        public static byte[] ToBytes(this UInt16 value, bool adjustForEndianness = false)
        {
            return AdjustForEndianness(BitConverter.GetBytes(value), adjustForEndianness);
        }

        public static byte[] ToBytes(this UInt32 value, bool adjustForEndianness = false)
        {
            return AdjustForEndianness(BitConverter.GetBytes(value), adjustForEndianness);
        }

        public static byte[] ToBytes(this UInt64 value, bool adjustForEndianness = false)
        {
            return AdjustForEndianness(BitConverter.GetBytes(value), adjustForEndianness);
        }

        public static byte[] ToBytes(this Int16 value, bool adjustForEndianness = false)
        {
            return AdjustForEndianness(BitConverter.GetBytes(value), adjustForEndianness);
        }

        public static byte[] ToBytes(this Int32 value, bool adjustForEndianness = false)
        {
            return AdjustForEndianness(BitConverter.GetBytes(value), adjustForEndianness);
        }

        public static byte[] ToBytes(this Int64 value, bool adjustForEndianness = false)
        {
            return AdjustForEndianness(BitConverter.GetBytes(value), adjustForEndianness);
        }
    }
}
