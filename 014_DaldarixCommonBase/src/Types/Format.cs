using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    /// <summary>
    /// Pixel format of a texture. The numbers are those of DXGI_FORMAT, so a value converts to and
    /// from the Direct3D format by a plain cast.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum Format
    {
        R32G32B32A32_Float = 2,
        R8G8B8A8_UNorm = 28
    }
}
