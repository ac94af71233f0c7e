/*
 * Holds per-channel gain and bias, defaulting to gain 1 and bias 0. Both matrices are diagonal
 * scales, by the gain or its reciprocal, and bias is not used.
 */
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Image
{
	public class SpheronWhiteBalance
	{
		public Float3 ColorGain { get; set; } = new Float3(1.0f, 1.0f, 1.0f);

		public Float3 ColorBias { get; set; } = Float3.Origin;

		public Matrix33 GenerateColorMatrix()
		{
			return Matrix33.Scale(ColorGain);
		}

		public Matrix33 GenerateInverseColorMatrix()
		{
			return Matrix33.Scale(new Float3(1.0f / ColorGain.X, 1.0f / ColorGain.Y, 1.0f / ColorGain.Z));
		}
	}
}
