/*
 * Maps a thin-film material onto a glTF material. The glass color becomes the base color, whose
 * alpha is lowered by its brightness unless a transparency texture drives alpha. Roughness is
 * doubled and capped, the bump texture becomes the normal texture, and a specular texture adds a
 * specular-glossiness extension. A second method runs a ThinFilmShader over mesh data using the
 * film's refraction index, thickness and noise scale. Both methods return false and change nothing
 * when the source is not thin-film.
 */
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;
using Daldarix.ImportExport.GltfExporter.Shaders;

namespace Daldarix.ImportExport.GltfExporter
{
    public class ConverterMaterialThinFilm
    {
        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool converted = false;

            ThinFilmMaterialData source = material.mSource as ThinFilmMaterialData;

            if (source != null)
            {
                material.mBaseColor = new Float4(source.GlassColor.DefaultValue.X, source.GlassColor.DefaultValue.Y, source.GlassColor.DefaultValue.Z, 1.0f);
                // Roughness is doubled without a mapping curve and capped at 1, so source values
                // above 0.5 give a fully rough factor.
                material.mRoughnessFactor = System.Math.Min(source.Roughness.DefaultValue * 2.0f, 1.0f);
                if (source.TransparencyTextureData != null)
                {
                    material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, null, source.TransparencyTextureData, material.mBaseColor.XYZ, 1.0f, scene, ref material.mBaseColor);
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }
                else
                {
                    // Alpha drops by 0.8 times the average channel. For example, glass of (0.5,
                    // 0.5, 0.5) gives 1 - 0.5 * 0.8 = 0.6, and white glass gives 0.2.
                    float diff = 1.0f - (material.mBaseColor.X + material.mBaseColor.Y + material.mBaseColor.Z) * 0.33333333f * 0.8f;
                    
                    // Black glass gives exactly 1.0, which leaves alpha and alpha mode unchanged.
                    if (!GltfUtility.IsSameValue(diff, 1.0f))
                    {
                        material.mBaseColor.W = diff;
                        material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                    }
                }

                // A diffuse texture with modulation off replaces the whole base color with opaque
                // white, including any alpha written above. Any blend mode set above stays in
                // place.
                if ((source.DiffuseTextureData != null) && source.DiffuseTextureData.EnableModulation == false)
                {
                    material.mBaseColor = new Float4(1.0f, 1.0f, 1.0f, 1.0f);
                }
                
                material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, source.BumpTextureData, true, scene);

                if (source.SpecularTextureData != null)
                {
                    GltfSpecularGlossinessMaterialExtension ex = new GltfSpecularGlossinessMaterialExtension();

                    // The extension copies the base color and texture index, so it must come after
                    // the white override above.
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

        public static bool ConvertVertexColors(MeshData data, GltfMaterial material, Matrix34 objectToWorld)
        {
            bool converted = false;

            ThinFilmMaterialData source = material.mSource as ThinFilmMaterialData;

            if (source != null)
            {
                // The return value only reports that the source was thin-film. Nothing from Render
                // is kept by this method.
                ThinFilmShader shader = new ThinFilmShader(data, objectToWorld)
                {
                    nfilm = source.FilmIndexOfRefraction.DefaultValue,
                    thick = source.FilmThickness.DefaultValue,
                    randomness = source.FilmThicknessNoiseScale.DefaultValue
                };
                shader.Render();
                converted = true;
            }
            return (converted);
        }
    }
}
