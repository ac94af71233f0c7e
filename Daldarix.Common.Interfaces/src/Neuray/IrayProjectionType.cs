namespace Daldarix.Common.Interfaces.Neuray
{
    /// <summary>
    /// How texture coordinates are made for a primitive; the size of each shape is set through the
    /// texture coordinate transform.
    /// </summary>
    public enum IrayProjectionType
    {
        /**
            No projection. It is assumed the primitive has UVW coordinates. */
        None,

        /**
            The primitive is projected on to a unit cube. To change the edge lengths of the cube, an affine transform
            should be applied to the texture coordinate transform. */
        Cubic,

        /**
            The primitive is projected on to a unit sphere. To change the radius, an affine transform should be applied
            to the texture coordinate transform. */
        Spherical,

        /**
            The primitive is projected on to the unit cylinder. To change the height and radius, an affine transform
            should be applied to the texture coordinate transform. */
        Cylindrical,

        /**
            The primitive is projected on to the infinite cylinder. To change the radius, an affine transform should be
            applied to the texture coordinate transform. */
        InfiniteCylindrical,

        /**
            The primitive is projected on to the plane z=0. To change the width and height, an affine transform should be
            applied to the texture coordinate transform. */
        Planar,

        /**
            The primitive is projected on to the unit sphere. To change the radius, an affine transform should be applied
            to the texture coordinate transform.

            Unlike IReference_geometry::PROJ_SPHERICAL which uses the surface normal for lookup, this function uses the
            geometry position vector as the lookup (with normalization to map to a sphere surface). The projection type is
            referred to as "geometric normal mapping" because it may serve cases where the surface normal is perturbed,
            such as from a bump map, while the original geometric (spherical) normal is needed for texture coordinate
            lookup. */
        SphericalNormalized,

        /**
            The primitive is projected on to the unit cylinder. To change the height and radius, an affine transform
            should be applied to the texture coordinate transform.

            Unlike IReference_geometry::PROJ_CYLINDRICAL which uses the surface normal for lookup, this function uses the
            geometry position vector as the lookup (with normalization to map to a sphere surface). The projection type is
            referred to as "geometric normal mapping" because it may serve cases where the surface normal is perturbed,
            such as from a bump map, while the original geometric (cylindrical) normal is needed for texture coordinate
            lookup. */
        CylindricalNormalized,

        /**
            The primitive is projected on to the infinite cylinder. To change the radius, an affine transform should be
            applied to the texture coordinate transform.

            Unlike IReference_geometry::PROJ_INFINITE_CYLINDRICAL which uses the surface normal for lookup, this function
            uses the geometry position vector as the lookup (with normalization to map to a sphere surface). The
            projection type is referred to as "geometric normal mapping" because it may serve cases where the surface
            normal is perturbed, such as from a bump map, while the original geometric (infinite cylindrical) normal is
            needed for texture coordinate lookup. */
        InfiniteCylindricalNormalized,
    };
}
