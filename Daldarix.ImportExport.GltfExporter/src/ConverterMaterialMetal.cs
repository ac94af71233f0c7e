/*
 * Maps a metal source material to a fully metallic glTF material, using the specular colour and
 * specular texture, not a diffuse one, as the base colour. Roughness is the metal curve applied to
 * the doubled source roughness, then scaled by 0.73. Blending is turned on only when a
 * transparency texture exists.
 */
using System;
using System.Text;

using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

namespace Daldarix.ImportExport.GltfExporter
{
    public class ConverterMaterialMetal
    {

        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool didConversion = false;

            MetalMaterialData srcMat = material.mSource as MetalMaterialData;
            if (srcMat != null)
            {
                Float3 specColor = srcMat.SpecularColor.DefaultValue.XYZ;

                material.mRoughnessFactor = MappingCurves.MetalRoughness(srcMat.Roughness.DefaultValue * 2.0f) * 0.73f;
                // mBaseColor is not assigned beforehand; the helper receives it by ref, with the
                // specular colour as the colour to use.
                material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, srcMat.SpecularTextureData, srcMat.TransparencyTextureData, specColor, 1.0f, scene, ref material.mBaseColor);
                material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, srcMat.BumpTextureData, true, scene);

                if (srcMat.TransparencyTextureData != null)
                {
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }

                material.mMetallicFactor = 1.0f;
                didConversion = true;
            }

            return didConversion;
        }
    }
}
