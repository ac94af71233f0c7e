/*
 * Holds the resolution and mip-map flag of a procedurally generated texture, compares two
 * instances by those values, and copies an instance with a shallow member copy.
 */
namespace Daldarix.Common.Graphics.Direct3DWrapper;

using System;

using System.ComponentModel;
using Daldarix.Common.Base.Types;

[Serializable]
[TypeConverter(typeof(ExpandableObjectConverter))]
public class ProceduralTextureData : ICloneable
{
	private bool generateMipMaps;

	/// <summary>
	/// Defaults to 1 by 1, so an instance made with the parameterless constructor still has a
	/// nonzero size.
	/// </summary>
	private Int2 res = new Int2(1, 1);

	public ProceduralTextureData()
	{
	}

	public ProceduralTextureData(Int2 res)
	{
		this.res = res;
	}

	public ProceduralTextureData(Int2 res, bool mip)
	{
		this.res = res;
		generateMipMaps = mip;
	}

	public Int2 Res
	{
		get
		{
			return res;
		}
		set
		{
			res = value;
		}
	}

	public bool GenerateMipMaps
	{
		get
		{
			return generateMipMaps;
		}
		set
		{
			generateMipMaps = value;
		}
	}

	/// <summary>
	/// Equal only when both resolution components and the mip-map flag match; null or any object
	/// that is not a ProceduralTextureData fails the is check and returns false.
	/// </summary>
	public override bool Equals(object obj)
	{
		if (!(obj is ProceduralTextureData))
		{
			return false;
		}
		ProceduralTextureData proceduralTextureData = obj as ProceduralTextureData;
		if (proceduralTextureData.res.x != res.x)
		{
			return false;
		}
		if (proceduralTextureData.res.y != res.y)
		{
			return false;
		}
		if (proceduralTextureData.generateMipMaps != generateMipMaps)
		{
			return false;
		}
		return true;
	}

	public override int GetHashCode()
	{
		// Hashes the same three values that Equals compares, so equal instances always get equal
		// hashes.
		return res.x.GetHashCode() ^ res.y.GetHashCode() ^ generateMipMaps.GetHashCode();
	}

	public virtual object Clone()
	{
		// MemberwiseClone copies the fields one by one and runs no constructor.
		return MemberwiseClone();
	}
}
