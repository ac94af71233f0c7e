/*
 * Models a specular-only metal whose stored state is a specular color, a roughness and an index of
 * refraction, with the other properties derived from them. Fresnel0 and CookTorranceFresnel0 come
 * from the index of refraction. ReflectionColor, ClearcoatRoughness and GetIBLSpecularRoughness
 * return the stored color or roughness unchanged. The material description selects Cook-Torrance
 * lighting with specular and image-based specular terms, and no diffuse map is accepted.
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
  public class MetalMaterial : UserMaterial
  {
    private Color3F specularColor = new Color3F(0.6f, 0.6f, 0.6f);
    private float roughness = 0.05f;
    private float indexOfRefraction = 17.94427f;

    public override string MaterialType
    {
      get
      {
        return "Metal";
      }
    }

    [Category("Behavior")]
    public Color3F SpecularColor
    {
      get
      {
        return this.specularColor;
      }
      set
      {
        this.specularColor = value;
      }
    }

    [Category("Behavior")]
    public float Roughness
    {
      get
      {
        return this.roughness;
      }
      set
      {
        // Negative input is clamped to zero; there is no upper bound.
        this.roughness = Math.Max(value, 0.0f);
      }
    }

    public float SpecularExponent
    {
      get
      {
        // Reads through the clamped Roughness property, so the exponent follows any later
        // roughness change.
        return ConvertFromRoughnessToSpecularExponent(this.Roughness);
      }
    }

    [Category("Behavior")]
    public float IndexOfRefraction
    {
      get
      {
        return this.indexOfRefraction;
      }
      set
      {
        this.indexOfRefraction = value;
      }
    }

    [Browsable(false)]
    [XmlIgnore]
    public float Fresnel0
    {
      get
      {
        // Gives the reflectance at normal incidence, ((n - 1) / (n + 1))²: for n = 1.5, f = 0.5 /
        // 2.5 = 0.2 and the result is 0.04. The property is derived, so it is hidden from property
        // grids and XML.
        float ior = IndexOfRefraction;
        float f = (ior - 1) / (ior + 1);
        return f * f;
      }
    }

    public float CookTorranceFresnel0
    {
      get
      {
        return Fresnel0;
      }
    }
    
    public Color3F ReflectionColor
    {
      get
      {
        return specularColor;
      }
    }

    public float ClearcoatRoughness
    {
      get
      {
        return roughness;
      }
    }

    public MetalMaterial()
    {
    }

    public override MaterialDescription GenerateMaterialHash()
    {
      return new MaterialDescription()
      {
        EnableSpecular = true,
        EnableIBLSpecular = true,
        LightingModel = MaterialDescription.LightingModelEnum.CookTorrance,
        EnableCombinedFresnelSpecular = true
      };
    }

    public override float GetIBLSpecularRoughness()
    {
      return this.roughness;
    }

    public override Color4F GetPrimaryColoring()
    {
      return this.specularColor.ToColor4F();
    }

    public override string ToString()
    {
      return "Metal Material";
    }

    public override bool CanUseDiffuseSurfaceMap()
    {
      return false;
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
      if (!(obj is MetalMaterial))
      {
        return false;
      }
      MetalMaterial lMat = (MetalMaterial)obj;
      // Compares all three stored fields with exact float equality, so roughness values that
      // differ only by rounding make the materials unequal.
      return lMat.roughness == this.roughness && lMat.specularColor == this.specularColor && lMat.indexOfRefraction == this.indexOfRefraction;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}
