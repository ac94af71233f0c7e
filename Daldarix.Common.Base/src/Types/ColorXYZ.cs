using System;

namespace Daldarix.Common.Base.Types
{
	/// <summary>
	/// CIE XYZ tristimulus colour, as ICC profiles store white points, black points and matrix
	/// columns. Y is the luminance.
	/// </summary>
	[Serializable]
	public struct ColorXYZ
	{
		public float X;
		public float Y;
		public float Z;

		public ColorXYZ(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}
	}
}
