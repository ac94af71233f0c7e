/*
 * Unit tests for the shared interfaces library: DsPbr catalogue lookups and inheritance, the
 * chunked image file ImageIO writes, shader attribute storage, nested progress tasks, and
 * RenderOutputSettings serialization and cloning. Each test builds its input in memory or in a
 * temporary file and checks the exact values read back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Iray;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Raytrace.Data;
using Daldarix.Common.Interfaces.Raytrace.Data.DsPbr;
using Xunit;

namespace Daldarix.Tests.Interfaces
{
	using RenderOutputSettings = Daldarix.RenderOutputSettings.Settings.RenderOutputSettings;

	public class DsPbrCatalogueTests
	{
		[Fact]
		public void Catalogue_LooksUpParametersOfAMaterial()
		{
			var metal = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo("metal");
			var attributes = metal.GenericMaterialAttributeSet.Attributes;

			// metal overrides only the default of metallic; the rest comes from generic.
			Assert.Equal(1f, attributes["metallic"].Value);
			// metallic's range of 0 to 1 is inherited from generic.
			Assert.Equal(0f, attributes["metallic"].MinRange);
			Assert.Equal(1f, attributes["metallic"].MaxRange);
			Assert.IsType<Color3F>(attributes["albedo"].Value);
			// Boolean parameters keep their type in Value.
			Assert.Equal(false, attributes["thinWalled"].Value);
			// The catalogue stamps each definition with the parser's current major version.
			Assert.Equal(DsPbrMaterialDefinitionParser.CurrentMajorVersion, metal.MajorVersion);

			// Enum parameters name themselves, and their current string must be one of the allowed
			// entries.
			var mode = Assert.IsType<DsPbrEnum>(attributes["emissionMode"].Value);
			Assert.Equal("emissionMode", mode.ParamName);
			Assert.Contains(mode.StrRep, mode.Entries);
		}

		[Fact]
		public void Inheriting_DoesNotChangeTheParentsEntries()
		{
			var generic = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo("generic");

			Assert.Equal(0f, generic.GenericMaterialAttributeSet.Attributes["metallic"].Value);
			// Different objects, so overriding metal's default leaves generic's 0.
			Assert.NotSame(generic.GenericMaterialAttributeSet.Attributes["metallic"],
				DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo("metal").GenericMaterialAttributeSet.Attributes["metallic"]);
		}

		[Fact]
		public void EveryMaterialTheConvertersAskFor_IsInTheCatalogue()
		{
			// The default material id plus the ids the converters ask for.
			foreach (var id in new[] { DsPbrMaterialDefinitionParser.DefaultMaterialId, "generic", "metal", "plastic", "glass", "emissive" })
			{
				var info = DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo(id);
				Assert.NotNull(info);
				// DsPbrMaterial reads each default's type, so none may be missing.
				Assert.All(info.GenericMaterialAttributeSet.Attributes.Values, entry => Assert.NotNull(entry.Value));
			}
			// An unknown id gives null instead of an exception.
			Assert.Null(DsPbrMaterialDefinitionParser.GetMaterialDefinitionInfo("unknown"));
		}

		[Fact]
		public void NamesAndAliases_AreLookedUp()
		{
			var english = new CultureInfo("en-US");

			Assert.Equal("Metal", DsPbrMaterialDefinitionParser.GetLocalizedMaterialDisplayName("metal", english));
			Assert.Equal("Flake Color", DsPbrMaterialDefinitionParser.GetLocalizedParameterDisplayName("flakeColor", english));
			// There is no German name, and no fallback to English.
			Assert.Null(DsPbrMaterialDefinitionParser.GetLocalizedMaterialDisplayName("metal", new CultureInfo("de-DE")));
			// The old display name maps back to the current id.
			Assert.Equal("metal", DsPbrMaterialDefinitionParser.GetMaterialIdFromLegacyDisplayName("Metal"));
			// Lower-case clearcoat has one alias; a parameter with no alias gives an empty list,
			// not null.
			Assert.Equal(new[] { "clearCoat" }, DsPbrMaterialDefinitionParser.GetParameterAliases("clearcoat"));
			Assert.Empty(DsPbrMaterialDefinitionParser.GetParameterAliases("albedo"));
		}
	}

	public class ImageIOTests
	{
		[Fact]
		public void WriteImage_WritesChunkHeadersAndPixels()
		{
			// A 2x1 image with 4 bytes per pixel, and two HDR floats.
			var pixels = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
			var image = new Image { Resolution = new Int2(2, 1), LDRColorData = pixels, HDRColorData = new[] { 0.5f, 2f } };
			var path = Path.Combine(Path.GetTempPath(), "iray-" + Guid.NewGuid().ToString("N") + ".img");
			try
			{
				ImageIO.WriteImage(image, path);

				using (var reader = new BinaryReader(File.OpenRead(path)))
				{
					// File header of three ints: a tag, zero, and the number of bytes after these
					// 12.
					Assert.Equal(0x30404D42, reader.ReadInt32());
					Assert.Equal(0, reader.ReadInt32());
					Assert.Equal(reader.BaseStream.Length - 12, reader.ReadInt32());

					// LDR chunk before HDR chunk; no RGBE chunk since that buffer is null.
					Assert.Equal(0x30404D43, reader.ReadInt32());
					Assert.Equal(0, reader.ReadInt32());
					// A chunk's length counts width and height (8 bytes) plus its data: 8 + 8 = 16
					// here.
					Assert.Equal(8 + pixels.Length, reader.ReadInt32());
					Assert.Equal(2, reader.ReadInt32());
					Assert.Equal(1, reader.ReadInt32());
					Assert.Equal(pixels, reader.ReadBytes(pixels.Length));

					// HDR chunk: again 8 bytes of size plus two 4-byte floats, 16 in all.
					Assert.Equal(0x30404D45, reader.ReadInt32());
					Assert.Equal(0, reader.ReadInt32());
					Assert.Equal(8 + 2 * 4, reader.ReadInt32());
					// Width and height again, already checked for the LDR chunk.
					reader.ReadInt32();
					reader.ReadInt32();
					Assert.Equal(0.5f, reader.ReadSingle());
					Assert.Equal(2f, reader.ReadSingle());
					// The file ends here, so no further chunk was written.
					Assert.Equal(reader.BaseStream.Length, reader.BaseStream.Position);
				}
			}
			finally
			{
				File.Delete(path);
			}
		}
	}

	public class SceneObjectTests
	{
		[Fact]
		public void AssignedAttributes_AreReadBack()
		{
			var shader = new ShaderGraph();
			shader.AssignAttribute("diffuse", new Color3F(0.1f, 0.2f, 0.3f));
			shader.AssignAttribute("weight", 0.5f);
			// Assigning a name again replaces its value, so there are still only two attributes.
			shader.AssignAttribute("weight", 0.25f);

			Assert.Equal(2, shader.Attributes.Count);
			Assert.Equal(0.25f, shader.Attributes["weight"].Value);
			Assert.Equal(new Color3F(0.1f, 0.2f, 0.3f), shader.GetAttributeAsColor("diffuse"));
			// A scalar read as a colour becomes a grey of that value.
			Assert.Equal(new Color3F(0.25f, 0.25f, 0.25f), shader.GetAttributeAsColor("weight"));
			// A missing attribute reads as black instead of throwing.
			Assert.Equal(Color3F.Black, shader.GetAttributeAsColor("missing"));
		}

		[Fact]
		public void GenericMaterialAttributeSet_RejectsRefArrays()
		{
			var set = new GenericMaterialAttributeSet();

			// An array of Ref is refused with ArgumentException.
			Assert.Throws<ArgumentException>(() => set.AssignAttribute("refs", new Ref[0], true));
		}
	}

	public class ProgressTests
	{
		[Fact]
		public void NestedTasks_ReportTheirShareOfTheWhole()
		{
			var reported = new List<float?>();
			using (var job = new ProgressJob())
			{
				// Records every overall value the job reports.
				job.ProgressChanged += (sender, args) => reported.Add(args.OverallProgress);
				// The first task must end at 1, the whole.
				using (var outer = job.CreateTask(1f, "Loading", false))
				{
					outer.SetProgress(0.5f);
					// Created while the outer task stands at 0.5, so it covers 0.5 to 1.
					using (var inner = job.CreateTask(1f, "Textures", false))
					{
						// The inner task spans 0.5 to 1.0 of the whole.
						inner.SetProgress(0.5f);
						Assert.Equal("Textures", job.CurrentTaskDescription);
						// Halfway through the inner span: 0.5 + 0.5 × 0.5 = 0.75.
						Assert.Equal(0.75f, job.OverallProgress.Value, 3);
					}
					// Disposing the inner task makes the outer one current again.
					Assert.Equal("Loading", job.CurrentTaskDescription);
				}
				// Disposing the outer task completes the whole job.
				Assert.Equal(1f, job.OverallProgress);
			}
			// Duplicates are removed, so each value counts once, in the order it was first
			// reported.
			Assert.Equal(new float?[] { 0f, 0.5f, 0.75f, 1f }, reported.Distinct().ToArray());
		}

		[Fact]
		public void FirstTask_MustEndAtTheWhole()
		{
			using (var job = new ProgressJob())
			{
				// A first task ending at 0.5 leaves part of the whole uncovered and is refused.
				Assert.Throws<ApplicationException>(() => job.CreateTask(0.5f, "Half", false));
			}
		}

		[Fact]
		public void DisposingAnOuterTaskFirst_Throws()
		{
			using (var job = new ProgressJob())
			{
				var outer = job.CreateTask(1f, "Outer", false);
				var inner = job.CreateTask(0.5f, "Inner", false);

				// Tasks must end innermost first; after the inner one ends, the outer one disposes
				// and brings the job to 1.
				Assert.Throws<ApplicationException>(() => outer.Dispose());
				inner.Dispose();
				outer.Dispose();
				Assert.Equal(1f, job.OverallProgress);
			}
		}
	}

	public class RenderOutputSettingsTests
	{
		[Fact]
		public void XmlSerializer_RoundTripsTheSettings()
		{
			// Values set on the top level and on each nested settings group, so the round trip
			// covers all of them.
			var settings = new RenderOutputSettings { ProjectName = "Car", Filename = @"C:\jobs\car.svpj", ThumbnailResolution = new Int2(64, 32) };
			settings.MediaSettings.ImageFormat = ImageOutputFormats.JPG;
			settings.AnimationSettings.AnimationEndTime = TimeSpan.FromSeconds(2.5);
			settings.OutputSettings.Cameras.Add(Guid.NewGuid());
			settings.QualitySettings.FrameCount = 500;
			var serializer = new XmlSerializer(typeof(RenderOutputSettings));

			var writer = new StringWriter();
			serializer.Serialize(writer, settings);
			var read = (RenderOutputSettings)serializer.Deserialize(new StringReader(writer.ToString()));

			// Compare must treat the copy read back as equal to the original.
			Assert.True(read.Compare(settings));
			Assert.Equal("Car", read.ProjectName);
			Assert.Equal(ImageOutputFormats.JPG, read.MediaSettings.ImageFormat);
			Assert.Equal(TimeSpan.FromSeconds(2.5), read.AnimationSettings.AnimationEndTime);
			Assert.Equal(settings.OutputSettings.Cameras, read.OutputSettings.Cameras);
			// FrameCount is unsigned, so the expected value is 500u.
			Assert.Equal(500u, read.QualitySettings.FrameCount);
			Assert.Equal(new Int2(64, 32), read.ThumbnailResolution);
		}

		[Fact]
		public void MigratedXml_KeepsDefaultsForEmptyAndUnknownElements()
		{
			// An empty element and an unknown one, as found in older files.
			var xml = "<RenderOutputSettings><CaptureMode>Animation</CaptureMode><AnimationFramesPerSecond /><Removed>1</Removed>" +
					  "<SizeSettings><ReferenceWidthPixels>800</ReferenceWidthPixels></SizeSettings></RenderOutputSettings>";

			var read = (RenderOutputSettings)new XmlSerializer(typeof(RenderOutputSettings)).Deserialize(new StringReader(xml));

			Assert.Equal(RenderOutputCaptureMode.Animation, read.CaptureMode);
			// The empty element leaves the default of 60, and the missing height keeps 1080.
			Assert.Equal(60f, read.AnimationFramesPerSecond);
			Assert.Equal(800u, read.SizeSettings.ReferenceWidthPixels);
			Assert.Equal(1080u, read.SizeSettings.ReferenceHeightPixels);
		}

		[Fact]
		public void Clone_IsIndependent()
		{
			var settings = new RenderOutputSettings();
			// The clone must not share the camera list with the original.
			var clone = (RenderOutputSettings)settings.Clone();

			clone.OutputSettings.Cameras.Add(Guid.NewGuid());

			Assert.Empty(settings.OutputSettings.Cameras);
			// Compare notices the extra camera, so the two no longer match.
			Assert.False(clone.Compare(settings));
		}
	}
}
