/*
 * Computes the color of a procedural sun-and-sky environment for one view direction from a set of
 * settings. GenerateSunSkyColor moves the view and sun directions into a z-up frame and derives
 * turbidity and saturation from the settings. It takes sky radiance from ComputeSkyColor, which
 * scales a zenith luminance and chromaticity by Perez-style distribution ratios and converts XYZ
 * to RGB. To that it adds a sun disk and glow, tinted by the attenuated solar radiance from
 * ComputeSunColor. Views at or below the horizon blend toward a ground color lit by a 64-sample
 * hemisphere average of the sky. The static Data field is overwritten by each GenerateSunSkyColor
 * call and read by ComputeSunDiskScales, which therefore sees the settings of the latest call.
 */
using System;
using SharpDX;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Exchange;
namespace Daldarix.Common.Graphics.Direct3DWrapper
{
    public static class SunSkyBuilder
    {
        /// <summary>
        /// Assigned at the start of every GenerateSunSkyColor call; ComputeSunDiskScales
        /// dereferences Data.Settings, so it depends on that assignment having happened first.
        /// </summary>
        static ProceduralSunSkyEnvironmentTextureData Data;
        //Helper Functions For Easier Parsing
        private static float length(Daldarix.Common.Base.Types.Float3 len)
        {
            return len.Magnitude();
        }
        private static Daldarix.Common.Base.Types.Float3 normalize(Daldarix.Common.Base.Types.Float3 len)
        {
            return len.Normalize();
        }
        private static Daldarix.Common.Base.Types.Float3 cross(Daldarix.Common.Base.Types.Float3 a, Daldarix.Common.Base.Types.Float3 b)
        {
            return Daldarix.Common.Base.Types.Float3.Cross(a, b);
        }

        private static float dot(Daldarix.Common.Base.Types.Float3 a, Daldarix.Common.Base.Types.Float3 b)
        {
            return Daldarix.Common.Base.Types.Float3.Dot(a, b);
        }

        private static float cos(float f)
        {
            return (float)Math.Cos(f);
        }

        private static float acos(float f)
        {
            return (float)Math.Acos(f);
        }

        private static float asin(float f)
        {
            return (float)Math.Asin(f);
        }

        private static float tan(float f)
        {
            return (float)Math.Tan(f);
        }

        private static float exp(float f)
        {
            return (float)Math.Exp(f);
        }

        private static float pow(float f, float e)
        {
            return (float)Math.Pow(f, e);
        }

        private static float sin(float f)
        {
            return (float)Math.Sin(f);
        }

        private static float sqrt(float f)
        {
            return (float)Math.Sqrt(f);
        }

        /// <summary>
        /// A clamped linear ramp, not a curved one: 0 below a, 1 above b, linear in between; with
        /// a=8.5, b=9.5 and x=9 it returns 0.5.
        /// </summary>
        private static float smoothstep(float a, float b, float x)
        {
            if (x < a)
            {
                return 0.0f;
            }
            if (x > b)
            {
                return 1.0f;
            }
            return (x - a) / (b - a);
        }

        //Determine Vector Point From Sphere... Based On Cosine And Sine
        private static void BuildFromBasis(ref Daldarix.Common.Base.Types.Float3 result, Daldarix.Common.Base.Types.Float3 normal, float tangentScale, float bitangentScale, float normalScale)
        {
            Daldarix.Common.Base.Types.Float3 Directionally;
            Daldarix.Common.Base.Types.Float3 B;

            // Builds a tangent perpendicular to the normal by zeroing one of its x and y
            // components and swapping and negating the other two; for (0,-z,y) the dot with
            // (x,y,z) is -yz+zy=0, and likewise for (z,0,-x).
            Daldarix.Common.Base.Types.Float3 A = normal;
            if (Math.Abs(A.x) < Math.Abs(A.y))
            {
                Directionally.x = 0.0f;
                Directionally.y = -A.z;
                Directionally.z = A.y;
            }
            else
            {
                Directionally.x = A.z;
                Directionally.y = 0.0f;
                Directionally.z = -A.x;
            }
            if (length(Directionally) == 0.0f)
            {
                if (Math.Abs(normal.x) < Math.Abs(normal.y))
                {
                    Directionally.x = 0.0f;
                    Directionally.y = -normal.z;
                    Directionally.z = normal.y;
                }
                else
                {
                    Directionally.x = normal.z;
                    Directionally.y = 0.0f;
                    Directionally.z = -normal.x;
                }
            }
            // For normal (0,0,1) the tangent is (1,0,0) and the bitangent cross((0,0,1),(1,0,0))
            // is (0,1,0), so the result is simply (tangentScale, bitangentScale, normalScale).
            Directionally = normalize(Directionally);
            B = cross(normal, Directionally);
            result = tangentScale * Directionally + bitangentScale * B + normalScale * normal;

        }

