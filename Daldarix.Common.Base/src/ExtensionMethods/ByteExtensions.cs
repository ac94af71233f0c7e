namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class ByteExtensions
    {
        public static readonly long KiB = 1024;
        public static readonly long MiB = KiB * KiB;
        public static readonly long GiB = MiB * KiB;

        public static double BytesToMegabytes(this double bytes)
        {
            // Negative input returns -1 as a sentinel rather than a negative size.
            return (bytes >= 0) ? (bytes / MiB) : -1.0f;
        }

        public static long BytesToMegabytes(this long bytes)
        {
            // Integer division truncates: 1,572,864 bytes (1.5 MiB) gives 1.
            return (bytes >= 0) ? (bytes / MiB) : -1;
        }

        public static long MegabytesToBytes(this long bytes)
        {
            // No overflow check; values above about 8.8 million MiB overflow long.
            return (bytes >= 0) ? (bytes * MiB) : -1;
        }

        /// <summary>
        /// Converts bytes to Megabytes and rounds to a multiple of <paramref name="roundTo"/>
        /// </summary>
        /// <param name="bytes">Amount of bytes to be converted</param>
        /// <param name="roundTo">Rounding value</param>
        /// <returns>Megabytes rounded to a multiple of <paramref name="roundTo"/></returns>
        public static long BytesToMegabytes(this long bytes, int roundTo)
        {
            var megabytes = -1L;
            if (bytes < 0)
            {
                return megabytes;
            }
            // Rounds half up to the nearest multiple after truncating to whole MiB. Example: 7 MiB
            // with roundTo 5 gives (7 + 2) / 5 * 5 = 5; 8 MiB gives 10. roundTo of 0 throws
            // DivideByZeroException.
            var halfOfWhatWeRoundTo = roundTo / 2;
            megabytes = bytes.BytesToMegabytes();
            megabytes += halfOfWhatWeRoundTo;
            megabytes /= roundTo;
            megabytes *= roundTo;
            return megabytes;
        }

        public static long BytesToGigabytes(this long bytes)
        {
            return (bytes >= 0) ? (bytes / GiB) : -1;
        }

        public static double BytesToGigabytes(this double bytes)
        {
            return (bytes >= 0) ? (bytes / GiB) : -1;
        }
    }
}
