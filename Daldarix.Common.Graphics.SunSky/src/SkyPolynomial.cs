/*
 * Holds five coefficients of a sky distribution function. It evaluates that function for a view
 * direction as a ratio to its zenith value, using a denominator precomputed once per sun position.
 */
using System;

namespace Daldarix.Common.Graphics.SunSky;

public struct SkyPolynomial
{
	public float coeff1;

	public float coeff2;

	public float coeff3;

	public float coeff4;

	public float coeff5;

	private float denom;

	private float invDenom;

	/// <summary>
	/// Call after all coefficients are set. Compute then returns 1 for a zenith view: cosTheta 1
	/// and sunAngle equal to sunTheta.
	/// </summary>
	public void PrecomputeDenom(float sunTheta, float sunCosThetaSqr)
	{
		denom = (1f + coeff1 * (float)Math.Exp(coeff2)) * (1f + coeff3 * (float)Math.Exp(coeff4 * sunTheta) + coeff5 * sunCosThetaSqr);
		invDenom = 1f / denom;
	}

	public float Compute(float cosTheta, float sunAngle, float sunCosAngleSqr)
	{
		return (1f + coeff1 * (float)Math.Exp(coeff2 / cosTheta)) * (1f + coeff3 * (float)Math.Exp(coeff4 * sunAngle) + coeff5 * sunCosAngleSqr) * invDenom;
	}
}