        private static void ConcentricSquareToDisk(ref float radius, ref float angle, float u, float v)
        {
            // Maps u and v from [0,1] to [-1,1], so the square's centre is the disk's centre.
            float A = 2.0f * u - 1.0f;
            float B = 2.0f * v - 1.0f;

            //Do Not Allow 0
            if (A == 0.0f && B == 0.0f)
            {
                angle = 0.0f;
                radius = 0.0f;
                return;
            }
            // Splits the square into four triangular sectors, each covering a quarter turn;
            // 0.785398 is pi/4. Example: u=1, v=0.5 gives A=1, B=0, the first sector, radius 1 and
            // angle pi/4.
            if (A > -B)
            {
                if (A > B)
                {
                    radius = A;
                    angle = 0.785398f * (1.0f + B / A);
                    return;
                }
                radius = B;
                angle = 0.785398f * (3.0f - A / B);
                return;
            }
            // The two remaining sectors cover angles from pi to 2pi, with radius made positive by
            // negating A or B.
            if (A < B)
            {
                radius = -A;
                angle = 0.785398f * (5.0f + B / A);
                return;
            }
            radius = -B;
            angle = 0.785398f * (7.0f - A / B);
        }

        private static void SampleHemisphere(ref Daldarix.Common.Base.Types.Float3 result, Daldarix.Common.Base.Types.Float3 normal, Daldarix.Common.Base.Types.Float2 sample)
        {
            float radius = 0.0f;
            float angle = 0.0f;
            ConcentricSquareToDisk(ref radius, ref angle, sample.x, sample.y);
            // Lifts the disk point onto the unit hemisphere with z = sqrt(1 - r^2): radius 0 gives
            // the pole (z=1) and radius 1 lands on the rim (z=0), which packs samples toward the
            // normal.
            float x = radius * cos(angle);
            float y = radius * sin(angle);
            float zSquared = 1.0f - x * x - y * y;
            float z;
            // Rounding at radius near 1 can make zSquared slightly negative; clamping avoids a NaN
            // from sqrt.
            if (zSquared > 0.0f)
            {
                z = sqrt(zSquared);
            }
            else
            {
                z = 0.0f;
            }
            BuildFromBasis(ref result, normal, x, y, z);
        }

