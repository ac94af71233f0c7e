/*
 * Checks the glTF exporter on scenes built in memory, without any document. TwoMeshScene answers
 * the exporter's ISceneProvider queries from a dictionary of node data. The Export overloads save
 * that scene to a .gltf or .glb path, and CheckMeshes asserts accessor counts, colours and
 * buffer-view bounds on the parsed JSON. Other tests write GLB chunks directly, save under a comma
 * culture, add animations, build a cylindrical decal, export anisotropic materials and load DDS
 * textures.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Daldarix.ImportExport.GltfExporter;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Daldarix.Tests.Gltf
{
	public class GltfExporterTests : IDisposable
	{
		readonly string folder;

		public GltfExporterTests()
		{
			folder = Path.Combine(Path.GetTempPath(), "Gltf_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
		}

		public void Dispose()
		{
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// A root with two mesh nodes: a quad (4 vertices, 2 triangles) in the first material and a
		/// triangle (3 vertices) in the second.
		/// </summary>
		class TwoMeshScene : ISceneProvider
		{
			readonly SceneNode root;
			/// <summary>
			/// FetchData answers null for any node not added here.
			/// </summary>
			readonly Dictionary<SceneNode, SceneNodeData> data = new Dictionary<SceneNode, SceneNodeData>();

			public TwoMeshScene(string path, MaterialData first, MaterialData second)
			{
				// The root carries the output path as its URI and, like each node added below, an
				// empty local transform.
				root = SceneNode.CreateRootNode(new Uri(path));
				data[root] = new SceneNodeData(root.NodeId) { LocalTransformationData = new LocalTransformationData() };
				// The quad's indices 0,1,2 and 0,2,3 split it along the diagonal from vertex 0 to
				// vertex 2 into two triangles.
				AddMesh("quad", first, new[] { new Float3(0, 0, 0), new Float3(1, 0, 0), new Float3(1, 1, 0), new Float3(0, 1, 0) }, new[] { 0, 1, 2, 0, 2, 3 });
				AddMesh("triangle", second, new[] { new Float3(0, 0, 1), new Float3(2, 0, 1), new Float3(0, 3, 1) }, new[] { 0, 1, 2 });
			}

			/// <summary>
			/// Stores vertices as points with w = 1 and cuts the index list into triangles, so the
			/// list's length must be a multiple of three. One layer with AllSame mapping gives
			/// every polygon the same material.
			/// </summary>
			void AddMesh(string name, MaterialData material, Float3[] vertices, int[] indices)
			{
				SceneNode node = SceneNode.CreateNode(name, root);
				var mesh = new MeshData();
				foreach (Float3 v in vertices)
				{
					mesh.Vertices.Add(new Float4(v.X, v.Y, v.Z, 1f));
				}
				for (int i = 0; i < indices.Length; i += 3)
				{
					var polygon = new PolygonData();
					polygon.VertexIndices.AddRange(new[] { indices[i], indices[i + 1], indices[i + 2] });
					mesh.Polygons.Add(polygon);
				}
				var layer = new GeometryLayerData();
				layer.Materials = new LayerElementData<MaterialData>(LayerMappingModeType.AllSame, LayerReferenceModeType.Direct);
				layer.Materials.Data.Add(material);
				mesh.GeometryLayerData.Add(layer);
				data[node] = new SceneNodeData(node.NodeId) { MeshData = mesh, LocalTransformationData = new LocalTransformationData() };
			}

			/// <summary>
			/// Adds an animation node under the root that moves the named mesh node along X.
			/// </summary>
			public void AddAnimation(string name, string target)
			{
				SceneNode node = SceneNode.CreateNode(name, root);
				// TargetNode is the first root child carrying the target's name; First throws if
				// there is none.
				var animation = new AnimationData
				{
					Name = name,
					Active = true,
					Duration = 1f,
					TargetNode = root.Children.First(c => c.Name == target).NodeId,
					Keyframes = new LayerElementData<AnimationKeyframeData>(LayerMappingModeType.Polygon, LayerReferenceModeType.Indexed)
				};
				// Two keyframes, at times 0 and 1, move the target from x = 0 to x = 1 with no
				// rotation or scaling.
				for (int i = 0; i < 2; i++)
				{
					animation.Keyframes.Data.Add(new AnimationKeyframeData { Time = i, Translation = new Float3(i, 0, 0), Rotation = new Float4(0, 0, 0, 1), Scale = new Float3(1, 1, 1) });
				}
				data[node] = new SceneNodeData(node.NodeId) { AnimationData = animation, LocalTransformationData = new LocalTransformationData() };
			}

			public Matrix34 CoordinateSystemMatrix => Matrix34.Identity;

			public SceneNode FetchTree() => root;

			public SceneNode FetchTree(string configName) => root;

			public IDictionary<string, SceneNode> FetchRootNodeList() => new Dictionary<string, SceneNode> { { root.Name, root } };

			public SceneNodeData FetchData(SceneNode node) => data.TryGetValue(node, out SceneNodeData d) ? d : null;

			/// <summary>
			/// ToDictionary throws if the list names one node twice.
			/// </summary>
			public IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes) => nodes.ToDictionary(n => n.NodeId, FetchData);
		}

		static void Export(string path, MaterialData first, MaterialData second)
		{
			new GltfExporter().Save(path, new TwoMeshScene(path, first, second), (fraction, message) => { });
		}

		/// <summary>
		/// A red generic material and a blue matte one.
		/// </summary>
		static void Export(string path)
		{
			var red = new GenericMaterialData { Name = "red" };
			// Red dominates red's colour and blue dominates blue's; CheckMeshes tells the two
			// materials apart by this.
			red.DiffuseColor.DefaultValue = new Float4(0.8f, 0.1f, 0.1f, 1f);
			var blue = new MatteMaterialData { Name = "blue" };
			blue.DiffuseColor.DefaultValue = new Float4(0.1f, 0.2f, 0.9f, 1f);
			Export(path, red, blue);
		}

		/// <summary>
		/// Every mesh primitive's POSITION accessor counts the mesh's vertices, its index accessor
		/// three per triangle, and the two materials keep their colours.
		/// </summary>
		static void CheckMeshes(JObject gltf)
		{
			var positionCounts = new List<int>();
			var indexCounts = new List<int>();
			foreach (JToken primitive in gltf["meshes"].SelectMany(m => m["primitives"]))
			{
				positionCounts.Add((int)gltf["accessors"][(int)primitive["attributes"]["POSITION"]]["count"]);
				indexCounts.Add((int)gltf["accessors"][(int)primitive["indices"]]["count"]);
			}
			// After sorting, the triangle has 3 positions and 3 indices, and the quad has 4
			// positions and 6 indices.
			Assert.Equal(new[] { 3, 4 }, positionCounts.OrderBy(c => c));
			Assert.Equal(new[] { 3, 6 }, indexCounts.OrderBy(c => c));

			var baseColors = gltf["materials"].Select(m => m["pbrMetallicRoughness"]["baseColorFactor"].Select(c => (float)c).ToArray()).ToList();
			Assert.Contains(baseColors, c => c[2] > c[0]);
			Assert.Contains(baseColors, c => c[0] > c[2]);

			foreach (JToken view in gltf["bufferViews"])
			{
				// A view without byteOffset starts at 0, and one without buffer uses buffer 0, as
				// glTF defaults. Each view must end within its buffer's byteLength.
				long end = (long?)view["byteOffset"] ?? 0;
				end += (long)view["byteLength"];
				Assert.True(end <= (long)gltf["buffers"][(int?)view["buffer"] ?? 0]["byteLength"]);
			}
		}

		[Fact]
		public void SavesGltfWithBuffersOfDeclaredLength()
		{
			string path = Path.Combine(folder, "scene.gltf");
			Export(path);

			JObject gltf = JObject.Parse(File.ReadAllText(path));
			CheckMeshes(gltf);
			foreach (JToken buffer in gltf["buffers"])
			{
				// Each buffer's uri is taken relative to the folder, and its file must be exactly
				// byteLength bytes long.
				string bin = Path.Combine(folder, (string)buffer["uri"]);
				Assert.Equal((long)buffer["byteLength"], new FileInfo(bin).Length);
			}
		}

		[Fact]
		public void SavesGlbWithHeaderAndChunkLengths()
		{
			string path = Path.Combine(folder, "scene.glb");
			Export(path);

			byte[] glb = File.ReadAllBytes(path);
			// The header holds the magic word, version 2 and a total length equal to the file's
			// size.
			Assert.Equal(0x46546C67u, BitConverter.ToUInt32(glb, 0));
			Assert.Equal(2u, BitConverter.ToUInt32(glb, 4));
			Assert.Equal(glb.Length, BitConverter.ToInt32(glb, 8));

			// The first chunk's length is at byte 12 and its type at byte 16. GLB chunks are
			// padded to four bytes, so the length is a multiple of 4.
			int jsonLength = BitConverter.ToInt32(glb, 12);
			Assert.Equal(0x4E4F534Au, BitConverter.ToUInt32(glb, 16));
			Assert.Equal(0, jsonLength % 4);
			JObject gltf = JObject.Parse(Encoding.UTF8.GetString(glb, 20, jsonLength));
			CheckMeshes(gltf);

			// The binary chunk follows the JSON chunk: its length, then its type, then its data,
			// ending exactly at the end of the file.
			int binStart = 20 + jsonLength;
			int binLength = BitConverter.ToInt32(glb, binStart);
			Assert.Equal(0x004E4942u, BitConverter.ToUInt32(glb, binStart + 4));
			Assert.Equal(glb.Length, binStart + 8 + binLength);
			JToken buffer = Assert.Single(gltf["buffers"]);
			Assert.Null(buffer["uri"]);
			// The single buffer has no uri because it lives in the binary chunk, and that chunk
			// may be padded past the buffer's byteLength.
			Assert.True((long)buffer["byteLength"] <= binLength);
		}

		[Fact]
		public void GlbDisposedBeforeCloseStillPatchesTheLength()
		{
			string path = Path.Combine(folder, "disposed.glb");
			// The using block disposes the writer with no separate close, yet the length at byte 8
			// must still match the file.
			using (var writer = new GltfGLB(path))
			{
				Assert.True(writer.Open());
				writer.WriteJSONChunk("{}");
			}

			byte[] glb = File.ReadAllBytes(path);
			Assert.Equal(glb.Length, BitConverter.ToInt32(glb, 8));
		}

		[Fact]
		public void SavesInvariantNumbersUnderACommaCulture()
		{
			string path = Path.Combine(folder, "comma.gltf");
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// de-DE writes decimals with a comma. The restore in finally keeps a failed export
				// from leaving the thread's culture changed.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				Export(path);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}

			CheckMeshes(JObject.Parse(File.ReadAllText(path)));
		}

		[Fact]
		public void TwoAnimationsOfOneNodeStillExport()
		{
			string path = Path.Combine(folder, "animated.gltf");
			var red = new GenericMaterialData { Name = "red" };
			var blue = new MatteMaterialData { Name = "blue" };
			var scene = new TwoMeshScene(path, red, blue);
			scene.AddAnimation("slide", "quad");
			scene.AddAnimation("slide again", "quad");
			new GltfExporter().Save(path, scene, (fraction, message) => { });

			JObject gltf = JObject.Parse(File.ReadAllText(path));
			// The quad's node index is its position in the nodes array.
			int quad = gltf["nodes"].Select((n, i) => new { n, i }).Single(x => (string)x.n["name"] == "quad").i;
			// Both animations target the quad; the output must hold exactly one animation, with a
			// channel aimed at the quad node.
			JToken animation = Assert.Single(gltf["animations"]);
			Assert.Contains(animation["channels"], c => (int)c["target"]["node"] == quad);
		}

		[Fact]
		public void CylindricalDecalGetsTextureCoordinates()
		{
			var scene = new TwoMeshScene(Path.Combine(folder, "decal.gltf"), new GenericMaterialData(), new GenericMaterialData());
			SceneNode quad = scene.FetchTree().Children.First(c => c.Name == "quad");
			SceneNodeData data = scene.FetchData(quad);
			// Gives each of the quad's four control points a +Z normal on its only geometry layer.
			data.MeshData.GeometryLayerData[0].Normals = new LayerElementData<Float4>(LayerMappingModeType.ControlPoint, LayerReferenceModeType.Direct);
			for (int i = 0; i < 4; i++)
			{
				data.MeshData.GeometryLayerData[0].Normals.Data.Add(new Float4(0, 0, 1, 0));
			}

			Decals.Decal decal = Decals.DecalGenerator.createCylindricalDecal(new List<KeyValuePair<SceneNode, SceneNodeData>> { new KeyValuePair<SceneNode, SceneNodeData>(quad, data) }, new DecalData(), scene, 0f);

			// Every generated coordinate must fall in the unit square on both axes.
			Assert.NotEmpty(decal.TextureCoords);
			Assert.All(decal.TextureCoords, uv =>
			{
				Assert.InRange(uv.X, 0f, 1f);
				Assert.InRange(uv.Y, 0f, 1f);
			});
		}

		[Fact]
		public void DracoFileNameFailsWithoutTheNativeCompressor()
		{
			string path = Path.Combine(folder, "scene.draco.glb");

			// With no native compressor, the .draco.glb export throws DllNotFoundException and
			// must leave no file at the path.
			Assert.Throws<DllNotFoundException>(() => Export(path));
			Assert.False(File.Exists(path));
		}

		[Fact]
		public void AnisotropicMaterialTurnsTowardsTheRougherAxis()
		{
			string path = Path.Combine(folder, "aniso.gltf");
			var alongY = new AnisotropicMaterialData { Name = "alongY" };
			// Roughness is 0.05 along X and 0.4 along Y, so Y is the rougher axis.
			alongY.RoughnessX.DefaultValue = 0.05f;
			alongY.RoughnessY.DefaultValue = 0.4f;
			var isotropic = new AnisotropicMaterialData { Name = "isotropic" };
			// Setting both axes to the same roughness, whatever the default is, makes this
			// material isotropic.
			isotropic.RoughnessY.DefaultValue = isotropic.RoughnessX.DefaultValue;
			Export(path, alongY, isotropic);

			JObject gltf = JObject.Parse(File.ReadAllText(path));
			Assert.Contains("KHR_materials_anisotropy", gltf["extensionsUsed"].Select(e => (string)e));
			JToken stretched = gltf["materials"].Single(m => (string)m["name"] == "alongY");
			JToken anisotropy = stretched["extensions"]["KHR_materials_anisotropy"];
			Assert.InRange((float)anisotropy["anisotropyStrength"], 0.01f, 1f);
			// A rotation of π/2 turns the anisotropy direction from X to the rougher Y, checked to
			// five decimals.
			Assert.Equal(Math.PI / 2, (double)anisotropy["anisotropyRotation"], 5);
			JToken even = gltf["materials"].Single(m => (string)m["name"] == "isotropic");
			// The ?. operator lets the isotropic material have no extensions object at all.
			Assert.Null(even["extensions"]?["KHR_materials_anisotropy"]);
		}

		[Fact]
		public void AnisotropicMaterialsWithOneTextureShareItsBake()
		{
			string path = Path.Combine(folder, "anisoTexture.gltf");
			string png = Path.Combine(folder, "stretch.png");
			using (var bitmap = new System.Drawing.Bitmap(2, 2))
				bitmap.Save(png, System.Drawing.Imaging.ImageFormat.Png);
			var first = new AnisotropicMaterialData { Name = "first", AnisotropicTextureData = new TextureData { Source = new Uri(png) } };
			var second = new AnisotropicMaterialData { Name = "second", AnisotropicTextureData = new TextureData { Source = new Uri(png) } };
			Export(path, first, second);

			JObject gltf = JObject.Parse(File.ReadAllText(path));
			var indices = gltf["materials"].Select(m => (int)m["extensions"]["KHR_materials_anisotropy"]["anisotropyTexture"]["index"]).ToList();
			Assert.Equal(2, indices.Count);
			// Two separate TextureData objects naming the same PNG must share one texture index.
			Assert.Equal(indices[0], indices[1]);
		}
	
		[Fact]
		public void DdsTextureIsReadThroughTheDirectDrawLoader()
		{
			string path = Path.Combine(folder, "tile.dds");
			var buffer = new Daldarix.Exchange.Imaging.Types.ImageBuffer(Daldarix.Exchange.Imaging.Types.ImageBufferFormat.ARGB8, 2, 2);
			for (int i = 0; i < 4; i++)
				BitConverter.GetBytes(0xFF336699u).CopyTo(buffer.PixelData, i * 4);
			Daldarix.Common.Image.DirectDraw.DirectDrawImageLoadSave.Save(new Daldarix.Exchange.Imaging.Types.Image { PrimaryImageBuffer = buffer }, path);

			using (var bitmap = GltfTextureOps.LoadBitmap(path))
			{
				Assert.Equal(2, bitmap.Width);
				Assert.Equal(System.Drawing.Color.FromArgb(255, 0x33, 0x66, 0x99), bitmap.GetPixel(1, 1));
			}
		}

		[Fact]
		public void HalfFloatDdsTextureKeepsItsChannels()
		{
			string path = Path.Combine(folder, "half.dds");
			var buffer = new Daldarix.Exchange.Imaging.Types.ImageBuffer(Daldarix.Exchange.Imaging.Types.ImageBufferFormat.ARGB16F, 2, 2);
			// Each pixel is four half floats in 8 bytes: 1, 0.5, 0.25 and 1 at byte offsets 0, 2,
			// 4 and 6.
			for (int i = 0; i < 4; i++)
			{
				Daldarix.Common.Base.Maths.BitConverterHalf.GetBytes(1f).CopyTo(buffer.PixelData, i * 8);
				Daldarix.Common.Base.Maths.BitConverterHalf.GetBytes(0.5f).CopyTo(buffer.PixelData, i * 8 + 2);
				Daldarix.Common.Base.Maths.BitConverterHalf.GetBytes(0.25f).CopyTo(buffer.PixelData, i * 8 + 4);
				Daldarix.Common.Base.Maths.BitConverterHalf.GetBytes(1f).CopyTo(buffer.PixelData, i * 8 + 6);
			}
			Daldarix.Common.Image.DirectDraw.DirectDrawImageLoadSave.Save(new Daldarix.Exchange.Imaging.Types.Image { PrimaryImageBuffer = buffer }, path);

			using (var bitmap = GltfTextureOps.LoadBitmap(path))
			{
				// 0.5 and 0.25 times 255 give 127.5 and 63.75, so the expected 127 and 63 show
				// that the conversion truncates.
				Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 127, 63), bitmap.GetPixel(1, 1));
			}
		}
	}
}
