/*
 * Maps a paint material to a fully rough glTF material with its diffuse colour, textures and bump
 * map. It adds a specular-glossiness extension when a specular texture exists. The clear-coat
 * amount, passed through a Schlick term, decides whether a separate blended clear-coat material is
 * created and registered in the scene, and sets how grey its specular colour is.
 */
using System;
using System.Text;

using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

namespace Daldarix.ImportExport.GltfExporter
{
    public class ConverterMaterialPaint
    {
        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool didConversion = false;
            PaintMaterialData srcMat = material.mSource as PaintMaterialData;
            if (srcMat != null)
            {
                material.mBaseColor = srcMat.DiffuseColor.DefaultValue;
                material.mRoughnessFactor = 1.0f;

                material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, srcMat.DiffuseTextureData, srcMat.TransparencyTextureData, material.mBaseColor.XYZ, 1.0f, scene, ref material.mBaseColor);
                if (srcMat.TransparencyTextureData != null )
                {
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }

                material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, srcMat.BumpTextureData, true, scene);

                if (srcMat.SpecularTextureData != null )
                {
                    GltfSpecularGlossinessMaterialExtension sg = new GltfSpecularGlossinessMaterialExtension();
                    sg.mDiffuseFactor = material.mBaseColor;
                    sg.mDiffuseFactorTextureID = material.mBaseColorTextureID;

                    sg.mSpecularFactor = new Float3(1.0f, 1.0f, 1.0f);
                    // Roughness is 1 here, so the glossiness factor is always 0. The clear-coat
                    // amount goes in the argument position where Glass and PBR pass a refraction
                    // index.
                    sg.mGlossinessFactor = (1.0f - material.mRoughnessFactor);
                    sg.mSpecularGlossinessTextureID = ConvertSpecularGlossinessTexture.Convert(material, srcMat.SpecularTextureData, null, sg.mSpecularFactor, sg.mGlossinessFactor, srcMat.ClearCoat.DefaultValue, scene);
                    material.mExtensions.Add(sg);
                }

                float clearcoatGloss = MappingCurves.PlasticRoughness(srcMat.ClearCoatRoughness.DefaultValue * 2.0f);
                float clearcoatFresnel = GltfUtility.Schlick(srcMat.ClearCoat.DefaultValue);
                float roughness = 1.0f - clearcoatGloss;
                // Higher Schlick results darken the clear-coat colour from white towards black. A
                // result of 0.25 gives grey 0.75 on all channels and lowers the normal scale, used
                // below as the alpha argument, from 0.5 to 0.375.
                Float4 clearcoatColor = new Float4(GltfUtility.Lerp(new Float3(1.0f, 1.0f, 1.0f), new Float3(0.0f, 0.0f, 0.0f), clearcoatFresnel), 1.0f);
                float normalScale = GltfUtility.Lerp(0.5f, 0.0f, clearcoatFresnel);
                // No clear-coat material is made when the Schlick result is 0 or less.
                if (clearcoatFresnel > 0.0f)
                {
                    material.mClearcoatMaterial = new GltfMaterial();
                    GltfSpecularGlossinessMaterialExtension cc = new GltfSpecularGlossinessMaterialExtension();
                    // clearcoatColor is passed by ref, so the specular and diffuse factors below
                    // read it after the helper may have changed it.
                    cc.mDiffuseFactorTextureID = ConvertColorTransparencyTexture.Convert(material, null, srcMat.TransparencyTextureData, clearcoatColor.XYZ, normalScale, scene, ref clearcoatColor);
                    cc.mSpecularFactor = clearcoatColor.XYZ;
                    cc.mDiffuseFactor = new Float4(1.0f, 1.0f, 1.0f, clearcoatColor.W);
                    // The value stored as glossiness is one minus the plastic-curve output
                    // computed above.
                    cc.mGlossinessFactor = roughness;

                    material.mClearcoatMaterial.mExtensions.Add(cc);
                    material.mClearcoatMaterial.mAlphaMode = GltfMaterial.EAlphaMode.Blend;

                    material.mClearcoatMaterial.mName = material.mName + "_Clearcoat";
                    material.mClearcoatMaterial.mID = scene.mMaterials.Count;
                    scene.mMaterials[material.mClearcoatMaterial.mID] = material.mClearcoatMaterial;
                }

                didConversion = true;
            }
            return didConversion;
        }
    }
}
