/*
 * Holds the flags and enum choices that describe a material's rendering features, and decides when
 * two such descriptions count as the same. Equals always checks the output, post-process and
 * transparency settings, and stops there when a special output or filter is set. GetHashCode packs
 * a subset of the same fields under that same condition, so descriptions that compare equal also
 * hash alike. WriteBinaryData and ReadBinaryData carry exactly the fields Equals compares through
 * a fixed sequence, and a reader must consume them in the order the writer produced them.
 */
using System;
using System.Reflection;

namespace Daldarix.Common.Graphics.Material
{
  /// <summary>
  /// Lists the rendering features a material needs. Descriptions that compare equal are meant to
  /// share one shader setup, so every field that changes the shader must be compared, hashed and
  /// saved.
  /// </summary>
  [Serializable]
  public class MaterialDescription
  {
    /// <summary>
    /// This field and IsGenericMDL are not compared, hashed or saved in binary data.
    /// </summary>
    public bool IsEnergyNormalized;

    /// <summary>
    /// Compared in the first tier of Equals, so it counts even for special outputs and filters, but
    /// GetHashCode leaves it out.
    /// </summary>
    public bool EnableVertexColor { get; set; }

    public bool EnableEmissive { get; set; }

    public bool EnableDiffuse { get; set; }

    public bool EnableSpecular { get; set; }

    public bool EnableIBLDiffuse { get; set; }

    public bool EnablePRTDiffuse { get; set; }

    public bool EnableIBLSpecular { get; set; }

    public bool EnableClearCoatReflection { get; set; }

    public bool EnableClearCoatReflectionHighlight { get; set; }

    public bool EnableCombinedFresnelSpecular { get; set; }

    public bool EnableConstantBlendTransparency { get; set; }

    /// <summary>
    /// The one flag GetHashCode includes whatever the output and filter are, which matches its
    /// first-tier check in Equals; alone it sets hash bit 22, giving 4194304.
    /// </summary>
    public bool EnableTransparency { get; set; }

    public bool EnableFresnelTransparency { get; set; }

    public bool EnableGroundShadow { get; set; }

    /// <summary>
    /// Lighting shadow is on by default, so a new description already differs from one read back
    /// with this flag false.
    /// </summary>
    public bool EnableLightingShadow { get; set; } = true;

    public bool DisableNormalCorrection { get; set; }

    public SpecialOutputEnum SpecialOutput { get; set; }

    public PostProcessFilterEnum PostProcessFilter { get; set; }

    public bool EnablePostProcessingAdd { get; set; }

    /// <summary>
    /// Fills the low 6 bits of the hash, so a stage of 3 adds 3 to it.
    /// </summary>
    public int PostProcessStage { get; set; }

    /// <summary>
    /// Defaults to one stage, not zero.
    /// </summary>
    public int PostProcessStagesCount { get; set; } = 1;

    public LightingModelEnum LightingModel { get; set; } = LightingModelEnum.Phong;


    /// <summary>
    /// Enum values are saved as raw ints in binary data. Reordering or inserting members changes
    /// what stored values mean.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public enum LightingModelEnum
    {
      /// <summary>
      /// None is 0 and Phong is 1; Phong is the property's default, so a new description writes 1
      /// for its lighting model.
      /// </summary>
      None,
      Phong,
      CookTorrance,
      MetallicPaint,
      Ward,
      DupontV2,
      AspecularLookup,
      Raw,
      MetallicPaintFlaked,
      PBR,
      OrenNayar,
      PhongBlinn,
      SubSurfaceScattering
    }

    public bool EnablePBR { get; set; }

    public bool EnablePBRMetallicFlakes { get; set; }

    public bool IsGenericMDL { get; set; }