        //This Determines The Sky Base Color...
        private static Daldarix.Common.Base.Types.Float4 ComputeAverageSkyColor(Daldarix.Common.Base.Types.Float3 sunDirection, float turbidity)
        {
            // Monte Carlo average of the sky color over the hemisphere around +z. The unseeded
            // Random gives different samples on each call, so the average varies slightly between
            // calls.
            Daldarix.Common.Base.Types.Float4 sum = new Daldarix.Common.Base.Types.Float4(0.0f, 0.0f, 0.0f, 0.0f);
            Daldarix.Common.Base.Types.Float3 up = new Daldarix.Common.Base.Types.Float3(0.0f, 0.0f, 1.0f);
            Daldarix.Common.Base.Types.Float3 sun = sunDirection;

            // Example: a sun at (1,0,-0.2) becomes (1,0,0.001) and is then normalized.
            if (sun.z < 0.001f)
            {
                //Zero's On Rotation The Equations Go Off...
                sun.z = 0.001f;
                sun = normalize(sun);
            }
            Random random = new Random();
            //Derive Point In Mappable Space
            Daldarix.Common.Base.Types.Float2 sample = new Daldarix.Common.Base.Types.Float2(0.0f, 0.0f);
            //This Will Be Our Final Vector That We Map Over Sky Sphere
            Daldarix.Common.Base.Types.Float3 direction = new Daldarix.Common.Base.Types.Float3(0.0f, 0.0f, 0.0f);
            Daldarix.Common.Base.Types.Float4 sampleColor = new Daldarix.Common.Base.Types.Float4(0.0f, 0.0f, 0.0f, 0.0f);
            for (int i = 0; i < 64; i++)
            {
                sample = new Daldarix.Common.Base.Types.Float2(random.NextDouble(), random.NextDouble());
                SampleHemisphere(ref direction, up, sample);
                sampleColor = ComputeSkyColor(sun, direction, turbidity);
                sum = sum + sampleColor;
            }
            // The divisor must match the 64 loop iterations; W stays 0 because ComputeSkyColor
            // zeroes it for every sample.
            sum /= 64;
            return sum;
        }
        //Our Sun Colors... Extinction
        private static Daldarix.Common.Base.Types.Float4 ComputeSunColor(Daldarix.Common.Base.Types.Float3 sunDirection, float turbidity)
        {
            // Only X, Y and Z are filled, one per wavelength from longest (0.61) to shortest
            // (0.47); W stays 0. A sun at or below the horizon (z <= 0) returns all zeros.
            Daldarix.Common.Base.Types.Float4 result = new Daldarix.Common.Base.Types.Float4(0.0f, 0.0f, 0.0f, 0.0f);

            Daldarix.Common.Base.Types.Float4 absorption = new Daldarix.Common.Base.Types.Float4(12.0f, 8.5f, 0.9000000f, 0.0f);
            Daldarix.Common.Base.Types.Float4 wavelengths = new Daldarix.Common.Base.Types.Float4(0.61f, 0.55f, 0.47f, 0.0f);
            Daldarix.Common.Base.Types.Float4 solarRadiance = new Daldarix.Common.Base.Types.Float4(129074.71f, 128042.12f, 117587.06f, 0.0f);

            //Get Sun Colors Matching Real Life Colors
            if (sunDirection.z > 0.0f)
            {
                float pi = MathConstants.Pi;
                // Relative air mass grows as the sun sinks: z=1 gives about 1.0, and z near 0 (90
                // degrees from zenith) gives about 36.5.
                float airMass = 1.0f / (sunDirection.z + 0.15f * pow(93.885f - acos(sunDirection.z) * 180.0f / pi, -1.253f));
                // Turbidity 2 gives beta of about 0.0463; beta rises linearly with haze.
                float beta = 0.04608f * turbidity - 0.04586f;
                float alpha = 1.3f;
                Daldarix.Common.Base.Types.Float4 aerosol = new Daldarix.Common.Base.Types.Float4(0.0f, 0.0f, 0.0f, 0.0f);
                Daldarix.Common.Base.Types.Float4 ozone = new Daldarix.Common.Base.Types.Float4(0.0f, 0.0f, 0.0f, 0.0f);
                Daldarix.Common.Base.Types.Float4 rayleigh = new Daldarix.Common.Base.Types.Float4(0.0f, 0.0f, 0.0f, 0.0f);
                aerosol.X = exp(-airMass * beta * pow(wavelengths.X, -alpha));
                aerosol.Y = exp(-airMass * beta * pow(wavelengths.Y, -alpha));
                aerosol.Z = exp(-airMass * beta * pow(wavelengths.Z, -alpha));
                float ozoneThickness = 0.0035f;
                ozone.X = exp(-airMass * absorption.X * ozoneThickness);
                ozone.Y = exp(-airMass * absorption.Y * ozoneThickness);
                ozone.Z = exp(-airMass * absorption.Z * ozoneThickness);
                rayleigh.X = exp(-airMass * 0.008735f * pow(wavelengths.X, -4.08f));
                rayleigh.Y = exp(-airMass * 0.008735f * pow(wavelengths.Y, -4.08f));
                rayleigh.Z = exp(-airMass * 0.008735f * pow(wavelengths.Z, -4.08f));
                // Each channel is solar radiance multiplied by the Rayleigh, aerosol and ozone
                // transmittances; each transmittance is an exp of a negative value, so it lies in
                // (0,1].
                result.X = rayleigh.X * aerosol.X * ozone.X * solarRadiance.X;
                result.Y = rayleigh.Y * aerosol.Y * ozone.Y * solarRadiance.Y;
                result.Z = rayleigh.Z * aerosol.Z * ozone.Z * solarRadiance.Z;
            }
            return result;
        }
        //Determine Sky Color In XYZ
        private static Daldarix.Common.Base.Types.Float3 ComputeSkyXyz(Daldarix.Common.Base.Types.Float3 viewDirection, Daldarix.Common.Base.Types.Float3 sunDirection, float turbidity, float luminance)
        {
            // result.y carries the given luminance, and x and z are derived from it at the end, so
            // the output is XYZ scaled by that luminance.
            Daldarix.Common.Base.Types.Float3 result = new Daldarix.Common.Base.Types.Float3(0.0f, 0.0f, 0.0f);
            float perezE;
            float perezA;
            float perezB;
            float perezC;
            float perezD;
            float cosGamma = dot(sunDirection, viewDirection);
            // A dot product a little above 1 from rounding is reflected (1.0001 becomes 0.9999),
            // keeping acos defined.
            if (cosGamma > 1.0f)
            {
                cosGamma = 2.0f - cosGamma;
            }
            float gamma = acos(cosGamma);
            float cosTheta = viewDirection.z;
            float cosThetaSun = sunDirection.z;
            float thetaSun = acos(cosThetaSun);
            float turbiditySquared = turbidity * turbidity;
            float thetaSunSquared = thetaSun * thetaSun;
            float thetaSunCubed = thetaSunSquared * thetaSun;
            // Zenith chromaticities are cubic in the sun's zenith angle and quadratic in
            // turbidity.
            float zenithX = (0.001650f * thetaSunCubed - 0.003742f * thetaSunSquared + 0.002088f * thetaSun + 0.0f) * turbiditySquared + (-0.029028f * thetaSunCubed + 0.063773f * thetaSunSquared - 0.032020f * thetaSun + 0.003948f) * turbidity + (0.116936f * thetaSunCubed - 0.211960f * thetaSunSquared + 0.060523f * thetaSun + 0.258852f);
            float zenithY = (0.002759f * thetaSunCubed - 0.006105f * thetaSunSquared + 0.003162f * thetaSun + 0.0f) * turbiditySquared + (-0.042149f * thetaSunCubed + 0.089701f * thetaSunSquared - 0.041536f * thetaSun + 0.005158f) * turbidity + (0.153467f * thetaSunCubed - 0.267568f * thetaSunSquared + 0.066698f * thetaSun + 0.266881f);
            result.y = luminance;

            perezA = -0.019257f * turbidity - (0.29f - pow(cosThetaSun, 0.5f) * 0.09f);
            perezB = -0.066513f * turbidity + 0.000818f;
            perezC = -0.000417f * turbidity + 0.212479f;
            perezD = -0.064097f * turbidity - 0.898875f;
            perezE = -0.003251f * turbidity + 0.045178f;

            // Each ratio is the distribution function for this view divided by its value at the
            // zenith; the zenith has cosTheta of 1, hence perezB / 1.0f. Because of the division
            // by cosTheta, the view must stay above the horizon.
            float ratioX = (1.0f + perezA * exp(perezB / cosTheta)) * (1.0f + perezC * exp(perezD * gamma) + perezE * cosGamma * cosGamma) / ((1.0f + perezA * exp(perezB / 1.0f)) * (1.0f + perezC * exp(perezD * thetaSun) + perezE * cosThetaSun * cosThetaSun));
            perezA = -0.016698f * turbidity - 0.260787f;
            perezB = -0.094958f * turbidity + 0.009213f;
            perezC = -0.007928f * turbidity + 0.21023f;
            perezD = -0.044050f * turbidity - 1.653694f;
            perezE = -0.010922f * turbidity + 0.052919f;

            float ratioY = (1.0f + perezA * exp(perezB / cosTheta)) * (1.0f + perezC * exp(perezD * gamma) + perezE * cosGamma * cosGamma) / ((1.0f + perezA * exp(perezB / 1.0f)) * (1.0f + perezC * exp(perezD * thetaSun) + perezE * cosThetaSun * cosThetaSun));
            float blend = 1.0f;
            // With blend at 1 the full ratio applies; at 0 every direction would take the zenith
            // chromaticity.
            ratioX = zenithX * (ratioX * blend + (1.0f - blend));
            ratioY = zenithY * (ratioY * blend + (1.0f - blend));
            // Converts chromaticity plus luminance to XYZ: X = x/y*Y and Z = (1-x-y)/y*Y; x=0.31,
            // y=0.33, Y=1 gives X of about 0.939 and Z of about 1.091.
            result.x = ratioX / ratioY * result.y;
            result.z = (1.0f - ratioX - ratioY) / ratioY * result.y;
            return result;
        }

