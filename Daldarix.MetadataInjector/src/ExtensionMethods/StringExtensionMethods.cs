/*
 * Converts strings to ASCII bytes and to big-endian integers, and pads strings by a count of extra
 * characters.
 */
using System.Text;

namespace Daldarix.MetadataInjector.ExtensionMethods
{
    public static class StringExtensionMethods
    {
        public static byte[] ToBytes(this string value)
        {
            return Encoding.ASCII.GetBytes(value);
        }

        public static int ToInt32(this string value)
        {
            // Treats the ASCII bytes as a big-endian number, so the four-character string "abcd"
            // gives 0x61626364.
            return value.ToBytes().ToInt32();
        }

        public static uint ToUInt32(this string value)
        {
            return value.ToBytes().ToUInt32();
        }

        public static string PrependPad(this string value, int length, char character = ' ')
        {
            // The length is how many characters are added, not the final width; e.g. "ab" with 3
            // gives "   ab".
            return value.PadLeft(value.Length + length, character);
        }

        public static string AppendPad(this string value, int length, char character = ' ')
        {
            return value.PadRight(value.Length + length, character);
        }

    }
}
