/*
 * Renders a sky image from a SkySettings. SetSettings derives and caches the sun, sky-model,
 * ground and tone values, and the generate methods only read that state, so their output reflects
 * the last SetSettings call. Its precompute steps run sun, then sky, then ground, because each
 * step reads fields the one before it writes. GenerateColor maps a texel to a view direction, adds
 * the sun disk to the sky model, blends toward the ground below the horizon, tonemaps, applies a
 * night floor and scales. The GenerateDataHDR overloads write these colors into an interleaved RGB
 * float array, either per texel or by filling blocks from their corner colors.
 */
using System;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.SunSky;

public class SkyBuilder
{
	/// <summary>
	/// With one sample, the sun-disk supersampling grid is 1×1: sqrt(1) = 1 sample per axis, spaced
	/// one texel apart.
	/// </summary>
	public const int SunSamples = 1;

	private float _sunDiskIntensity;

	private float _sunDiskScale;

	private float _sunGlowIntensity;

	private float _redBlueShift;

	private float _horizonBlur;

	/// <summary>
	/// Reciprocal of _horizonBlur; the ground-blend weight is -z times this. With the default 0.1
	/// setting the blur is 0.01, so this is 100.
	/// </summary>
	private float _horizonBlurInv;

	/// <summary>
	/// Per-channel factor that brings sky and ground colors into output units; it already includes
	/// SkySettings.Multiplier.
	/// </summary>
	private Color3F _rgbUnitScale;

	private Color3F _groundColor;

	private Color3F _nightColor;

	private float _gridSamples;

	private float _gridStep;

	private float _invSamples;

	/// <summary>
	/// Holds the setting divided by 10. It is subtracted from each direction's z before
	/// renormalizing, which moves the horizon.
	/// </summary>
	private float _horizonHeight;

	/// <summary>
	/// Haze value read by the sky and sun models; SetSettings keeps it at 2 or more.
	/// </summary>
	private float _currentHaze;

	private float _currentSaturation;

	/// <summary>
	/// Set to π times SkySettings.PostMultiplier by SetSettings, and applied last to every
	/// generated color.
	/// </summary>
	private float _postMultiplier = 1f;

	/// <summary>
	/// Dims the sky and ground when the sun is below the horizon; it is 1 otherwise.
	/// </summary>
	private float _sunScale = 1f;

	private Color3F _sunColor;

	private Float3 _sunDirection;

	/// <summary>
	/// Copy of the sun direction whose z is replaced by 0.001 when lower and then renormalized. The
	/// sky model and the sun color use it, so they are evaluated just above the horizon.
	/// </summary>
	private Float3 _sunDirectionClamped;

	/// <summary>
	/// Distance inside the sun disk where the haze ramp starts; distance is 0 at the disk edge and
	/// 10 at its centre. _sunRangeHazeEnd sets where the ramp ends.
	/// </summary>
	private const float _sunRangeHazeStart = 8.5f;

	private float _sunRangeHazeEnd;

	private float _sunRangeHazeRatio;

	/// <summary>
	/// Angular radius in radians, compared with Acos of a dot product; only directions inside it
	/// get disk and glow light.
	/// </summary>
	private float _sunDiskRadius;

	private float _sunDiskRadiusInv;

	/// <summary>
	/// Sky brightness at the zenith; _skyLuminancePolynomial scales it for every other direction.
	/// </summary>
	private float _skyZenithLuminance;

	private SkyPolynomial _skyLuminancePolynomial;

	/// <summary>
	/// Zenith chromaticity x and y. ComputeSkyCIE scales them per direction by the two zenith
	/// polynomials.
	/// </summary>
	private float _skyZenithX;

	private float _skyZenithY;

	private SkyPolynomial _skyZenithPolynomialX;

	private SkyPolynomial _skyZenithPolynomialY;

	public float HorizonHeight => _horizonHeight;

	public float HorizonBlur => _horizonBlur;

	public float HorizonBlurInv => _horizonBlurInv;

	public Float3 SunDirection => _sunDirection;

	public Float3 SunDirectionClamped => _sunDirectionClamped;

	public float SkyZenithLuminance => _skyZenithLuminance;

	public float CurrentHaze => _currentHaze;

	public float SunScale => _sunScale;

	public Color3F SunColor => _sunColor;

	public Color3F RgbUnitScale => _rgbUnitScale;

	public float SunDiskRadius => _sunDiskRadius;

	public float SunDiskRadiusInv => _sunDiskRadiusInv;

	public float SunGlowIntensity => _sunGlowIntensity;

	public float SunRangeHazeStart => _sunRangeHazeStart;

	public float SunRangeHazeEnd => _sunRangeHazeEnd;

	public float SunRangeHazeRatio => _sunRangeHazeRatio;

	public float SunDiskIntensity => _sunDiskIntensity;

	public Color3F GroundColor => _groundColor;

	public float CurrentSaturation => _currentSaturation;

	public float RedBlueShift => _redBlueShift;

	public Color3F NightColor => _nightColor;

	public float SkyZenithX => _skyZenithX;

	public float SkyZenithY => _skyZenithY;