        private static float ComputeLuminanceRatio(Daldarix.Common.Base.Types.Float3 viewDirection, Daldarix.Common.Base.Types.Float3 sunDirection, float turbidity)
        {
            float cosGamma = dot(sunDirection, viewDirection);
            // Directions more than 90 degrees from the sun are treated as exactly 90 degrees
            // (gamma = pi/2), which bounds the angular term for the back half of the sky.
            if (cosGamma < 0f)
            {
                cosGamma = 0.0f;
            }
            if (cosGamma > 1.0f)
            {
                cosGamma = 2.0f - cosGamma;
            }
            float gamma = acos(cosGamma);
            float cosTheta = viewDirection.z;
            float cosThetaSun = sunDirection.z;
            float thetaSun = acos(cosThetaSun);
            float perezA = 0.178721f * turbidity - 1.463037f;
            float perezB = -0.355402f * turbidity + 0.427494f;
            float perezC = -0.022669f * turbidity + 5.325056f;
            float perezD = 0.120647f * turbidity - 2.577052f;
            float perezE = -0.066967f * turbidity + 0.370275f;
            // Same ratio form as in ComputeSkyXyz, with luminance coefficients: the view's
            // distribution value divided by the zenith's.
            return (1.0f + perezA * exp(perezB / cosTheta)) * (1.0f + perezC * exp(perezD * gamma) + perezE * cosGamma * cosGamma) / ((1.0f + perezA * exp(perezB / 1.0f)) * (1.0f + perezC * exp(perezD * thetaSun) + perezE * cosThetaSun * cosThetaSun));
        }

