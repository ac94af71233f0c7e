namespace Daldarix.Common.Graphics.Interfaces.Draw
{
	/// <summary>
	/// Cube map faces
	/// </summary>
	public enum CubeMapFaceEnum
	{
		/// <summary>
		/// Faces are indexed 0 to 5 in the +X, -X, +Y, -Y, +Z, -Z order, matching the usual
		/// Direct3D cube face order.
		/// </summary>
		PositiveX = 0, // Cubemap faces must be numerically ascending in order
		NegativeX,
		PositiveY,
		NegativeY,
		PositiveZ,
		NegativeZ
	} ;
}
