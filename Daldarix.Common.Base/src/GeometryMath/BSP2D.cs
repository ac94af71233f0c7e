/*
 * Stores 2D objects in a binary tree of axis-aligned splits and answers whether a query object
 * intersects any stored one. BSP2D creates the root lazily as an X-split leaf and passes each
 * object down with its bounds. An inner node sends the object to one or both children depending on
 * which sides of SplitAt the bounds reach, so a straddling object is stored in both. A leaf
 * holding more than six objects looks for a split at one of its objects' box edges; if the split
 * scores high enough, the leaf becomes an inner node and reinserts its objects. Queries repeat the
 * same side tests and call Intersects on objects in the leaves they reach.
 */
using Daldarix.Common.Base.Types;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.Base.GeometryMath
{
	public class BSP2D<T> : ISpace2D<T> where T : IGeometricObject2D<T>
	{
		BSP2DNode<T> root = null;

		public BSP2D()
		{
		}

		public void Insert( T geo )
		{
			if (root == null)
			{
				root = new BSP2DNode<T>();
				root.IsXAxisSplit = true;
			}
			RegionBox box = geo.GetBounds();
			root.Insert( geo, box );
		}


		public bool IntersectAny( T geo )
		{
			if (root == null)
				return false;

			RegionBox box = geo.GetBounds();
			return root.IntersectAny( geo, box );
		}
	}

	public class BSP2DNode<T> where T : IGeometricObject2D<T>
	{
		public float SplitAt { get; set; }
		public bool IsXAxisSplit { get; set; }
		public BSP2DNode<T> LChild { get; set; } = null;
		public BSP2DNode<T> GChild { get; set; } = null;
		public List<T> Objects { get; set; } = null;

		public bool IntersectAny( T geo, RegionBox bounds )
		{
			if (LChild != null) // aka if this BSP2DNode is NOT a leaf then it has no "Objects" but it's children MIGHT have objects
			{
				if (IsXAxisSplit)
				{
					// Goes to the lesser child when the box starts below the split or ends at or
					// below it. With SplitAt 5, x in [3,7] visits both children, while [5,7]
					// visits only the greater one.
					if (bounds.min.x < SplitAt || bounds.max.x <= SplitAt) // i.e. If our box bounds extend past our XAxis split
					{
						if (LChild.IntersectAny( geo, bounds ))
							return true;
					}
					if (bounds.max.x > SplitAt)
					{
						if (GChild.IntersectAny( geo, bounds ))
							return true;
					}
				}
				else
				{
					if (bounds.min.y < SplitAt || bounds.max.y <= SplitAt)
					{
						if (LChild.IntersectAny( geo, bounds ))
							return true;
					}
					if (bounds.max.y > SplitAt)
					{
						if (GChild.IntersectAny( geo, bounds ))
							return true;
					}
				}
			}

			// After a split, an inner node has Objects set to null, so it ends here once neither
			// child reported a hit.
			if (Objects == null)
				return false;

			foreach (var obj in Objects) {
				if (obj.Intersects( geo ))
					return true;
			}


			return false;
		}

		public void Insert( T geo, RegionBox bounds )
		{
			if (LChild != null)
			{
				if (IsXAxisSplit)
				{
					if (bounds.max.x > SplitAt)
						GChild.Insert( geo, bounds );
					if (bounds.min.x < SplitAt || bounds.max.x <= SplitAt)
						LChild.Insert( geo, bounds );
				} else
				{
					if (bounds.max.y > SplitAt)
						GChild.Insert( geo, bounds );
					if (bounds.min.y < SplitAt || bounds.max.y <= SplitAt)
						LChild.Insert( geo, bounds );
				}
			}
			else
			{
				if (Objects == null)
					Objects = new List<T>();

				Objects.Add( geo );

				if (Objects.Count > 6)	// SPLIT THIS ZONE
				{
					List<RegionBox> objRegions = Objects.Select( t => t.GetBounds() ).ToList();
					IList<float> smallestIntersectionCountSplit = new List<float>( objRegions.Count * 2 );

					foreach (var box in objRegions) {
						// Each box yields two candidates, its min at an even index and its max at
						// the following odd index. The selection below decodes them with index / 2
						// and index % 2.
						smallestIntersectionCountSplit.Add( CalculateSplitScoreFor( box.min, objRegions ) );
						smallestIntersectionCountSplit.Add( CalculateSplitScoreFor( box.max, objRegions ) );
					}

					int indexOfBestScore = -1;
					float bestScore = -10000.0f;
					for (int i = 0; i < smallestIntersectionCountSplit.Count; i++) {
						if (smallestIntersectionCountSplit[ i ] > bestScore)
						{
							bestScore = smallestIntersectionCountSplit[ i ];
							indexOfBestScore = i;
						}
					}

					// A score is the count of boxes wholly below times the count wholly above, so
					// a score under 2 means no candidate separates at least one box from two
					// others. The leaf then keeps all its objects, and the next overflow scores
					// the other axis.
					if (indexOfBestScore == -1 || smallestIntersectionCountSplit[ indexOfBestScore ] < 2)	// No useful split found, try the other axis next time
					{
						IsXAxisSplit = !IsXAxisSplit;
						return;
					}

					if (indexOfBestScore % 2 == 0 && IsXAxisSplit)
						SplitAt = objRegions[ indexOfBestScore / 2 ].min.x;
					else if (indexOfBestScore % 2 == 0 && !IsXAxisSplit)
						SplitAt = objRegions[ indexOfBestScore / 2 ].min.y;
					else if (indexOfBestScore % 2 == 1 && IsXAxisSplit)
						SplitAt = objRegions[ indexOfBestScore / 2 ].max.x;
					else
						SplitAt = objRegions[ indexOfBestScore / 2 ].max.y;

					LChild = new BSP2DNode<T>();
					LChild.IsXAxisSplit = !IsXAxisSplit;
					GChild = new BSP2DNode<T>();
					GChild.IsXAxisSplit = !IsXAxisSplit;

					var toReinsert = Objects;
					Objects = null; // So we don't duplicate-insert ourselves in the reinsertion
					foreach (var obj in toReinsert) {
						Insert( obj, obj.GetBounds() );
					}
				}
			}
		}

		/// <summary>
		/// Scores a split so that balanced splits with few straddling boxes rank highest; for
		/// example, 3 boxes wholly below and 4 wholly above gives 12. A box of zero width exactly
		/// at the position counts on both sides.
		/// </summary>
		private float CalculateSplitScoreFor( Float2 at, IList<RegionBox> objRegions )
		{
			if (IsXAxisSplit)
			{
				float atValue = at.x;
				float countAtOrAbove = 0;
				float countAtOrBelow = 0;
				foreach (var objReg in objRegions) {
					if (objReg.max.x <= atValue)
						countAtOrBelow++;
					if (objReg.min.x >= atValue)
						countAtOrAbove++;
				}

				return countAtOrBelow * countAtOrAbove;
			} else
			{
				float atValue = at.y;
				float countAtOrAbove = 0;
				float countAtOrBelow = 0;
				foreach (var objReg in objRegions) {
					if (objReg.max.y <= atValue)
						countAtOrBelow++;
					if (objReg.min.y >= atValue)
						countAtOrAbove++;
				}

				return countAtOrBelow * countAtOrAbove;
			}
		}
	}

}
