/*
 * Builds a new mesh from the parts of a mesh's triangles that lie within an oriented box. Each
 * face goes to PolygonClipper. A face wholly inside is copied vertex by vertex. A face crossing
 * the box is replaced by its clipped polygon, split into triangles. A face outside is dropped.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Geometry
{
	public static class MeshBoundsSplitter
	{
		public static IMesh SplitBoundingBoxFromMesh(IMesh mesh, OrientedBox obb)
		{
			Mesh newmesh = new Mesh();
			newmesh.CreateVertexList();
			newmesh.CreateFacesList();

			if (mesh.HasNormals)
				newmesh.CreateNormalList();

			// Trivially accept or reject each triangle 
			PolygonClipper clipper = new PolygonClipper(obb);

			int[] indices = new int[3];

			foreach (Int3 i3 in mesh.Faces)
			{
				indices[0] = i3.x;
				indices[1] = i3.y;
				indices[2] = i3.z;

				ClipStatus clip = ClipStatus.Outside;
				IMesh polygon = clipper.ClipPolygon(mesh, indices, ref clip);

				switch (clip)
				{
					case ClipStatus.Inside:
						{
							int a = mesh.DuplicateVertexIntoMesh(i3.x, newmesh);
							int b = mesh.DuplicateVertexIntoMesh(i3.y, newmesh);
							int c = mesh.DuplicateVertexIntoMesh(i3.z, newmesh);

							newmesh.AddTriangle(new Int3(a, b, c));						
						}
						break;
					case ClipStatus.Partial:
						{
							// The vertex is to be reused
							int a = polygon.DuplicateVertexIntoMesh(0, newmesh);

							// A convex polygon of n vertices becomes n-2 triangles that all share
							// vertex 0. For example, a pentagon yields (0,1,2), (0,2,3) and
							// (0,3,4), so vertex 0 is copied once and reused.
							for (int j = 0; j < polygon.Vertices.Count - 2; j++)
							{
								int b = polygon.DuplicateVertexIntoMesh(j + 1, newmesh);
								int c = polygon.DuplicateVertexIntoMesh(j + 2, newmesh);

								newmesh.AddTriangle(new Int3(a, b, c));
							}						
						}
						break;
					case ClipStatus.Outside:
						break;
				}
			}

			return newmesh;
		}
	}
}
