/*
 * Tests the geometry and material library directly. TestMeshes builds two hand-made meshes, a roof
 * of two 45-degree slopes and a flat square floor, and compares vectors within a tolerance. The
 * test classes use these meshes and procedural shapes to check mesh file round trips, shape sizes,
 * normals, tangents, winding, strips, splitting, merging, atlases and clipping. They then check
 * texture coordinate mappings, texture data equality, and material conversion and XML
 * serialisation. Each mesh is built afresh in the test that uses it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;
using Xunit;

namespace Daldarix.Tests.Graphics
{
	internal static class TestMeshes
	{
		/// <summary>
		/// A tent roof: two slopes of 45 degrees meeting at the ridge x = 0, y = 1, running along z.
		/// </summary>
		public static Mesh Roof()
		{
			// Vertices 0 to 3 make the left slope and 1, 2, 4 and 5 the right one. No normals are
			// built here; callers run BuildNormals themselves.
			Mesh mesh = new Mesh();
			mesh.CreateVertexList();
			mesh.AddVertex(new Float3(-1, 0, 0), true);
			mesh.AddVertex(new Float3(0, 1, 0), true);
			mesh.AddVertex(new Float3(0, 1, 2), true);
			mesh.AddVertex(new Float3(-1, 0, 2), true);
			mesh.AddVertex(new Float3(1, 0, 0), true);
			mesh.AddVertex(new Float3(1, 0, 2), true);
			mesh.CreateFacesList();
			// For triangle 0, 2, 1 the edges are (1, 1, 2) and (1, 1, 0), and their cross product
			// (-2, 2, 0) points up and to the left.
			mesh.AddTriangle(new Int3(0, 2, 1));
			mesh.AddTriangle(new Int3(0, 3, 2));
			mesh.AddTriangle(new Int3(4, 1, 2));
			mesh.AddTriangle(new Int3(4, 2, 5));
			return mesh;
		}

		/// <summary>
		/// The square from (-1, 0, -1) to (1, 0, 1), facing +Y.
		/// </summary>
		public static Mesh Floor()
		{
			Mesh mesh = new Mesh();
			mesh.CreateVertexList();
			mesh.AddVertex(new Float3(-1, 0, -1), true);
			mesh.AddVertex(new Float3(1, 0, -1), true);
			mesh.AddVertex(new Float3(1, 0, 1), true);
			mesh.AddVertex(new Float3(-1, 0, 1), true);
			mesh.CreateFacesList();
			// Triangle 0, 2, 1 has edges (2, 0, 2) and (2, 0, 0), whose cross product (0, 4, 0)
			// points up along +Y.
			mesh.AddTriangle(new Int3(0, 2, 1));
			mesh.AddTriangle(new Int3(0, 3, 2));
			MeshOperator.BuildNormals(mesh);
			return mesh;
		}

		public static void AssertNear(Float3 expected, Float3 actual, float tolerance = 1e-4f)
		{
			// Compares by straight-line distance, so the tolerance bounds all three components
			// together.
			Assert.True(Float3.Distance(expected, actual) <= tolerance, "expected " + expected + ", got " + actual);
		}

		public static void AssertNear(Float2 expected, Float2 actual, float tolerance = 1e-4f)
		{
			// Each component is checked on its own against the tolerance.
			Assert.True(Math.Abs(expected.x - actual.x) <= tolerance && Math.Abs(expected.y - actual.y) <= tolerance,
				"expected " + expected.x + "," + expected.y + ", got " + actual.x + "," + actual.y);
		}
	}

	public class MeshFileTests
	{
		[Fact]
		public void BmdWrittenAndReadBackIsTheSameMesh()
		{
			Mesh mesh = TestMeshes.Roof();
			// Fills every optional channel, so the round trip covers normals, colours, tangents,
			// atlas, lines and one two-component texture channel.
			MeshOperator.BuildNormals(mesh);
			mesh.CreateColorList();
			mesh.CreateTangentList();
			mesh.CreateAtlasList();
			mesh.CreateLineList();
			mesh.AddLine(new Int2(1, 2));
			int channel = mesh.TextureCoordinates.CreateTextureCoordinateChannel(2);
			for (int i = 0; i < mesh.Vertices.Count; i++)
			{
				mesh.AddColor(new Color4((byte)(i * 40), 20, 200, 255));
				mesh.AddTangent(new Float3(0, 0, i % 2 == 0 ? 1 : -1));
				mesh.AddAtlas(new Float2(i * 0.15f, 0.5f));
				mesh.TextureCoordinates.AddTextureCoordinate(channel, new Float2(i * 0.1f, 1 - i * 0.1f));
			}

			var stream = new MemoryStream();
			MeshIO.WriteMesh(mesh, stream);
			stream.Position = 0;
			IMesh read = MeshIO.ReadMesh(stream);

			Assert.Equal(mesh.Vertices, read.Vertices);
			Assert.Equal(mesh.Faces, read.Faces);
			Assert.Equal(mesh.Normals, read.Normals);
			Assert.Equal(mesh.Colors, read.Colors);
			Assert.Equal(mesh.Tangents, read.Tangents);
			Assert.Equal(mesh.Atlas, read.Atlas);
			Assert.Equal(mesh.Lines, read.Lines);
			Assert.Equal(1, read.TextureCoordinates.NumberOfChannels);
			Assert.Equal(mesh.TextureCoordinates[0].Tex2, read.TextureCoordinates[0].Tex2);
			// The reader must stop exactly at the end of the written data.
			Assert.Equal(stream.Length, stream.Position);
		}

		[Fact]
		public void BmdWhoseVertexCountExceedsTheFileIsRejected()
		{
			var stream = new MemoryStream();
			MeshIO.WriteMesh(TestMeshes.Roof(), stream);
			byte[] bytes = stream.ToArray();
			// The first child chunk (vertices) follows the 12-byte mesh header and its own
			// 12-byte header; its element count comes first.
			BitConverter.GetBytes(1000000).CopyTo(bytes, 24);

			// A count of 1,000,000 vertices cannot fit in the bytes that follow, so reading throws
			// an ApplicationException that names the element count.
			var ex = Assert.Throws<ApplicationException>(() => MeshIO.ReadMesh(new MemoryStream(bytes)));
			Assert.Contains("element count", ex.Message);
		}

		[Fact]
		public void LegacyLuxtMeshIsRead()
		{
			var stream = new MemoryStream();
			var writer = new BinaryWriter(stream);
			// Writes the layout by hand: the tag, three ints, six floats, then blocks each led by
			// an int and a byte length. The lengths are 36 for three vertices of three floats and
			// 12 for one triangle of three indices.
			writer.Write(System.Text.Encoding.ASCII.GetBytes("luxT"));
			writer.Write(1);
			writer.Write(3);
			writer.Write(1);
			foreach (float f in new float[] { 0, 0, 0, 2, 3, 0 })
				writer.Write(f);
			writer.Write(1);
			writer.Write(36);
			foreach (float f in new float[] { 0, 0, 0, 2, 0, 0, 0, 3, 0 })
				writer.Write(f);
			writer.Write(2);
			writer.Write(12);
			writer.Write(0);
			writer.Write(1);
			writer.Write(2);
			writer.Flush();

			Assert.True(MeshLuxtReadOperations.IsLuxtMeshStream(stream));
			IMesh mesh = MeshLuxtReadOperations.ReadMeshLuxT(stream);

			Assert.Equal(new[] { new Float3(0, 0, 0), new Float3(2, 0, 0), new Float3(0, 3, 0) }, mesh.Vertices);
			Assert.Equal(new[] { new Int3(0, 1, 2) }, mesh.Faces);
			// (2, 3, 0) is also the largest coordinate on each axis over the three vertices.
			TestMeshes.AssertNear(new Float3(2, 3, 0), mesh.BoundingBox.max);
		}
	}

	public class ProceduralMeshTests
	{
		[Fact]
		public void BoxHasFourVerticesPerSideTwoTrianglesPerSideAndItsSize()
		{
			// Sizes are full extents, so the box is centred on the origin with half-extents 1, 2
			// and 3. Six sides of 4 vertices and 2 triangles give 24 vertices and 12 faces.
			IMesh box = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Box, new ProceduralBoxData(new Float3(2, 4, 6)));

			Assert.Equal(24, box.Vertices.Count);
			Assert.Equal(12, box.Faces.Count);
			TestMeshes.AssertNear(new Float3(-1, -2, -3), box.BoundingBox.min);
			TestMeshes.AssertNear(new Float3(1, 2, 3), box.BoundingBox.max);
		}

		[Fact]
		public void BoxWithoutCapsLeavesTopAndBottomOpen()
		{
			// The two false flags leave off the top and bottom, 4 of the 12 triangles. No
			// remaining face normal may lean more than half towards ±Y.
			IMesh box = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Box, new ProceduralBoxData(Float3.One, false, false));

			Assert.Equal(8, box.Faces.Count);
			Assert.DoesNotContain(box.Faces, f => Math.Abs(ConnectivityMesh.CalculateFaceNormal(box, box.Faces.IndexOf(f)).y) > 0.5f);
		}

		[Fact]
		public void PlaneTrianglesFaceItsNormals()
		{
			IMesh plane = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Plane,
				new ProceduralPlaneData(Plane.FromNormalAndPoint(Float3.YAxis, Float3.Origin), new Float2(1, 1), 2));

			// At every face, the normal stored on its first vertex must match the normal computed
			// from the face's winding.
			for (int i = 0; i < plane.Faces.Count; i++)
				TestMeshes.AssertNear(plane.Normals[plane.Faces[i].x], ConnectivityMesh.CalculateFaceNormal(plane, i));
		}

		[Fact]
		public void CylinderWithTopCapOnlyClosesTheTopRing()
		{
			IMesh cylinder = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Cylinder, new ProceduralCylinderData(1, 2, true, false));

			// The last vertex is taken as the top cap's centre. Every triangle ending there must
			// have its other two corners on the top ring at y = 2.
			int top = cylinder.Vertices.Count - 1;
			var caps = cylinder.Faces.Where(f => f.z == top).ToList();
			Assert.NotEmpty(caps);
			Assert.All(caps, f => Assert.True(cylinder.Vertices[f.x].y == 2 && cylinder.Vertices[f.y].y == 2));
		}

		[Fact]
		public void ConeSideNormalsStandAtRightAnglesToTheSlope()
		{
			IMesh cone = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Cone, new ProceduralConeData(1, 2));

			// Vertex 0 is the rim at (1, 0, 0); the slope from there to the apex runs along (-1, 2, 0).
			TestMeshes.AssertNear(Float3.Normalize(new Float3(2, 1, 0)), cone.Normals[0]);
		}

		[Fact]
		public void TorusHasSeventeenVerticesPerSectionAndItsRadii()
		{
			IMesh torus = ProceduralMeshCreator.GenerateTorus(new ProceduralTorusData(1, 0.2f));

			// 120 sections over the full turn, 16 steps around the tube plus the seam.
			Assert.Equal(120 * 17, torus.Vertices.Count);
			// Faces span the 119 gaps between the 120 sections, with 16 quads of two triangles in
			// each: 3808 faces.
			Assert.Equal(119 * 16 * 2, torus.Faces.Count);
			// An outer radius of 1 plus a tube of 0.2 gives ±1.2 in x and z and ±0.2 in y.
			TestMeshes.AssertNear(new Float3(-1.2f, -0.2f, -1.2f), torus.BoundingBox.min, 0.01f);
			TestMeshes.AssertNear(new Float3(1.2f, 0.2f, 1.2f), torus.BoundingBox.max, 0.01f);
		}

		[Fact]
		public void CombinationJoinsEachPartAtItsTransform()
		{
			var left = new ProceduralBoxData(Float3.One) { Transform = Matrix34.Translation(-2, 0, 0) };
			var right = new ProceduralBoxData(Float3.One) { Transform = Matrix34.Translation(2, 0, 0) };
			var data = new ProceduralCombinationData();
			data.AddProcedural(ProceduralMeshType.Box, left);
			data.AddProcedural(ProceduralMeshType.Box, right);

			IMesh both = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Combination, data);

			// The second box's faces index past the first box's 24 vertices. Box centres at x = -2
			// and x = 2 give x bounds of -2.5 and 2.5.
			Assert.Equal(48, both.Vertices.Count);
			Assert.Equal(24, both.Faces.Count);
			Assert.True(both.Faces.Skip(12).All(f => f.x >= 24 && f.y >= 24 && f.z >= 24));
			TestMeshes.AssertNear(new Float3(-2.5f, -0.5f, -0.5f), both.BoundingBox.min);
			TestMeshes.AssertNear(new Float3(2.5f, 0.5f, 0.5f), both.BoundingBox.max);
		}

		[Fact]
		public void ClonedCombinationKeepsItsPartsAndLeavesTheOriginalWhole()
		{
			var data = new ProceduralCombinationData();
			data.AddProcedural(ProceduralMeshType.Box, new ProceduralBoxData(Float3.One));
			data.AddProcedural(ProceduralMeshType.Torus, new ProceduralTorusData(1, 0.2f));

			var clone = (ProceduralCombinationData)data.Clone();

			// The count is the box's 24 vertices plus the torus's 2040. Generating from the
			// original after cloning shows that the clone did not take its parts away.
			Assert.Equal(24 + 120 * 17, ProceduralMeshCreator.GenerateCombination(clone).Vertices.Count);
			Assert.Equal(24 + 120 * 17, ProceduralMeshCreator.GenerateCombination(data).Vertices.Count);
		}
	}

	public class MeshProcessingTests
	{
		[Fact]
		public void NormalsOfTheRoofFollowTheSlopesAndAverageAtTheRidge()
		{
			Mesh roof = TestMeshes.Roof();

			// The ridge vertices 1 and 2 are shared by both slopes, so averaging the slope normals
			// (-s, s, 0) and (s, s, 0) gives (0, 1, 0). The eaves keep their own slope.
			Assert.True(MeshOperator.BuildNormals(roof));

			float s = (float)Math.Sqrt(0.5);
			TestMeshes.AssertNear(new Float3(-s, s, 0), roof.Normals[0]);
			TestMeshes.AssertNear(new Float3(s, s, 0), roof.Normals[5]);
			TestMeshes.AssertNear(Float3.YAxis, roof.Normals[1]);
			TestMeshes.AssertNear(Float3.YAxis, roof.Normals[2]);
		}

		[Fact]
		public void TangentsFollowTheDirectionOfU()
		{
			Mesh floor = TestMeshes.Floor();
			// Ortho mapping lays u along +X on this floor, so tangents rebuilt from the UVs after
			// the clear must all point along +X.
			MeshOperator.BuildTextureCoordinates(floor, new TextureCoordinateMappingOrtho());
			floor.Tangents.Clear();

			Assert.True(MeshOperator.BuildTangentsFromUVs(floor));

			Assert.All(floor.Tangents, t => TestMeshes.AssertNear(Float3.XAxis, t));
		}

		[Fact]
		public void TangentsFollowTheSurfaceWhenTheMeshIsStretched()
		{
			Mesh floor = TestMeshes.Floor();
			float s = (float)Math.Sqrt(0.5);
			floor.CreateTangentList();
			for (int i = 0; i < floor.Vertices.Count; i++)
				floor.AddTangent(new Float3(s, 0, s));

			// Scaling x by 2 turns the tangent (s, 0, s) into (2s, 0, s), which normalises to (2,
			// 0, 1) / √5.
			floor.Transform(Matrix34.Scale(new Float3(2, 1, 1)));

			Float3 stretched = new Float3(2, 0, 1).Normalize();
			Assert.All(floor.Tangents, t => TestMeshes.AssertNear(stretched, t));
		}

		[Fact]
		public void NormalsAgainstTheWindingAreTurnedAndCleanupDropsDegenerateFaces()
		{
			Mesh floor = TestMeshes.Floor();
			// Vertex 2's normal points against its faces' winding, vertex 3's is NaN, and the
			// added triangle repeats vertex 1.
			floor.Normals[2] = Float3.NegYAxis;
			floor.Normals[3] = new Float3(float.NaN, 0, 0);
			floor.AddTriangle(new Int3(1, 1, 2));

			// FixFaceWindingNormals turns the reversed normal back up. CleanupMesh then sets the
			// NaN normal to zero and drops the degenerate triangle, leaving the floor's two
			// triangles.
			MeshOperator.FixFaceWindingNormals(floor);
			MeshOperator.CleanupMesh(floor);

			TestMeshes.AssertNear(Float3.YAxis, floor.Normals[2]);
			Assert.Equal(Float3.Origin, floor.Normals[3]);
			Assert.Equal(2, floor.Faces.Count);
		}

		[Fact]
		public void FlippedFacesReverseTheirNormals()
		{
			Mesh floor = TestMeshes.Floor();

			// Flipping swaps the last two corners, so (0, 2, 1) becomes (0, 1, 2) and the face
			// normal points down.
			MeshOperator.FlipAllFaces(floor);

			Assert.Equal(new Int3(0, 1, 2), floor.Faces[0]);
			TestMeshes.AssertNear(Float3.NegYAxis, ConnectivityMesh.CalculateFaceNormal(floor, 0));
		}

		[Fact]
		public void TriangleStripsGiveBackTheSameTriangles()
		{
			IMesh torus = ProceduralMeshCreator.GenerateTorus(new ProceduralTorusData(1, 0.2f));
			var faces = new HashSet<string>(torus.Faces.Select(Key));

			IMesh strips = MeshOperator.ConvertToTriangleStrips(torus);
			Assert.False(strips.HasFaces && strips.Faces.Count > 0);
			MeshOperator.ConvertFromTriangleStrips(strips);
			// Degenerate triangles produced from the strips are cleared, so only the original
			// faces should remain to compare.
			MeshOperator.ClearDegenerateTriangles(strips);

			Assert.Equal(faces.Count, strips.Faces.Count);
			Assert.True(faces.SetEquals(strips.Faces.Select(Key)));
		}

		/// <summary>
		/// For example, (5, 2, 7) becomes "2,7,5". The same triangle started at another corner
		/// gives the same key; a reversed winding does not.
		/// </summary>
		private static string Key(Int3 f)
		{
			// A strip may start a triangle at any corner; the winding is kept.
			int[] r = f.x < f.y && f.x < f.z ? new[] { f.x, f.y, f.z } : f.y < f.z ? new[] { f.y, f.z, f.x } : new[] { f.z, f.x, f.y };
			return string.Join(",", r);
		}

		[Fact]
		public void SeparateShellsBecomeSeparateMeshes()
		{
			// The roof and floor share no vertex, so dividing by connectivity gives back a 4-face
			// part and a 2-face part.
			IMesh both = MeshCombiner.Combine(new List<IMesh> { TestMeshes.Roof(), TestMeshes.Floor() });

			ICollection<IMesh> parts = MeshOperator.DivideIntoDiscreteMeshes(both);

			Assert.Equal(new[] { 4, 2 }, parts.Select(p => p.Faces.Count).OrderByDescending(c => c).ToArray());
		}

		[Fact]
		public void OptimizeMergesTheCornersTheBoxSidesShare()
		{
			IMesh box = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Box, new ProceduralBoxData(Float3.One));
			box.ClearAtlas();

			List<int> map;
			// Ignoring normals and texture coordinates, the 24 box vertices collapse to the 8
			// corners, each shared by three sides. Faces keep their order, so face i's first
			// corner stays in place.
			IMesh merged = MeshOptimizer.Optimize(box, VertexComparisonOptions.IgnoreNormalsAndTexCoords, out map);

			Assert.Equal(8, merged.Vertices.Count);
			Assert.Equal(12, merged.Faces.Count);
			for (int i = 0; i < merged.Faces.Count; i++)
			{
				TestMeshes.AssertNear(box.Vertices[box.Faces[i].x], merged.Vertices[merged.Faces[i].x]);
			}
		}

		[Fact]
		public void QuadrantKeepsTheBakedOcclusionOfItsVertices()
		{
			Mesh floor = TestMeshes.Floor();
			floor.CreateTwoSidedAOCoeffList();
			for (int i = 0; i < floor.Vertices.Count; i++)
				floor.AddTwoSidedAOCoeffs(new[] { i * 0.1f, i * 0.1f + 0.05f });

			// Only floor vertex 2, at (1, 0, 1), lies in the +X, +Z quadrant. Its coefficients are
			// 2 × 0.1 = 0.2 and 0.2 + 0.05 = 0.25.
			IMesh corner = MeshOperator.GetMeshSectionInQuadrant(floor, MeshOperator.PlaneType.XZ, MeshOperator.QuadrantType.PosPos, false, null, 0, 0);

			Assert.Equal(new Float3(1, 0, 1), corner.Vertices.Single());
			Assert.Equal(new[] { 0.2f, 0.25f }, corner.TwoSidedAOData.AOCoeffs);
		}

		[Fact]
		public void SplitKeepsEveryPartUnderTheFaceLimit()
		{
			IMesh torus = ProceduralMeshCreator.GenerateTorus(new ProceduralTorusData(1, 0.2f));

			// The torus's 3808 faces, split with at most 1000 per part, give four parts whose
			// sizes add up to the original count.
			List<IMesh> parts = MeshSplitter.Split(torus, 1000, 100000);

			Assert.Equal(4, parts.Count);
			Assert.All(parts, p => Assert.InRange(p.Faces.Count, 1, 1000));
			Assert.Equal(torus.Faces.Count, parts.Sum(p => p.Faces.Count));
		}

		[Fact]
		public void AtlasLaysEveryFaceInsideTheUnitSquare()
		{
			IMesh box = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Box, new ProceduralBoxData(Float3.One));

			// The atlas keeps the 12 faces and gives one coordinate per vertex, all inside the
			// unit square.
			IMesh atlased = MeshAtlasCalculator.GenerateAtlasMeshFor(box, null);

			Assert.Equal(12, atlased.Faces.Count);
			Assert.True(atlased.HasAtlas);
			Assert.Equal(atlased.Vertices.Count, atlased.Atlas.Count);
			Assert.All(atlased.Atlas, uv => { Assert.InRange(uv.x, 0f, 1f); Assert.InRange(uv.y, 0f, 1f); });
		}

		[Fact]
		public void BoundsSplitterClipsTrianglesAtTheBox()
		{
			Mesh floor = TestMeshes.Floor();
			// The box spans x from 0 to 2 and covers the floor in y and z. Only the floor's x ≥ 0
			// half, 1 by 2, remains, with area 2.
			var box = new OrientedBox(new AxisAlignedBoundingBox(new Float3(0, -1, -2), new Float3(2, 1, 2)), Matrix34.Identity);

			IMesh half = MeshBoundsSplitter.SplitBoundingBoxFromMesh(floor, box);

			Assert.NotEmpty(half.Faces);
			Assert.All(half.Vertices, v => Assert.InRange(v.x, -1e-4f, 1.0001f));
			// Each triangle's area is half the length of its edges' cross product.
			float area = half.Faces.Sum(f => Float3.Cross(half.Vertices[f.y] - half.Vertices[f.x], half.Vertices[f.z] - half.Vertices[f.x]).Magnitude() / 2);
			Assert.Equal(2f, area, 3);
		}

		[Fact]
		public void ClosestFaceIsTheOneNearestThePoint()
		{
			Mesh roof = TestMeshes.Roof();

			// (0.8, 0.5, 0.1) lies 0.3 / √2 ≈ 0.21 above the right slope x + y = 1, over face 2
			// near z = 0. No face is within 1 of (5, 5, 5), so the call returns -1.
			Assert.Equal(2, MeshOperator.CalculateClosestFaceTo(roof, new Float3(0.8f, 0.5f, 0.1f), 1f));
			Assert.Equal(-1, MeshOperator.CalculateClosestFaceTo(roof, new Float3(5, 5, 5), 1f));
		}
	}

	public class TextureCoordinateTests
	{
		[Fact]
		public void PlanarMappingOfTheSetProjectsAlongY()
		{
			Mesh floor = TestMeshes.Floor();
			var set = new TextureCoordinateMappingSet();
			set.AddMapping(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel, new TextureCoordinateMappingOrtho());

			// On this floor, u = (x + 1) / 2 and v = (z + 1) / 2, so the corners at ±1 map to 0
			// and 1.
			MeshOperator.BuildTextureCoordinates(floor, set[TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel]);

			List<Float2> uv = floor.TextureCoordinates[0].Tex2;
			TestMeshes.AssertNear(new Float2(0, 0), uv[0]);
			TestMeshes.AssertNear(new Float2(1, 0), uv[1]);
			TestMeshes.AssertNear(new Float2(1, 1), uv[2]);
			TestMeshes.AssertNear(new Float2(0, 1), uv[3]);
			// The bump channel was never given a mapping, yet it still reports Ortho.
			Assert.Equal(TextureCoordinateGenerationEnum.Ortho, set[TextureCoordinateChannel.BumpMapTextureCoordinateChannel].GetMaterialHashEnumerationType(floor));
		}

		[Fact]
		public void BoxMappingPicksTheFaceOfTheDominantNormal()
		{
			IMesh box = ProceduralMeshCreator.GenerateProcedural(ProceduralMeshType.Box, new ProceduralBoxData(new Float3(2, 2, 2)));

			MeshOperator.BuildTextureCoordinates(box, new TextureCoordinateMappingBox());

			List<Float2> uv = box.TextureCoordinates[0].Tex2;
			// Vertex 8 is the +Y corner (1, 1, 1): u = x, v = z.
			TestMeshes.AssertNear(new Float2(1, 1), uv[8]);
			// Vertex 16 is the +X corner (1, -1, 1): u = -z, v = -y.
			TestMeshes.AssertNear(new Float2(0, 1), uv[16]);
			// Vertex 0 is the +Z corner (-1, -1, 1): u = x, v = -y.
			TestMeshes.AssertNear(new Float2(0, 1), uv[0]);
			// Its tangent follows u, as on the other faces.
			TestMeshes.AssertNear(new Float3(1, 0, 0), box.Tangents[0]);
		}

		[Fact]
		public void ClearingMappingsKeepsTheSlotsButPointsNoChannelAtThem()
		{
			var set = new TextureCoordinateMappingSet();
			set.AddMapping(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel, new TextureCoordinateMappingOrtho());
			set.AddMapping(TextureCoordinateChannel.BumpMapTextureCoordinateChannel, new TextureCoordinateMappingSphere());

			// The bump mapping, added second, reports 1; the roughness channel, never mapped,
			// reports 0.
			Assert.Equal(1, set.GetChannelData(TextureCoordinateChannel.BumpMapTextureCoordinateChannel));
			Assert.Equal(0, set.GetChannelData(TextureCoordinateChannel.RoughnessMapTextureCoordinateChannel));
			set.ClearMappings();

			Assert.False(set.HasChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel));
			Assert.False(set.HasChannelData(TextureCoordinateChannel.BumpMapTextureCoordinateChannel));
		}
	}

	public class ProceduralTextureDataTests
	{
		[Fact]
		public void SunSkyDataOfAnotherSizeIsNotTheSameTexture()
		{
			var small = new Daldarix.Common.Graphics.Direct3DWrapper.ProceduralSunSkyEnvironmentTextureData(new Int2(1024, 512));
			var large = new Daldarix.Common.Graphics.Direct3DWrapper.ProceduralSunSkyEnvironmentTextureData(new Int2(4096, 2048));

			Assert.False(small.Equals(large));
		}
	}

	public class GraphicsMaterialTests
	{
		[Fact]
		public void GenericMaterialBecomesGlassOfItsDiffuseColourAndRoughness()
		{
			var generic = new GenericMaterial { DiffuseColor = new Color3F(0.2f, 0.4f, 0.6f), Roughness = 0.3f };

			// The glass takes the generic material's diffuse colour as its glass colour and keeps
			// its roughness.
			GlassMaterial glass = MaterialConverter.ConvertToGlassMaterial(generic);

			Assert.Equal(new Color3F(0.2f, 0.4f, 0.6f), glass.GlassColor);
			Assert.Equal(0.3f, glass.Roughness);
		}

		[Fact]
		public void MetalBecomesAReflectingLook2Material()
		{
			Look2Material look = MaterialConverter.ConvertToLook2Material(new MetalMaterial());

			Assert.True(look.ReflectionIsActive);
			Assert.Equal(1f, look.Reflectivity);
		}

		[Fact]
		public void DsPbrMaterialTakesTheCatalogueDefaultsAndClonesItsParameters()
		{
			var metal = new DsPbrMaterial { IsPredefined = true, MaterialSubType = "metal", MaterialDefinitionInfo = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo("metal") };

			// The metal definition's defaults set metallic to 1. The clone's roughness change must
			// not reach the original, so the two do not share parameters.
			metal.CopyDefaultsToMaterialParameters();
			var clone = (DsPbrMaterial)metal.Clone();
			clone.SetValue("roughness", 0.7f);

			Assert.Equal("DsPbrMaterial-metal2025xFD0", metal.MaterialType);
			Assert.Equal(1f, metal.PbrMetallic);
			Assert.Equal(0.7f, clone.PbrRoughness);
			Assert.NotEqual(0.7f, metal.PbrRoughness);
		}

		[Fact]
		public void MaterialSavedAsXmlIsReadBackAsItsOwnType()
		{
			// The serializer is made for the base UserMaterial, yet reading back gives a
			// GlassMaterial and a ToonMaterial. Each object's own type is therefore carried in the
			// XML.
			var serializer = new XmlSerializer(typeof(UserMaterial));
			var glass = new GlassMaterial { GlassColor = new Color3F(0.1f, 0.5f, 0.9f), IndexOfRefraction = 1.7f };

			var text = new StringWriter();
			serializer.Serialize(text, glass);
			var read = (GlassMaterial)serializer.Deserialize(new StringReader(text.ToString()));

			Assert.Equal(glass.GlassColor, read.GlassColor);
			Assert.Equal(1.7f, read.IndexOfRefraction);

			text = new StringWriter();
			serializer.Serialize(text, new ToonMaterial { Ramp = 3 });
			Assert.Equal(3, ((ToonMaterial)serializer.Deserialize(new StringReader(text.ToString()))).Ramp);
		}
	}
}
