namespace Daldarix.Common.Graphics.Geometry
{
	using SharpDX;

	/// <summary>
	/// Clip planes for homogeneous coordinate clipping for perspective and orthogonal frusta
	/// </summary>
	internal enum ClipPlane
	{
		Left,
		Right,
		Top,
		Bottom,
		Front,
		Back,
		/// <summary>
		/// Last is a count of the planes, not a real plane.
		/// </summary>
		Last
	} 
}
