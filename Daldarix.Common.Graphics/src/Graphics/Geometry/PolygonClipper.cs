/*
 * Clips one polygon of a mesh against an oriented box. The vertices are moved into the box's local
 * frame, where the box is axis-aligned, and given outcodes with one bit per face they lie outside.
 * The OR and AND of all codes give trivial accept or reject. Otherwise the polygon is clipped
 * plane by plane, each pass feeding the next. Each ClipVertex carries its vertex as a one-vertex
 * mesh, so attributes travel with positions. Edge crossings interpolate position, normals and
 * tangents. The surviving polygon is transformed back to world space.
 */
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Base.GeometryMath;
using System.Collections.Generic;

using System.Linq;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Geometry
{
	internal class PolygonClipper
	{
		/// <summary>
		/// These are the six box planes in the box's local frame, indexed by the numeric Direction
		/// value of each face.
		/// </summary>
		float[] Edges = null;

		Matrix34 untransform;
		Matrix34 transform;

		public PolygonClipper(OrientedBox obb)
		{
			Edges = new float[6];

			Edges[(int)Direction.West] = obb.aabb.min.x;
			Edges[(int)Direction.East] = obb.aabb.max.x;
			
			Edges[(int)Direction.North] = obb.aabb.max.y;
			Edges[(int)Direction.South] = obb.aabb.min.y;
			
			Edges[(int)Direction.Up] = obb.aabb.max.z;
			Edges[(int)Direction.Down] = obb.aabb.min.z;

			// untransform maps world positions into the box frame. transform maps clipped results
			// back.
			untransform = obb.matrix.Invert();
			transform = obb.matrix;
		}

		public IMesh ClipPolygon(IMesh SourceMesh, int[] Indices, ref ClipStatus Status)
		{
			uint OCode = 0;
			// With every low bit set, the first AND keeps the first vertex's code. ACode stays
			// nonzero only if every vertex lies outside one shared plane.
			uint ACode = BaseDefines.kMaxUInt16;

			// Create intersection vertices and untransform them
			List<ClipVertex> Verts = new List<ClipVertex>();

			for (int i = 0; i < Indices.Length; i++)
			{
				Float3 Pos = untransform.Transform(SourceMesh.Vertices[Indices[i]]);
				uint Code = ClipCode(Pos, ref OCode, ref ACode);
				Verts.Add(new ClipVertex(SourceMesh , Indices[i], Pos, Code));
			}

			if (ACode != 0)
			{
				Status = ClipStatus.Outside;
				return null;
			}

			// Nothing is outside any plane. Null is returned and the caller reuses the source
			// indices.
			if (OCode == 0)
			{
				Status = ClipStatus.Inside;
				return null;
			}

			List<ClipVertex> Out = null;

			for (int i = 0; i < 6;  i++)
			{
				// The plane index i serves both as the Edges index and as bit 1<<i. This needs
				// each face's Direction value to match the bit that ClipCode sets for it.
				uint Clipped = 1u << i;

				if (((OCode & Clipped) != 0))
				{
					Out = new List<ClipVertex>();

					uint PlaneOCode = 0;
					uint PlaneACode = BaseDefines.kMaxUInt16;

					for (int j = 0; j < Verts.Count; j++)
					{
						int k = j + 1;

						if (k == Verts.Count)
							k = 0;

						ClipVertex i1 = Verts[j];
						ClipVertex i2 = Verts[k];

						// Clip the edge if its crosses the clipping plane
						if (((i1.GetClipCode() ^ i2.GetClipCode()) & Clipped) != 0)
						{
							ClipVertex v = new ClipVertex(i1, i2, i, Edges[i]);

							// Recompute clip code
							var code = ClipCode(v.GetPosition(), ref PlaneOCode, ref PlaneACode);
							v.SetClipCode(code);

							Out.Add(v);
						}

						// Keep edge if  its not marked for clip
						if ((i2.GetClipCode() & Clipped) == 0)
						{
							Out.Add(i2);
							PlaneACode &= i2.GetClipCode();
						}
					}

					// Does not intersect volume
					if (Out.Count < 3 || PlaneACode != 0)
					{
						Status = ClipStatus.Outside;
						return null;
					}

					Verts = Out;
				}
			}

			Status = ClipStatus.Partial;

			// Out is set here, because a nonzero OCode makes at least one plane pass run.
			Mesh intersectionPolygon = new Mesh();

			for (int i = 0; i < Out.Count; i++)
			{
				Out[i].GetMesh().DuplicateVertexIntoMesh(0, intersectionPolygon);

				// Transform new intersections back to world position
				intersectionPolygon.Vertices[i] = transform.Transform(intersectionPolygon.Vertices[i]);
			}

			return intersectionPolygon;
		}

		/// <summary>
		/// Sets one bit per face the point lies outside: West 0x1, East 0x2, North 0x4, South 0x8,
		/// Down 0x10, Up 0x20. A point exactly on a plane counts as inside. Example: x below West
		/// and z above Up give 0x21.
		/// </summary>
		uint ClipCode (Float3 Position, ref uint OCode, ref uint ACode)
		{
			uint clipAgainst = 0;

			//west
			if (Position.x < Edges[(int)Direction.West])
				clipAgainst |= 0x0001;

			// East
			if (Position.x > Edges[(int)Direction.East])
				clipAgainst |= 0x0002;

			// North
			if (Position.y > Edges[(int)Direction.North])
				clipAgainst |= 0x0004;

			// South
			if (Position.y < Edges[(int)Direction.South])
				clipAgainst |= 0x0008;

			// top
			if (Position.z > Edges[(int)Direction.Up])
				clipAgainst |= 0x0020;

			// bottom
			if (Position.z < Edges[(int)Direction.Down])
				clipAgainst |= 0x0010;

			OCode |= clipAgainst;
			ACode &= clipAgainst;

			return clipAgainst;
		}
	}

	/// <summary>
	/// This wraps one polygon vertex as a single-vertex mesh, so that the vertex's attributes are
	/// carried with its position through clipping.
	/// </summary>
	class ClipVertex
	{
		IMesh ClipMesh;
		uint ClipCode;

		public IMesh GetMesh() { return ClipMesh; }
		public Float3 GetPosition() { return ClipMesh.Vertices[0]; }
        public float GetX() { return ClipMesh.Vertices[0].x; }
        public float GetY() { return ClipMesh.Vertices[0].y; }
        public float GetZ() { return ClipMesh.Vertices[0].z; }

        public uint GetClipCode() { return ClipCode; }
		public void SetClipCode(uint Code) { ClipCode = Code; }

		// Create clipped vertex
		public ClipVertex(IMesh Mesh, int Index, Float3 Position, uint ClipCode)
		{
			// The source vertex and its attributes are copied, then its position is replaced by
			// the box-local one.
			ClipMesh = new Mesh();

			Mesh.DuplicateVertexIntoMesh(Index, ClipMesh);

			ClipMesh.Vertices[0] = Position;
			this.ClipCode = ClipCode;
		}

		/// <summary>
		/// fct is the fraction along v1→v2 where the plane is met. Example: x1 = -2, x2 = 2 and
		/// Edge = 1 give fct = 0.75, P.x = 1 and P.y = y1 + 0.75·(y2 - y1). Normals and tangents
		/// are interpolated and renormalized. Any other copied attribute keeps v1's value.
		/// </summary>
		public ClipVertex(ClipVertex v1, ClipVertex v2, int Plane, float Edge)
		{
			ClipMesh = new Mesh();
			v1.GetMesh().DuplicateVertexIntoMesh(0, ClipMesh);

			float fct = 0.0f;
			Float3 P = new Float3();
			switch (Plane)
			{
				case (int)Direction.West:
				case (int)Direction.East:
					fct = (Edge - v1.GetX()) / (v2.GetX() - v1.GetX());

					P.x = Edge;
					P.y = v1.GetY() + (v2.GetY() - v1.GetY()) * fct;
					P.z = v1.GetZ() + (v2.GetZ() - v1.GetZ()) * fct;
					break;
				case (int)Direction.North:
				case (int)Direction.South:
					fct = (Edge - v1.GetY()) / (v2.GetY() - v1.GetY());

					P.x = v1.GetX() + (v2.GetX() - v1.GetX()) * fct;
					P.y = Edge;
					P.z = v1.GetZ() + (v2.GetZ() - v1.GetZ()) * fct;
					break;
				case (int)Direction.Up:
				case (int)Direction.Down:
					fct = (Edge - v1.GetZ()) / (v2.GetZ() - v1.GetZ());

					P.x = v1.GetX() + (v2.GetX() - v1.GetX()) * fct;
					P.y = v1.GetY() + (v2.GetY() - v1.GetY()) * fct;
					P.z = Edge;
					break;
				default:
					fct = 0.0f;
					break;
			}

			ClipMesh.Vertices[0] = P;

			if (ClipMesh.HasNormals)
			{
                ClipMesh.Normals[0] = v1.GetMesh().Normals[0] + (v2.GetMesh().Normals[0] - v1.GetMesh().Normals[0]) * fct;
				ClipMesh.Normals[0].Normalize();
			}

			if (ClipMesh.HasTangents)
			{
                ClipMesh.Tangents[0] = v1.GetMesh().Tangents[0] + (v2.GetMesh().Tangents[0] - v1.GetMesh().Tangents[0]) * fct;
				ClipMesh.Tangents[0].Normalize();
			}
		}
	}
}
