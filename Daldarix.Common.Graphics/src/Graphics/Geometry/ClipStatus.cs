namespace Daldarix.Common.Graphics.Geometry
{
	using SharpDX;

	/// <summary>
	/// External clipping responses
	/// </summary>
	internal enum ClipStatus
	{
		/// <summary>
		/// Outside, Inside and Partial are the possible clipping results for a tested shape.
		/// </summary>
		Outside,
		Inside,
		Partial
	} ;
}