        private static Daldarix.Common.Base.Types.Float4 ComputeSkyColor(Daldarix.Common.Base.Types.Float3 sunDirection, Daldarix.Common.Base.Types.Float3 viewDirection, float turbidity)
        {
            Daldarix.Common.Base.Types.Float4 result = new Daldarix.Common.Base.Types.Float4(0.0f, 0.0f, 0.0f, 0.0f);
            float thetaSun = acos(sunDirection.z);
            // Example: turbidity 2 and the sun at the zenith (thetaSun 0) give chi of about
            // 0.4278*pi, roughly 1.344 rad, and tan(chi) of about 4.33.
            float chi = (0.444444f - turbidity / 120f) * (MathConstants.Pi - 2.0f * thetaSun);
            // With those values the zenith luminance is about 1000*3.12*4.33+2.0, roughly 13500,
            // before the directional ratio scales it.
            float zenithLuminance = 1000.0f * (4.0453f * turbidity - 4.9710f) * tan(chi) - 0.2155f * turbidity + 2.4192f;
            zenithLuminance *= ComputeLuminanceRatio(viewDirection, sunDirection, turbidity);
            Daldarix.Common.Base.Types.Float3 xyz = ComputeSkyXyz(viewDirection, sunDirection, turbidity, zenithLuminance);
            // Applies a standard XYZ-to-linear-RGB matrix; channels can come out negative, and
            // they are clamped later in ApplySaturationAndShift.
            result.X = 3.2410f * xyz.x - 1.5370f * xyz.y - 0.4990f * xyz.z;
            result.Y = -0.9690f * xyz.x + 1.8760f * xyz.y + 0.0420f * xyz.z;
            result.Z = 0.0560f * xyz.x - 0.2040f * xyz.y + 1.0570f * xyz.z;
            result = result * MathConstants.Pi;
            result.W = 0.0f;
            return result;
        }

        private static void AdjustSaturation(ref float saturation, float turbidity)
        {
            // Only saturation of 1 or less is changed: it is blended toward its cube by
            // ((turbidity-2)/15 clamped to [0,1])^3. Turbidity 9.5 gives a factor of 0.125 and
            // turns 0.5 into about 0.453; turbidity 17 or more turns 0.5 into 0.125.
            float cubed = pow(saturation, 3.0f);
            if (saturation <= 1.0f)
            {
                float factor = turbidity;
                factor -= 2.0f;
                factor /= 15f;
                if (factor < 0.0f)
                {
                    factor = 0.0f;
                }
                if (factor > 1.0f)
                {
                    factor = 1.0f;
                }
                factor = pow(factor, 3.0f);
                saturation = saturation * (1.0f - factor) + cubed * factor;
            }
        }

