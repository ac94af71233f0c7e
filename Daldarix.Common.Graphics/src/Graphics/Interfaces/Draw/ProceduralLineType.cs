namespace Daldarix.Common.Graphics.Interfaces.Draw
{
	using SharpDX;

	/// <summary>
	/// The type of procedural line to generate
	/// </summary>
	public enum ProceduralLineType
	{
		/// <summary>
		/// No geometry...AsProceduralLine should be false on the mesh
		/// </summary>
		None,

		/// <summary>
		/// Bunny ass cones and cylinders and spheres for circlular lines.
		/// </summary>
		CylinderAndCone
	}
}
