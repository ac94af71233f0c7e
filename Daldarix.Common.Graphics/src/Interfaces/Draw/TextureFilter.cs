using System.Reflection;

namespace Daldarix.Common.Interfaces.Draw
{
    /// <summary>
    /// Filtering used when a texture is sampled
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum TextureFilter
    {
        /// <summary>
        /// The numbers carry the Direct3D 11 filter bit layout.
        /// </summary>
        MinMagMipPoint = 0,
        MinMagPointMipLinear = 0x1,
        MinPointMagLinearMipPoint = 0x4,
        MinPointMagMipLinear = 0x5,
        MinLinearMagMipPoint = 0x10,
        MinLinearMagPointMipLinear = 0x11,
        MinMagLinearMipPoint = 0x14,
        MinMagMipLinear = 0x15,
        Anisotropic = 0x55,
        Point,
        LinearMipPoint,
        PointMipLinear,
        LinearMipLinear,
        AnisotropicLinear,
        AnisotropicPoint,
        PointMipPoint
    }
}
