/*
 * Checks SkyBuilder's 512 by 256 HDR output, three floats per texel in an equirectangular layout.
 * One test requires finite, non-negative values, with the brightest texel at the sun's position
 * and a redder horizon for a low sun. The other fills the image in two row bands and compares each
 * row's total with a single full generation.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.SunSky;
using Xunit;

namespace Daldarix.Tests.SunSky
{
	public class SkyBuilderTests
	{
		private const int Width = 512;
		private const int Height = 256;

		[Fact]
		public void NoonAndLowSunSkiesAreFiniteWithTheSunBrightestAndALowSunRedderAtTheHorizon()
		{
			// Directions are Y-up, as SkySettings takes them.
			Float3 noonSun = new Float3(0.2f, 1f, 0.1f);
			// The y component is small, so this sun sits just above the horizon.
			Float3 lowSun = new Float3(1f, 0.05f, 0.3f);

			float noonHorizonRedness = CheckSkyAndGetHorizonRedness(noonSun);
			float lowHorizonRedness = CheckSkyAndGetHorizonRedness(lowSun);

			Assert.True(lowHorizonRedness > noonHorizonRedness, "low sun " + lowHorizonRedness + ", noon " + noonHorizonRedness);
		}

		[Fact]
		public void ProgressiveFillInTwoBandsMatchesTheExactSkyRowByRow()
		{
			SkyBuilder builder = new SkyBuilder();
			builder.SetSettings(new SkySettings { SunDirection = new Float3(0.2f, 1f, 0.1f) });
			float[] exact = new float[Width * Height * 3];
			builder.GenerateDataHDR(Width, Height, exact);
			float[] progressive = new float[Width * Height * 3];
			for (int i = 0; i < progressive.Length; i++)
			{
				// Every value starts at -1, so a texel that neither band writes fails the
				// non-negative check below.
				progressive[i] = -1f;
			}

			// The second band starts inside a block, as the worker bands of the texture creator may.
			builder.GenerateDataHDR(0, 5, 2, Width, Height, progressive, () => false);
			// The two bands, rows 0 to 5 and 5 to Height, together cover every row once.
			builder.GenerateDataHDR(5, Height, 2, Width, Height, progressive, () => false);

			for (int y = 0; y < Height; y++)
			{
				float exactRow = 0f;
				float progressiveRow = 0f;
				for (int x = 0; x < Width; x++)
				{
					int i = (y * Width + x) * 3;
					Assert.True(progressive[i] >= 0f && progressive[i + 1] >= 0f && progressive[i + 2] >= 0f, "texel " + x + ", " + y + " is " + progressive[i]);
					exactRow += Sum(exact, i);
					progressiveRow += Sum(progressive, i);
				}
				// Each row's sum must lie within 5 percent of the exact row's sum, not match texel
				// by texel.
				Assert.InRange(progressiveRow, exactRow * 0.95f, exactRow * 1.05f);
			}
		}

		/// <summary>
		/// Generates the equirectangular HDR image (x = azimuth from 0 to 2 pi, y = elevation from
		/// +pi/2 down to -pi/2), checks it, and returns red over blue along the row 3 degrees above
		/// the horizon.
		/// </summary>
		private static float CheckSkyAndGetHorizonRedness(Float3 sunDirection)
		{
			SkyBuilder builder = new SkyBuilder();
			builder.SetSettings(new SkySettings { SunDirection = sunDirection });
			float[] rgb = new float[Width * Height * 3];
			builder.GenerateDataHDR(Width, Height, rgb);

			int brightest = 0;
			for (int i = 0; i < rgb.Length; i++)
			{
				if (float.IsNaN(rgb[i]) || float.IsInfinity(rgb[i]) || rgb[i] < 0f)
				{
					Assert.Fail("value " + rgb[i] + " at " + i);
				}
				// Only indices that start a texel are compared, by RGB sum. The strict comparison
				// keeps the first of equal maxima.
				if (i % 3 == 0 && Sum(rgb, i) > Sum(rgb, brightest))
				{
					brightest = i;
				}
			}

			Float3 sun = Float3.Normalize(sunDirection);
			// Azimuth is measured from +x toward +z and moved into 0 to 2 pi. For noon (0.2, 1,
			// 0.1): atan2(0.1, 0.2) ≈ 0.464 gives column ≈ 37.8; y ≈ 0.976 after normalizing gives
			// row ≈ 17.9.
			double azimuth = Math.Atan2(sun.z, sun.x);
			if (azimuth < 0)
			{
				azimuth += 2 * Math.PI;
			}
			double sunColumn = azimuth / (2 * Math.PI) * Width;
			double sunRow = (Math.PI / 2 - Math.Asin(sun.y)) / Math.PI * Height;
			int texel = brightest / 3;
			// Adding 0.5 compares the texel's centre, and the sun may lie up to 2 texels away on
			// each axis.
			Assert.InRange(texel % Width + 0.5, sunColumn - 2, sunColumn + 2);
			Assert.InRange(texel / Width + 0.5, sunRow - 2, sunRow + 2);

			// 87/180 of 256 is about 123.7, so row 123 is used.
			int row = (int)((90.0 - 3.0) / 180.0 * Height);
			float red = 0f;
			float blue = 0f;
			for (int x = 0; x < Width; x++)
			{
				red += rgb[(row * Width + x) * 3];
				blue += rgb[(row * Width + x) * 3 + 2];
			}
			return red / blue;
		}

		private static float Sum(float[] rgb, int index)
		{
			return rgb[index] + rgb[index + 1] + rgb[index + 2];
		}
	}
}
