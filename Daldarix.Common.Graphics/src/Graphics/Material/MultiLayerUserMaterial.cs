/*
 * Describes a material built from other materials referenced by Guid, with lists of blend
 * operations and destination blends alongside them. It has no colors or lighting switches of its
 * own: the description is empty, the primary coloring is black, and it always reports itself as
 * transparent. Clone copies the three lists so a clone can be edited independently, and equality
 * is by reference.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.Common.Graphics.Material
{
  [Serializable]
  [Obfuscation(Exclude=true)]
  public class MultiLayerUserMaterial : UserMaterial
  {
    /// <summary>
    /// The setters store the given list reference, so a caller that keeps its list shares it with
    /// the material.
    /// </summary>
    private List<Guid> materialSequence = new List<Guid>();

    private List<BlendOperation> blendSequence = new List<BlendOperation>();

    private List<Blend> destinationBlend = new List<Blend>();

    public override string MaterialType
    {
      get
      {
        return "Multi Layer";
      }
    }

    public List<Guid> MaterialSequence
    {
      get
      {
        return this.materialSequence;
      }
      set
      {
        this.materialSequence = value;
      }
    }

    public List<BlendOperation> BlendSequence
    {
      get
      {
        return this.blendSequence;
      }
      set
      {
        this.blendSequence = value;
      }
    }

    public List<Blend> DestinationBlend
    {
      get
      {
        return this.destinationBlend;
      }
      set
      {
        this.destinationBlend = value;
      }
    }

    public override MaterialDescription GenerateMaterialHash()
    {
      // Returns a default description; this class sets no flags on it.
      return new MaterialDescription();
    }

    public override bool IsTransparent()
    {
      return true;
    }

    public override Color4F GetPrimaryColoring()
    {
      return Color4F.Black;
    }

    public override string ToString()
    {
      return "Multi-Layer Material";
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

    public override object Clone()
    {
      // The lists are rebuilt after the base clone so the clone never shares a list with this
      // instance; a null list here becomes an empty list in the clone.
      MultiLayerUserMaterial clone = base.Clone() as MultiLayerUserMaterial;
      clone.blendSequence = new List<BlendOperation>();
      if (blendSequence != null)
      {
        clone.blendSequence.AddRange(blendSequence);
      }
      clone.destinationBlend = new List<Blend>();
      if (destinationBlend != null)
      {
        clone.destinationBlend.AddRange(destinationBlend);
      }
      clone.materialSequence = new List<Guid>();
      if (materialSequence != null)
      {
        clone.materialSequence.AddRange(materialSequence);
      }
      return clone;
    }

    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }
      if (!(obj is MultiLayerUserMaterial))
      {
        return false;
      }
      // Uses reference equality, so two separate instances with identical lists are still unequal.
      return ReferenceEquals(this, obj);
    }

    public override int GetHashCode()
    {
      return base.GetHashCode();
    }
  }
}
