using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// File formats a texture can be saved in
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum ImageFileFormat
    {
        /// <summary>
        /// The numbers follow Direct3D 9 image file format numbering.
        /// </summary>
        Bmp = 0,
        Png = 3,
        Dds = 4
    }
}
