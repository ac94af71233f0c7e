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
    }
}