        private static void TransformDirection(ref Daldarix.Common.Base.Types.Float3 direction, bool swapYZ, float horizonOffset)
        {
            // Swapping y and z turns a y-up direction into the z-up frame the sky model uses.
            if (swapYZ)
            {
                float hazy = direction.z;
                direction.z = direction.y;
                direction.y = hazy;
            }
            // Lowering z and renormalizing moves the horizon: with an offset of 0.1, horizontal
            // (1,0,0) becomes about (0.995,0,-0.0995), which is below the horizon.
            if (horizonOffset != 0.0f)
            {
                direction.z -= horizonOffset;
                direction = normalize(direction);
            }
        }

        private static void ApplySaturationAndShift(ref Daldarix.Common.Base.Types.Float4 color, float saturation, float redBlueShift)
        {
            Daldarix.Common.Base.Types.Float4 luminanceWeights = new Daldarix.Common.Base.Types.Float4(0.212671f, 0.71516f, 0.072169f, 0.0f);
            // Luminance is taken before negative channels are clamped, so a negative channel still
            // lowers the grey level.
            float luminance = color.X * luminanceWeights.X + color.Y * luminanceWeights.Y + color.Z * luminanceWeights.Z;
            if (color.X < 0.0f)
            {
                color.X = 0.0f;
            }
            if (color.Y < 0.0f)
            {
                color.Y = 0.0f;
            }
            if (color.Z < 0.0f)
            {
                color.Z = 0.0f;
            }
            // Saturation 0 or less gives pure grey; otherwise the color is interpolated toward
            // grey, or pushed past the original color when saturation is above 1, which can make
            // channels negative again.
            if (saturation <= 0.0f)
            {
                color.X = color.Y = color.Z = luminance;
            }
            else
            {
                float grey = luminance * (1.0f - saturation);
                color = color * saturation + new Daldarix.Common.Base.Types.Float4(grey, grey, grey, grey);
                if (saturation > 1.0f )
                {
                    if (color.X < 0.0f)
                    {
                        color.X = 0.0f;
                    }
                    if (color.Y < 0.0f)
                    {
                        color.Y = 0.0f;
                    }
                    if (color.Z < 0.0f)
                    {
                        color.Z = 0.0f;
                    }
                }
            }
            // A shift of 0.1 multiplies red by 1.1 and blue by 0.9, leaving green alone.
            color.X *= 1.0f + redBlueShift;
            color.Z *= 1.0f - redBlueShift;
        }

        private static void ComputeSunDiskScales(ref float diskScale, ref float glowScale)
        {
            // Both scales are in-out multipliers. The glow cone is ten times the disk radius, and
            // the glow energy is integrated over that cone and weighted by SunGlowIntensity.
            float sunRadius = 0.00465f * Data.Settings.SunDiskScale;
            float glowRadius = sunRadius * 10f;
            double glowEnergy = 1f - cos(glowRadius);
            double sineTerm = 3f * sin(glowRadius) / glowRadius - 3f * cos(glowRadius);
            double cosineTerm = -3f * cos(glowRadius) + 6f * cos(glowRadius) / (glowRadius * glowRadius) + 6f * sin(glowRadius) / glowRadius - 6f / (glowRadius * glowRadius);
            float glowFactor = 12.566371f * Data.Settings.SunGlowIntensity;
            double cubicTerm = (1f / (glowRadius * glowRadius * glowRadius)) * (-(glowRadius * glowRadius * glowRadius) * cos(glowRadius) + 3f * (glowRadius * glowRadius) * sin(glowRadius) - 6f * sin(glowRadius) + 6f * glowRadius * cos(glowRadius));
            glowEnergy = Convert.ToSingle(glowFactor) * (glowEnergy - sineTerm + cosineTerm - cubicTerm);
            float diskEnergy = Data.Settings.SunDiskIntensity * MathConstants.Pi;
            // When the glow exceeds half the disk energy, the glow is scaled down to exactly half
            // and the disk keeps the other half. With SunDiskIntensity 1 (disk energy pi) and glow
            // 2, glowScale is multiplied by about 0.785 and the disk keeps about 1.571.
            if (glowEnergy > (double)(0.5f * diskEnergy))
            {
                glowScale *= (float)(0.5f * diskEnergy / glowEnergy);
                diskEnergy -= 0.5f * diskEnergy;
            }
            else
            {
                diskEnergy -= (float)glowEnergy;
            }

            // Solid angle of a cone of half-angle sunRadius, 2pi(1 - cos r).
            float solidAngle = 6.283185f * (1f - cos(sunRadius));

            float diskRadiance = diskEnergy / solidAngle;

            float scaledSolidAngle = 1f * solidAngle;

            // scaledSolidAngle equals solidAngle, so this reduces to 100 * SunDiskIntensity.
            float referenceRadiance = (100f * Data.Settings.SunDiskIntensity) * scaledSolidAngle / solidAngle;

            diskScale *= diskRadiance / referenceRadiance;
        }

