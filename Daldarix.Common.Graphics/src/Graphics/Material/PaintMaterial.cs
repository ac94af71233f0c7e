/*
 * Models a non-metallic paint: a diffuse color under a clear coat. The coat thickness is the one
 * value behind Specularity, SpecularColor, ReflectionColor, IndexOfRefraction and Fresnel0, and
 * the coat roughness feeds Roughness and SpecularExponent. The description turns on diffuse,
 * image-based diffuse and clear coat reflection under Cook-Torrance lighting, with the highlight
 * following ShowClearcoatHighlight.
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
  public class PaintMaterial : UserMaterial
  {
    /// <summary>
    /// The default of 0.2 sits exactly where Specularity reaches 1, and it gives an index of
    /// refraction of 1.4.
    /// </summary>
    private float clearCoat = 0.2f;
    private Color3F diffuseColor = new Color3F(0.5f, 0.5f, 0.5f);
    private bool showClearcoatHighlight = true;
    private float clearcoatRoughness = 0.005f;

    public override string MaterialType
    {
      get
      {
        return "Paint";
      }
    }

    [Category("Behavior")]
    public Color3F DiffuseColor
    {
      get
      {
        return this.diffuseColor;
      }
      set
      {
        this.diffuseColor = value;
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
        // Clamped to zero from below; there is no upper bound.
        this.clearCoat = Math.Max(value, 0f);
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

    [Browsable(false)]
    [XmlIgnore]
    public float Specularity
    {
      get
      {
        // Ramps linearly up to a coat of 0.2, then stays flat at 1: a coat of 0.1 gives 0.5, and a
        // coat of 0.3 gives 1.
        return this.clearCoat > 0.2f ? 1.0f : (this.clearCoat * 5.0f);
      }
    }

    [Browsable(false)]
    [XmlIgnore]
    public float IndexOfRefraction
    {
      get
      {           
        // The setter inverts this mapping: an index of 1.5 stores a coat of 0.25, without the zero
        // clamp that ClearCoat applies.
        return 1f + (clearCoat * 2f);
      }
      set
      {
         this.clearCoat = (value - 1f)/2f;
      }
    }

    [Browsable(false)]
    [XmlIgnore]
    public float Fresnel0
    {
      get
      {
        var ior = IndexOfRefraction;
        // With the default index of 1.4, f = 0.4 / 2.4 ≈ 0.167 and the result is about 0.028.
        float f = (ior - 1) / (ior + 1);
        return f * f;
      }
    }

    public float CookTorranceFresnel0
    {
      get
      {
        // A constant that does not depend on the coat, unlike Fresnel0.
        return 0.05f;
      }
    }

    public float Roughness
    {
      get
      {
        return this.clearcoatRoughness;
      }
    }

    public float SpecularExponent
    {
      get
      {
        return ConvertFromRoughnessToSpecularExponent(this.Roughness);
      }
    }

    public Color3F SpecularColor
    {
      get
      {
        // The specular and reflection colors are the same grey, built from Specularity.
        return new Color3F(this.Specularity, this.Specularity, this.Specularity);
      }
    }

    public Color3F ReflectionColor
    {
      get
      {
        return new Color3F(this.Specularity, this.Specularity, this.Specularity);
      }
    }

    public float ClearcoatRoughness
    {
      get
      {
        return this.clearcoatRoughness;
      }
      set
      {
        this.clearcoatRoughness = value;
      }
    }

    public PaintMaterial()
    {
    }

    public override MaterialDescription GenerateMaterialHash()
    {
      // Sets the diffuse and clear coat reflection flags but not EnableSpecular or
      // EnableIBLSpecular, which MetallicPaintMaterial sets.
      return new MaterialDescription
      {
        EnableDiffuse = true, 
        EnableIBLDiffuse = true, 
        EnableClearCoatReflection = true, 
        EnableClearCoatReflectionHighlight = this.showClearcoatHighlight,
        LightingModel =  MaterialDescription.LightingModelEnum.CookTorrance
      };
    }

    public override Color4F GetPrimaryColoring()
    {
      return this.diffuseColor.ToColor4F();
    }

    public override string ToString()
    {
      return "Non-metallic Paint";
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
      return true;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }
      if (!(obj is PaintMaterial))
      {
        return false;
      }
      PaintMaterial lMat = (PaintMaterial)obj;
      // Compares all four stored fields with exact equality.
      return lMat.clearCoat == this.clearCoat && lMat.diffuseColor == this.diffuseColor && lMat.showClearcoatHighlight == this.showClearcoatHighlight && lMat.clearcoatRoughness == this.clearcoatRoughness;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}
