/*
 * Exercises AppearanceUtils.ConvertAppearance, which turns an appearance name, a shader hint, an
 * appearance file path and AppearanceProps into a MaterialData whose type depends on the hint, the
 * path and the material id. Props builds the shared input, so each expected colour traces back to
 * it: MaterialColor for plastic and fallback results, VisualPropsColor for colour appearances. One
 * test feeds a converted material to GetCosmeticThreadMaterial and inspects the bump texture it
 * writes, and another runs a conversion under a comma-decimal culture and restores the culture
 * afterwards.
 */
using System;
using System.IO;
using Daldarix.Common.Base.PathSettings;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Daldarix.Exchange.SolidWorksUtils;
using Xunit;

namespace Daldarix.Tests.MaterialConversion
{
	public class AppearanceConversionTests
	{
		/// <summary>
		/// The three colours differ, so each assertion shows which one the converter used;
		/// MaterialId is the only argument the tests vary, since 0 and 3 lead to different results
		/// for the same file.
		/// </summary>
		private static AppearanceProps Props(ulong materialId)
		{
			return new AppearanceProps
			{
				MaterialColor = new Float3(0.8f, 0.1f, 0.1f),
				VisualPropsColor = new Float3(0.2f, 0.3f, 0.4f),
				SpecularColor = new Float3(1f, 1f, 1f),
				BlurryReflection = true,
				Roughness = 0.4f,
				Reflectivity = 0.05f,
				MaterialId = materialId
			};
		}

		[Fact]
		public void PlasticAppearanceConvertsToPlasticMaterialThroughTheMappingConfig()
		{
			const string appearanceFile = @"\appearances\plastic\plastic.p2m";

			MaterialData material = AppearanceUtils.ConvertAppearance("Red plastic", "plastic", appearanceFile, Props(7));

			PlasticMaterialData plastic = Assert.IsType<PlasticMaterialData>(material);
			Assert.Equal("Red plastic", plastic.Name);
			// Diffuse comes from MaterialColor rather than VisualPropsColor, with alpha set to 1.
			Assert.Equal(new Float4(0.8f, 0.1f, 0.1f, 1f), plastic.DiffuseColor.DefaultValue);
			Assert.Equal(new Float4(1f, 1f, 1f, 1f), plastic.SpecularColor.DefaultValue);
			// Blurry reflection halves the source roughness.
			Assert.Equal(0.2f, plastic.Roughness.DefaultValue, 5);
			// The file path maps to the shader name "plastic", and the upper-case key "PLASTIC"
			// maps back to the same path.
			Assert.Equal("plastic", AppearanceUtils.SwMaterialPathToRvShaderNameMapping[appearanceFile]);
			Assert.Equal(appearanceFile, AppearanceUtils.SwMaterialPathMapping["PLASTIC"]);
		}

		[Fact]
		public void ColourAppearanceWithoutMaterialIdBecomesBasicDspbrFromTheVisualColour()
		{
			// Same file and empty hint for both calls; only the material id differs, 0 here and 3
			// on the next line.
			MaterialData colour = AppearanceUtils.ConvertAppearance("Blue", "", @"\appearances\colors\color.p2m", Props(0));
			MaterialData unlisted = AppearanceUtils.ConvertAppearance("Blue", "", @"\appearances\colors\color.p2m", Props(3));

			DsPBRMaterialData basic = Assert.IsType<DsPBRMaterialData>(colour);
			Assert.Equal("basic", basic.MaterialSubType);
			Assert.Equal(new Float4(0.2f, 0.3f, 0.4f, 1f), basic.BaseColor.DefaultValue);
			// This roughness does not follow the halving rule: a 0.4 source gives 0.15 here, not
			// 0.2.
			Assert.Equal(0.15f, basic.PbrRoughness.DefaultValue);
			// With a material id it is no colour appearance; an unlisted file falls back to DSPBR
			// from the material colour.
			DsPBRMaterialData fallback = Assert.IsType<DsPBRMaterialData>(unlisted);
			Assert.Equal(new Float4(0.8f, 0.1f, 0.1f, 1f), fallback.BaseColor.DefaultValue);
			Assert.Equal(0.2f, fallback.PbrRoughness.DefaultValue, 5);
		}

		[Fact]
		public void GemHintSetsAbbeNumberAndIndexOfRefractionOnAGenericMaterial()
		{
			MaterialData material = AppearanceUtils.ConvertAppearance("Ruby", "gem", @"\appearances\glass\gem\gem.p2m", Props(9));

			GenericMaterialData gem = Assert.IsType<GenericMaterialData>(material);
			// Abbe number 50 and index 1.5 come from the gem hint, together with full
			// transparency, two-sided rendering and a white diffuse in place of MaterialColor.
			Assert.Equal(50f, gem.AbbeNumber.DefaultValue);
			Assert.Equal(1.5f, gem.IndexOfRefraction.DefaultValue);
			Assert.Equal(1f, gem.Transparency.DefaultValue);
			Assert.True(gem.TwoSidedRendering);
			Assert.Equal(new Float4(1f, 1f, 1f, 1f), gem.DiffuseColor.DefaultValue);
		}

		[Fact]
		public void CosmeticThreadMaterialGetsTheEmbeddedThreadNormalMapAsTriplanarBump()
		{
			// The application's temp folder, which the running application provides.
			Directory.CreateDirectory(FolderPaths.TempViz);
			MaterialData plastic = AppearanceUtils.ConvertAppearance("Red plastic", "plastic", @"\appearances\plastic\plastic.p2m", Props(7));

			// The 90 passed here comes back as π/2 in Rotation, the 1 by 0.5 scale keeps its 2:1
			// ratio in TileS and TileT (7.3855 and 3.6928), and the 0.25 shift lands in ShiftS.
			MaterialData thread = AppearanceUtils.GetCosmeticThreadMaterial(plastic, 90f, new Float2(1f, 0.5f), new Float2(0.25f, 0f));

			Assert.IsType<PlasticMaterialData>(thread);
			// The result keeps the source's material type and takes a new name that extends the
			// source name with a parenthesised suffix.
			Assert.StartsWith("Red plastic (", thread.Name);
			TextureData bump = thread.BumpTextureData;
			Assert.Equal(TextureData.UvTransformType.Triplanar, bump.UvTransform);
			Assert.Equal(7.3855247f, bump.TileS, 5);
			Assert.Equal(3.69276235f, bump.TileT, 5);
			Assert.Equal(0.25f, bump.ShiftS);
			Assert.Equal((float)(Math.PI / 2), bump.Rotation, 5);
			// The bump image is written to disk, so Source must be a local path, and the file must
			// begin with the PNG signature bytes.
			byte[] png = File.ReadAllBytes(bump.Source.LocalPath);
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, new[] { png[0], png[1], png[2], png[3] });
		}

		[Fact]
		public void GemHintReadsTheSameOnAMachineWithADecimalComma()
		{
			// The current culture is saved before switching to German, where the decimal separator
			// is a comma, and restored in finally so later tests on this thread see the old
			// culture.
			System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			try
			{
				// Expecting the same 50 and 1.5 as under the default culture shows the gem values
				// are read independently of the culture.
				MaterialData material = AppearanceUtils.ConvertAppearance("Ruby", "gem", @"\appearances\glass\gem\gem.p2m", Props(9));

				GenericMaterialData gem = Assert.IsType<GenericMaterialData>(material);
				Assert.Equal(50f, gem.AbbeNumber.DefaultValue);
				Assert.Equal(1.5f, gem.IndexOfRefraction.DefaultValue);
			}
			finally
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