    /// <summary>
    /// The 92 members run from 0 to 91 in declaration order. Each is written as an int and also
    /// fills the 8-bit filter slot in GetHashCode. Any member other than None makes Equals skip its
    /// lighting tier.
    /// </summary>
    [Obfuscation(Exclude=true)]
    public enum PostProcessFilterEnum
    {
      None,
      Copy,
      CopyLogLuminance,
      CopyIntensity,
      CopyBlend,
      CopyRender,
      CopyRenderInverseGamma,
      CopyRenderWithFilter,
      CopyRenderShowAlpha,
      Tonemap,
      BrightPass,
      BrightPassAtOne,
      PhotographicTonemap,
      PhotographicTonemapExceptBackground,
      Downsample44,
      DownsampleLum44,
      LogLum44,
      LogLumFiltered,
      ExpLum44,
      Downsample44Bilinear,
      DownsampleLum44Bilinear,
      LogLum44Bilinear,
      ExpLum44Bilinear,
      HorizontalGaussian,
      VerticalGaussian,
      SmallGaussian,
      HorizontalGaussianVariableWidth,
      VerticalGaussianVariableWidth,
      CopyCube,
      CubeDownsample44PosX,
      CubeDownsample44PosY,
      CubeDownsample44PosZ,
      CubeDownsample44NegX,
      CubeDownsample44NegY,
      CubeDownsample44NegZ,
      CubeDownsample44PosXBilinear,
      CubeDownsample44PosYBilinear,
      CubeDownsample44PosZBilinear,
      CubeDownsample44NegXBilinear,
      CubeDownsample44NegYBilinear,
      CubeDownsample44NegZBilinear,
      CubeDownsampleViaMip4,
      CubeDownsampleViaMip8,
      CubeDownsampleViaMip16,
      CubeDownsampleViaMip32,
      CubeDiffuseBlurStaged,
      CubeGlossBlurStaged,
      CopyCubeLatLon,
      BilinearUpsample,
      ObjectSelection,
      Laplacian,
      WhiteBalance,
      WhiteBalanceProfileParametric,
      WhiteBalanceProfilePowerOnly,
      ShadowEdgePass,
      NeighborDiff,
      HatchingPost,
      AlphaOut,
      Clown,
      Anaglyph,
      LatLonToProjection,
      LatLonToProjectionAnaglyph,
      BloomBlur1,
      BloomBlur2,
      PostProcess_EdgeColor,
      BrightpassAlphaAndFog,
      CalculateAdaptationTempSRGB,
      CalculateAdaptationSRGB,
      HDR,
      VerticalBlurScaleHDR,
      HorizontalBlurAddMapHDR,
      BilinearGather,
      HDRAlphaAndFog,
      HalfTone,
      UseR,
      HudComposite,
      GaussianBlurScaled,
      GaussianBlurScaledNoClamp,
      GaussianBlurScaledNoClampAnamorphic,
      PACK_10_TO_15_CONVOLVITY,
      GaussianBlurX3tapX,
      GaussianBlurY3tapY,
      HdrSimpleBlur,
      BackgroundMaskToneMapper,
      GammaApply,
      AddOnly,
      ToneMapAndAdd,
      OverlapBlend,
      Mipmap,
      Mipmap4x4,
      GaussianCombined3,
      CubeToLatLon
    }

