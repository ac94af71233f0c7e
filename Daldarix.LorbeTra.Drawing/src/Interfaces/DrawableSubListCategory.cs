/*
 * Describes a category of drawables by a name, a draw order, an optional sort type, and flags for
 * depth clearing and testing, screen-space drawing, alpha blending and material overrides. The
 * name and draw order are fixed at construction, while the sort type and flags can change later.
 */
using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{

	public class DrawableSubListCategory
	{
		readonly string name = "";
		readonly int drawOrder = -1;
		IDrawableSortType sortingType = null;
		bool clearDepthBeforeDrawing = false;
		bool disableDepthTest = false;
		bool screenSpaceDrawing = false;
		bool preventScreenSpaceShifting = false;
		bool enableAlphaBlending = false;
		bool disableMaterialOverrides = false;

		public IDrawableSortType SortingType
		{
			get { return this.sortingType; }
			set { this.sortingType = value; }
		}

		public int DrawOrder
		{
			get { return this.drawOrder; }
		}

		public bool ClearDepthBeforeDrawing
		{
			get { return this.clearDepthBeforeDrawing; }
			set { this.clearDepthBeforeDrawing = value; }
		}

		public bool ScreenSpaceDrawing
		{
			get { return this.screenSpaceDrawing; }
			set { this.screenSpaceDrawing = value; }
		}

		public bool DisableDepthTest
		{
			get { return this.disableDepthTest; }
			set { this.disableDepthTest = value; }
		}

		public bool PreventScreenSpaceShifting
		{
			get { return this.preventScreenSpaceShifting; }
			set { this.preventScreenSpaceShifting = value; }
		}

		public bool EnableAlphaBlending
		{
			get { return this.enableAlphaBlending; }
			set { this.enableAlphaBlending = value; }
		}

		public bool DisableMaterialOverrides
		{
			get { return this.disableMaterialOverrides; }
			set { this.disableMaterialOverrides = value; }
		}

		public DrawableSubListCategory (string name, int drawOrder) : this( name, drawOrder, null ) {}
		public DrawableSubListCategory (string name, int drawOrder, IDrawableSortType sortingType)
		{
			this.name = name;
			this.drawOrder = drawOrder;
			this.sortingType = sortingType;
		}

		/// <summary>
		/// Equality is by reference, so two categories with the same name and order are still
		/// different dictionary keys; the name-and-order hash stays consistent with that.
		/// </summary>
		public override bool Equals (object obj) {
			return obj == this;
		}

		/// <summary>
		/// Calls GetHashCode on name directly, so a category built with a null name throws here.
		/// </summary>
		public override int GetHashCode () {
			return name.GetHashCode() ^ drawOrder.GetHashCode();
		}

		public override string ToString ()
		{
			return "Cat: " + name;
		}

	}
}
