/*
 * Describes a plain diffuse surface. Its one diffuse color feeds both the primary coloring and the
 * equality test, and a fixed description turns on diffuse and image-based diffuse lighting under
 * the Phong model.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.Material
{
  [Serializable]
  [Obfuscation(Exclude=true)]
  public class MatteMaterial : UserMaterial
  {
    /// <summary>
    /// Mid grey until set; the setter stores any value as given.
    /// </summary>
    private Color3F diffuseColor = new Color3F(0.5f, 0.5f, 0.5f);

    public override string MaterialType
    {
      get
      {
        return "Matte";
      }
    }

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

    /// <summary>
    /// The description is fixed and ignores the color, so two matte materials with different colors
    /// get equal descriptions.
    /// </summary>
    public override MaterialDescription GenerateMaterialHash()
    {
      return new MaterialDescription
      {
        EnableDiffuse = true, 
        EnableIBLDiffuse = true, 
        LightingModel =  MaterialDescription.LightingModelEnum.Phong
      };
    }

    public override Color4F GetPrimaryColoring()
    {
      return this.diffuseColor.ToColor4F();
    }

    public override string ToString()
    {
      return "Matte Material";
    }

    public override bool CanUseDiffuseSurfaceMap()
    {
      return true;
    }

    public override bool CanUseSpecularSurfaceMap()
    {
      return false;
    }

    public override bool CanUseBumpMap()
    {
      return true;
    }

    public override bool CanUseTransparencyMap()
    {
      return true;
    }

    /// <summary>
    /// Two matte materials are equal when their diffuse colors compare equal with ==; an instance
    /// of a type deriving from MatteMaterial also passes the type check.
    /// </summary>
    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }
      if (!(obj is MatteMaterial))
      {
        return false;
      }
      MatteMaterial lMat = (MatteMaterial)obj;
      return lMat.diffuseColor == diffuseColor;
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}
