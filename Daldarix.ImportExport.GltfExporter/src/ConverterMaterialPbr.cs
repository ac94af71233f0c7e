/*
 * Maps a PBR source material to glTF, choosing between metallic-roughness channels and a
 * specular-glossiness extension according to the source workflow. Transparency lowers alpha, tints
 * the base colour toward the transparency colour and enables blending. A positive clear-coat
 * amount adds a separate blended clear-coat material registered in the scene. ConvertVertexColors
 * is independent of Convert and runs a vertex-colour flattening shader only when the emissive
 * colour is not black.
 */
using System;
using System.Text;

using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

using Daldarix.ImportExport.GltfExporter.Shaders;


namespace Daldarix.ImportExport.GltfExporter
{
    public class ConverterMaterialPBR
    {

        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool didConversion = false;
            PbrMaterialData srcMat = material.mSource as PbrMaterialData;

            if (srcMat != null)
            {
                Float3 baseColor = srcMat.BaseColor.DefaultValue.XYZ;
                Float3 specularColor = srcMat.PbrSpecularColor.DefaultValue.XYZ;
                float metallic = srcMat.PbrMetallic.DefaultValue;
                float rough = srcMat.PbrRoughness.DefaultValue;
                float transparency = srcMat.PbrTransparency.DefaultValue;
                float clearcoatScale = srcMat.PbrClearcoatAmount.DefaultValue;
                float clearcoatRough = srcMat.PbrClearcoatRoughness.DefaultValue;
                bool twoSidedRendering = srcMat.PbrTwoSidedRendering;
                float ior = srcMat.PbrIor.DefaultValue;
                Float3 transparencyColor = srcMat.TransparencyColor.DefaultValue.XYZ;
                _ = srcMat.PbrColorDensity.DefaultValue;
                // Emission is clamped per channel to 0..1, so (2, 0.5, -1) becomes (1, 0.5, 0).
                material.mEmission = Float3.Clamp(
                    srcMat.EmissiveColor.DefaultValue.XYZ,
                    Float3.Origin,
                    new Float3(1.0f, 1.0f, 1.0f)
                    );
                _ = srcMat.PbrIntensity.DefaultValue;
                // Both roughness inputs are doubled before the generic curve is applied, and
                // clear-coat glossiness is one minus the curved value.
                material.mRoughnessFactor = MappingCurves.GenericRoughness(rough * 2.0f);
                float clearocatGloss = 1.0f - MappingCurves.GenericRoughness(clearcoatRough * 2.0f);

                // The clear-coat colour fades from white at amount 0 to black at amount 1, and the
                // normal scale, later used as the clear-coat alpha, falls from 0.5 to 0. For
                // example, amount 0.5 gives grey 0.5 and a normal scale of 0.25.
                Float4 clearcoatColor = new Float4(GltfUtility.Lerp(new Float3(1.0f, 1.0f, 1.0f), new Float3(0.0f, 0.0f, 0.0f), clearcoatScale), 1.0f);
                float normalScale = GltfUtility.Lerp(0.5f, 0.0f, clearcoatScale);
                float alpha = 1.0f;
                // Alpha stays 1 when transparency is zero or negative. Otherwise transparency 0.6
                // gives 0.4, which is remapped to 0.4 for one-sided or 0.46 for two-sided
                // rendering. The base colour then takes that share from the transparency colour.
                if (transparency > 0.0f)
                {
                    alpha = (1.0f - transparency);
                    if (twoSidedRendering)
                    {
                        alpha = 0.3f + (alpha * 0.4f);
                    }
                    else
                    {
                        alpha = 0.2f + (alpha * 0.5f);
                    }
                    baseColor = baseColor * (1.0f - alpha) + transparencyColor * alpha;
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }

                material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, srcMat.DiffuseTextureData, srcMat.TransparencyTextureData, baseColor, alpha, scene, ref material.mBaseColor);
                // A transparency texture enables blending even when the transparency value is 0.
                if (srcMat.TransparencyTextureData != null)
                {
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }

