namespace Pfim
{
    /// <summary>
    /// Format of the texture data
    /// </summary>
    public enum ImageFormat
    {
        /// <summary>
        /// Three 8-bit channels per pixel.
        /// </summary>
        Rgb8,

        /// <summary>
        /// Format with 5 bits per red, blue, green 15 bits combined.
        /// </summary>
        R5g5b5,

        /// <summary>
        /// Format with 5 bits red, blue, 6 bits for green combined.
        /// </summary>
        R5g6b5,

        /// <summary>
        /// Format with 5 bits red, blue, green and 1 bit for alpha 16 bits combined
        /// </summary>
        R5g5b5a1,

        /// <summary>
        /// Format with 4 bits of alpha, red, blue, green 16 bits combined.
        /// </summary>
        Rgba16,

        /// <summary>
        /// Format with 8 bits for red, blue, green, 24 bits combined.
        /// </summary>
        Rgb24,

        /// <summary>
        /// Format with 8 bits of alpha, red, blue, and green 32 bits combined.
        /// </summary>
        Rgba32
    }
}
