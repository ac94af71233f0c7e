using System.Text;

namespace Daldarix.Common.Base.Business
{
    /// <summary>
    /// Base32 text of bytes (RFC 4648 alphabet, A-Z and 2-7), safe in file and folder names.
    /// </summary>
    public static class Base32
    {
        private const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Five bits per character; with padding the text is filled with '=' to a multiple of 8.
        /// </summary>
        public static string ToBase32String(byte[] bytes, bool addPadding)
        {
            var text = new StringBuilder();
            int buffer = 0;
            int bits = 0;
            foreach (var b in bytes)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    text.Append(Alphabet[(buffer >> bits) & 31]);
                }
            }
            if (bits > 0)
            {
                text.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            }
            if (addPadding)
            {
                while (text.Length % 8 != 0)
                {
                    text.Append('=');
                }
            }
            return text.ToString();
        }
    }
}
