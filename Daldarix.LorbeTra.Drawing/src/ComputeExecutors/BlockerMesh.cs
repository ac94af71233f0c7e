/*
 * Bundles a mesh, its DirectX form, a transform and a bounding sphere as a plain data holder with
 * no logic.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.LorbeTra.Drawing.Low;

namespace Daldarix.LorbeTra.Drawing.ComputeExecutors
{
	public class BlockerMesh
	{
		public IMeshWrapper Mesh { get; set; }
		public DirectXMeshWrapper DirectXMesh { get; set; }
		public Matrix34 Transform { get; set; }
		public BoundingSphere Bounds { get; set; }
	}
}
