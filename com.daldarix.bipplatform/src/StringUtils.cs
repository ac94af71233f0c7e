/*
 * Static string helpers for ASCII conversion, trimming by character set and number parsing.
 * Parsing is pinned to the invariant number format, so "1.5" parses the same under any locale,
 * while Format uses the current culture.
 */
using System;
using System.Text;
using System.Globalization;

namespace com.daldarix.bipplatform
{
    public class StringUtils
    {
        #region Public Methods

        public static bool IsNullOrEmpty(string s)
        {
            return string.IsNullOrEmpty(s);
        }

        public static String Format(string s, params object[] args)
        {
            return string.Format(s, args);
        }

        public static string EncodeBytesToAscii(byte[] buffer, int start, int count)
        {
            // ASCII decoding turns bytes above 127 into '?'.
            return Encoding.ASCII.GetString(buffer, start, count);
        }

        public static string EncodeBytesToAsciiAndTrim(byte[] buffer, int start, int count, string trim)
        {
            // The trim string is treated as a set of characters, not a substring: any mix of them
            // is stripped from both ends.
            return Encoding.ASCII.GetString(buffer, start, count).Trim(trim.ToCharArray());
        }

        public static byte[] EncodeAsciiToBytes(string name)
        {
            // Characters outside ASCII are encoded as the '?' byte.
            return System.Text.Encoding.ASCII.GetBytes(name);
        }

        public static float ParseFloat(string val)
        {
            // Text that does not parse throws FormatException.
            return float.Parse(val, ip);
        }

        public static int ParseInt(string val)
        {
            return int.Parse(val, ip);
        }

        public static string Trim(string data, string s)
        {
            return data.Trim(s.ToCharArray());
        }

        #endregion

        #region Private Constructors

        static StringUtils()
        {
            // The static constructor runs before the first member access, so ip is already set
            // when ParseFloat or ParseInt runs.
            ip = CultureInfo.InvariantCulture.NumberFormat;
        }
        #endregion

        #region Private/Protected Fields

        private static NumberFormatInfo ip;

        #endregion
    }
}