	public float PostMultiplier => _postMultiplier;

	public float SkyLuminancePolynomialComputeCoeff1 => _skyLuminancePolynomial.coeff1;

	public float SkyLuminancePolynomialComputeCoeff2 => _skyLuminancePolynomial.coeff2;

	public float SkyLuminancePolynomialComputeCoeff3 => _skyLuminancePolynomial.coeff3;

	public float SkyLuminancePolynomialComputeCoeff4 => _skyLuminancePolynomial.coeff4;

	public float SkyLuminancePolynomialComputeCoeff5 => _skyLuminancePolynomial.coeff5;

	public float SkyZenithPolynomialXComputeCoeff1 => _skyZenithPolynomialX.coeff1;

	public float SkyZenithPolynomialXComputeCoeff2 => _skyZenithPolynomialX.coeff2;

	public float SkyZenithPolynomialXComputeCoeff3 => _skyZenithPolynomialX.coeff3;

	public float SkyZenithPolynomialXComputeCoeff4 => _skyZenithPolynomialX.coeff4;

	public float SkyZenithPolynomialXComputeCoeff5 => _skyZenithPolynomialX.coeff5;

	public float SkyZenithPolynomialYComputeCoeff1 => _skyZenithPolynomialY.coeff1;

	public float SkyZenithPolynomialYComputeCoeff2 => _skyZenithPolynomialY.coeff2;

	public float SkyZenithPolynomialYComputeCoeff3 => _skyZenithPolynomialY.coeff3;

	public float SkyZenithPolynomialYComputeCoeff4 => _skyZenithPolynomialY.coeff4;

	public float SkyZenithPolynomialYComputeCoeff5 => _skyZenithPolynomialY.coeff5;

	/// <summary>
	/// Copies the settings and rebuilds all derived state. The three Precompute calls at the end
	/// must keep their order.
	/// </summary>
	public void SetSettings(SkySettings settings)
	{
		_sunDiskIntensity = settings.SunDiskIntensity;
		_sunDiskScale = settings.SunDiskScale;
		_sunGlowIntensity = settings.SunGlowIntensity;
		_redBlueShift = settings.RedBlueShift;
		_nightColor = settings.NightColor;
		// Sets the sun-disk supersampling grid: side length, step between samples, and the weight
		// given to each sample.
		_gridSamples = (float)Math.Sqrt(SunSamples);
		_gridStep = 1f / _gridSamples;
		_invSamples = 1f;
		_rgbUnitScale = settings.RgbUnitConversion;
		// A negative red component in the conversion selects a fixed scale for all three channels,
		// before Multiplier is applied.
		if (_rgbUnitScale.R < 0f)
		{
			_rgbUnitScale.R = _rgbUnitScale.G = _rgbUnitScale.B = 12E-06f;
		}
		_rgbUnitScale *= settings.Multiplier;
		// Blur is floored at 0.01 before the divide by 10, so the inverse below stays finite.
		_horizonBlur = Math.Max(settings.HorizonBlur, 0.01f) / 10f;
		_horizonBlurInv = 1f / _horizonBlur;
		_horizonHeight = settings.HorizonHeight / 10f;
		// Haze is offset by 2 and never drops below 2. The default 0.2 becomes 2.2, and any
		// negative setting becomes 2.
		_currentHaze = 2f + settings.Haze;
		if (_currentHaze < 2f)
		{
			_currentHaze = 2f;
		}
		// Saturation depends on haze, so it is computed after the clamp above.
		_currentSaturation = AdjustSaturation(settings.Saturation, _currentHaze);
		_postMultiplier = settings.PostMultiplier * (float)Math.PI;
		// Sun values come first because the sky step reads the adjusted _sunDirection. The ground
		// step comes last because it runs the sky model and reads _sunColor, _sunScale and
		// _rgbUnitScale.
		PrecomputeSunValues(settings.SunDirection, _horizonHeight, _currentHaze);
		PrecomputeSkyValues(_sunDirection, _currentHaze);
		PrecomputeGroundColor(settings.GroundColor, _sunColor, _sunDirection, _sunScale);
	}

	/// <summary>
	/// Reports whether a texel needs exact evaluation. Below the horizon, that means it lies inside
	/// the blur band; above it, that it lies inside the sun disk. Unlike GenerateColor, it samples
	/// the texel's corner point, with no half-texel offset.
	/// </summary>
	public bool IsSunDiskOrHorizon(int x, int y, float texelWidth, float texelHeight)
	{
		Float3 direction = GetDirection((float)x * texelWidth, (float)y * texelHeight);
		float z = direction.z;
		if (z <= 0f)
		{
			// With an inverse blur of 100, z = -0.005 gives 0.5 and counts as inside the band; z =
			// -0.02 gives 2 and does not.
			return 0f - z * _horizonBlurInv < 1f;
		}
		return SMath.FastAcos(SMath.Dot(direction, _sunDirection)) < _sunDiskRadius;
	}

