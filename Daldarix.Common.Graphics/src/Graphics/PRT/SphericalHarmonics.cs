/*
 * Evaluates real spherical harmonic basis functions at sphere sample directions and rotates
 * coefficient vectors. CalcSHFunctions walks every sample and every (l, m) pair up to the order
 * given by the square root of numBands. For each pair it calls CalcSHFunction, which combines the
 * normalization K with the associated Legendre value P computed by recurrence. The results go into
 * one flat list while the minimum and maximum of each basis function are tracked. Here numBands
 * counts basis functions rather than orders: 9 means orders 0 to 2.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Types;
using SlimDX;

namespace Daldarix.Common.Graphics.PRT
{
    // Very elementary, absorbs learning what I needed so may not be optimal full implementation.

    // Reference : http://www.cad.zju.edu.cn/home/hwbao/paper/CAGD2005.pdf
    public class SphericalHarmonics
    {



    /// <summary>
    /// Holds the evaluated basis values sample by sample, numBands per sample, plus one (min, max)
    /// pair per basis function stored in X and Y.
    /// </summary>
    public class SHData
        {
            private List<float> shCoeffs;
            private List<Float2> shRanges;

            public List<float> ShCoeffs
            {
                get => shCoeffs;
                set => shCoeffs = value;
            }

            public List<Float2> ShRanges
            {
                get => shRanges;
                set => shRanges = value;
            }

            public SHData(int numBands, int numSamples)
            {
                shCoeffs = new List<float>(numBands*numSamples);
                shRanges = new List<Float2>(numBands);
            }
        }

        /// <summary>
        /// numBands must be a perfect square: with 5, l reaches 2 and LinearIndex gives 8, past the
        /// five ShRanges entries, and the list indexer throws.
        /// </summary>
        public static SHData CalcSHFunctions( int numBands, IList<Sampling.SphereSample> samples )
        {
            var shData = new SHData( numBands, samples.Count );

            // i always equals the index of the coefficient just appended, so the value for (a, l,
            // m) lands at a·numBands + LinearIndex(l, m).
            var i = 0;
            for( var b = 0; b < numBands; ++b )
            {
                // Starting each range at (MaxValue, MinValue) lets the first coefficient replace
                // both bounds.
                shData.ShRanges.Add(new Float2(float.MaxValue, float.MinValue));
            }

            for( var a = 0; a < samples.Count; ++a )
            {
                for( var l = 0; l < Math.Sqrt( numBands ); ++l )
                {
                    for( var m = -l; m <= l; ++m )
                    {
                        // Each value is scaled by sqrt(sin(theta)), which is 1 at the equator and
                        // falls toward 0 at the poles.
                        shData.ShCoeffs.Add(CalcSHFunction(l, m, samples[a].Theta, samples[a].Phi) * (float) Math.Sqrt(Math.Sin(samples[a].Theta)));

                        var linearIndex = LinearIndex(l, m);
                        shData.ShRanges[linearIndex] = new Float2(
                                                    Math.Min(shData.ShRanges[linearIndex].X, shData.ShCoeffs[i])
                                                    , Math.Max(shData.ShRanges[linearIndex].Y, shData.ShCoeffs[i])
                                                    );
                        i++;
                    }
                }
            }

            return shData;
        }

        public static float[] DXRotate( int numBands, Matrix34 rotation, float[] sourceCoeffs)
        {
            // (int)Math.Sqrt(numBands) turns the coefficient count into an order count, so 9
            // coefficients give order 3.
            var result = SHVector.Rotate(new SHVector((int)Math.Sqrt(numBands), sourceCoeffs), rotation.ToMatrix());
            return result.Coefficients;
        }

        /// <summary>
        /// Orders basis functions by l, then by m: (0,0)→0, (1,-1)→1, (1,1)→3, (2,2)→8.
        /// </summary>
        private static int LinearIndex(int l, int m)
        {
            return l*(l + 1) + m;
        }

        // Spherical Harmonics Y function
        // reference : http://www2.compute.dtu.dk/pubdb/views/edoc_download.php/6170/pdf/imm6170.pdf
        private static float CalcSHFunction(int l, int m, float theta, float phi)
        {
            // Positive m uses cos(mφ) and negative m uses sin(|m|φ), with |m| passed to K and P;
            // both are scaled by √2. For l = 0 the result is K(0,0)·1 ≈ 0.2821 for every
            // direction.
            const double kSqrt2 = 1.4142135623730950488016887242097;
            if (m == 0)
            {
                return K(l, 0)*P(l, 0, (float)Math.Cos(theta));
            }
            else if (m>0)
            {
                return (float)(kSqrt2 * K(l, m) *  Math.Cos(m*phi)*P(l, m, (float)Math.Cos(theta)));
            }
            return (float)(kSqrt2 *K(l, -m) * Math.Sin(-m * phi) * P(l, -m, (float)Math.Cos(theta)));
        }

        /// <summary>
        /// Factorial works in int, which holds values up to 12!, so l + m must stay at or below 12,
        /// that is, orders up to 6.
        /// </summary>
        private static float K(int l, int m)
        {
            // normalization factor for SH function with l and m
            return (float)Math.Sqrt(((2 * l + 1) * Factorial(l - m)) / (4 * Math.PI * Factorial(l + m)));
        }

        /// <summary>
        /// P(1,0,x) = x comes from the l = m + 1 case, and P(2,0,x) = (3x·x − 1)/2 from the general
        /// step; each call recomputes the lower degrees without caching.
        /// </summary>
        private static float P(int l, int m, float x)
        {
            // Legendre polynomans
            // recurrence equations from : http://www2.compute.dtu.dk/pubdb/views/edoc_download.php/6170/pdf/imm6170.pdf section titled Special Properties of the Associated Legendre Functions
            if (l == m)
            {
                return (float)(Math.Pow(-1,m)*DoubleFactorial(2*m-1)*Math.Pow((Math.Sqrt(1-x*x)),m));
            }
            if (l == m + 1)
            {
                return x * (2 * m + 1) * P(m, m, x);
            }
            return ((x * (2 * l - 1) * P(l - 1, m, x) - (l + m - 1) * P(l - 2, m, x)) / (l - m));
        }

        /// <summary>
        /// Expects v ≥ 0; 4 gives 4·3·2·1 = 24.
        /// </summary>
        private static int Factorial( int v )
        {
            if (v == 0) return 1;
            var result = v;
            while (--v>0)
            {
                result = result*v;
            }
            return result;
        }

        /// <summary>
        /// Steps down by 2, so 5 gives 5·3·1 = 15; −1 returns 1, which P(m,m) needs at m = 0 since
        /// 2m − 1 = −1.
        /// </summary>
        private static int DoubleFactorial(int x)
        {
            if (x == 0 || x == -1) return 1;
            var result = x;
            while ((x -= 2) > 0)
            {
                result = result*x;
            }
            return result;
        }
    }
}
