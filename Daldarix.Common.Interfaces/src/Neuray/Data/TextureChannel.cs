/*
 * Names texture channels, from Diffuse (value 0) through Roughness (value 6).
 */
namespace Daldarix.Common.Interfaces.Neuray.Data
{
    public enum TextureChannel
    {
        Diffuse,
        Specular,
        Alpha,
        Bump,
        Anisotropy,
        Metallic,
        Roughness
    }
}
