/*
 * Combines an optional roughness map and an optional metallic map into one texture through
 * TextureShaderRoughnessMetallic, and returns its scene texture ID or -1. Unlike the color-mapped
 * converters, a single render does all the work, with the scalar values and each map's modulation
 * flag set on the shader. Results are cached in the texture bank, with roughness first in the key.
 * When both bitmaps exist, the output is their larger size, not doubled, and each map's transform
 * is baked in. Otherwise the one map's transform becomes a texture-transform extension on the
 * material.
 */
using System;
using System.Linq;
using Daldarix.ImportExport.SceneExportUtility;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using System.Drawing;
using Daldarix.ImportExport.GltfExporter.Shaders;



namespace Daldarix.ImportExport.GltfExporter
{
    public class
        ConvertRoughnessMetallicTexture
    {
        /// <summary>
        /// Returns the ID of the combined texture, or -1 when neither bitmap is found or the render
        /// gives nothing.
        /// </summary>
        private static int // returns image index in scene
        ConvertRoughnessMetallicTextureI(GltfMaterial material,
                          TextureData roughness, TextureData metallic, float roughnessValue, float metallicValue, 
                           GltfScene scene, string postFix = "_r_m" )
        {
            int id = -1;

            //Unset textures with NULL sources
            if (roughness != null && roughness.Source == null)
            {
                roughness = null;
            }
            if (metallic != null && metallic.Source == null)
            {
                metallic = null;
            }

            //Unset textures that are not active.
            if (roughness != null && !roughness.IsActive)
            {
                roughness = null;
            }
            if (metallic != null && !metallic.IsActive)
            {
                metallic = null;
            }

            // There is no early return when both maps were dropped, so the bank is checked even
            // then. roughnessValue is widened to a Float3 to fill the color slot, and the postfix
            // is "_r_m".
            string file = scene.mTextureBank.GetFile(roughness, metallic, new Float3(roughnessValue, roughnessValue, roughnessValue),metallicValue, postFix);
            if (file != null)
            {
                GltfTexture t = scene.GetTextureFromStore(file);
                id = t.mID;

                if (!t.mWasBaked) // When a texture is baked, all of the extension data is already included in the source bitmap
                {
                    // The roughness transform is preferred. When roughness is set, the metallic
                    // transform is not checked, even if roughness has none.
                    if (roughness != null)
                    {
                        if (GltfUtility.TextureHasTransform(roughness))
                        {
                            GltfTextureTransformMaterialExtension ext = new GltfTextureTransformMaterialExtension();
                            ext.mRotation = roughness.Rotation;
                            ext.mScale = new Float2(roughness.TileS, roughness.TileT);
                            ext.mOffset = new Float2(roughness.ShiftS, roughness.ShiftT);
                            material.mTextureExtensions[t.mID] = ext;
                        }
                    }
                    else if (metallic != null)
                    {
                        if (GltfUtility.TextureHasTransform(metallic))
                        {
                            GltfTextureTransformMaterialExtension ext = new GltfTextureTransformMaterialExtension();
                            ext.mRotation = metallic.Rotation;
                            ext.mScale = new Float2(metallic.TileS, metallic.TileT);
                            ext.mOffset = new Float2(metallic.ShiftS, metallic.ShiftT);
                            material.mTextureExtensions[t.mID] = ext;
                        }
                    }
                }
            }
            else
            {
                bool wasBaked = false;

                Bitmap roughnessBitmap = null;
                Bitmap metallicBitmap = null;
                // A map whose bitmap can't be obtained is treated as absent below, but it still
                // counts in the key and in the transform choice.
                GltfBitmapBankEntry bkEntry = scene.mBitmapBank.GetBitmap(roughness, false, false);
                if (bkEntry != null)
                {
                    roughnessBitmap = bkEntry.mBitmap;
                }
                bkEntry = scene.mBitmapBank.GetBitmap(metallic, false, false);
                if (bkEntry != null)
                {
                    metallicBitmap = bkEntry.mBitmap;
                }

                // 8x8 is only a starting value. The first branch below returns, and each other
                // branch replaces it.
                int wid = 8;
                int hei = 8;

                if (roughnessBitmap == null && metallicBitmap == null)
                {
                    return -1;
                }
                else if (roughnessBitmap != null && metallicBitmap == null)
                {
                    wid = roughnessBitmap.Width;
                    hei = roughnessBitmap.Height;
                }
                else if (roughnessBitmap == null && metallicBitmap != null)
                {
                    wid = metallicBitmap.Width;
                    hei = metallicBitmap.Height;
                }
                else if( roughnessBitmap != null && metallicBitmap != null )
                {
                    // Larger size on each axis, without doubling. For example, roughness 256x512
                    // and metallic 1024x128 give 1024x512.
                    wid = Math.Max(roughnessBitmap.Width, metallicBitmap.Width);
                    hei = Math.Max(roughnessBitmap.Height, metallicBitmap.Height);
                    wasBaked = true;
                }

                TextureShaderRoughnessMetallic shader = new TextureShaderRoughnessMetallic();
                ShaderTexture texture;

                if (roughnessBitmap != null)
                {
                    texture = shader.SetRoughnessTexSource(roughnessBitmap);

                    // Transforms go on the shader textures only when both maps are combined. A
                    // single map renders untransformed, and its transform is exported below.
                    if (wasBaked)
                    {
                        texture.mRotation = roughness.Rotation;
                        texture.mTileS = roughness.TileS;
                        texture.mTileT = roughness.TileT;
                        texture.mShiftS = roughness.ShiftS;
                        texture.mShiftT = roughness.ShiftT;
                    }

                    // Each map's EnableModulation is handed to the shader as that map's blend
                    // flag.
                    shader.mRoughnessTexBlend = roughness.EnableModulation;
                }
                if (metallicBitmap != null)
                {
                    texture = shader.SetMetallicTexSource(metallicBitmap);
                    if (wasBaked)
                    {
                        texture.mRotation = metallic.Rotation;
                        texture.mTileS = metallic.TileS;
                        texture.mTileT = metallic.TileT;
                        texture.mShiftS = metallic.ShiftS;
                        texture.mShiftT = metallic.ShiftT;
                    }

                    shader.mMetallicTexBlend = metallic.EnableModulation;
                }

                // The scalar values are set in every case, including when the matching map is
                // present.
                shader.mRoughness = roughnessValue;
                shader.mMetallic = metallicValue;

                // No color mapping is passed, so the channel layout comes from the shader.
                Bitmap bitmap = shader.Render(wid, hei, null, null, null);

                if (bitmap != null)
                {
                    string filename = scene.GetTextureAssetFilename();
                    filename = GltfTextureOps.SaveBitmap(bitmap, filename, false);
                    // Same key as the lookup above, so a repeat call with equal inputs finds this
                    // file.
                    scene.mTextureBank.AddFile(filename, roughness, metallic, new Float3(roughnessValue, roughnessValue, roughnessValue), metallicValue, postFix);
                    GltfTexture t = scene.AddTextureToScene(filename);
                    t.mWasBaked = wasBaked;
                    id = t.mID;

                    if (!wasBaked)
                    {
                        TextureData transform = roughness;
                        if (transform == null)
                            transform = metallic;

                        // transform is null only when both maps were dropped, a case this method
                        // doesn't return early on.
                        if (transform != null && GltfUtility.TextureHasTransform(transform))
                        {
                            GltfTextureTransformMaterialExtension ext = new GltfTextureTransformMaterialExtension();
                            ext.mRotation = transform.Rotation;
                            ext.mScale = new Float2(transform.TileS, transform.TileT);
                            ext.mOffset = new Float2(transform.ShiftS, transform.ShiftT);
                            material.mTextureExtensions[t.mID] = ext;
                        }
                    }

                }
            }
            return id;
        }

        public static int // returns image index in scene
         Convert(GltfMaterial material, TextureData roughness, TextureData metallic, float roughnessValue, float metallicValue, GltfScene scene)
        {
            // Public entry point. It fixes the postfix to "_r_m", which becomes part of the bank
            // key.
            return ConvertRoughnessMetallicTextureI(material, roughness, metallic, roughnessValue, metallicValue, scene, "_r_m");
        }
    }
}
