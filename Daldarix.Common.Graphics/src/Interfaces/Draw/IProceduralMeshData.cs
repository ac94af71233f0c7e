using System;

using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Interfaces.Draw
{
	/// <summary>
	/// Represents a procedural mesh interface, wherein a simple procedurally 
	/// generated mesh is specified by parameters that limit its form to that of a basic shape.
	/// This class is for simple primitives or lines/wireframe graphics.
	/// </summary>
	public interface IProceduralMeshData : ICloneable
	{
		/// <summary> a 3x4 matrix transform
		/// </summary>
		Matrix34 Transform { get; set; }
	}
}
