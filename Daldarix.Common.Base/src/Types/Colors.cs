namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Conversions between byte and float color channels.
    /// </summary>
    public static class Colors
    {
        /// <summary>
        /// Maps 0..255 onto 0..1.
        /// </summary>
        public static float ByteToFloat(byte value)
        {
            return value / 255.0f;
        }

        /// <summary>
        /// Maps 0..1 onto 0..255, rounding; values outside 0..1 are clamped.
        /// </summary>
        public static byte FloatToByte(float value)
        {
            return Color4.FloatToByte(value);
        }
    }
}
