using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Drawing.Pass
{
	/// <summary>
	/// This class stores information about a geometry sample
	/// </summary>
	public class GeometrySourcePoint
	{
		public Float3 Position { get; set; }
		public Float3 Normal { get; set; }
	}

	/// <summary>
	/// This class stores information about a geometry sample
	/// </summary>
	public class GeometryBakingPoint
	{
		public Int2 Texel { get; set; }
		public Float3 Position { get; set; }
		public Float3 Normal { get; set; }

		/// <summary>
		/// Equality and hash use only the texel, so points on the same texel count as duplicates
		/// whatever their position or normal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is GeometryBakingPoint)
			{
				GeometryBakingPoint entry = (GeometryBakingPoint)obj;
				return entry.Texel.Equals((object)Texel);
			}

			return false;
		}

		public override int GetHashCode()
		{
			return 23 ^ Texel.GetHashCode();
		}
	}
}
