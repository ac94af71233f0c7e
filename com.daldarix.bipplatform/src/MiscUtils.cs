/*
 * Thin static wrappers over Math and Array, plus narrowing conversions from long.
 */
using System;

namespace com.daldarix.bipplatform
{
    public class MiscUtils
    {
        #region Public Methods

        #region Get Minimum Methods

        public static int Min(int a, int b)
        {
            return Math.Min(a, b);
        }

        public static long Min(long a, long b)
        {
            return Math.Min(a, b);
        }

        #endregion

        public static int Round(float f)
        {
            // Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            return (int)Math.Round(f);
        }

        public static void CopyData(byte[] data, int internaloffset, byte[] dest, long offsetindata, int read)
        {
            Array.Copy(data, internaloffset, dest, offsetindata, read);
        }

        public static int LongToInt(long buffersize2)
        {
            // The limit is 536870911; anything larger throws ParserException, while negative
            // values pass through unchanged.
            if (buffersize2 > 2147483647 / 4)
            {
                throw ErrorUtils.CreateAppError("Huge file or invalid marker");
            }
            return (int)buffersize2;
        }

        public static uint LongToUint(long l)
        {
            // Under default unchecked arithmetic, negative values wrap, so -1 becomes 4294967295.
            return (uint)l;
        }

        #endregion
    }
}
