// Stand-in for SlimDX (not served): a colour of four float components.
namespace SlimDX
{
    public struct Color4
    {
        /// <summary>
        /// Takes a packed colour, alpha in the high byte, then red, green and blue.
        /// </summary>
        public Color4(int argb)
        {
            Alpha = ((argb >> 24) & 0xFF) / 255f;
            Red = ((argb >> 16) & 0xFF) / 255f;
            Green = ((argb >> 8) & 0xFF) / 255f;
            Blue = (argb & 0xFF) / 255f;
        }

        public float Alpha { get; set; }

        public float Red { get; set; }

        public float Green { get; set; }

        public float Blue { get; set; }
    }
}
