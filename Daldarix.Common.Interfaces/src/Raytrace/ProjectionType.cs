/*
 * Projection kinds. None is the zero default, and the spherical, cylindrical and infinite
 * cylindrical kinds each have a normalized variant.
 */
namespace Daldarix.Common.Interfaces.Raytrace
{
    public enum ProjectionType
    {
        None,
        Cubic,
        Spherical,
        Cylindrical,
        InfiniteCylindrical,
        Planar,
        SphericalNormalized,
        CylindricalNormalized,
        InfiniteCylindricalNormalized,
        Radial
    }
}
