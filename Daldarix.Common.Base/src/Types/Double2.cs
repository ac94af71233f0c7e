/*
 * A pair of doubles whose X and Y properties read and write the public x and y fields directly.
 */
using System;

namespace Daldarix.Common.Base.Types
{
	[Serializable]
	public struct Double2
	{
		public double x;
		public double X { get { return x; } set { x = value; } }
		public double y;
		public double Y { get { return y; } set { y = value; } }

		public Double2(double x, double y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
