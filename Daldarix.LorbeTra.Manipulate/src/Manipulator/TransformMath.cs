namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
	using Common.Base.Types;

	/// <summary>
	/// Thin wrappers over Matrix34 that the manipulators reach through ITransformMath.
	/// </summary>
	public class TransformMath : ITransformMath
	{
		#region Public Methods

		/// <summary>
		/// Rotates a matrix around a point in space.
		/// </summary>
		public Matrix34 RotateAroundPoint(Matrix34 start, Matrix34 rotation, Float3 point)
		{
			return Matrix34.RotateAroundPoint(start, rotation, point);
		}

		/// <summary>
		/// Moves a matrix by apply a +=.
		/// </summary>
		public Matrix34 Translate(Matrix34 start, Float3 motion)
		{
			// Matrix34 is copied by value here, so start is left unchanged and only the d column
			// of the copy moves.
			Matrix34 ret = start;
			ret.d += motion;
			return ret;
		}

		/// <summary>
		/// Scales a single item relative to a scaling basis.
		/// </summary>
		public Matrix34 ScaleFromBasis(Matrix34 start, Matrix34 scale, Matrix34 scaleBasis)
		{
			return Matrix34.ScaleFromBasis(start, scale, scaleBasis);
		}

		/// <summary>
		/// Scales the location of a single item relative to a point.
		/// This will not adjust the scale of the item.
		/// </summary>
		public Matrix34 ScaleLocationFromPoint(Matrix34 start, Matrix34 scale, Float3 point)
		{
			// Offset of the item from the pivot; only this offset is scaled, so the item's own
			// axes keep their size. For example, d=(4,0,0), point=(2,0,0) and a uniform scale of 2
			// give an offset of 2 that grows to 4, so d becomes (6,0,0).
			Float3 translate = start.d - point;
			Float3 newTranslate = scale.Transform3x3(translate);
			start.d += newTranslate - translate;
			return start;
		}

		#endregion Public Methods
	}
}
