/*
 * Maps a matte source material to a fully rough glTF material. Base colour and diffuse and
 * transparency textures come from the source, and blending is enabled only when a transparency
 * texture exists. The bump texture becomes the normal map, and the metallic factor is not set
 * here, so it keeps whatever value the material already had.
 */
using System;
using System.Text;

using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Scene.Types.Materials;

namespace Daldarix.ImportExport.GltfExporter
{
    public class ConverterMaterialMatte
    {

        public static bool Convert(GltfScene scene, GltfMaterial material)
        {
            bool didConversion = false;
            MatteMaterialData srcMat = material.mSource as MatteMaterialData;
            if (srcMat != null)
            {
                material.mBaseColor = srcMat.DiffuseColor.DefaultValue;
                material.mRoughnessFactor = 1.0f;

                material.mBaseColorTextureID = ConvertColorTransparencyTexture.Convert(material, srcMat.DiffuseTextureData, srcMat.TransparencyTextureData, material.mBaseColor.XYZ, 1.0f, scene, ref material.mBaseColor);
                if (srcMat.TransparencyTextureData != null)
                {
                    material.mAlphaMode = GltfMaterial.EAlphaMode.Blend;
                }

                material.mNormalTextureID = ConvertMaterialTextureStandalone.Convert(material, srcMat.BumpTextureData, true, scene);
                didConversion = true;
            }
            return didConversion;
        }
    }
}