	/// <summary>
	/// Computes the final color of one texel from the state built by SetSettings.
	/// </summary>
	public Color3F GenerateColor(int x, int y, float texelWidth, float texelHeight)
	{
		Float3 dir = GetDirection(x, y, texelWidth, texelHeight);
		float z = dir.z;
		// Fraction of ground in the blend. It is negative above the horizon and capped at 1 one
		// blur width below it. With an inverse of 100, z = -0.005 gives 0.5.
		float groundBlend = (0f - z) * _horizonBlurInv;
		if (groundBlend > 1f)
		{
			groundBlend = 1f;
		}
		Color3F color = default(Color3F);
		// The sky is skipped only for texels entirely on the ground, where the ground would
		// replace it fully.
		if (z > 0f || groundBlend != 1f)
		{
			Float3 unclampedDir = dir;
			// The sky polynomials divide by z, so directions at or below the horizon are lifted to
			// z = 0.001. The sun disk still uses the unclamped direction.
			if (dir.z < 0.001f)
			{
				dir.z = 0.001f;
				dir = SMath.NormalizeFast(dir);
			}
			// The sky uses the clamped sun direction and is scaled by _sunScale, so it dims as the
			// sun sets. The disk uses the true sun direction.
			Color3F skyColor = ComputeSkyColor(dir, _sunDirectionClamped);
			skyColor *= _sunScale;
			skyColor += _sunColor * ComputeSunDiskFactor(unclampedDir, _sunDirection);
			// Converted to output units here so the sky matches _groundColor, which carries the
			// same factor.
			color.R = skyColor.R * _rgbUnitScale.R;
			color.G = skyColor.G * _rgbUnitScale.G;
			color.B = skyColor.B * _rgbUnitScale.B;
		}
		float nightFactor = 1f;
		// Below the horizon the color moves toward _groundColor by the smoothed blend weight.
		// nightFactor shrinks by that same weight, so the night floor fades out on full ground.
		if (z <= 0f)
		{
			if (_horizonBlur > 0f)
			{
				groundBlend = SMath.Smoothstep(0f, 1f, 1f, groundBlend);
				color = color * (1f - groundBlend) + _groundColor * groundBlend;
				nightFactor = 1f - groundBlend;
			}
			else
			{
				color = _groundColor;
				nightFactor = 0f;
			}
		}
		// Tonemapping runs before the night floor, so saturation and the red-blue shift do not
		// change the floor.
		ColorTonemap(ref color, _currentSaturation, _redBlueShift);
		// Each channel is raised to at least the night color times nightFactor.
		if (nightFactor > 0f)
		{
			Color3F nightMinimum = _nightColor;
			nightMinimum *= nightFactor;
			if (color.R < nightMinimum.R)
			{
				color.R = nightMinimum.R;
			}
			if (color.G < nightMinimum.G)
			{
				color.G = nightMinimum.G;
			}
			if (color.B < nightMinimum.B)
			{
				color.B = nightMinimum.B;
			}
		}
		// Applied last, after tonemapping and the night floor.
		color *= _postMultiplier;
		return color;
	}

	/// <summary>
	/// Fills the whole image; data holds width × height RGB triples, row by row.
	/// </summary>
	public void GenerateDataHDR(int width, int height, float[] data)
	{
		GenerateDataHDR(0, height, width, height, data);
	}

	/// <summary>
	/// Fills rows from startY up to, but not including, endY, computing every texel exactly.
	/// </summary>
	public void GenerateDataHDR(int startY, int endY, int width, int height, float[] data)
	{
		// Checks the channel count by integer division of the array length by the pixel count; for
		// example, a 4×2 image needs 24 floats.
		if (data.Length / (width * height) != 3)
		{
			throw new ArgumentException("Invalid number of channels for image");
		}
		// Each row holds width RGB triples, so texel (j, i) starts at i·3·width + 3j.
		int stride = 3 * width;
		float texelWidth = 1f / (float)width;
		float texelHeight = 1f / (float)height;
		for (int i = startY; i < endY; i++)
		{
			int rowOffset = i * stride;
			for (int j = 0; j < width; j++)
			{
				Color3F color = GenerateColor(j, i, texelWidth, texelHeight);
				int index = rowOffset + j * 3;
				data[index] = color.R;
				data[index + 1] = color.G;
				data[index + 2] = color.B;
			}
		}
	}

