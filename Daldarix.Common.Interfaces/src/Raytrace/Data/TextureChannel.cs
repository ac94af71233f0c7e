/*
 * Names seven texture channels, from Diffuse through Roughness.
 */
namespace Daldarix.Common.Interfaces.Raytrace.Data
{
    public enum TextureChannel
    {
        Diffuse,
        Specular,
        Alpha,
        Bump,
        Anisotropy,
        Metallic,
        Roughness,
    }
}
