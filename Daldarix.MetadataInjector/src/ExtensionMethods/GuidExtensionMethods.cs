using System;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.MetadataInjector.ExtensionMethods
{
    /// <summary>
    /// Turns a Guid back into bytes, optionally in the order its text form shows.
    /// </summary>
    public static class GuidExtensionMethods
    {

        /// <summary>
        /// Converts a GUID/Uuid into a byte array. By default does not reverse
        /// any bytes as the Guid.ToByteArray() function does not reverse it either.
        /// Set *reverseFirst8* to true to reverse the first 4 bytes, the next 2 bytes and the next 2 bytes
        /// </summary>
        /// <param name="guid"></param>
        /// <param name="reverseFirst8"></param>
        /// <returns></returns>
        public static byte[] ToBytes(this Guid guid, bool reverseFirst8 = false)
        {
            return ReverseFirst8(guid.ToByteArray(), reverseFirst8);
        }

        /// <summary>
        /// Reversing the groups of 4, 2 and 2 bytes undoes Guid.ToByteArray's little-endian layout
        /// for those fields; the last 8 bytes stay as they are.
        /// </summary>
        private static byte[] ReverseFirst8(byte[] buffer, bool reverseFirst8 = false)
        {
            if (!reverseFirst8)
                return buffer;

            var start = 0;

            var bytes1to4 = buffer.ReadSubArray(ref start, 4);
            var bytes5to6 = buffer.ReadSubArray(ref start, 2);
            var bytes7to8 = buffer.ReadSubArray(ref start, 2);
            var bytes9To16 = buffer.SubArray(start);

            // A new buffer is filled, so the array from ToByteArray is left unchanged.
            var reversedBuff = new byte[16];
            Array.Reverse(bytes1to4);
            Array.Reverse(bytes5to6);
            Array.Reverse(bytes7to8);

            bytes1to4.CopyTo(reversedBuff, 0);
            bytes5to6.CopyTo(reversedBuff, 4);
            bytes7to8.CopyTo(reversedBuff, 6);
            bytes9To16.CopyTo(reversedBuff, 8);

            return reversedBuff;
        }
    }
}