	/// <summary>
	/// Fills rows startY to endY-1 in skyStep × skyStep blocks. Corner texels on each block's top
	/// and bottom rows are computed exactly and stored in data, and the texels between them come
	/// from SMath.Blerp over the four corners. A block is evaluated per texel instead when any
	/// corner is in the sun disk or the horizon band, or when the block has no height. stopFunc is
	/// checked after each row.
	/// </summary>
	public void GenerateDataHDR(int startY, int endY, int skyStep, int width, int height, float[] data, Func<bool> stopFunc)
	{
		float invBlockArea = 1f / (float)(skyStep * skyStep);
		int stride = 3 * width;
		float texelWidth = 1f / (float)width;
		float texelHeight = 1f / (float)height;
		Color3F bottomLeft = default(Color3F);
		Color3F bottomRight = default(Color3F);
		Color3F topLeft = default(Color3F);
		Color3F topRight = default(Color3F);
		for (int i = startY; i < endY; i++)
		{
			// top is i rounded down to a multiple of skyStep, and bottom is the next multiple
			// clamped to the last row. With skyStep 4 and height 10, i = 6 gives top 4 and bottom
			// 8; i = 9 gives top 8 and bottom 9.
			int top = i / skyStep * skyStep;
			int rowOffset = i * stride;
			int topOffset = top * stride;
			int bottom = top + skyStep;
			if (bottom >= height)
			{
				bottom = height - 1;
			}
			int bottomOffset = bottom * stride;
			int rowInBlock = i % skyStep;
			// Corner rows are generated only on a block's first row or on the first row of the
			// range; later rows read them back from data. This way a range that starts mid-block
			// still has its corners.
			if (rowInBlock == 0 || i == startY)
			{
				topLeft = GenerateColor(0, top, texelWidth, texelHeight);
				bottomLeft = GenerateColor(0, bottom, texelWidth, texelHeight);
				SetColor(topLeft, topOffset, data);
				SetColor(bottomLeft, bottomOffset, data);
			}
			// Flags for the column-0 corners. Each later block reuses its left flags from the
			// previous block's right corners.
			bool topSpecial = IsSunDiskOrHorizon(0, top, texelWidth, texelHeight);
			bool bottomSpecial = IsSunDiskOrHorizon(0, bottom, texelWidth, texelHeight);
			// Reads back the column-0 corners; at the first block they are shifted into topLeft
			// and bottomLeft.
			topRight = GetColor(topOffset, data);
			bottomRight = GetColor(bottomOffset, data);
			bool canInterpolate = false;
			int left = 0;
			int right = 0;
			// Recomputed for each row, because bottom - top shrinks on the last block row.
			float blockInvArea = 1f / (float)(skyStep * (bottom - top));
			for (int j = 0; j < width; j++)
			{
				// At each block start, the previous right corners become the left ones and the new
				// right column is found.
				if (j % skyStep == 0)
				{
					left = j;
					right = left + skyStep;
					// The last block is narrowed to end on the final column, and its area is
					// recomputed. With width 10 and skyStep 4, the block starting at column 8 ends
					// at 9, one column wide.
					if (right >= width)
					{
						right = width - 1;
						blockInvArea = 1f / (float)((right - left) * (bottom - top));
					}
					// A last block row of a single texel has no height to interpolate over.
					canInterpolate = bottom > top;
					canInterpolate &= !topSpecial;
					canInterpolate &= !bottomSpecial;
					topSpecial = IsSunDiskOrHorizon(right, top, texelWidth, texelHeight);
					canInterpolate &= !topSpecial;
					bottomSpecial = IsSunDiskOrHorizon(right, bottom, texelWidth, texelHeight);
					canInterpolate &= !bottomSpecial;
					topLeft = topRight;
					bottomLeft = bottomRight;
					// Right corners are generated and stored only on rows that generate corner
					// rows; other rows read them from data below.
					if (rowInBlock == 0 || i == startY)
					{
						topRight = GenerateColor(right, top, texelWidth, texelHeight);
						bottomRight = GenerateColor(right, bottom, texelWidth, texelHeight);
						SetColor(topRight, topOffset + right * 3, data);
						SetColor(bottomRight, bottomOffset + right * 3, data);
						// On a block's first row the first texel of each block is skipped, since
						// it is itself a corner already written.
						if (rowInBlock == 0)
						{
							continue;
						}
					}
					// Reads back the right corners, whether they were just written or stored by an
					// earlier row of this block.
					topRight = GetColor(topOffset + right * 3, data);
					bottomRight = GetColor(bottomOffset + right * 3, data);
				}
				int index = rowOffset + j * 3;
				if (!canInterpolate)
				{
					SetColor(GenerateColor(j, i, texelWidth, texelHeight), index, data);
				}
				else
				{
					SetColor(SMath.Blerp(topLeft, topRight, bottomLeft, bottomRight, left, right, top, bottom, blockInvArea, j, i), index, data);
				}
			}
			// A true result leaves the remaining rows unwritten.
			if (stopFunc())
			{
				break;
			}
		}
	}

	/// <summary>
	/// Reads and writes one RGB triple starting at a float offset in data.
	/// </summary>
	private static Color3F GetColor(int src, float[] data)
	{
		return new Color3F(data[src], data[src + 1], data[src + 2]);
	}

	private static void SetColor(Color3F color, int dst, float[] data)
	{
		data[dst] = color.R;
		data[dst + 1] = color.G;
		data[dst + 2] = color.B;
	}

	/// <summary>
	/// Maps normalized image coordinates to a unit view direction. x covers a full turn of azimuth,
	/// and y maps to an angle running from π/2 at y = 0, through 0 at y = 0.5, to -π/2 at y = 1.
	/// AdjustDirection then re-orients and shifts the result.
	/// </summary>
	private Float3 GetDirection(float x, float y)
	{
		float phi = x * 2f * (float)Math.PI;
		float theta = (float)Math.PI / 2f - (float)Math.PI * y;
		Float3 dir = Float3.FromPolar(phi, theta, 1f);
		AdjustDirection(ref dir, _horizonHeight);
		return dir;
	}

