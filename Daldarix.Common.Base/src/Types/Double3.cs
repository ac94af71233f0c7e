using System;
using System.Globalization;

namespace Daldarix.Common.Base.Types
{
	[Serializable]
	public struct Double3
	{
		public double x;
		public double y;
		public double z;

		public Double3(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Double3(Float3 v)
		{
			x = v.x;
			y = v.y;
			z = v.z;
		}

		/// <summary>
		/// Returns v scaled to unit length; a zero vector gives NaN components.
		/// </summary>
		public static Double3 Normalize(Double3 v)
		{
			double inv = 1.0 / Math.Sqrt(v.x * v.x + v.y * v.y + v.z * v.z);
			return new Double3(v.x * inv, v.y * inv, v.z * inv);
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", x, y, z);
		}
	}
}
