/*
 * Returns the scene index of an ambient-occlusion texture, or -1 when the data is null, inactive
 * or yields no bitmap. A texture-bank lookup lets repeated calls reuse one saved asset; otherwise
 * the bitmap is saved to a new asset, registered in the bank and added to the scene.
 */
using System;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;

namespace Daldarix.ImportExport.GltfExporter
{
    public class ConvertMaterialTextureAO
    {
        public static int Convert(GltfMaterial material, TextureData data, GltfScene scene)
        {
            int texIndex = -1;

            if (data == null)
            {
                return (texIndex);
            }

            if (!data.IsActive)
            {
                return (texIndex);
            }

            Float3 color = new Float3(1.0f, 1.0f, 1.0f);
            float value = 1.0f;
            // The white color, the 1.0 value and the "ao" tag are part of the bank key, and
            // AddFile below uses the same arguments so that a later call finds this asset.
            string asset = scene.mTextureBank.GetFile(data, null, color, value, "ao");

            if (asset != null)
            {
                texIndex = scene.GetTextureFromStore(asset).mID;
            }
            else
            {
                GltfBitmapBankEntry bitmap = scene.mBitmapBank.GetBitmap(data, false, true);

                if (bitmap != null)
                {
                    if (bitmap.mBitmap != null)
                    {
                        string tempAssetFilename = scene.GetTextureAssetFilename();
                        tempAssetFilename = GltfTextureOps.SaveBitmap(bitmap.mBitmap, tempAssetFilename, false);
                        scene.mTextureBank.AddFile(tempAssetFilename, data, null, color, value, "ao");
                        texIndex = scene.AddTextureToScene(tempAssetFilename, data).mID;
                    }
                }
            }

            return (texIndex);
        }
    }
}
