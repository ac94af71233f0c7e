using System;
using System.Collections;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// Cubic space partition that attaches objects to every leaf within a range of their
	/// position. A leaf holding more than sixteen objects splits into eight until its edge
	/// reaches the minimum cell size. Enumerating the tree yields the leaves that hold objects.
	/// </summary>
	public class Octree<T> : IEnumerable<Octree<T>>, IDisposable
	{
		const int MaxObjectsPerLeaf = 16;

		readonly Float3 center;
		readonly float halfSize;
		readonly float minimumCellSize;
		List<T> objects = new List<T>();
		List<Float3> positions = new List<Float3>();
		List<float> ranges = new List<float>();
		Octree<T>[] children;

		public Octree( Float3 center, float size, float minimumCellSize )
		{
			this.center = center;
			this.halfSize = size * 0.5f;
			this.minimumCellSize = minimumCellSize;
		}

		/// <summary>
		/// Attaches the object to every leaf whose cell lies within range of the position.
		/// </summary>
		/// <exception cref="ArgumentException">The position lies outside the tree.</exception>
		public void AddObject( T obj, Float3 position, float range )
		{
			if ( Math.Abs( position.x - center.x ) > halfSize || Math.Abs( position.y - center.y ) > halfSize || Math.Abs( position.z - center.z ) > halfSize )
				throw new ArgumentException( "Position " + position + " lies outside the octree." );
			Insert( obj, position, range );
		}

		public IList<T> GetAllObjectsAttachedToThisNode()
		{
			return objects;
		}

		void Insert( T obj, Float3 position, float range )
		{
			if ( Math.Abs( position.x - center.x ) > halfSize + range || Math.Abs( position.y - center.y ) > halfSize + range || Math.Abs( position.z - center.z ) > halfSize + range )
				return;
			if ( children != null )
			{
				foreach ( var child in children )
					child.Insert( obj, position, range );
				return;
			}
			objects.Add( obj );
			positions.Add( position );
			ranges.Add( range );
			if ( objects.Count > MaxObjectsPerLeaf && halfSize > minimumCellSize )
			{
				children = new Octree<T>[ 8 ];
				float quarter = halfSize * 0.5f;
				for ( int i = 0; i < 8; i++ )
				{
					Float3 offset = new Float3( ( i & 1 ) == 0 ? -quarter : quarter, ( i & 2 ) == 0 ? -quarter : quarter, ( i & 4 ) == 0 ? -quarter : quarter );
					children[ i ] = new Octree<T>( center + offset, halfSize, minimumCellSize );
				}
				for ( int i = 0; i < objects.Count; i++ )
				{
					foreach ( var child in children )
						child.Insert( objects[ i ], positions[ i ], ranges[ i ] );
				}
				objects = new List<T>();
				positions = null;
				ranges = null;
			}
		}

		public IEnumerator<Octree<T>> GetEnumerator()
		{
			if ( children == null )
			{
				if ( objects.Count > 0 )
					yield return this;
				yield break;
			}
			foreach ( var child in children )
			{
				foreach ( var leaf in child )
					yield return leaf;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public void Dispose()
		{
			children = null;
			objects.Clear();
		}
	}
}
