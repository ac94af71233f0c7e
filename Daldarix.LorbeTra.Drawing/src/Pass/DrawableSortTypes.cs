/*
 * Reorders the drawable entries of a drawing pass and holds those entries in categorized
 * sub-lists. The distance-based sort types pair each entry with a distance from the pass camera's
 * eye point to the closest point on the entry's bounding box. They sort those pairs with the
 * descending comparer, reverse them for front-to-back order, and write them back into the same
 * list the caller passed in. DrawableSubList copies and clones its entries one by one through each
 * entry's Clone.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base;
using Daldarix.Common.Base.Types;
using GeometryMath = Daldarix.Common.Base.GeometryMath;
using Daldarix.LorbeTra.Drawing.Interfaces;

namespace Daldarix.LorbeTra.Drawing.Pass
{
	public class DrawableSortData
	{
		public float MinDist
		{
			get;set;
		}

		public IDrawableSubListEntry D
		{get;	set;}

	}

	public class DrawableSorterOperator
	{
		private class DrawableDistanceSorterComparer : IComparer<DrawableSortData>
		{
			public int Compare(DrawableSortData x, DrawableSortData y)
			{
				// Larger MinDist sorts first, so distances 4, 9, 1 come out as 9, 4, 1. List.Sort
				// is unstable, so entries with equal distances may change relative order.
				if (x.MinDist < y.MinDist)
					return 1;
				if (x.MinDist > y.MinDist)
					return -1;
				return 0;
			}
		}

		public static void SortListByDistanceSorting(List<DrawableSortData> data)
		{
			var s = new DrawableDistanceSorterComparer();
			data.Sort(s);
		}
	}

	public class DrawableSubList : IDrawableSubList, ICloneable
	{
		private readonly List<IDrawableSubListEntry> drawableList = new List<IDrawableSubListEntry>();

		public List<IDrawableSubListEntry> DrawableList
		{
			get { return drawableList; }
		}

		public int DrawableCount
		{
			// Sums each entry's own DrawableCount rather than counting entries, so two entries
			// holding 3 and 2 give 5, and an empty list gives 0.
			get { int sum = 0; foreach ( var q in drawableList ) sum += q.DrawableCount; return sum; }
		}

		private readonly DrawableSubListCategory category;
		public DrawableSubListCategory SubListCategory
		{
			get { return category; }
		}

		/// <summary>
		/// The category is null here, so ToString returns just "SubList: ".
		/// </summary>
		public DrawableSubList() : this(null)
		{}

		public DrawableSubList(DrawableSubListCategory category)
		{
			this.category = category;
		}


		public void CopyDrawblesFrom(IDrawableSubList otherList)
		{
			foreach (var drawableSubListEntry in otherList.DrawableList)
			{
				// Appends to the current entries without clearing them, and adds null for any
				// clone that is not an IDrawableSubListEntry.
				drawableList.Add(drawableSubListEntry.Clone() as IDrawableSubListEntry);
			}
		}

		
		public object Clone()
		{
			// The category object is shared with the clone, while each entry is cloned on its own.
			var n = new DrawableSubList(category);
			foreach (var drawableSubListEntry in drawableList)
			{
				n.drawableList.Add(drawableSubListEntry.Clone() as IDrawableSubListEntry);
			}
			return n;
		}

		
		public override string ToString()
		{
			return "SubList: "+category;
		}
	}



	public static class DrawableSortTypes
	{
		/// <summary>
		/// These instances are shared by every caller.
		/// </summary>
		public static readonly IDrawableSortType FrontToBack = new FrontToBackSortType();
		public static readonly IDrawableSortType BackToFront = new BackToFrontSortType();
		public static readonly IDrawableSortType ReverseInsertionOrder = new ReverseInsertionOrderSortType();
	}

	public abstract class DrawableSorterBasedSortType : IDrawableSortType
	{
		#region IDrawableSortType Members

		public abstract void DoSorting(IDrawingPass drawingPass, List<IDrawableSubListEntry> drawableList);

		#endregion

		/// <summary>Build sort data for render ques.  </summary>
		public List<DrawableSortData> BuildDrawableSortData(IDrawingPass drawingPass, IList<IDrawableSubListEntry> drawableList)
		{
			List<DrawableSortData> sortList = new List<DrawableSortData>();
			foreach (var drawable in drawableList)
			{
				DrawableSortData sortData = new DrawableSortData();
				sortData.D = drawable;
				GeometryMath.OrientedBox bbox;

				// Entries with no bounding box keep MinDist at 0, so they end up last in
				// back-to-front order and first in front-to-back order.
				if (drawable.GetOverallBoundingBox(out bbox ))
				{
					Float3 closestPoint = bbox.CalculateClosestPointTo(drawingPass.DrawingCamera.EyePoint);
					sortData.MinDist = Float3.Distance2(closestPoint, drawingPass.DrawingCamera.EyePoint);
				}
				sortList.Add(sortData);
			}
			return sortList;
		}

		public void SetDrawableListFromSortList(IList<IDrawableSubListEntry> drawableList, IList<DrawableSortData> sortList)
		{
			// Clears and refills the caller's list instead of replacing it, so anyone holding that
			// list sees the new order.
			drawableList.Clear();
			foreach (var sorted in sortList)
			{
				drawableList.Add(sorted.D);
			}
		}
	}

	public class FrontToBackSortType : DrawableSorterBasedSortType
	{
		#region IDrawableSortType Members

		public override void DoSorting(IDrawingPass pass, List<IDrawableSubListEntry> drawableList)
		{
			List<DrawableSortData> sortList = BuildDrawableSortData(pass, drawableList);
			DrawableSorterOperator.SortListByDistanceSorting(sortList);
			// Reversing the descending sort puts the nearest entries first.
			sortList.Reverse();
			SetDrawableListFromSortList(drawableList, sortList);
		}

		#endregion
	}

	public class BackToFrontSortType : DrawableSorterBasedSortType
	{
		#region IDrawableSortType Members

		public override void DoSorting(IDrawingPass drawingPass, List<IDrawableSubListEntry> drawableList)
		{
			List<DrawableSortData> sortList = BuildDrawableSortData(drawingPass, drawableList);
			DrawableSorterOperator.SortListByDistanceSorting(sortList);
			SetDrawableListFromSortList(drawableList, sortList);
		}

		#endregion
	}

	public class ReverseInsertionOrderSortType : IDrawableSortType
	{
		#region IDrawableSortType Members

		public void DoSorting(IDrawingPass pass, List<IDrawableSubListEntry> drawableList)
		{
			// Reverses the list in place and never reads the camera, so it needs no bounding
			// boxes.
			drawableList.Reverse();
		}

		#endregion
	}
}
