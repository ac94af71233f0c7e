namespace Daldarix.Common.Graphics.Interfaces.Draw
{
	/// <summary>
	/// Names for different types of components of a mesh
	/// </summary>
	public enum MeshComponent
	{
		/// <summary>
		/// Vertex positions
		/// </summary>
		Vertex,

		/// <summary>
		/// Per vertex normals
		/// </summary>
		Normal,

		/// <summary>
		/// Per vertex texture coordinates
		/// </summary>
		TextureCoordinate,

		/// <summary>
		/// Per vertex colors
		/// </summary>
		Color,

		/// <summary>
		/// Per vertex tangents
		/// </summary>
		Tangent
	};
}
