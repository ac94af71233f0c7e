/*
 * Tests of the drawing library: frame and pass generation on a device adapter, transparency
 * sorting, the texture conversion executor, shader fragment sequences and descriptions, shader
 * constant layout, bake point gap filling, widening of raytrace buffers and the HLSL parser. The
 * frame tests take a shell with mocked notifications and a data folder set to the temp path, a
 * mocked strategy that fills one world pass with four boxes, and a frame drawing into a 64 by 32
 * offscreen target. Tests that generate passes first create an adapter child context and give the
 * frame its device context and draw target manager. DrawFrame without that setup is expected to
 * fail at device creation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Image.TextureImageConversion;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.LocalizationResources.DrawingResources;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Parser;
using Daldarix.LorbeTra.Drawing.Shell;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Moq;
using Xunit;

namespace Daldarix.Tests.Drawing
{
	/// <summary>
	/// A shell with the drawing services, as the application shell joins them.
	/// </summary>
	[Obfuscation(Exclude = true)]
	[Parent(typeof(IRootContext))]
	public interface IDrawingTestShellContext : IHierarchicalContext, IDrawingBaseContext
	{
	}

	public class DrawingTests
	{
		/// <summary>
		/// Each call builds its own context manager, so shells do not share devices or settings.
		/// </summary>
		private static IDrawingTestShellContext CreateShell()
		{
			var shell = ContextManager.CreateStandaloneManager().PromoteDefault<IDrawingTestShellContext>();
			shell.RegisterService<INotifications>(Mock.Of<INotifications>());
			// The predicate form of Mock.Of makes ProductFolder return the temp path.
			shell.RegisterService<IUserApplicationDataFolders>(Mock.Of<IUserApplicationDataFolders>(f => f.ProductFolder == Path.GetTempPath()));
			// The dither noise texture is made on the device while the world pass is generated.
			shell.GlobalDrawingSettings.EnableBandingRemovalNoise = false;
			return shell;
		}

		/// <summary>
		/// A strategy that puts three half transparent boxes at z = 2, 8 and 5 and an opaque box
		/// at the origin into the world pass.
		/// </summary>
		private static IDrawingStrategy CreateStrategy()
		{
			// One procedural box mesh is shared by all four drawables; they differ only in
			// material and transform.
			var box = new MeshWrapper();
			box.InitializeProceduralMesh(ProceduralMeshType.Box, null);
			var strategy = new Mock<IDrawingStrategy>();
			// With a count of 1, only index 0 is built, and BuildWorldPassData is set up for that
			// index alone.
			strategy.Setup(s => s.GetWorldPassCount()).Returns(1);
			// SetupProperty turns FrameType into a stored property that starts at FullRedraw.
			strategy.SetupProperty(s => s.FrameType, QueueFrameType.FullRedraw);
			strategy.Setup(s => s.GetPostProcessingData()).Returns(new PostProcessingData { Gamma = 1.0f, Brightness = 1.0f });
			strategy.Setup(s => s.BuildWorldPassData(It.IsAny<IDrawingPass>(), 0)).Callback((IDrawingPass pass, int index) =>
			{
				foreach (float z in new[] { 2f, 8f, 5f })
				{
					// The three half transparent boxes are added in z order 2, 8, 5, so sorting
					// has to reorder them.
					pass.DrawList.AddDrawable(new ColorMaterial { Color = new Color4F(1, 0, 0, 0.5f) }, box, Matrix34.Translation(0, 0, z));
				}
				// The box with the default material is the only one that can fill the opaque
				// sub-list the sorting test expects.
				pass.DrawList.AddDrawable(new ColorMaterial(), box, Matrix34.Identity);
			});
			return strategy.Object;
		}

		private static BaseFrameContext CreateFrame(IDrawingStrategy strategy)
		{
			var frame = new BaseFrameContext { DrawingStrategy = strategy };
			frame.DrawingSettings.EnableHdrOutputDefault = false;
			// Draws into a 64 by 32 R8G8B8A8 offscreen target, with the HDR output default
			// switched off beforehand.
			frame.DrawIntoOffscreenTarget(new Int32Rect(0, 0, 64, 32), Format.R8G8B8A8_UNorm);
			return frame;
		}

		[Fact]
		public void DrawFrame_StopsAtDeviceCreation()
		{
			var shell = CreateShell();

			// The frame has no device context here; the test expects an ApplicationException
			// carrying the Direct3D initialization message and no device context left behind.
			var error = Assert.Throws<ApplicationException>(() => shell.DrawingManager.DrawFrame(CreateFrame(CreateStrategy()), new DummyProgressState()));

			Assert.Equal(DrawingResource.DeviceManager_Failed_To_Initialize_Direct3D_NotificationText, error.Message);
			Assert.Empty(shell.DeviceManager.AllDeviceContexts);
		}

		[Fact]
		public void FramePasses_WorldDrawList_SortsTransparentsBackToFront()
		{
			var shell = CreateShell();
			var adapter = shell.CreateChildContext<IDeviceAdapterContext>();
			var frame = CreateFrame(CreateStrategy());
			// The device context and draw target manager must be set before PassGenerateFrame is
			// called.
			frame.SetDeviceContext(adapter, adapter.DeviceContext);
			frame.DrawTargetManager = adapter.DrawTargetManager;

			IPassSequence passes = adapter.PassGeneration.PassGenerateFrame(frame);
			IDrawingPass world = passes.Passes[0];
			// Sorting is requested on the world pass before its sub-lists are read.
			adapter.CullPass.DoDrawableSorting(world);

			Assert.Equal(new[] { DrawingPassTypes.World, DrawingPassTypes.Utility }, passes.Passes.Select(p => p.DrawingPassType).ToArray());
			Assert.Equal(TargetSurfaces.TargetBackbuffer, world.DrawingTarget.TargetType);
			// Empty sub-lists are dropped, so the check sees only the categories that hold
			// drawables.
			var lists = world.DrawList.SortedLists.Where(l => l.DrawableList.Count > 0).ToList();
			// The transparent category comes from a default DrawState's sorting order, so the
			// expectation follows whatever order that default uses.
			Assert.Equal(new[] { DrawableSubListCategories.Opaques, DrawableSubListCategories.GetTransparencySubListCategory(new DrawState().TransparencySortingOrder) },
				lists.Select(l => l.SubListCategory).ToArray());
			// The D row of the world matrix holds the translation, so back to front gives z 8, 5,
			// 2.
			Assert.Equal(new[] { 8f, 5f, 2f }, lists[1].DrawableList.Select(e => e.Drawables[0].WorldMatrix.D.Z).ToArray());
		}

		[Fact]
		public void DistanceSorting_KeepsEntriesWithoutBoundingBox()
		{
			// The entry has no drawables and no bounding box, and sorting must still keep it.
			var entries = new List<IDrawableSubListEntry> { new DrawableSubListEntry() };

			DrawableSortTypes.BackToFront.DoSorting(Mock.Of<IDrawingPass>(), entries);

			Assert.Single(entries);
		}

		[Fact]
		public void TextureConversionSetup_KeepsASingleColourSpaceFlag()
		{
			var shaders = new Mock<IShaderManager>();
			// The dependencies this test does not use are passed as null.
			var executor = new TextureImageConversionComputeExecutor(null, shaders.Object, null, new ImageTranslatorTexture(), null);

			executor.Setup(TextureMappingImageConversion.SrgbToRgb);
			// With both conversion flags set together, the executor is expected to request the
			// None shader rather than the combined value.
			executor.Setup(TextureMappingImageConversion.SrgbToRgb | TextureMappingImageConversion.RgbToSrgb);

			shaders.Verify(m => m.AcquireComputeShaderForImageConversion(TextureMappingImageConversion.SrgbToRgb));
			shaders.Verify(m => m.AcquireComputeShaderForImageConversion(TextureMappingImageConversion.None));
		}

		[Fact]
		public void FramePasses_WithoutPostProcessingData_AddNoBandingNoise()
		{
			var shell = CreateShell();
			// Banding noise is switched on, but with no post-processing data the world pass must
			// still hold only the strategy's four boxes.
			shell.GlobalDrawingSettings.EnableBandingRemovalNoise = true;
			var adapter = shell.CreateChildContext<IDeviceAdapterContext>();
			var strategy = CreateStrategy();
			Mock.Get(strategy).Setup(s => s.GetPostProcessingData()).Returns((PostProcessingData)null);
			var frame = CreateFrame(strategy);
			frame.SetDeviceContext(adapter, adapter.DeviceContext);
			frame.DrawTargetManager = adapter.DrawTargetManager;

			IPassSequence passes = adapter.PassGeneration.PassGenerateFrame(frame);

			Assert.Equal(4, passes.Passes[0].DrawList.NumberOfTotalObjects);
		}

		[Fact]
		public void FragmentSequences_SplitIntoOneShaderPassPerDescription()
		{
			var adapter = CreateShell().CreateChildContext<IDeviceAdapterContext>();
			Func<UserMaterial, bool, ShaderDescription> describe = (material, alphaTest) => new ShaderDescription
			{
				MaterialDescription = material.GenerateMaterialHash(),
				AlphaTestEnable = alphaTest
			};

			// Two equal descriptions and one that differs only in alpha test; each sequence must
			// split into a single shader pass.
			var passes = new[] { describe(new ColorMaterial(), false), describe(new ColorMaterial(), false), describe(new ColorMaterial(), true) }
				.Select(d => adapter.ShaderFragmentSequenceGenerator.GenerateFragmentSequence(d).SplitSequence()).ToList();

			Assert.All(passes, p => Assert.Single(p));
			// Equal descriptions give equal function sequences, which the shader manager compiles once.
			Assert.Equal(passes[0][0], passes[1][0]);
			Assert.NotEqual(passes[0][0], passes[2][0]);
			Assert.Single(adapter.ShaderFragmentSequenceGenerator.GenerateDefaultFragmentSequence().SplitSequence());
		}

		[Fact]
		public void ShaderDescriptions_DifferingInDiffuseLookup_AreNotEqual()
		{
			// Both descriptions share one material hash and differ only in DiffuseMapLookup;
			// Equals is checked in both directions.
			var material = new ColorMaterial().GenerateMaterialHash();
			var plain = new ShaderDescription { MaterialDescription = material };
			var mapped = new ShaderDescription { MaterialDescription = material, DiffuseMapLookup = ShaderDescription.TextureLookupEnum.Enable };

			Assert.False(plain.Equals(mapped));
			Assert.False(mapped.Equals(plain));
		}

		[Fact]
		public void ShaderConstants_RowMajorMatrix34Array_PutsEachElementOnItsOwnRegisters()
		{
			// 128 bytes is room for the two matrices plus spare, and the stream is readable and
			// writable.
			var stream = new SharpDX.DataStream(128, true, true);
			var writer = new ShaderConstantWriteContext(null, stream);
			writer.SetCurrentConstant(new ShaderConstantMap.ShaderConstantRecord
			{
				TypeDescription = new SharpDX.D3DCompiler.ShaderTypeDescription { Class = SharpDX.D3DCompiler.ShaderVariableClass.MatrixRows }
			});

			// Each Matrix34 takes four rows of one 16-byte register each, so element two's rows a,
			// b, c and d begin at 64, 80, 96 and 112.
			writer.SetCurrentParameter(new[] { Matrix34.Identity, Matrix34.Translation(7, 8, 9) });

			// The second element's rows start at 64; its translation row d starts at 112.
			stream.Seek(112, SeekOrigin.Begin);
			// The three floats are read in sequence from offset 112, which is the translation part
			// of row d.
			Assert.Equal(new[] { 7f, 8f, 9f }, new[] { stream.Read<float>(), stream.Read<float>(), stream.Read<float>() });
		}

		[Fact]
		public void BakePoints_FillGaps_KeepOrReplaceComputedTexels()
		{
			// A square folded along its diagonal: the corner at atlas (0, 1) is lifted to y = 2.
			var mesh = new Mesh();
			mesh.CreateVertexList();
			mesh.AddVertex(new Float3(-1, 0, -1), true);
			mesh.AddVertex(new Float3(1, 0, -1), true);
			mesh.AddVertex(new Float3(1, 0, 1), true);
			mesh.AddVertex(new Float3(-1, 2, 1), true);
			mesh.CreateFacesList();
			mesh.AddTriangle(new Int3(0, 1, 2));
			mesh.AddTriangle(new Int3(0, 2, 3));
			// Normals are built from the two triangles before the atlas is added.
			MeshOperator.BuildNormals(mesh);
			mesh.CreateAtlasList();
			// Atlas coordinates follow vertex order, so vertex 3 at (-1, 2, 1) sits at atlas (0,
			// 1).
			mesh.AddAtlas(new[] { new Float2(0, 0), new Float2(1, 0), new Float2(1, 1), new Float2(0, 1) });
			// The precomputed point's position (9, 9, 9) lies off the mesh, so a kept point can be
			// told from a recomputed one.
			var computed = new GeometryBakingPoint { Texel = new Int2(0, 3), Position = new Float3(9, 9, 9) };

			// A 4 by 4 texel grid, for which the test expects 16 bake points.
			var keep = new BakePointGenerator(mesh, new Int2(4, 4), new[] { computed });
			keep.FillBakepointGaps(false);
			var replace = new BakePointGenerator(mesh, new Int2(4, 4), new[] { computed });
			// true replaces the precomputed point; interpolating the edge from (-1, 0, -1) at v 0
			// to (-1, 2, 1) at v 1 at v = 0.75 gives (-1, 1.5, 0.5).
			replace.FillBakepointGaps(true);

			Assert.Equal(16, keep.BakePoints.Count);
			Assert.Equal(new Float3(9, 9, 9), keep.BakePoints.Single(p => p.Texel == new Int2(0, 3)).Position);
			// Texel (0, 3) is atlas (0, 0.75), inside the lifted face.
			Assert.Equal(new Float3(-1, 1.5f, 0.5f), replace.BakePoints.Single(p => p.Texel == new Int2(0, 3)).Position);
		}

		[Fact]
		public void RaytraceRgb8Buffer_WidensEachPackedPixelToFourBytes()
		{
			// Two rows of two packed RGB pixels, the trailing bytes unused; the pixel size
			// arguments are the ones ImageConversionComputeExecutor passes for an ARGB8 target.
			byte[] source = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 0, 0, 0, 0 };
			byte[] target = new byte[16];
			// Both arrays are pinned so their addresses stay valid during the native copy, and the
			// finally block frees them even if the call throws.
			GCHandle sourceHandle = GCHandle.Alloc(source, GCHandleType.Pinned);
			GCHandle targetHandle = GCHandle.Alloc(target, GCHandleType.Pinned);
			try
			{
				// Each source row is two 3-byte pixels packed into 6 bytes; the DataBox row pitch
				// of 8 holds two 4-byte pixels, and alpha comes out as 255.
				TextureConstructionUtils.ConstructTexture(sourceHandle.AddrOfPinnedObject(), PixelFormats.Rgb_8, 2, 2, 4, 1,
					new SharpDX.DataBox(targetHandle.AddrOfPinnedObject(), 8, 16), null);
			}
			finally
			{
				sourceHandle.Free();
				targetHandle.Free();
			}

			Assert.Equal(new byte[] { 1, 2, 3, 255, 4, 5, 6, 255, 7, 8, 9, 255, 10, 11, 12, 255 }, target);
		}

		[Fact]
		public void ShaderParser_ReadsFunctionsAndVariablesWithTheirPositions()
		{
			const string listing = "#line 1 \"allshaders.fx\"\n" +
				"float4 Tint : register(c0);\n" +
				"cbuffer Lights { float3 LightDir[4]; };\n" +
				"pixelfragment void Shade_fn(in float3 s_normal : NORMAL, out float4 c : SV_Target0, uniform float4 tint) { c = tint * dot(s_normal, LightDir[0]); }\n";
			// The listing is ASCII, so the parser's byte positions equal character offsets into
			// the string.
			var parser = new Parser(new Scanner(new MemoryStream(Encoding.ASCII.GetBytes(listing))));

			parser.Parse();

			Assert.Equal(0, parser.errors.Count);
			Assert.Equal(new[] { "Tint", "LightDir" }, parser.Variables.Keys);
			Assert.Equal(4, parser.Variables["LightDir"].ArrayLength);
			HlslFunction shade = parser.Functions["Shade_fn"];
			// EndPosition is inclusive, hence the +1, and StartPosition points past the
			// pixelfragment keyword.
			string text = listing.Substring(shade.StartPosition, shade.EndPosition - shade.StartPosition + 1);
			Assert.StartsWith("void Shade_fn(", text);
			Assert.EndsWith("LightDir[0]); }", text);
			// The uniform argument is reported as an In argument with its Uniform flag set and no
			// semantic.
			Assert.Equal(new[] { HlslPassType.In, HlslPassType.Out, HlslPassType.In }, shade.Arguments.Select(a => a.PassType).ToArray());
			Assert.Equal(new[] { HlslSemantics.NORMAL, HlslSemantics.SV_Target0, HlslSemantics.None }, shade.Arguments.Select(a => a.Semantic.SemanticType).ToArray());
			Assert.True(shade.Arguments[2].Uniform);
			// A variable's span covers the whole declaration, including its register clause and
			// semicolon.
			Assert.Equal("float4 Tint : register(c0);", listing.Substring(parser.Variables["Tint"].StartPosition, parser.Variables["Tint"].EndPosition - parser.Variables["Tint"].StartPosition + 1));
		}
	}
}
