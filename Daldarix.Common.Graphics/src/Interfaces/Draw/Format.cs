using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Pixel format of a texture. The numbers are those of DXGI_FORMAT, so a value converts to and
    /// from the Direct3D format by a plain cast.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum Format
    {
        R32G32B32A32_Float = 2,
        R8G8B8A8_UNorm = 28,
        R16G16B16A16_Float = 10,
        R16G16B16A16_UInt = 12,
        R32_Float = 41,
        R16_Float = 54,
        B8G8R8A8_UNorm = 87
    }
}
