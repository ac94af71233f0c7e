/*
 * Models a painted surface with metal pigment under a clear coat. It stores base, edge, metal and
 * coat colors, a coverage, and several roughness and distribution values; the derived colors
 * multiply these together. Without flakes, metalCoverage splits the weight between the metal
 * specular and the base diffuse. With flakes, both get full weight, the lighting model changes,
 * and the image-based specular roughness comes from the flake angle distribution. The coat
 * thickness drives both IndexOfRefraction and ReflectionColor.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Material
{
  [Serializable]
  [Obfuscation(Exclude=true)]
  public class MetallicPaintMaterial : UserMaterial
  {
    /// <summary>
    /// The default of 0.1 gives an index of refraction of 1.2 and a reflection intensity of 0.5
    /// through the derived properties.
    /// </summary>
    private float clearCoat = 0.1f;
    private Color3F baseColor = new Color3F(0.5f, 0.5f, 0.5f);
    private Color3F baseEdgeColor = new Color3F(0.5f, 0.5f, 0.5f);
    private float baseEdgeBias = 2f;
    private Color3F metalColor = new Color3F(0.9f, 0.9f, 0.9f);
    private float metalCoverage = 0.2f;
    private float metalRoughness = 0.1f;
    private bool showClearcoatHighlight = true;
    private Color3F clearCoatColor = Color3F.White;
    private float clearCoatRoughness = 0.0055f;
    private float metalDistribution = 0.001f;
    private float metalFlakeAngleDistribution = 0.05f;

    /// <summary>
    /// Defaults to false, so a new instance uses the coverage split and the non-flaked lighting
    /// model.
    /// </summary>
    private bool enableFlakes;

    public override string MaterialType
    {
      get
      {
        return "Metallic Paint";
      }
    }

    [Category("Behavior")]
    public Color3F BaseColor
    {
      get
      {
        return this.baseColor;
      }
      set
      {
        this.baseColor = value;
      }
    }

    [Category("Behavior")]
    public Color3F BaseEdgeColor
    {
      get
      {
        return this.baseEdgeColor;
      }
      set
      {
        this.baseEdgeColor = value;
      }
    }

    [Category("Behavior")]
    public float BaseEdgeBias
    {
      get
      {
        return this.baseEdgeBias;
      }
      set
      {
        // Clamped to zero from below; ClearCoat and MetalRoughness are the only other setters here
        // that clamp.
        this.baseEdgeBias = Math.Max(value, 0f);
      }
    }

    [Category("Behavior")]
    public float ClearCoat
    {
      get
      {
        return this.clearCoat;
      }
      set
      {
        this.clearCoat = Math.Max(value, 0f);
      }
    }

    [Category("Behavior")]
    public Color3F ClearCoatColor
    {
      get
      {
        return this.clearCoatColor;
      }
      set
      {
        this.clearCoatColor = value;
      }
    }

    [Category("Behavior")]
    public Color3F MetalColor
    {
      get
      {
        return this.metalColor;
      }
      set
      {
        this.metalColor = value;
      }
    }

    [Category("Behavior")]
    public float MetalCoverage
    {
      get
      {
        return this.metalCoverage;
      }
      set
      {
        this.metalCoverage = value;
      }
    }

    [Category("Behavior")]
    public float MetalRoughness
    {
      get
      {
        return this.metalRoughness;
      }
      set
      {
        this.metalRoughness = Math.Max(value, 0f);
      }
    }

    public bool ShowClearcoatHighlight
    {
      get
      {
        return this.showClearcoatHighlight;
      }
      set
      {
        this.showClearcoatHighlight = value;
      }
    }

    public float ClearcoatRoughness
    {
      get
      {
        return this.clearCoatRoughness;
      }
      set
      {
        this.clearCoatRoughness = value;
      }
    }

    public bool EnableFlakes
    {
      get
      {
        return this.enableFlakes;
      }
      set
      {
        this.enableFlakes = value;
      }
    }

    public float MetalDistribution
    {
      get
      {
        return this.metalDistribution;
      }
      set
      {
        this.metalDistribution = value;
      }
    }

    public float MetalFlakeAngleDistribution
    {
      get
      {
        return this.metalFlakeAngleDistribution;
      }
      set
      {
        this.metalFlakeAngleDistribution = value;
      }
    }

    [Browsable(false)]
    [XmlIgnore]
    public float IndexOfRefraction
    {
      get
      {           
        // Coat thickness maps linearly to an index, so the default 0.1 gives 1.2. The setter
        // inverts this: an index of 1.5 stores a coat of 0.25, and that path does not pass through
        // the ClearCoat clamp.
        return 1f + (clearCoat * 2f);
      }
      set
      {
        this.clearCoat = ((value - 1f) / 2f);
      }
    }

    [Browsable(false)]
    [XmlIgnore]
    public float Fresnel0
    {
      get
      {
        // With the default index of 1.2, f = 0.2 / 2.2 ≈ 0.091 and the result is about 0.0083.
        var ior = IndexOfRefraction;
        float f = (ior - 1) / (ior + 1);
        return f * f;
      }
    }

    public float CookTorranceFresnel0
    {
      get
      {
        // A constant, unlike Fresnel0, which follows the coat.
        return 0.8f;
      }
    }

    public Color3F ReflectionColor
    {
      get
      {
        // Ramps linearly to full intensity at a coat of 0.2 and stays at 1 beyond it. A coat of
        // 0.1 gives 0.5, and 0.2 gives 0.2 × 5 = 1, so the two branches meet.
        float lSpecularity = this.clearCoat > 0.2f ? 1.0f : (this.clearCoat * 5.0f);
        return new Color3F(lSpecularity, lSpecularity, lSpecularity);
      }
    }

    public Color3F SpecularColor
    {
      get
      {
        // With the defaults and no flakes this is 0.9 × 0.2 × white = 0.18 per channel; with
        // flakes the coverage factor drops out and it becomes 0.9.
        return this.metalColor * (this.enableFlakes ? 1f : this.metalCoverage) * this.clearCoatColor;
      }
    }

    public Color3F DiffuseColor
    {
      get
      {
        // Uses the complement of the coverage, so without flakes the diffuse and specular weights
        // sum to one; the defaults give 0.5 × 0.8 = 0.4 per channel.
        return this.baseColor * (this.enableFlakes ? 1f : 1f - this.metalCoverage) * this.clearCoatColor;
      }
    }

    public Color3F DiffuseEdgeColor
    {
      get
      {
        return this.baseEdgeColor * (this.enableFlakes ? 1f : 1f - this.metalCoverage) * this.clearCoatColor;
      }
    }

    public float Roughness
    {
      get
      {
        // Returns the clear coat's roughness, not MetalRoughness, so SpecularExponent follows the
        // coat.
        return this.clearCoatRoughness;
      }
    }

    public float SpecularExponent
    {
      get
      {
        return ConvertFromRoughnessToSpecularExponent(this.Roughness);
      }
    }

    public MetallicPaintMaterial()
    {
    }

    public override MaterialDescription GenerateMaterialHash()
    {
      MaterialDescription lDescription = new MaterialDescription();
      lDescription.EnableDiffuse = true;
      lDescription.EnableIBLDiffuse = true;
      lDescription.EnableSpecular = true;
      lDescription.EnableIBLSpecular = true;
      lDescription.EnableClearCoatReflection = true;
      // The highlight can be switched off while the clear coat reflection itself stays on.
      lDescription.EnableClearCoatReflectionHighlight = showClearcoatHighlight;
      if (enableFlakes)
      {
        lDescription.LightingModel = MaterialDescription.LightingModelEnum.MetallicPaintFlaked;
      }
      else
      {
        lDescription.LightingModel = MaterialDescription.LightingModelEnum.MetallicPaint;
      }
      return lDescription;
    }

    public override Color4F GetPrimaryColoring()
    {
      return this.baseColor.ToColor4F();
    }

    public override float GetIBLSpecularRoughness()
    {
      // With flakes, the flake angle spread stands in for the metal roughness.
      if (this.enableFlakes)
      {
        return this.metalFlakeAngleDistribution;
      }
      return this.metalRoughness;
    }

    public override string ToString()
    {
      return "Metallic Paint";
    }

    public override bool CanUseDiffuseSurfaceMap()
    {
      return true;
    }

    public override bool CanUseSpecularSurfaceMap()
    {
      return true;
    }

    public override bool CanUseBumpMap()
    {
      return true;
    }

    public override bool CanUseTransparencyMap()
    {
      return false;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }
      if (!(obj is MetallicPaintMaterial))
      {
        return false;
      }
      MetallicPaintMaterial lMat = (MetallicPaintMaterial)obj;
      // Compares every stored field, including the flake settings, with exact equality.
      return lMat.clearCoat == this.clearCoat && lMat.baseColor == this.baseColor && lMat.baseEdgeColor == this.baseEdgeColor && lMat.baseEdgeBias == this.baseEdgeBias && lMat.metalColor == this.metalColor && lMat.metalCoverage == this.metalCoverage && lMat.metalRoughness == this.metalRoughness && lMat.clearCoatColor == this.clearCoatColor && lMat.showClearcoatHighlight == this.showClearcoatHighlight && lMat.clearCoatRoughness == this.clearCoatRoughness && lMat.metalDistribution == this.metalDistribution && lMat.metalFlakeAngleDistribution == this.metalFlakeAngleDistribution && lMat.enableFlakes == this.enableFlakes;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}
