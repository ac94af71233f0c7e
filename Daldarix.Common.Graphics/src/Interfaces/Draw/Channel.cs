using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Represents the color channels of a surface
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum Channel
    {
        /// <summary> The alpha channel value </summary>
        Alpha = 8,
        /// <summary> The blue channel value </summary>
        Blue = 2,
        /// <summary> The green channel value </summary>
        Green = 4,
        /// <summary> The luminance channel value </summary>
        Luminance = 16,
        /// <summary> The red channel value </summary>
        Red = 1
    }
}
