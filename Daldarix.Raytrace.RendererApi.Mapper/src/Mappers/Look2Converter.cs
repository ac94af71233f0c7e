/*
 * Converts a Look2 material into a MaterialImplInfo whose shader graph holds MiaMaterial
 * parameters. ConvertLook2 picks a base or clear-coat shader graph and fills a MiaMaterial from
 * the diffuse, specular, Fresnel, transparency and emission settings. It writes that material into
 * the graph last. Two helpers turn Fresnel reflectance at normal incidence into an index of
 * refraction, and a specular exponent into a glossiness. An IOR derived from Fresnel0 in the
 * reflection stage is carried into the transparency stage as a floor on the refraction IOR.
 */
using System.Reflection;

using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Iray;
using Daldarix.Common.Interfaces.Raytrace;

namespace Daldarix.Raytrace.RendererApi.Mapper.Mappers
{
    public static class Look2Converter
    {
        /// <summary>
        /// Inverts F0 = ((n − 1)/(n + 1))² as n = (1 + √F0)/(1 − √F0), with F0 clamped to [0,
        /// 0.995] so the denominator stays positive. F0 = 0.04 gives 1.2/0.8 = 1.5, and a negative
        /// input gives 1.
        /// </summary>
        private static float ConvertFresnel0ToIOR(float fresnel0)
        {
            // Clamp the specular amount to avoid divide by 0
            float f = fresnel0;
            if (f >= 0.995f)
            {
                f = 0.995f;
            }
            if (f < 0.0f)
            {
                f = 0.0f;
            }
            float sqrtF0 = (float)System.Math.Sqrt(f);

            return (1 + sqrtF0) / (1 - sqrtF0);
        }

        /// <summary>
        /// Glossiness is log base 3,000,000 of (exponent − 1), clamped to [0.001, 1]. Exponent 2
        /// gives 0 and is clamped to 0.001, about 1733 gives 0.5, and 3,000,001 or more gives 1.
        /// </summary>
        private static float ConvertSpecularExponentToReflGloss(float exponent)
        {
            // A Phong exponent of 1.0 should be treated the same as Look2 exponent 0.0
            const double MaxExponentLookApproximationMatch = 3000000.0;

            // For the case where we have Phong-Blinn exponent of exactly one, we prevent the Glossiness range being empty when looking up the material.
            if (exponent <= 1.0f)
            {
                return 0.001f;
            }

            float reflGlossinessValue = -(float)System.Math.Log(1.0f / (exponent - 1.0f), MaxExponentLookApproximationMatch);

            // Clamp the roughness when it would end up shrinking the glossiness range.
            if (reflGlossinessValue < 0.001f)
            {
                return 0.001f;
            }

            if (reflGlossinessValue > 1.0f)
            {
                return 1.0f;
            }

            return reflGlossinessValue;
        }