    /// <summary>
    /// Compares in two tiers. Output, post-process and transparency fields are always compared. The
    /// lighting flags are compared only for ordinary shading.
    /// </summary>
    public override bool Equals(object obj)
    {
      // The is test also accepts subclasses, and it is false for null, so a null argument returns
      // false here.
      if ((obj == null) || !(obj is MaterialDescription))
      {
        return false;
      }
      MaterialDescription lDescription = (MaterialDescription)obj;
      // First tier: these nine fields are checked whatever the output or filter is. A pick-id
      // description and a plain one therefore never match, even with identical lighting flags.
      if (this.SpecialOutput != lDescription.SpecialOutput)
      {
        return false;
      }
      if (this.EnableVertexColor != lDescription.EnableVertexColor)
      {
        return false;
      }
      if (this.PostProcessFilter != lDescription.PostProcessFilter)
      {
        return false;
      }
      if (this.PostProcessStage != lDescription.PostProcessStage)
      {
        return false;
      }
      if (this.PostProcessStagesCount != lDescription.PostProcessStagesCount)
      {
        return false;
      }
      if (this.EnablePostProcessingAdd != lDescription.EnablePostProcessingAdd)
      {
        return false;
      }
      if (this.EnableFresnelTransparency != lDescription.EnableFresnelTransparency)
      {
        return false;
      }
      if (this.EnableTransparency != lDescription.EnableTransparency)
      {
        return false;
      }
      if (this.EnableConstantBlendTransparency != lDescription.EnableConstantBlendTransparency)
      {
        return false;
      }
      // When either a special output or a post-process filter is set, the lighting, shadow and PBR
      // flags no longer count toward equality.
      if ((this.SpecialOutput != SpecialOutputEnum.None) || (this.PostProcessFilter != PostProcessFilterEnum.None))
      {
        return true;
      }
      // Reached only when SpecialOutput and PostProcessFilter are both None, since the first tier
      // already made them equal. Example: two descriptions with SpecialOutput PickId that differ
      // only in EnableDiffuse returned true above, but with None they fail here.
      if (this.EnableEmissive != lDescription.EnableEmissive)
      {
        return false;
      }
      if (this.EnableDiffuse != lDescription.EnableDiffuse)
      {
        return false;
      }
      if (this.EnableSpecular != lDescription.EnableSpecular)
      {
        return false;
      }
      if (this.EnableIBLDiffuse != lDescription.EnableIBLDiffuse)
      {
        return false;
      }
      if (this.EnablePRTDiffuse != lDescription.EnablePRTDiffuse)
      {
        return false;
      }
      if (this.EnableIBLSpecular != lDescription.EnableIBLSpecular)
      {
        return false;
      }
      if (this.EnableGroundShadow != lDescription.EnableGroundShadow)
      {
        return false;
      }
      if (this.EnableLightingShadow != lDescription.EnableLightingShadow)
      {
        return false;
      }
      if (this.EnableCombinedFresnelSpecular != lDescription.EnableCombinedFresnelSpecular)
      {
        return false;
      }
      if (this.LightingModel != lDescription.LightingModel)
      {
        return false;
      }
      if (this.DisableNormalCorrection != lDescription.DisableNormalCorrection)
      {
        return false;
      }
      if (this.EnableClearCoatReflection != lDescription.EnableClearCoatReflection)
      {
        return false;
      }
      if (this.EnableClearCoatReflectionHighlight != lDescription.EnableClearCoatReflectionHighlight)
      {
        return false;
      }
      if (this.EnablePBR != lDescription.EnablePBR)
      {
        return false;
      }
      if (this.EnablePBRMetallicFlakes != lDescription.EnablePBRMetallicFlakes)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Packs ten flags into bits, then adds 8 bits for the filter, 3 for the special output and 6
    /// for the stage. Example: with only EnableLightingShadow set and everything else zero, the
    /// result is 1 &lt;&lt; 17 = 131072.
    /// </summary>
    public override int GetHashCode()
    {
      // Lighting flags only count when Equals compares them.
      bool lLit = (this.SpecialOutput == SpecialOutputEnum.None) && (this.PostProcessFilter == PostProcessFilterEnum.None);
      // Bits from high to low: ten flags, then the filter, the special output and the stage.
      // Example: PostProcessFilter Copy (1) with everything else off makes lLit false; the flag
      // bits are zero and the filter's 1 shifts by 3 and then by 6, so the result is 512. Fields
      // that Equals compares but the hash omits, such as LightingModel, only make unequal
      // descriptions share a hash.
      return ((((((((((((0 << 1 | (lLit && this.EnableEmissive ? 1 : 0)) << 1 | (lLit && this.EnableDiffuse ? 1 : 0)) << 1 | (lLit && this.EnableSpecular ? 1 : 0)) << 1 | (lLit && this.EnableIBLDiffuse ? 1 : 0)) << 1 | (this.EnableTransparency ? 1 : 0)) << 1 | (lLit && this.EnableIBLSpecular ? 1 : 0)) << 1 | (lLit && this.EnablePBR ? 1 : 0)) << 1 | (lLit && this.EnablePBRMetallicFlakes ? 1 : 0)) << 1 | (lLit && this.EnableGroundShadow ? 1 : 0)) << 1 | (lLit && this.EnableLightingShadow ? 1 : 0)) << 8 | (int)this.PostProcessFilter) << 3 | (int)this.SpecialOutput) << 6 | this.PostProcessStage;
    }

    /// <summary>
    /// Must read in exactly the order and types WriteBinaryData writes. Enums come back as raw ints
    /// with no range check.
    /// </summary>
    public void ReadBinaryData(System.IO.BinaryReader reader)
    {
      // BinaryReader takes each bool as one byte and each int as four little-endian bytes. If the
      // stream ends early it throws EndOfStreamException, and the fields read before that point
      // are already overwritten.
      EnableVertexColor = reader.ReadBoolean();
      EnableEmissive = reader.ReadBoolean();
      EnableDiffuse = reader.ReadBoolean();
      EnableSpecular = reader.ReadBoolean();
      EnableIBLDiffuse = reader.ReadBoolean();
      EnablePRTDiffuse = reader.ReadBoolean();
      EnableIBLSpecular = reader.ReadBoolean();
      EnableCombinedFresnelSpecular = reader.ReadBoolean();
      EnableClearCoatReflection = reader.ReadBoolean();
      EnableClearCoatReflectionHighlight = reader.ReadBoolean();
      EnableConstantBlendTransparency = reader.ReadBoolean();
      EnableTransparency = reader.ReadBoolean();
      EnableFresnelTransparency = reader.ReadBoolean();
      EnableGroundShadow = reader.ReadBoolean();
      // The stored value replaces the default of true, so a description read back with false
      // compares unequal to a freshly constructed one.
      EnableLightingShadow = reader.ReadBoolean();
      DisableNormalCorrection = reader.ReadBoolean();
      SpecialOutput = (SpecialOutputEnum)reader.ReadInt32();
      PostProcessFilter = (PostProcessFilterEnum)reader.ReadInt32();
      EnablePostProcessingAdd = reader.ReadBoolean();
      PostProcessStage = reader.ReadInt32();
      // Overwrites the default of 1 with whatever was stored, including 0.
      PostProcessStagesCount = reader.ReadInt32();
      LightingModel = (LightingModelEnum)reader.ReadInt32();
      EnablePBR = reader.ReadBoolean();
      // IsEnergyNormalized and IsGenericMDL are not read, so they keep the values this instance
      // already held.
      EnablePBRMetallicFlakes = reader.ReadBoolean();
    }

    /// <summary>
    /// The layout is 16 bools, two ints, one bool, three ints and two bools. That is 39 bytes, with
    /// each bool one byte and each int four. Change it together with ReadBinaryData.
    /// </summary>
    public void WriteBinaryData(System.IO.BinaryWriter writer)
    {
      // The write order here is the read order in ReadBinaryData. Reordering, adding or removing a
      // field on one side only shifts every later value.
      writer.Write(EnableVertexColor);
      writer.Write(EnableEmissive);
      writer.Write(EnableDiffuse);
      writer.Write(EnableSpecular);
      writer.Write(EnableIBLDiffuse);
      writer.Write(EnablePRTDiffuse);
      writer.Write(EnableIBLSpecular);
      writer.Write(EnableCombinedFresnelSpecular);
      writer.Write(EnableClearCoatReflection);
      writer.Write(EnableClearCoatReflectionHighlight);
      writer.Write(EnableConstantBlendTransparency);
      writer.Write(EnableTransparency);
      writer.Write(EnableFresnelTransparency);
      writer.Write(EnableGroundShadow);
      writer.Write(EnableLightingShadow);
      writer.Write(DisableNormalCorrection);
      // Byte offsets: SpecialOutput at 16, PostProcessFilter at 20, EnablePostProcessingAdd at 24,
      // PostProcessStage at 25, PostProcessStagesCount at 29, LightingModel at 33, and the two PBR
      // flags at 37 and 38.
      writer.Write((int)SpecialOutput);
      writer.Write((int)PostProcessFilter);
      writer.Write(EnablePostProcessingAdd);
      writer.Write(PostProcessStage);
      writer.Write(PostProcessStagesCount);
      writer.Write((int)LightingModel);
      writer.Write(EnablePBR);
      writer.Write(EnablePBRMetallicFlakes);
    }

    /// <summary>
    /// The 42 members run from 0 to 41 and are written as raw ints. Any value other than None makes
    /// Equals skip the lighting tier and clears the lighting bits in GetHashCode.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum SpecialOutputEnum
    {
      None,
      PickId,
      PickIdFace,
      PickIdFaceCircle,
      Position,
      EyeShading,
      Normal,
      Tangent,
      LocalNormal,
      DiffuseMapCoordinate,
      SpecularMapCoordinate,
      TransparencyMapCoordinate,
      BumpMapCoordinate,
      AtlasMapCoordinate,
      AtlasMapCoordinateShowPosition,
      AtlasMapCoordinateShowNormal,
      Fresnel,
      AtlasMapCoordinateAsPosition,
      ShadowPass,
      ShadowPassDistance,
      ShadowColor,
      DepthRange,
      PickIdNormalDepth,
      GroundProjectionShadow,
      GroundProjectionUniformShadow,
      GroundProjectionDraw,
      White,
      Facing,
      NormalCoherence,
      Blank_Black,
      DepthOnly,
      VelocityOnly,
      Selection,
      BakedAO,
      BakedSH1,
      BakedSH2,
      BakedSH3,
      DiffuseSurface,
      FrontLightReflectance,
      RenderShadowWrite,
      RenderShadowWriteQ0,
      ClownTest
    }
  }
}
