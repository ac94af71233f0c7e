/*
 * Maps a metallic paint material to a metallic glTF material whose base colour mixes the metal and
 * paint colours by metal coverage. The normal map is a generated flake texture, tiled through a
 * texture-transform extension. A specular texture adds a specular-glossiness extension. A positive
 * clear-coat amount adds a second, blended material that is registered in the scene under the
 * material count as its ID.
 */
using System;
using System.Text;

using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;


namespace Daldarix.ImportExport.GltfExporter
{
    public class ConverterMaterialMetallicPaint
    {

        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool didConversion = false;

            MetallicPaintMaterialData srcMat = material.mSource as MetallicPaintMaterialData;
            if (srcMat != null)
            {
                Float3 baseColor = srcMat.BaseColor.DefaultValue.XYZ;
                Float3 metalColor = srcMat.MetalColor.DefaultValue.XYZ;
                Float3 clearCoatColor = srcMat.ClearCoatColor.DefaultValue.XYZ;
                float metalRoughness = srcMat.MetalRoughness.DefaultValue * 2.0f;
                float metalCoverage = srcMat.MetalCoverage.DefaultValue;
                float clearCoatScale = srcMat.ClearCoat.DefaultValue;
                float clearCoatRoughness = srcMat.ClearCoatRoughness.DefaultValue * 2.0f;

                material.mRoughnessFactor = MappingCurves.MetalRoughness(metalRoughness);
                material.mMetallicFactor = 1.0f;

                // The mix is linear in coverage: coverage 0.25 gives 25% metal colour and 75% base
                // colour.
                Float3 blendColor = metalColor * metalCoverage + baseColor * (1.0f - metalCoverage);
                if (srcMat.TransparencyTextureData != null)
                {
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }
                material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, srcMat.DiffuseTextureData, srcMat.TransparencyTextureData, blendColor, 1.0f, scene, ref material.mBaseColor);

                // Procedural texture generation
                // Texture uv transforms allow for some tiling even if only a small amount of noise data is available.
                material.mNormalTextureID = ConvertMaterialTextureMetallicFlakes.GenerateFlakesTexture(scene);

                GltfTextureTransformMaterialExtension tt = new GltfTextureTransformMaterialExtension();
                tt.mRotation = 0.0f;
                tt.mScale = new Float2(2.0f, 2.0f);
                tt.mOffset = new Float2(0.0f, 0.0f);
                // The transform is keyed by the generated normal texture ID and scales its UVs by
                // 2 on both axes, so the flakes repeat twice in each direction.
                material.mTextureExtensions[material.mNormalTextureID] = tt;

                // A normal scale of 0.2 weakens the flake normals to a fifth of their strength.
                material.mNormalMapScale = 0.2f;

                if (srcMat.SpecularTextureData != null)
                {
                    GltfSpecularGlossinessMaterialExtension sg = new GltfSpecularGlossinessMaterialExtension();
                    sg.mDiffuseFactor = material.mBaseColor;
                    sg.mDiffuseFactorTextureID = material.mBaseColorTextureID;

                    sg.mSpecularFactor = new Float3(1.0f, 1.0f, 1.0f);
                    sg.mGlossinessFactor = (1.0f - material.mRoughnessFactor);
                    // Where Glass and PBR pass the refraction index, this call passes 1 + 3 ×
                    // coverage, which runs from 1 at no coverage to 4 at full coverage.
                    sg.mSpecularGlossinessTextureID = ConvertSpecularGlossinessTexture.Convert(material, srcMat.SpecularTextureData, null, clearCoatColor, sg.mGlossinessFactor, 1.0f + metalCoverage * 3.0f, scene);
                    material.mExtensions.Add(sg);
                }

                if (clearCoatScale > 0.0f)
                {
                    material.mClearcoatMaterial = new GltfMaterial();
                    // The clear-coat layer has no diffuse texture, only the source transparency
                    // texture, and uses the clear-coat colour with the clear-coat amount as its
                    // alpha.
                    material.mClearcoatMaterial.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, null, srcMat.TransparencyTextureData, clearCoatColor, clearCoatScale, scene, ref material.mClearcoatMaterial.mBaseColor);
                    material.mClearcoatMaterial.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material.mClearcoatMaterial, srcMat.BumpTextureData, true, scene);
                    material.mClearcoatMaterial.mRoughnessFactor = MappingCurves.PlasticRoughness(clearCoatRoughness);
                    material.mClearcoatMaterial.mMetallicFactor = 1.0f;
                    material.mClearcoatMaterial.mAlphaMode = GltfMaterial.EAlphaMode.Blend;

                    material.mClearcoatMaterial.mName = material.mName + "_Clearcoat";
                    // The ID is the scene's material count before insertion, and the clear-coat
                    // material is stored under that same index.
                    material.mClearcoatMaterial.mID = scene.mMaterials.Count;
                    scene.mMaterials[material.mClearcoatMaterial.mID] = material.mClearcoatMaterial;
                }

                didConversion = true;
            }

            return didConversion;
        }
    }
}
