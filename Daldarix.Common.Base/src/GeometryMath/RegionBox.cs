using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Base.GeometryMath
{
	/// <summary>
	/// Axis-aligned 2D bounds of a geometric object, kept as min and max corners.
	/// </summary>
	[Serializable]
	public struct RegionBox
	{
		public Float2 min;
		public Float2 max;
	}
}