	/// <summary>
	/// Samples the texel's centre by adding half a texel to each index.
	/// </summary>
	private Float3 GetDirection(int x, int y, float texelWidth, float texelHeight)
	{
		return GetDirection(((float)x + 0.5f) * texelWidth, ((float)y + 0.5f) * texelHeight);
	}

	/// <summary>
	/// Swaps y and z so that z becomes the axis the rest of the class treats as up, with z ≤ 0
	/// counting as ground. When a horizon height is set, it then lowers every direction by that
	/// height and renormalizes, so a direction whose swapped z equals the height becomes
	/// horizontal.
	/// </summary>
	private void AdjustDirection(ref Float3 dir, float horizonHeight)
	{
		float z = dir.z;
		dir.z = dir.y;
		dir.y = z;
		if (horizonHeight != 0f)
		{
			dir.z -= horizonHeight;
			dir = SMath.NormalizeFast(dir);
		}
	}

	/// <summary>
	/// Sets the ground to the given color multiplied by sky and sun light. The sky part is a sum
	/// over the upper hemisphere in 0.2-radian steps: 32 azimuth by 8 polar samples, each weighted
	/// by cosθ·sinθ.
	/// </summary>
	private void PrecomputeGroundColor(Color3F groundColor, Color3F sunColor, Float3 sunDir, float sunScale)
	{
		_groundColor = groundColor;
		Color3F skyIrradiance = new Color3F(0f, 0f, 0f);
		for (float phi = 0f; phi < 2f * (float)Math.PI; phi += 0.2f)
		{
			float sinPhi = (float)Math.Sin(phi);
			float cosPhi = (float)Math.Cos(phi);
			for (float theta = 0f; theta < (float)Math.PI / 2f; theta += 0.2f)
			{
				float sinTheta = (float)Math.Sin(theta);
				float cosTheta = (float)Math.Cos(theta);
				Float3 dir = new Float3(sinTheta * cosPhi, sinTheta * sinPhi, cosTheta);
				skyIrradiance += ComputeSkyColor(dir, sunDir) * cosTheta * sinTheta;
			}
		}
		skyIrradiance *= 0.012732395f;
		// Ground is lit by the sky plus direct sun scaled by its elevation; a sun below the
		// horizon adds no direct light.
		_groundColor *= (skyIrradiance + sunColor * Math.Max(sunDir.z, 0f)) * _rgbUnitScale;
		// Scaled by _sunScale, so the ground darkens along with the sky as the sun goes below the
		// horizon.
		_groundColor *= sunScale;
	}

	/// <summary>
	/// Normalizes and re-orients the sun direction, then derives the clamped copy and the dimming
	/// scale for a low sun. It then sets the disk and haze ranges and the sun color, and it reads
	/// _sunDiskScale, so SetSettings copies that first.
	/// </summary>
	private void PrecomputeSunValues(Float3 sunDir, float horizonHeight, float haze)
	{
		_sunScale = 1f;
		_sunDirection = sunDir;
		_sunDirection = SMath.Normalize(_sunDirection);
		AdjustDirection(ref _sunDirection, horizonHeight);
		_sunDirectionClamped = _sunDirection;
		// A sun below z = 0.001 keeps its true direction for the disk, but the sky model and sun
		// color get a clamped copy.
		if (_sunDirection.z < 0.001f)
		{
			if (_sunDirection.z < 0f)
			{
				// Below the horizon the scale falls with depth: z = -0.2 gives 0.8, and z = -1
				// gives 0.
				_sunScale = 1f + _sunDirection.z;
				if (_sunScale < 0f)
				{
					_sunScale = 0f;
				}
				else if (_sunScale > 1f)
				{
					_sunScale = 1f;
				}
			}
			_sunDirectionClamped.z = 0.001f;
			_sunDirectionClamped = SMath.Normalize(_sunDirectionClamped);
		}
		// With haze 2.2 the ramp ends at 9.544, and the ratio is 1/(9.544 - 8.5) ≈ 0.958. More
		// haze widens the ramp.
		_sunRangeHazeEnd = 9.5f + haze / 50f;
		_sunRangeHazeRatio = 1f / (_sunRangeHazeEnd - _sunRangeHazeStart);
		// The default disk scale of 0.5 gives a radius of 0.02325 rad and an inverse of about 43.
		_sunDiskRadius = 0.00465f * _sunDiskScale * 10f;
		_sunDiskRadiusInv = 1f / _sunDiskRadius;
		_sunColor = ComputeSunColor(_sunDirectionClamped, haze);
	}

