namespace Daldarix.Common.Base.GeometryMath
{
    /// <summary>
    /// Interface for a two dimensional space capable of intersection detection
    /// </summary>
    public interface ISpace2D<T> where T : IGeometricObject2D<T>
    {
        /// <summary>
        /// Adds an object to the space for later intersection queries.
        /// </summary>
        void Insert(T geo);
        /// <summary>
        /// True if the given object intersects any object already inserted.
        /// </summary>
        bool IntersectAny(T geo);
    }
}
