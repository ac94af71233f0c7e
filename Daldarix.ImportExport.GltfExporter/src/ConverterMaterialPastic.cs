/*
 * Maps a plastic material's default values and textures onto a glTF metallic-roughness material,
 * and registers any generated textures with the scene. Without a specular texture, the specular
 * color is dimmed by a refraction term and split into a diffuse color and a metallic factor. With
 * a specular texture, a specular-glossiness extension carries it instead. A nonzero transmission
 * tints the diffuse color and lowers transparency, which selects blend alpha mode. The method
 * returns true only when the source is a plastic material.
 */
using System;
using System.Linq;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

namespace Daldarix.ImportExport.GltfExporter
{
    public class ConverterMaterialPastic
    {
        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool converted = false;

            PlasticMaterialData source = material.mSource as PlasticMaterialData;

            if (source != null)
            {
                // The source roughness is doubled before the curve is applied, and this factor
                // also sets the extension's glossiness below.
                material.mRoughnessFactor = MappingCurves.PlasticRoughness(source.Roughness.DefaultValue * 2.0f);

                var plasticDiffuseColor = source.DiffuseColor.DefaultValue.XYZ;
                var plasticDiffuseTransmission = source.Transmission.DefaultValue.XYZ;
                var plasticSpecularColor = source.SpecularColor.DefaultValue.XYZ;
                var plasticDiffuseToneColor = source.DiffuseTransmission.DefaultValue.XYZ;

                float transparency = 1.0f;

                // Only the path without a specular texture dims the specular color. With a
                // texture, the undimmed color and the refraction index go to the
                // specular-glossiness conversion instead.
                if (source.SpecularTextureData == null)
                {
                    // no metallic/specular texture map, so fold in the index of refraction as if 'dielectric' materials
                    Hsv hsv = Hsv.FromRGB(plasticSpecularColor);
                    hsv.V = hsv.V * GltfUtility.Schlick(source.IndexOfRefraction.DefaultValue);
                    hsv.ToRGB(ref plasticSpecularColor);
                }

                if (source.SpecularTextureData == null)
                {
                    // This overwrites the diffuse color, so the transmission tint below starts
                    // from the split diffuse color and not from the source default.
                    ConvertSpecularToMetallic.ConvertToMetallicRoughness(plasticDiffuseColor, plasticSpecularColor, out plasticDiffuseColor, out material.mMetallicFactor);
                }

                if (!GltfUtility.IsSameValue(plasticDiffuseTransmission, Float3.Origin))
                {
                    Hsv diffuseHSV = Hsv.FromRGB(plasticDiffuseColor);
                    Hsv diffuseToneHSV = Hsv.FromRGB(plasticDiffuseToneColor);
                    float diffuseToneMax = Math.Max(diffuseHSV.V, diffuseToneHSV.V);
                    // With a tone maximum of 0.5, two-sided rendering gives 0.3 + 0.2 = 0.5 and
                    // one-sided gives 0.2 + 0.25 = 0.45. A maximum of 1 gives 0.7 either way.
                    if (source.TwoSidedRendering)
                    {
                        transparency = 0.3f + diffuseToneMax * 0.4f;
                    }
                    else
                    {
                        transparency = 0.2f + diffuseToneMax * 0.5f;
                    }
                    // These are two successive blends by the same t, so the final weights are
                    // (1-t)² for diffuse, t(1-t) for tone and t for transmission. For example, t =
                    // 0.5 gives 0.25, 0.25 and 0.5.
                    plasticDiffuseColor = plasticDiffuseColor * (1.0f - transparency) + plasticDiffuseToneColor * transparency;
                    plasticDiffuseColor = plasticDiffuseColor * (1.0f - transparency) + plasticDiffuseTransmission * transparency;
                }

                // This writes the final base color by reference. It must follow the tinting and
                // precede the extension, which copies both the base color and the texture index.
                material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, source.DiffuseTextureData, source.TransparencyTextureData,
                                                                                       plasticDiffuseColor, transparency,
                                                                                       scene, ref material.mBaseColor, false);

                if (source.BumpTextureData != null)
                {
                    material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, source.BumpTextureData, true, scene);
                    material.mNormalMapScale = source.BumpTextureData.Amplification;
                }


                // Transparency stays at 1.0 unless transmission is nonzero, so blend mode comes
                // either from transmission or from a transparency texture.
                if (transparency < 1.0f || source.TransparencyTextureData != null)
                {
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }

                if (source.SpecularTextureData != null)
                {
                    GltfSpecularGlossinessMaterialExtension ex = new GltfSpecularGlossinessMaterialExtension();

                    ex.mGlossinessFactor = 1.0f - material.mRoughnessFactor;
                    ex.mDiffuseFactor = material.mBaseColor;
                    ex.mDiffuseFactorTextureID = material.mBaseColorTextureID;
                    ex.mSpecularFactor = new Float3(1.0f, 1.0f, 1.0f); // constant texture in our case
                    ex.mSpecularGlossinessTextureID = ConvertSpecularGlossinessTexture.Convert(material, source.SpecularTextureData, null, plasticSpecularColor,
                                                                                               ex.mGlossinessFactor, source.IndexOfRefraction.DefaultValue, scene);

                    material.mExtensions.Add(ex);
                }

                converted = true;
            }

            return (converted);
        }
    }
}