	/// <summary>
	/// Fills the zenith luminance, the zenith chromaticity and the three polynomials from the sun's
	/// zenith angle and the haze. It receives the adjusted, unclamped sun direction, so a sun below
	/// the horizon gives an angle past π/2.
	/// </summary>
	private void PrecomputeSkyValues(Float3 sunDir, float haze)
	{
		float sunTheta = (float)Math.Acos(sunDir.z);
		// For haze 2.2 and θ = π/4: chi ≈ 0.426·π/2 + 0.23 ≈ 0.899 and tan ≈ 1.258. Raised to the
		// 1.5 power and multiplied by 1.03 that gives ≈ 1.454, so the zenith luminance is about
		// 7143.
		float chi = (0.44444445f - haze / 120f) * ((float)Math.PI - 2f * sunTheta);
		chi += 0.23f;
		// Keeps tan(chi) positive so the 1.5 power below stays real.
		if (chi < 0f)
		{
			chi = 0.001f;
		}
		float zenithFactor = (float)Math.Tan(chi);
		zenithFactor = (float)Math.Pow(zenithFactor, 1.5) * 1.03f;
		_skyZenithLuminance = 1250f * (4.0453f * haze - 4.971f) * zenithFactor - 0.2155f * haze + 2.4192f;
		// A negative luminance is replaced by 5.
		if (_skyZenithLuminance < 0f)
		{
			_skyZenithLuminance = 5f;
		}
		float z = sunDir.z;
		float sunCosThetaSqr = z * z;
		// Each coefficient is linear in haze. PrecomputeDenom must follow once all five
		// coefficients are set.
		_skyLuminancePolynomial.coeff1 = 0.178721f * haze - 1.463037f;
		_skyLuminancePolynomial.coeff2 = -0.355402f * haze + 0.427494f;
		_skyLuminancePolynomial.coeff3 = -0.022669f * haze + 5.325056f;
		_skyLuminancePolynomial.coeff4 = 0.120647f * haze - 2.577052f;
		_skyLuminancePolynomial.coeff5 = -0.066967f * haze + 0.370275f;
		_skyLuminancePolynomial.PrecomputeDenom(sunTheta, sunCosThetaSqr);
		float hazeSqr = haze * haze;
		float thetaSqr = sunTheta * sunTheta;
		float thetaCube = thetaSqr * sunTheta;
		// The zenith chromaticity is cubic in the sun's zenith angle and quadratic in haze.
		_skyZenithX = (0.00165f * thetaCube - 0.003742f * thetaSqr + 0.002088f * sunTheta + 0f) * hazeSqr + (-0.029028f * thetaCube + 0.063773f * thetaSqr - 0.03202f * sunTheta + 0.003948f) * haze;
		_skyZenithX += 0.116936f * thetaCube - 0.21196f * thetaSqr + 0.060523f * sunTheta + 0.258852f;
		_skyZenithY = (0.002759f * thetaCube - 0.006105f * thetaSqr + 0.003162f * sunTheta + 0f) * hazeSqr + (-0.042149f * thetaCube + 0.089701f * thetaSqr - 0.041536f * sunTheta + 0.005158f) * haze;
		_skyZenithY += 0.153467f * thetaCube - 0.267568f * thetaSqr + 0.066698f * sunTheta + 0.266881f;
		// A negative sun z is replaced by 0.001 so the square root stays real.
		_skyZenithPolynomialX.coeff1 = -0.019257f * haze - (0.29f - (float)Math.Sqrt((z < 0f) ? 0.001f : z) * 0.09f);
		_skyZenithPolynomialX.coeff2 = -0.066513f * haze + 0.000818f;
		_skyZenithPolynomialX.coeff3 = -0.000417f * haze + 0.212479f;
		_skyZenithPolynomialX.coeff4 = -0.064097f * haze - 0.898875f;
		_skyZenithPolynomialX.coeff5 = -0.003251f * haze + 0.045178f;
		_skyZenithPolynomialX.PrecomputeDenom(sunTheta, sunCosThetaSqr);
		_skyZenithPolynomialY.coeff1 = -0.016698f * haze - 0.260787f;
		_skyZenithPolynomialY.coeff2 = -0.094958f * haze + 0.009213f;
		_skyZenithPolynomialY.coeff3 = -0.007928f * haze + 0.21023f;
		_skyZenithPolynomialY.coeff4 = -0.04405f * haze - 1.653694f;
		_skyZenithPolynomialY.coeff5 = -0.010922f * haze + 0.052919f;
		_skyZenithPolynomialY.PrecomputeDenom(sunTheta, sunCosThetaSqr);
	}

	/// <summary>
	/// Turns chromaticity (x, y) and luminance Y into CIE XYZ with X = x/y·Y and Z = (1 - x -
	/// y)/y·Y. Here x and y are the zenith values scaled by their polynomials for this direction.
	/// </summary>
	private Float3 ComputeSkyCIE(float cosTheta, float sunAngle, float sunCosAngleSqr, float luminance)
	{
		Float3 cie = default(Float3);
		cie.y = luminance;
		float chromaX = _skyZenithX * _skyZenithPolynomialX.Compute(cosTheta, sunAngle, sunCosAngleSqr);
		float chromaY = _skyZenithY * _skyZenithPolynomialY.Compute(cosTheta, sunAngle, sunCosAngleSqr);
		float invChromaY = 1f / chromaY;
		cie.x = chromaX * invChromaY * cie.y;
		cie.z = (1f - chromaX - chromaY) * invChromaY * cie.y;
		return cie;
	}

