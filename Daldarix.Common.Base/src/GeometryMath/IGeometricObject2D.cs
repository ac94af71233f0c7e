namespace Daldarix.Common.Base.GeometryMath
{
    /// <summary>
    /// Interface for a two dimensional spatial entity
    /// </summary>
    public interface IGeometricObject2D<T>
    {
        /// <summary>
        /// Axis-aligned bounds, usable for a coarse overlap test.
        /// </summary>
        RegionBox GetBounds();
        /// <summary>
        /// Exact overlap test against another object of the same type.
        /// </summary>
        bool Intersects(T other);
    }
}
