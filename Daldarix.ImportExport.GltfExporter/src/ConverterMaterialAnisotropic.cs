using System;

using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Daldarix.ImportExport.GltfExporter.Extensions;

namespace Daldarix.ImportExport.GltfExporter
{
    /// <summary>
    /// Converts an anisotropic material into metallic-roughness with KHR_materials_anisotropy. The
    /// smaller of the two roughness values becomes the roughness factor and the larger one the
    /// roughness along the anisotropy direction.
    /// </summary>
    public class ConverterMaterialAnisotropic
    {
        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool didConversion = false;

            AnisotropicMaterialData srcMat = material.mSource as AnisotropicMaterialData;
            if (srcMat != null)
            {
                Float3 diffuse = srcMat.DiffuseColor.DefaultValue.XYZ;
                Float3 specular = srcMat.SpecularColor.DefaultValue.XYZ;
                ConvertSpecularToMetallic.ConvertToMetallicRoughness(diffuse, specular, out diffuse, out material.mMetallicFactor);

                // Both roughness values go through the metal curve, as metal roughness does.
                float roughnessX = MappingCurves.MetalRoughness(srcMat.RoughnessX.DefaultValue * 2.0f) * 0.73f;
                float roughnessY = MappingCurves.MetalRoughness(srcMat.RoughnessY.DefaultValue * 2.0f) * 0.73f;
                float roughnessMin = Math.Min(roughnessX, roughnessY);
                float roughnessMax = Math.Max(roughnessX, roughnessY);
                material.mRoughnessFactor = roughnessMin;

                material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, srcMat.DiffuseTextureData, srcMat.TransparencyTextureData, diffuse, 1.0f, scene, ref material.mBaseColor);
                if (srcMat.BumpTextureData != null)
                {
                    material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, srcMat.BumpTextureData, true, scene);
                    material.mNormalMapScale = srcMat.BumpTextureData.Amplification;
                }

                if (srcMat.TransparencyTextureData != null)
                {
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }

                // glTF stretches alpha = roughness^2 along the anisotropy direction to
                // mix(alpha, 1, strength^2), so the strength that reaches the larger roughness is
                // sqrt((max^2 - min^2) / (1 - min^2)).
                float alphaMin = roughnessMin * roughnessMin;
                float alphaMax = roughnessMax * roughnessMax;
                float strength = alphaMin < 1.0f ? (float)Math.Sqrt(GltfUtility.Clamp((alphaMax - alphaMin) / (1.0f - alphaMin), 0.0f, 1.0f)) : 0.0f;

                if (strength > 0.0f || srcMat.AnisotropicTextureData != null)
                {
                    GltfMaterialAnisotropyExtension anisotropyExtension = new GltfMaterialAnisotropyExtension();
                    anisotropyExtension.anisotropyStrength = strength;
                    // The direction points along the rougher axis: X is the tangent, Y is a
                    // quarter turn from it.
                    anisotropyExtension.anisotropyRotation = srcMat.AnisotropyRotation.DefaultValue;
                    if (roughnessY > roughnessX)
                    {
                        anisotropyExtension.anisotropyRotation += (float)(Math.PI / 2.0);
                    }

                    if (srcMat.AnisotropicTextureData != null)
                    {
                        anisotropyExtension.anisotropyStrength = 1.0f;
                    }

                    anisotropyExtension.anisotropyTextureID = Converters.Textures.ConverterMaterialTextureAnisotropy.Convert(material, srcMat.AnisotropicTextureData, null, scene);
                    material.mExtensions.Add(anisotropyExtension);
                }

                didConversion = true;
            }

            return didConversion;
        }
    }
}
