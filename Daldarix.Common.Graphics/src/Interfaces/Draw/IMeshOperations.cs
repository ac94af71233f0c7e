using System;

namespace Daldarix.Common.Interfaces.Draw
{
	/// <summary>
	/// represents a set of properties that can alter the appearance and look of a mesh
	/// </summary>
	public interface IMeshOperations : ICloneable
	{
		/// <summary>
		/// Applies these mesh settings to the specified mesh. Changes occur in terms of
		/// adding/changing/removing data from the specified mesh, possibly creating a new
		/// version of the mesh.
		/// </summary>
		/// <param name="mesh">The mesh.</param>
		IMesh ApplyOperationsToMesh( IMesh mesh );
	}
}
