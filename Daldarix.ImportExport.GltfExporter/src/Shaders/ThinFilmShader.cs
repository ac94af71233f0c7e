/*
 * Colors vertices by thin-film interference. DoShading moves the normal to world space and takes
 * the absolute cosine between it and the axis (0, 0, 1). It then evaluates thinFilmReflectance for
 * red, green and blue at wavelengths 650, 510 and 475, all with the same film thickness. That
 * thickness is thick plus a random offset, so Initialize must run first to create the Random.
 */
using System;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using MeshData = Daldarix.Exchange.Scene.Types.MeshData;

namespace Daldarix.ImportExport.GltfExporter.Shaders
{
    public class ThinFilmShader : VertexColorShader
    {
        public float thick = 250f;
        public float nmedium = 1.0f;
        public float nfilm = 2.28f;
        public float ninternal = 1.5f;

        /// <summary>
        /// Multiplies an offset of 0 to 99.99, drawn from rnd.Next(10000) * 0.01. The default of 0
        /// keeps the thickness at thick.
        /// </summary>
        public float randomness;

        private Random rnd;

        public ThinFilmShader(MeshData data, Matrix34 objectToWorld)
            : base(data, objectToWorld)
        {
        }

        /// <summary>
        /// These four are Fresnel amplitude coefficients for s and p polarisation: rs and rp for
        /// reflection, ts and tp for transmission. Each takes two indices and the incident and
        /// refracted cosines.
        /// </summary>
        private static float rs(float n1, float n2, float cosI, float cosT)
        {
            return (n1 * cosI - n2 * cosT) / (n1 * cosI + n2 * cosT);
        }

        private static float rp(float n1, float n2, float cosI, float cosT)
        {
            return (n2 * cosI - n1 * cosT) / (n1 * cosT + n2 * cosI);
        }

        private static float ts(float n1, float n2, float cosI, float cosT)
        {
            return 2.0f * n1 * cosI / (n1 * cosI + n2 * cosT);
        }

        private static float tp(float n1, float n2, float cosI, float cosT)
        {
            return 2.0f * n1 * cosI / (n1 * cosT + n2 * cosI);
        }

        private static float thinFilmReflectance(float cos0, float lambda, float thickness, float n0, float n1, float n2)
        {
            float PI = (float)Math.PI;
            // Each interface adds pi unless the film index is higher. With the defaults 1.0, 2.28
            // and 1.5, both shifts are 0.
            float phi10 = (n1 > n0) ? 0.0f : PI;
            float phi12 = (n1 > n2) ? 0.0f : PI;
            float phiSum = phi10 + phi12;
            // range is sin² of the film angle by Snell's law. Above 1 no ray refracts, so
            // reflectance 1 is returned.
            float range = (float)(Math.Pow( n0 / n1, 2.0 ) * (1.0 - Math.Pow(cos0, 2.0)));
            if (range > 1.0f)
            {
                return 1f;
            }

            float cos1 = (float)Math.Sqrt(1.0f - range);
            float range2 = (float)(Math.Pow( n0 / n2, 2.0 ) * (1.0 - Math.Pow( cos0, 2.0 ) ));
            if (range2 > 1.0f)
            {
                return 1f;
            }
            float cos2 = (float)Math.Sqrt(1.0f - range2);
            float rn = rs(n1, n0, cos1, cos0) * rs(n1, n2, cos1, cos2);
            float rp0 = rp(n1, n0, cos1, cos0) * rp(n1, n2, cos1, cos2);
            float tn = ts(n0, n1, cos0, cos1) * ts(n1, n2, cos1, cos2);
            float tp0 = tp(n0, n1, cos0, cos1) * tp(n1, n2, cos1, cos2);
            // Phase comes from the path difference 2·n1·d·cos1. For example, 250, 2.28, cos1 of 1
            // and lambda 650 give 2π·1140/650 ≈ 11.02 rad, plus the shifts.
            float phi = (2.0f * PI / lambda) * (2.0f * n1 * thickness * cos1) + phiSum;
            float rsTotal = (float)(Math.Pow(tn, 2.0) / (Math.Pow(rn, 2.0) - 2.0f * rn * Math.Cos(phi) + 1.0));
            float rpTotal = (float)(Math.Pow(tp0, 2.0) / (Math.Pow(rp0, 2.0) - 2.0f * rp0 * Math.Cos(phi) + 1.0));
            // Averages the s and p transmittance, scaled by n2·cos2 / (n0·cos0), and returns its
            // complement as reflectance.
            float r = n2 * cos2 / (n0 * cos0) * (rsTotal + rpTotal) * 0.5f;
            return 1.0f - r;
        }

        public override void Initialize()
        {
            rnd = new Random();
        }

        public override ShaderFloat4 DoShading(Float3 p, Float3 n, int vertexBeingProcessed)
        {
            // Normal is transformed with the same linear part as the position; under non-uniform
            // scale it may not stay perpendicular.
            p = Matrix34.Transform(mObjectToWorld, p);
            n = Matrix34.Transform3x3(mObjectToWorld, n).Normalized();

            // now here we get some color
            float thickness = thick + randomness * rnd.Next(10000) * 0.01f;
            float cos0 = 
                Math.Abs(
                    Float3.Dot(
                        new Float3(0, 0, 1), 
                        n));
            
            float red = thinFilmReflectance(cos0, 650.0f, thickness, nmedium, nfilm, ninternal);
            float green = thinFilmReflectance(cos0, 510.0f, thickness, nmedium, nfilm, ninternal);
            float blue = thinFilmReflectance(cos0, 475.0f, thickness, nmedium, nfilm, ninternal);

            return new ShaderFloat4(
                red, 
                green, 
                blue,
                1);
        }
    }
}
