using System;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

namespace Daldarix.ImportExport.GltfExporter
{
    // Since the metallic roughness model used in glTF has no notion of specular color the specular information has to be sacrificed.
    // So base color factor is set to the diffuse color. Via an extension the specular information is defined if a SpecularColor texture is present
    // using the Specular-Glossiness Model. Shininess is mapped to roughness.
    public class ConverterMaterialPhong
    {
        /// <summary>
        /// Returns false and leaves the material untouched when the source is not phong data, so
        /// callers can try each converter in turn.
        /// </summary>
        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool converted = false;

            PhongMaterialData source = material.mSource as PhongMaterialData;

            if (source != null)
            {
                material.mBaseColor = source.DiffuseColor.DefaultValue;
                // Shininess is treated as a 0..1 value; a shininess of 0.75 gives a roughness of
                // 0.25.
                material.mRoughnessFactor = 1.0f - source.Shininess.DefaultValue;

                // Source transparency is inverted into glTF opacity, so a transparency of 0.3
                // becomes an alpha of 0.7.
                float transparency = 1.0f - source.Transparency.DefaultValue;

                // The out parameter overwrites mBaseColor, so the diffuse colour read above only
                // survives through the XYZ passed in.
                material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, source.DiffuseTextureData, source.TransparencyTextureData, material.mBaseColor.XYZ, transparency,
                                                                                       scene, ref material.mBaseColor, false);

                if (source.TransparencyTextureData != null || !GltfUtility.IsSameValue(transparency, 1.0f))
                {
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }

                if (source.SpecularTextureData != null)
                {
                    GltfSpecularGlossinessMaterialExtension ex = new GltfSpecularGlossinessMaterialExtension();

                    // Must follow the texture conversion so the extension copies the final base
                    // colour and texture ID, not the raw diffuse.
                    ex.mDiffuseFactor = material.mBaseColor;
                    ex.mDiffuseFactorTextureID = material.mBaseColorTextureID;
                    ex.mSpecularFactor = new Float3(1.0f, 1.0f, 1.0f);
                    ex.mGlossinessFactor = 1.0f - material.mRoughnessFactor;
                    ex.mSpecularGlossinessTextureID = ConvertSpecularGlossinessTexture.Convert(material, source.SpecularTextureData, null, ex.mSpecularFactor, ex.mGlossinessFactor, 1.0f, scene);
                    material.mExtensions.Add(ex);
                }

                converted = true;
            }

            return (converted);
        }
    }
}
