namespace Daldarix.Common.Graphics.Geometry
{
	/// <summary>
	/// The six faces of a box in its local space; the value of each is the bit its clip code
	/// sets, counted from the lowest
	/// </summary>
	internal enum Direction
	{
		West,
		East,
		North,
		South,
		Down,
		Up
	}
}