        /// <summary>
        /// Starts from the base architectural graph and switches to the clear-coat graph only when
        /// reflection is active, and clear-coat attributes are assigned straight onto the graph.
        /// The two flags skip the 2.2 power for diffuse and specular base colours that come from
        /// textures.
        /// </summary>
        public static MaterialImplInfo ConvertLook2(Look2Material material, bool diffuseIsTextured, bool specularIsTextured)
        {
            MaterialImplInfo info = new MaterialImplInfo();
            info.shaderGraph = new Common.Interfaces.Raytrace.Data.ShaderGraph();
            info.shaderGraph.ShaderGraphDecl = "bs_Architectural";
            info.shaderGraph.SetSourceFile(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "bs_architectural.msl");

            info.DiffuseTextureParameter = "diffuse";
            info.SpecularTextureParameter = "refl_color";
            info.AnisoTextureParameter = "anisotropy_rotation";
            info.TransparencyTextureParameter = "cutout_opacity";

            MiaMaterial newMaterial = new MiaMaterial()
            {
                // Anisotropy and rotation
                Anisotropy = material.AnisotropyIsActive ? material.Anisotropy : 1.0f,
                AnisotropyRotation = (material.AnisotropyIsActive ? MathHelpers.M_TWO_PI_F - material.AnisotropyRotationDegrees.DegreesToRadians() : 0),
                BrdfFresnel = false
            };

            // Diffuse and Roughess
            float transparencyFadeOut = (1.0f - material.Transparency);
            // Scaled by 1 − Transparency, so a transparency of 0.25 keeps 75% of the diffuse
            // colour.
            newMaterial.DiffuseColor = (diffuseIsTextured ? material.DiffuseColor : material.DiffuseColor.Pow(2.2f)) * transparencyFadeOut;
            // Uses the unscaled colour, so a fully transparent material with a non-black diffuse
            // colour still gets weight 1.
            newMaterial.DiffuseWeight = material.DiffuseColor.Max() > 0.0f ? 1.0f : 0.0f;
            newMaterial.DiffuseRoughness = 0.0f;

            // Illumination model prefers the full energy colour in the base colour of the material
            Color3F baseReflectionColour = ((specularIsTextured ? material.SpecularBaseColor : material.SpecularBaseColor.Pow(2.2f)) * transparencyFadeOut);

            // BRDF Fresnel
            float brdfFresnelMultiplier = (material.FresnelIsActive ? material.Fresnel0 : 1.0f);
            // This is x + y of FresnelParameters when Fresnel is active, otherwise 1.
            float brdfFresnelAmount = (material.FresnelIsActive ? (material.FresnelParameters.x + material.FresnelParameters.y) : 1.0f);

            // Raised below to a Fresnel0-derived IOR, and later used as a floor on RefrIOR.
            float forceRefractiveIndex = 1.0f;
            if (material.ReflectionIsActive)
            {
                info.shaderGraph.ShaderGraphDecl = "bs_ArchitecturalClearCoat";
                info.shaderGraph.SetSourceFile(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "bs_architectural_clearcoat.msl");

                // Clearcoat Reflection Colour
                if (material.ReflectionIsColored)
                {
                    // The coloured clear coat raises the specular base colour to 2.2 even when
                    // that colour is textured.
                    info.shaderGraph.AssignAttribute<Color3F>("clearcoat_refl_color", material.SpecularBaseColor.Pow(2.2f) * material.Reflectivity * brdfFresnelAmount);
                }
                else
                {
                    info.shaderGraph.AssignAttribute<Color3F>("clearcoat_refl_color", Color3F.White * material.Reflectivity * brdfFresnelAmount);
                }

                // Clearcoat Index of Refraction
                // to generate a good model we choose to keep this fixed and derive everything else from the Fresnel0 value
                if (material.FresnelIsActive)
                {
                    // Fresnel0 divided by the Fresnel amount, e.g. 0.08 / 2 = 0.04, gives IOR 1.5.
                    // Without Fresnel the clear coat gets a fixed IOR of 40, and the floor stays
                    // 1.
                    float iorValue = ConvertFresnel0ToIOR(brdfFresnelMultiplier / brdfFresnelAmount);
                    info.shaderGraph.AssignAttribute<float>("clearcoat_ior", iorValue);
                    forceRefractiveIndex = iorValue;
                }
                else
                    info.shaderGraph.AssignAttribute<float>("clearcoat_ior", 40.0f);

                // Below the clear coat the base layer reflects fully with the base reflection
                // colour, which is not multiplied by the Fresnel amount as it is in the other
                // path.
                newMaterial.Brdf0DegreeRefl = 1.0f;
                newMaterial.ReflColor = baseReflectionColour;
                newMaterial.Reflectivity = (newMaterial.ReflColor.Max() > 0.0f ? 1.0f : 0.0f);
                newMaterial.ReflGloss = ConvertSpecularExponentToReflGloss(material.SpecularExponent);
            }
            else
            {
                // Fancy mode needs x below 0.55 and either x + y more than 0.01 from 1 or z more
                // than 0.1 from 5. So x = 0.3, y = 0.7, z = 5 is not fancy, while x = 0.3, y = 0.5
                // is.
                bool fancyFresnelMode = ((material.FresnelParameters.x < 0.55f) && (!(material.FresnelParameters.x + material.FresnelParameters.y).IsWithinEpsilon(1.0f, 0.01f) || !material.FresnelParameters.z.IsWithinEpsilon(5.0f, 0.1f)));
                if (!material.FresnelIsActive || !fancyFresnelMode)
                {
                    // The 0.0001 floor keeps the reflectance positive, and at the floor the
                    // derived IOR is about 1.02.
                    float backToOneDegree = System.Math.Max(material.Fresnel0 / brdfFresnelAmount, 0.0001f);

                    newMaterial.Brdf0DegreeRefl = material.FresnelIsActive ? backToOneDegree : 1.0f;
                    if (material.FresnelIsActive)
                    {
                        forceRefractiveIndex = ConvertFresnel0ToIOR(newMaterial.Brdf0DegreeRefl);
                    }

                    newMaterial.ReflColor = baseReflectionColour * brdfFresnelAmount;
                    newMaterial.Reflectivity = (newMaterial.ReflColor.Max() > 0.0f ? 1.0f : 0.0f);
                }
                else // "Fancy Reflections" Setting
                {
                    // This branch is reached only with Fresnel active, so the amount starts at x +
                    // y. For x = 0.2, y = 0.3, a specular average of 0.5 and a diffuse average of
                    // 0.4, it becomes 0.5 + 0.6 × 0.4 = 0.74.
                    float reflectionBoost = brdfFresnelAmount;
                    // Divides by the average specular base colour, so the boost is used only when
                    // that average is above zero.
                    float specularBaseAverage = material.SpecularBaseColor.Average();
                    float diffuseDependantReflectionBoost = specularBaseAverage > 0.0f ? material.FresnelParameters.y / specularBaseAverage : 0.0f;

                    brdfFresnelAmount = reflectionBoost + (diffuseDependantReflectionBoost * material.DiffuseColor.Average());
                    newMaterial.DiffuseColor *= material.FresnelParameters.x;

                    // Continuing the example, this is 0.2 / 0.74 ≈ 0.27. This path leaves the
                    // refraction IOR floor at 1.
                    newMaterial.Brdf0DegreeRefl = (material.FresnelParameters.x / brdfFresnelAmount);
                    newMaterial.ReflColor = baseReflectionColour * brdfFresnelAmount + newMaterial.DiffuseColor;
                    newMaterial.Reflectivity = (newMaterial.ReflColor.Max() > 0.0f ? 1.0f : 0.0f);
                }

                newMaterial.ReflGloss = ConvertSpecularExponentToReflGloss(material.SpecularExponent);
            }

            newMaterial.ReflIsMetal = false;

            newMaterial.RefrTranslucency = false;
            newMaterial.Transparency = 0.0f;
            float refractionTransparencyAmount = material.Transparency;
            Color3F transparencyColourScaled = material.TransparencyColor.ToColor3F();
            // A near-black transparency colour becomes white scaled by the transparency, with the
            // amount set to 1, so a transparency of 0.6 gives grey 0.6 and amount 1.
            if (transparencyColourScaled.Max() <= 0.000001f)
            {
                transparencyColourScaled = Color3F.White * refractionTransparencyAmount;
                refractionTransparencyAmount = 1.0f;
            }

            newMaterial.ThinWalled = false;
            newMaterial.RefrGloss = 1.0f;

            if (material.TransparencyIsActive)
            {
                // Never below the Fresnel0-derived IOR, so an F0 of 0.04 lifts an IOR of 1.0 to
                // 1.5.
                newMaterial.RefrIOR = System.Math.Max(material.IndexOfRefraction, forceRefractiveIndex);

                if (!material.TransparencySingleSided)
                {
                    newMaterial.Transparency = refractionTransparencyAmount;
                    newMaterial.RefrFalloffOn = true;
                    newMaterial.RefrFalloffDist = material.CalculateTransparencyColorDensity();
                    newMaterial.RefrFalloffColor = transparencyColourScaled.Pow(2.2f);
                    newMaterial.RefrFalloffColorOn = true;
                    newMaterial.ThinWalled = false;
                }
                else
                {
                    newMaterial.Transparency = refractionTransparencyAmount;

                    float extinctionCoefficient = 1.0f / material.TransparencyAbsorptionDistance; // how much light is absorbed in the volume, essentially the density of the volume
                    // This equals thickness times absorption distance, so 2 and 0.5 give 1. A
                    // channel of 0.5 at distance 2 becomes 1 − 0.5² = 0.75.
                    float extinctionDistance = material.TransparencySurfaceThickness / extinctionCoefficient;
                    Color3F transparencyColourScaledRGB = transparencyColourScaled.Pow(2.2f);

                    // Need to calculate the inverted colour... So to calculate the actual colour at the specified distance, 
                    // we pre-compute it with 1 - (1 - col.r) ^ extinctionDistance
                    Color3F refractionColour = new Color3F()
                    {
                        R = 1.0f - (float)System.Math.Pow((1.0f - transparencyColourScaledRGB.R), extinctionDistance), // -- Slight alteration here since we want the colour shift, not transparency shift
                        G = 1.0f - (float)System.Math.Pow((1.0f - transparencyColourScaledRGB.G), extinctionDistance), // -- Slight alteration here since we want the colour shift, not transparency shift
                        B = 1.0f - (float)System.Math.Pow((1.0f - transparencyColourScaledRGB.B), extinctionDistance) // -- Slight alteration here since we want the colour shift, not transparency shift
                    };
                    newMaterial.RefrFalloffOn = false;
                    newMaterial.RefrColor = refractionColour;
                    newMaterial.ThinWalled = true;
                }
            }
            else
            {
                // Inactive transparency stays as plain see-through on a thin wall, with a white
                // colour and IOR 1.
                newMaterial.Transparency = material.Transparency;
                newMaterial.RefrFalloffColorOn = false;
                newMaterial.ThinWalled = material.Transparency > 0.0f;
                newMaterial.RefrColor = new Color3F(1.0f, 1.0f, 1.0f);
                newMaterial.RefrIOR = 1.0f;
            }

            if (material.EmissiveBaseColor.Max() > 0.0f)
            {
                // Set only when some emissive channel is above 0, raised to 2.2 and scaled by
                // EmissionIntensity.
                newMaterial.ExtraColor = (material.EmissiveBaseColor.Pow(2.2f) * material.EmissionIntensity).ToColor4F();
            }

            // Written after the clear-coat attributes, into the same graph that is returned.
            newMaterial.WriteMiaParameters(info.shaderGraph);
            return info;
        }
    }
}