	/// <summary>
	/// Evaluates the sky model for one view direction. Luminance and chromaticity are the zenith
	/// values times each polynomial's ratio, converted to XYZ, then to linear RGB with the standard
	/// XYZ-to-sRGB matrix, then scaled by π. Callers keep dir.z above 0.
	/// </summary>
	private Color3F ComputeSkyColor(Float3 dir, Float3 sunDir)
	{
		float cosSunAngle = SMath.Dot(sunDir, dir);
		// The angle to the sun is capped at 90°. A cosine that rounds above 1 is reflected back,
		// for example 1.0001 to 0.9999, so Acos stays in range.
		if (cosSunAngle < 0f)
		{
			cosSunAngle = 0f;
		}
		else if (cosSunAngle > 1f)
		{
			cosSunAngle = 2f - cosSunAngle;
		}
		float sunAngle = SMath.Acos(cosSunAngle);
		float z = dir.z;
		float cosSunAngleSqr = cosSunAngle * cosSunAngle;
		float luminance = _skyZenithLuminance;
		luminance *= _skyLuminancePolynomial.Compute(z, sunAngle, cosSunAngleSqr);
		Float3 cie = ComputeSkyCIE(z, sunAngle, cosSunAngleSqr, luminance);
		Color3F result = default(Color3F);
		result.R = 3.241f * cie.x - 1.537f * cie.y - 0.499f * cie.z;
		result.G = -0.969f * cie.x + 1.876f * cie.y + 0.042f * cie.z;
		result.B = 0.056f * cie.x - 0.204f * cie.y + 1.057f * cie.z;
		result *= (float)Math.PI;
		return result;
	}

	/// <summary>
	/// Computes the sun's color after the atmosphere as solar radiance per channel times the
	/// Rayleigh, aerosol and ozone transmittances, each of the form exp(-airMass·…). The two
	/// scattering terms are scaled by a power of the channel's wavelength. A sun at or below z = 0
	/// returns black.
	/// </summary>
	private Color3F ComputeSunColor(Float3 sunDirection, float haze)
	{
		Color3F result = new Color3F(0f, 0f, 0f);
		if (sunDirection.z > 0f)
		{
			Color3F ozoneAbsorption = new Color3F(12f, 8.5f, 0.9f);
			Color3F wavelength = new Color3F(0.61f, 0.55f, 0.47f);
			Color3F solarRadiance = new Color3F(129074.71f, 128042.12f, 117587.06f);
			// Air mass is taken from the zenith angle in degrees. At the zenith it is about
			// 0.9995, and it grows as the sun lowers.
			float airMass = 1f / (sunDirection.z + 0.15f * (float)Math.Pow(93.88500213623047 - Math.Acos(sunDirection.z) * 180.0 / 3.1415927410125732, -1.253000020980835));
			// Haze is remapped to an aerosol coefficient; haze 2.2 gives about 0.0555.
			haze = 0.04608f * haze - 0.04586f;
			Color3F aerosol = default(Color3F);
			aerosol.R = (float)Math.Exp((double)((0f - airMass) * haze) * Math.Pow(wavelength.R, -1.2999999523162842));
			aerosol.G = (float)Math.Exp((double)((0f - airMass) * haze) * Math.Pow(wavelength.G, -1.2999999523162842));
			aerosol.B = (float)Math.Exp((double)((0f - airMass) * haze) * Math.Pow(wavelength.B, -1.2999999523162842));
			Color3F ozone = default(Color3F);
			ozone.R = (float)Math.Exp(-airMass * ozoneAbsorption.R * 0.0035f);
			ozone.G = (float)Math.Exp(-airMass * ozoneAbsorption.G * 0.0035f);
			ozone.B = (float)Math.Exp(-airMass * ozoneAbsorption.B * 0.0035f);
			float typicalHaze = 0.008735f;
			Color3F rayleigh = default(Color3F);
			rayleigh.R = (float)Math.Exp((double)((0f - airMass) * typicalHaze) * Math.Pow(wavelength.R, -4.079999923706055));
			rayleigh.G = (float)Math.Exp((double)((0f - airMass) * typicalHaze) * Math.Pow(wavelength.G, -4.079999923706055));
			rayleigh.B = (float)Math.Exp((double)((0f - airMass) * typicalHaze) * Math.Pow(wavelength.B, -4.079999923706055));
			result.R = rayleigh.R * aerosol.R * ozone.R * solarRadiance.R;
			result.G = rayleigh.G * aerosol.G * ozone.G * solarRadiance.G;
			result.B = rayleigh.B * aerosol.B * ozone.B * solarRadiance.B;
		}
		return result;
	}

