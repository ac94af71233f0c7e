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
    }
}
