using Daldarix.Common.Base.Types;

namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// Conversions from WPF colours to the product's colour types.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// Each byte channel as a fraction of 255; alpha is dropped.
        /// </summary>
        public static Color3F ToColor3F(this System.Windows.Media.Color color)
        {
            return new Color3F(color.R / 255f, color.G / 255f, color.B / 255f);
        }

        /// <summary>
        /// Each byte channel, alpha included, as a fraction of 255.
        /// </summary>
        public static Color4F ToColor4F(this System.Windows.Media.Color color)
        {
            return new Color4F(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
        }

        /// <summary>
        /// The byte channels as they are; alpha is dropped.
        /// </summary>
        public static Color3 ToColor3(this System.Windows.Media.Color color)
        {
            return new Color3(color.R, color.G, color.B);
        }
    }
}