	/// <summary>
	/// Works like the direction overload, but sums over a gridStep-spaced subgrid of texel (x, y)
	/// and weights the sum by _invSamples.
	/// </summary>
	private float ComputeSunDiskFactor(int x, int y, float texelWidth, float texelHeight, Float3 sunDir)
	{
		float gridStep = _gridStep;
		float endX = x + 1;
		float endY = y + 1;
		float sum = 0f;
		for (float sampleX = x; sampleX < endX; sampleX += gridStep)
		{
			for (float sampleY = y; sampleY < endY; sampleY += gridStep)
			{
				float angle = SMath.Acos(SMath.Dot(GetDirection(sampleX * texelWidth, sampleY * texelHeight), sunDir));
				if (!(angle < _sunDiskRadius))
				{
					continue;
				}
				float distance = (1f - angle * _sunDiskRadiusInv) * 10f;
				float glow = (float)Math.Pow(distance / 10f, 3.0) * 2f * _sunGlowIntensity;
				float diskEdge = SMath.Smoothstep(8.1f, _sunRangeHazeStart, 2.5f, distance);
				float hazeRange = SMath.Smoothstep(_sunRangeHazeStart, _sunRangeHazeEnd, _sunRangeHazeRatio, distance);
				float factor = glow + (diskEdge + hazeRange * 100f) * _sunDiskIntensity;
				sum += factor;
			}
		}
		sum *= _invSamples;
		return sum;
	}

	/// <summary>
	/// Returns the brightness the sun disk adds along dir; the result is 0 outside the disk radius.
	/// </summary>
	private float ComputeSunDiskFactor(Float3 dir, Float3 sunDir)
	{
		float factor = 0f;
		float angle = SMath.Acos(SMath.Dot(dir, sunDir));
		if (angle < _sunDiskRadius)
		{
			// distance runs from 0 at the disk edge to 10 at the centre. At half the radius it is
			// 5, which gives a glow of 0.5³·2 = 0.25 times the glow intensity.
			float distance = (1f - angle * _sunDiskRadiusInv) * 10f;
			float glow = (float)Math.Pow(distance / 10f, 3.0) * 2f * _sunGlowIntensity;
			// The edge ramp spans distances 8.1 to 8.5, and the haze ramp spans 8.5 to
			// _sunRangeHazeEnd with 100 times the weight. In each call the third Smoothstep
			// argument is 1/(edge1 - edge0), for example 2.5 = 1/0.4.
			float diskEdge = SMath.Smoothstep(8.1f, _sunRangeHazeStart, 2.5f, distance);
			float hazeRange = SMath.Smoothstep(_sunRangeHazeStart, _sunRangeHazeEnd, _sunRangeHazeRatio, distance);
			factor = glow + (diskEdge + hazeRange * 100f) * _sunDiskIntensity;
		}
		return factor;
	}

	/// <summary>
	/// For saturation up to 1, blends toward saturation cubed by the weight ((haze - 2)/15)³,
	/// clamped to [0, 1]. Haze 2.2 gives a weight near 2.4e-6, so 0.5 stays almost unchanged; haze
	/// 17 or more gives full weight and turns 0.5 into 0.125. Values above 1 pass through
	/// unchanged.
	/// </summary>
	private float AdjustSaturation(float saturation, float haze)
	{
		float saturationCubed = (float)Math.Pow(saturation, 3.0);
		if (saturation <= 1f)
		{
			float hazeFactor = haze;
			hazeFactor -= 2f;
			hazeFactor /= 15f;
			if (hazeFactor < 0f)
			{
				hazeFactor = 0f;
			}
			if (hazeFactor > 1f)
			{
				hazeFactor = 1f;
			}
			hazeFactor = (float)Math.Pow(hazeFactor, 3.0);
			saturation = saturation * (1f - hazeFactor) + saturationCubed * hazeFactor;
		}
		return saturation;
	}

	/// <summary>
	/// Mixes the color with its luminance by saturation and applies the red-blue shift in place.
	/// </summary>
	private void ColorTonemap(ref Color3F color, float saturation, float redBlueShift)
	{
		Color3F luminanceWeights = new Color3F(0.212671f, 0.71516f, 0.072169f);
		// Luminance is taken before negative channels are clamped to 0.
		float luminance = color.R * luminanceWeights.R + color.G * luminanceWeights.G + color.B * luminanceWeights.B;
		if (color.R < 0f)
		{
			color.R = 0f;
		}
		if (color.G < 0f)
		{
			color.G = 0f;
		}
		if (color.B < 0f)
		{
			color.B = 0f;
		}
		// Saturation 0 or below gives gray; otherwise the result is color·s + L·(1 - s). For (1,
		// 0, 0) and s = 0.5, L ≈ 0.2127 and the result is about (0.606, 0.106, 0.106).
		if (saturation <= 0f)
		{
			color.R = color.G = color.B = luminance;
		}
		else
		{
			float grayPart = luminance * (1f - saturation);
			color = color * saturation + new Color3F(grayPart, grayPart, grayPart);
			// Above 1 the mix extrapolates away from gray and can go negative, so the channels are
			// clamped again.
			if (saturation > 1f)
			{
				if (color.R < 0f)
				{
					color.R = 0f;
				}
				if (color.G < 0f)
				{
					color.G = 0f;
				}
				if (color.B < 0f)
				{
					color.B = 0f;
				}
			}
		}
		// For example, a shift of 0.1 scales red by 1.1 and blue by 0.9.
		color.R *= 1f + redBlueShift;
		color.B *= 1f - redBlueShift;
	}
}