                // The metal-rough workflow keeps metallic and roughness in the core material and
                // packs both textures together; any other workflow leaves mMetallicFactor unset
                // here and uses the extension instead.
                if (srcMat.Workflow == PbrMaterialData.WorkflowEnum.MetalRough)
                {
                    material.mMetallicFactor = metallic;
                    material.mMetallicRoughnessTextureID = ConvertRoughnessMetallicTexture.Convert(material, srcMat.RoughnessTextureData, srcMat.MetallicTextureData, rough, metallic, scene);
                }
                else
                {
                    Hsv tempHsv = Hsv.FromRGB(specularColor);
                    // The specular colour's HSV value is scaled by the Schlick term of the
                    // refraction index, keeping its hue and saturation.
                    tempHsv.V *= GltfUtility.Schlick(ior);
                    tempHsv.ToRGB(ref specularColor);

                    GltfSpecularGlossinessMaterialExtension sg = new GltfSpecularGlossinessMaterialExtension();
                    // The glossiness factor is fixed at 1; the roughness-derived value goes only
                    // to the texture converter below.
                    sg.mGlossinessFactor = 1.0f;
                    // The diffuse factor and texture copy what ConvertColorTransparencyTexture
                    // produced above, so that call must come first.
                    sg.mDiffuseFactor = material.mBaseColor;
                    sg.mDiffuseFactorTextureID = material.mBaseColorTextureID;

                    sg.mSpecularFactor = new Float3(1.0f, 1.0f, 1.0f);
                    // Glossiness is derived from roughness, as the other converters pass it.
                    sg.mSpecularGlossinessTextureID = ConvertSpecularGlossinessTexture.Convert(material, srcMat.SpecularTextureData, srcMat.MetallicTextureData, specularColor, 1.0f - material.mRoughnessFactor, ior, scene);
                    material.mExtensions.Add(sg);
                }

                material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, srcMat.BumpTextureData, true, scene);


                if (clearcoatScale > 0.0f)
                {
                    material.mClearcoatMaterial = new GltfMaterial();
                    GltfSpecularGlossinessMaterialExtension cc = new GltfSpecularGlossinessMaterialExtension();
                    cc.mDiffuseFactorTextureID = ConvertColorTransparencyTexture.Convert(material, null, srcMat.TransparencyTextureData, clearcoatColor.XYZ, normalScale, scene, ref clearcoatColor);

                    cc.mSpecularFactor = clearcoatColor.XYZ;
                    cc.mDiffuseFactor = new Float4(1.0f, 1.0f, 1.0f, clearcoatColor.W);
                    cc.mGlossinessFactor = clearocatGloss;

                    material.mClearcoatMaterial.mExtensions.Add(cc);
                    material.mClearcoatMaterial.mAlphaMode = GltfMaterial.EAlphaMode.Blend;

                    material.mClearcoatMaterial.mName = material.mName + "_Clearcoat";
                    // As in the other converters, the clear-coat material's ID is the scene's
                    // material count before insertion.
                    material.mClearcoatMaterial.mID = scene.mMaterials.Count;
                    scene.mMaterials[material.mClearcoatMaterial.mID] = material.mClearcoatMaterial;
                    
                }

                didConversion = true;
            }

            return didConversion;
        }

        /// <summary>
        /// Returns true for any PBR source, whether or not anything is rendered, and false for
        /// every other source.
        /// </summary>
        public static bool ConvertVertexColors(MeshData data, GltfMaterial material, Matrix34 objectToWorld)
        {
            bool didConversion = false;

            PbrMaterialData srcMat = material.mSource as PbrMaterialData;
            if (srcMat != null)
            {
                // conditionally bake emissive into the fraction of the vertex color that represents emission
                if (GltfUtility.IsSameValue(srcMat.EmissiveColor.DefaultValue.XYZ, Float3.Origin) == false)
                {
                    VertexColorFlattenerShader shader = new VertexColorFlattenerShader(data, objectToWorld);
                    shader.Render();
                }
                didConversion = true;
            }

            return didConversion;
        }
    }
}
