/*
 * Checks that CloneWithoutAnimations returns a material of the same concrete type that keeps its
 * static values and drops animation curves. The copied texture data and colours must be
 * independent of the source, and the second test makes sure the DsPBR-specific fields survive the
 * clone.
 */
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Common.Types.Animation;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Xunit;

namespace Daldarix.Tests.Exchange
{
	public class MaterialTests
	{
		[Fact]
		public void CloneWithoutAnimationsKeepsStaticValuesDropsAnimationAndCopiesTextures()
		{
			var glass = new GlassMaterialData
			{
				Name = "Tinted glass",
				TwoSidedRendering = false,
				DiffuseTextureData = new TextureData { TileS = 2 }
			};
			glass.GlassColor.DefaultValue = new Float4(0.2f, 0.4f, 0.6f, 1);
			glass.IndexOfRefractionIn.DefaultValue = 1.7f;
			// Adding a curve under an animation set name makes the index of refraction animated,
			// which the clone must not be.
			glass.IndexOfRefractionIn.AnimationSetNameToAnimationCurveDataDictionary.Add("Turntable", new AnimationCurveData());

			MaterialData clone = glass.CloneWithoutAnimations();

			var glassClone = Assert.IsType<GlassMaterialData>(clone);
			Assert.Equal("Tinted glass", glassClone.Name);
			Assert.False(glassClone.TwoSidedRendering);
			Assert.Equal(1.7f, glassClone.IndexOfRefractionIn.DefaultValue);
			Assert.False(glassClone.IndexOfRefractionIn.ContainsAnimationData);
			// The colour set through GlassColor is expected back through DefaultColor.
			Assert.Equal(new Float4(0.2f, 0.4f, 0.6f, 1), glassClone.DefaultColor.DefaultValue);

			// Changing the clone afterwards must leave the source untouched, so the texture data
			// and colour values must not be shared.
			glassClone.DiffuseTextureData.TileS = 5;
			glassClone.GlassColor.DefaultValue = new Float4(1, 0, 0, 1);
			Assert.Equal(2, glass.DiffuseTextureData.TileS);
			Assert.Equal(new Float4(0.2f, 0.4f, 0.6f, 1), glass.DefaultColor.DefaultValue);
		}

		[Fact]
		public void DsPbrCloneWithoutAnimationsKeepsSpecularAttenuationThinFilmAndFlakes()
		{
			var paint = new DsPBRMaterialData { EnableFlakes = true };
			paint.AttenuationDistance.DefaultValue = 2.5f;
			paint.ThinFilmThickness.DefaultValue = 0.4f;
			paint.PbrIntensity.DefaultValue = 3f;
			paint.PbrSpecular.DefaultValue = 0.5f;

			var clone = Assert.IsType<DsPBRMaterialData>(paint.CloneWithoutAnimations());

			Assert.True(clone.EnableFlakes);
			Assert.Equal(2.5f, clone.AttenuationDistance.DefaultValue);
			Assert.Equal(0.4f, clone.ThinFilmThickness.DefaultValue);
			Assert.Equal(3f, clone.PbrIntensity.DefaultValue);
			Assert.Equal(0.5f, clone.PbrSpecular.DefaultValue);
		}
	}
}
