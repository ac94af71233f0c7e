using System.Collections.Generic;

namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// The NullSpace2D has no spatial awareness and every geometric object is checked against every other one.
	/// </summary>
	/// <seealso cref="GeometryMath.ISpace2D{T}" />
	public class NullSpace2D<T> : ISpace2D<T> where T : IGeometricObject2D<T>
	{
		/// <summary>
		/// Checks every stored object, so each query costs time in proportion to the number
		/// inserted.
		/// </summary>
		List<T> allObjects = new List<T>();

		public void Insert( T geo )
		{
			allObjects.Add( geo );
		}

		public bool IntersectAny( T geo )
		{
			foreach (var obj in allObjects) {
				if (obj.Intersects( geo ))
					return true;
			}
			return false;
		}

	}
}
