/*
 * Converts specular-glossiness colours to the metallic-roughness model. It first solves a
 * quadratic in diffuse and specular luminance for the metallic value, then derives a base colour
 * from that value. ConvertToMetallicRoughness does both steps at once. ComputeMetallic and
 * ComputeMetallicDiffuse perform the same two steps separately, so a caller can obtain metallic
 * first and pass it to the second.
 */
using Daldarix.Exchange.Common.Types;
using System;

namespace Daldarix.ImportExport.GltfExporter
{
    class ConvertSpecularToMetallic
    {
        /// <summary>
        /// Solves 0.04·m² + b·m + c = 0 for metallic m and returns the larger root clamped to 0..1,
        /// treating a negative discriminant as zero. Specular luminance below 0.04 counts as
        /// non-metal and gives 0. Example: diffuse 0 and specular 1 with maximum 1 give b = 0.92, c
        /// = -0.96 and a discriminant of 1, so m = (-0.92 + 1) / 0.08 = 1.
        /// </summary>
        static float SolveMetallic(float diffuse, float specular, float oneMinusSpecularStrength)
        {
            if (specular < dielectricSpecular.X)
            {
                return 0.0f;
            }

            float a = dielectricSpecular.X;
            float b = diffuse * oneMinusSpecularStrength / (1.0f - dielectricSpecular.X) + specular - 2.0f * dielectricSpecular.X;
            float c = dielectricSpecular.X - specular;
            float D = Math.Max(((b * b) - (4.0f * a * c)), 0.0f);

            return GltfUtility.Clamp((-b + (float)Math.Sqrt(D)) / (2.0f * a), 0.0f, 1.0f);
        }

        public static void ConvertToMetallicRoughness(Float3 diffuse, Float3 specular, out Float3 diffuseOut, out float metallicOut)
        {
            float oneMinusSpecularStrength = 1.0f - GltfUtility.Max3(specular);
            float metallic = SolveMetallic(GltfUtility.ColorLuminance(diffuse), GltfUtility.ColorLuminance(specular), oneMinusSpecularStrength);

            // Two base-colour candidates are blended by metallic squared. At m = 0 only the
            // rescaled diffuse counts, and at m = 1 only the specular colour counts. Epsilon keeps
            // both divisions finite at those two ends.
            Float3 baseColorFromDiffuse = diffuse * (oneMinusSpecularStrength / (1.0f - dielectricSpecular.X) / Math.Max(1.0f - metallic, epsilon));
            Float3 baseColorFromSpecular = specular - dielectricSpecular * (1.0f - metallic) * (1.0f / Math.Max(metallic, epsilon));

            Float3 baseColor = GltfUtility.ColorClamp(GltfUtility.Lerp(baseColorFromDiffuse, baseColorFromSpecular, metallic * metallic));

            diffuseOut = baseColor;
            metallicOut = metallic;
        }

        public static float ComputeMetallic(Float3 diffuse, Float3 specular)
        {
            float oneMinusSpecularStrength = 1.0f - GltfUtility.Max3(specular);
            float metallic = SolveMetallic(GltfUtility.ColorLuminance(diffuse), GltfUtility.ColorLuminance(specular), oneMinusSpecularStrength);

            return metallic;
        }

        public static Float3 ComputeMetallicDiffuse(Float3 diffuse, Float3 specular, float metallic)
        {
            float oneMinusSpecularStrength = 1.0f - GltfUtility.Max3(specular);

            Float3 baseColorFromDiffuse = diffuse * (oneMinusSpecularStrength / (1.0f - dielectricSpecular.X) / Math.Max(1.0f - metallic, epsilon));
            Float3 baseColorFromSpecular = specular - dielectricSpecular * (1.0f - metallic) * (1.0f / Math.Max(metallic, epsilon));

            Float3 baseColor = GltfUtility.ColorClamp(GltfUtility.Lerp(baseColorFromDiffuse, baseColorFromSpecular, metallic * metallic));

            return baseColor;
        }

        /// <summary>
        /// Reflectance used for non-metals; only its X component enters the metallic solve, while
        /// the full vector is subtracted from specular.
        /// </summary>
        static readonly Float3 dielectricSpecular = new Float3(0.04f, 0.04f, 0.04f);
        static readonly float epsilon = 1e-6f;
    }
}
