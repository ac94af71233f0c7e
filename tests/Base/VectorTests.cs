/*
 * Checks Float3 polar conversion, in-place normalisation and Int2 text round-tripping.
 */
using System;
using Daldarix.Common.Base.Types;
using Xunit;

namespace Daldarix.Tests.Base
{
	public class VectorTests
	{
		[Fact]
		public void FromPolarIsYUpAndCalculateThetaAndPsiGiveItsAnglesBack()
		{
			// A latitude of π/2 points straight along +Y, so the longitude 0.3 has no effect and
			// the radius 2 becomes y.
			Float3 up = Float3.FromPolar(0.3f, (float)Math.PI / 2, 2f);
			Assert.True(up.Matches(new Float3(0f, 2f, 0f), 1e-5f), up.ToString());

			float longitude = 2.5f;
			float latitude = -0.7f;
			Float3 v = Float3.FromPolar(longitude, latitude, 3f);

			Assert.Equal(3f, v.Magnitude(), 4);
			// CalculateTheta and CalculatePsi invert FromPolar, returning the longitude and
			// latitude that were passed in.
			Assert.Equal(longitude, Float3.CalculateTheta(v), 4);
			Assert.Equal(latitude, Float3.CalculatePsi(v), 4);
		}

		[Fact]
		public void NormalizeScalesTheVectorInPlaceAndReturnsIt()
		{
			Float3 v = new Float3(3f, 0f, 4f);

			// The vector (3, 0, 4) has magnitude 5, so it becomes (0.6, 0, 0.8).
			Float3 returned = v.Normalize();

			Assert.True(v.Matches(new Float3(0.6f, 0f, 0.8f), 1e-6f), v.ToString());
			Assert.Equal(v, returned);
		}

		[Fact]
		public void Int2ParseReadsWhatToStringWrites()
		{
			Int2 resolution = new Int2(1920, -1080);

			Assert.Equal(resolution, Int2.Parse(resolution.ToString()));
			Int2 parsed;
			// Text that ToString would not write, such as "1920x1080", is refused through a false
			// result.
			Assert.False(Int2.TryParse("1920x1080", out parsed));
		}
	}
}
