using System.Collections.Generic;

namespace Daldarix.Common.Base.Maths
{
	/// <summary>
	/// Orders floats by value; used to keep the keys of sorted time tables.
	/// </summary>
	public class FloatComparer : IComparer<float>
	{
		public int Compare( float x, float y )
		{
			return x.CompareTo( y );
		}
	}
}
