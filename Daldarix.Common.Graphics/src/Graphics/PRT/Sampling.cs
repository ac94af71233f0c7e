/*
 * Generates stratified, jittered sample directions over the unit sphere. Each call to
 * GenerateSphericalSamples clears and refills one reused list, so Samples and NormFactor reflect
 * only the latest call. Each of the sampleDimension² cells of a grid on the unit square gets one
 * random point. That point is mapped to a polar angle theta and an azimuth phi, then to a unit
 * Cartesian vector. NormFactor is set to the sphere's area 4π divided by the sample count, the
 * weight each sample carries when summing over the sphere.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Base.Types;

namespace Daldarix.Common.Graphics.PRT
{
    public class Sampling
    {
        private readonly List<SphereSample> samples = new List<SphereSample>();
        private float normFactor;

        public IList<SphereSample> Samples => samples;

        public float NormFactor { get => normFactor; set {normFactor = value;} }

        public IList<SphereSample> GenerateSphericalSamples( int sampleDimension )
        {
            samples.Clear();
            // Random is created without a seed, so each call yields a different set of points.
            var rng = new Random();
            for( var a = 0; a < sampleDimension; ++a )
            {
                for( var b = 0; b < sampleDimension; ++b )
                {
                    var randNum = rng.NextDouble();

                    //jitter within grid cell
                    var na = (a + randNum) / sampleDimension;
                    var nb = (b + rng.NextDouble()) / sampleDimension;

                    // Maps na in [0,1) so that cos(theta) = 1 - 2·na, making z uniform over [-1,1]
                    // and the samples even in area; for na = 0.5, sqrt(0.5) gives acos = π/4,
                    // theta = π/2 and z = 0.
                    var theta = 2.0 * Math.Acos( Math.Sqrt( 1.0 - na ) );
                    var phi = 2.0 * Math.PI * nb;
                    var sphereSample = new SphereSample(
                        new Float3((float) (Math.Sin(theta) * Math.Cos(phi))
                            , (float) (Math.Sin(theta) * Math.Sin(phi))
                            , (float) Math.Cos(theta))
                        ,(float)theta,(float) phi);
                    samples.Add(sphereSample);
                }
            }

            // For 10 × 10 samples this is about 0.1257; with sampleDimension 0 or below the list
            // is empty and this float division gives positive infinity.
            normFactor = (float)(4.0f * Math.PI) / samples.Count;
            return samples;
        }

        public int RoundToInt(double val)
        {
            // Adding just under 0.5 then truncating rounds non-negative values to the nearest
            // integer, with exact halves going down: 2.5 becomes 2, 2.6 becomes 3.
            var epsilonCorrection = 0.499999999986;
            return (int) (val + epsilonCorrection);
        }

        /// <summary>
        /// Returns the square of the nearest integer root: 10 gives sqrt 3.16, rounded to 3, result
        /// 9; 13 gives 3.61, rounded to 4, result 16.
        /// </summary>
        public int RoundUpToNextSquare(int v)
        {
            var sqrt = (float) Math.Sqrt(v);
            int rounded = RoundToInt(sqrt);
            return rounded*rounded;
        }

        /// <summary>
        /// Immutable direction record holding both the unit vector and the angles it was built
        /// from.
        /// </summary>
        public class SphereSample
        {
            private readonly Float3 cartesianCoord;
            private readonly float theta;
            private readonly float phi;

            // Some helper accessors when not using common spherical straight form.
            public Float3 CartesianCoord => cartesianCoord;
            public float Theta => theta;

            public float Phi => phi;

            public SphereSample(Float3 cartesianCoord, float theta, float phi)
            {
                this.cartesianCoord = cartesianCoord;
                this.theta = theta;
                this.phi = phi;
            }
        }
    }
}