        public static Daldarix.Common.Base.Types.Color3F  GenerateSunSkyColor(Daldarix.Common.Base.Types.Float3 vec, ProceduralSunSkyEnvironmentTextureData data)
        {
            // Stored for ComputeSunDiskScales, which reads its settings through this static field.
            Data = data;       
            float angularFilterWidthFactor = 1f;
            float horz = 1;
            Daldarix.Common.Base.Types.Float4 color = new Daldarix.Common.Base.Types.Float4(0f, 0f, 0f, 0);
            Daldarix.Common.Base.Types.Float4 ext = new Daldarix.Common.Base.Types.Float4(0.0f, 0.0f, 0.0f, 0.0f);
            Daldarix.Common.Base.Types.Float4 out_color = new Daldarix.Common.Base.Types.Float4(0.0001f, 0.0001f, 0.0001f, 1f);
            Daldarix.Common.Base.Types.Float3 dir = vec;
            // Example: HorizonHeight 1 gives an offset of 0.1 in TransformDirection.
            float horizonOffset = (((data.Settings.HorizonHeight) / 10) );
            TransformDirection(ref dir, true, horizonOffset);
            // Haze is added to a base turbidity of 2, and negative haze cannot push it below 2.
            float turbidity = 2.0f + data.Settings.Haze;
            if (turbidity < 2.0f)
            {
                turbidity = 2.0f;
            }
            float saturation = data.Settings.Saturation;
            AdjustSaturation(ref saturation, turbidity);
            if (out_color.X < 0.0f)
            {
                out_color.X = out_color.Y = out_color.Z = 0.000012f;
            }
            // The exposure factor ends at 0.000005 per channel. A zenith luminance of about 13500
            // becomes roughly 0.07.
            out_color *= 0.05f;
            // Keeps the true height to decide later whether this direction is ground, and keeps
            // the unclamped direction to measure the sun disk angle.
            float dirHeight = dir.z;
            Daldarix.Common.Base.Types.Float3 unclampedDir = dir;
            // Views below the horizon are lifted to just above it, so the sky model's division by
            // cosTheta stays finite; they reuse the horizon sky color.
            if (dir.z < 0.001f)
            {
                dir.z = 0.001f;
                dir = normalize(dir);
            }
            Daldarix.Common.Base.Types.Float3 sunDir = data.Settings.SunDirection;
            sunDir = normalize(sunDir);
            TransformDirection(ref sunDir, true, horizonOffset);
            Daldarix.Common.Base.Types.Float3 unclampedSunDir = sunDir;
            // A sun below the horizon dims the sky and ground by horz = 1 + z, clamped at 0:
            // z=-0.3 gives 0.7. A sun between 0 and 0.001 is lifted without dimming.
            if (sunDir.z < 0.001f)
            {
                if (sunDir.z < 0f)
                {
                    horz = 1.0f + sunDir.z;
                    if (horz < 0f)
                    {
                        horz = 0;
                    }
                }
                sunDir.z = 0.001f;
                sunDir = normalize(sunDir);
            }
            Daldarix.Common.Base.Types.Float4 skyRgb = ComputeSkyColor(sunDir, dir, turbidity);
            if (horz < 1.0f)
            {
                skyRgb.X *= horz;
                skyRgb.Y *= horz;
                skyRgb.Z *= horz;
            }
            Daldarix.Common.Base.Types.Float4 sunRgb = ComputeSunColor(sunDir, turbidity);
            // The disk and glow are added only when both intensity and scale are positive.
            if ((data.Settings.SunDiskIntensity > 0f && data.Settings.SunDiskScale > 0f))
            {
                float sunAngle = acos(dot(unclampedDir, unclampedSunDir));
                // This radius is the glow cone, ten times the disk radius; nothing is added
                // outside it.
                float sunRadius = ((0.00465f * data.Settings.SunDiskScale) * 10.0f);
                if (sunAngle < sunRadius)
                {
                    float diskFactor = 1f;
                    float glowFactor = 1f;
                    // glow runs from 10 at the sun's centre to 0 at the cone edge. The cubic term
                    // is the glow, and the ramp from 8.5 to 9.5+turbidity/50 adds the disk core,
                    // which is fully on within about the inner 4.6 percent of the radius at
                    // turbidity 2.
                    float glow = ((1f - (sunAngle / sunRadius)) * 10f);
                    glow = pow((glow / 10), 3f) * 2f * data.Settings.SunGlowIntensity * glowFactor + ((smoothstep(8.5f, (9.5f + ((turbidity) / 50f)), glow) * 100f) * data.Settings.SunDiskIntensity * diskFactor);
                    skyRgb += (sunRgb * glow);
                }
            }
            // Applies the exposure factor to the sky radiance plus the sun contribution.
            ext.X = skyRgb.X * out_color.X;
            ext.Y = skyRgb.Y * out_color.Y;
            ext.Z = skyRgb.Z * out_color.Z;
            color.X = ext.X;
            color.Y = ext.Y;
            color.Z = ext.Z;
            if (dirHeight <= 0f)
            {
                Daldarix.Common.Base.Types.Float4 horzColor = new Daldarix.Common.Base.Types.Float4(0f, 0f, 0f, 0f);
                Daldarix.Common.Base.Types.Float4 groundColor = new Daldarix.Common.Base.Types.Float4(data.Settings.GroundColor.R, data.Settings.GroundColor.G, data.Settings.GroundColor.B, 1.0f);
                // The ground is lit by the average sky color plus the sun weighted by its height,
                // then exposure-scaled and dimmed by horz.
                horzColor = ComputeAverageSkyColor(sunDir, turbidity);
                groundColor *= (horzColor + (sunRgb * sunDir.z)) * out_color;
                if (horz < 1.0f)
                {
                    groundColor *= horz;
                }
                // Example: with a blur of 0.2 and dirHeight -0.05, c is 0.25, giving 75 percent
                // sky and 25 percent ground. Deeper views reach c=1, which is pure ground.
                float blur = data.Settings.HorizonBlur / 10;
                if (blur > 0f)
                {
                    float c = -dirHeight;
                    c = c / blur;
                    if (c > 1f)
                    {
                        c = 1f;
                    }
                    c = smoothstep(0.0f, 1.0f, c);
                    ext = (ext * (1f - c)) + (groundColor * c);
                    // The night-color floor below fades out along with the sky share of the blend.
                    angularFilterWidthFactor = (1f - c);
                }
                else
                {
                    // Without blur, anything at or below the horizon is pure ground with no night
                    // floor.
                    ext = groundColor;
                    angularFilterWidthFactor = 0f;
                }
            }
            // Saturation and shift act on the blended result, so they apply to the ground color
            // too.
            ApplySaturationAndShift(ref ext, saturation, data.Settings.RedBlueShift);
            color = ext;
            // Raises each RGB channel to at least the night color scaled by the sky share; open
            // sky gets the full floor.
            if (angularFilterWidthFactor > 0f)
            {
                Daldarix.Common.Base.Types.Float4 col2 = new Daldarix.Common.Base.Types.Float4(data.Settings.NightColor.R, data.Settings.NightColor.G, data.Settings.NightColor.B, 1f);
                col2 *= angularFilterWidthFactor;
                if (color.X < col2.X)
                {
                    color.X = col2.X;
                }
                if (color.Y < col2.Y)
                {
                    color.Y = col2.Y;
                }
                if (color.Z < col2.Z)
                {
                    color.Z = col2.Z;
                }
            }
            
            // One uniform gain applied to every channel, W included, after the floor.
            color *= 4.712389f;
            
            // W is dropped; only the three color channels are returned.
            return new Daldarix.Common.Base.Types.Color3F(color.x,color.y,color.z);
        }
    }
}
