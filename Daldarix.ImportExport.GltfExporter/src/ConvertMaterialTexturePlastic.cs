/*
 * Builds one glTF texture for a plastic material from an optional color map and an optional
 * transparency map, and returns its scene texture ID or -1. The flow matches the glass converter:
 * filter the maps, look up the texture bank, and on a miss render through TextureShaderPlastic,
 * then save, add to the scene and register. Here the transparency value is a Float3. The
 * single-source renders pass no color mapping and hand both scalar values to the shader, so the
 * channel layout is set by the shader. Transforms are baked only when both maps are combined.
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
        ConvertMaterialTexturePlastic
    {
        /// <summary>
        /// Returns the ID of the combined texture, or -1 when no map survives filtering, neither
        /// bitmap is found, or the render gives nothing.
        /// </summary>
        private static int // returns image index in scene
         ConvertPlasticTextureI(GltfMaterial material,
                            TextureData color, TextureData transparency, Float3 colorValue, Float3 transparencyValue, 
                             GltfScene scene, string postFix = "_c_pt" )
        {
            int id = -1;

            //Unset textures with NULL sources
            if (color != null && color.Source == null)
            {
                color = null;
            }
            if (transparency != null && transparency.Source == null)
            {
                transparency = null;
            }

            //Unset textures that are not active.
            if (color != null && !color.IsActive)
            {
                color = null;
            }
            if (transparency != null && !transparency.IsActive)
            {
                transparency = null;
            }

            //No color or transparency textures, so skip.
            if (color == null && transparency == null)
            {
                // Returns before any bank lookup, so no file is made for a material without usable
                // maps.
                return id;
            }

            // Only transparencyValue.X enters the key, so values that differ only in Y or Z
            // resolve to the same cached file. AddFile below uses the same reduced key.
            string file = scene.mTextureBank.GetFile(color, transparency, colorValue, transparencyValue.X, postFix);
            if (file != null)
            {
                GltfTexture t = scene.GetTextureFromStore(file);
                id = t.mID;

                if (!t.mWasBaked) // When a texture is baked, all of the extension data is already included in the source bitmap
                {
                    // The color transform is preferred. When color is set, the transparency
                    // transform is not checked, even if color has none.
                    if (color != null)
                    {
                        if (GltfUtility.TextureHasTransform(color))
                        {
                            GltfTextureTransformMaterialExtension ext = new GltfTextureTransformMaterialExtension();
                            ext.mRotation = color.Rotation;
                            ext.mScale = new Float2(color.TileS, color.TileT);
                            ext.mOffset = new Float2(color.ShiftS, color.ShiftT);
                            material.mTextureExtensions[t.mID] = ext;
                        }
                    }
                    else if (transparency != null)
                    {
                        if (GltfUtility.TextureHasTransform(transparency))
                        {
                            GltfTextureTransformMaterialExtension ext = new GltfTextureTransformMaterialExtension();
                            ext.mRotation = transparency.Rotation;
                            ext.mScale = new Float2(transparency.TileS, transparency.TileT);
                            ext.mOffset = new Float2(transparency.ShiftS, transparency.ShiftT);
                            material.mTextureExtensions[t.mID] = ext;
                        }
                    }
                }
            }
            else
            {
                bool wasBaked = false;

                Bitmap colorBitmap = null;
                Bitmap transparencyBitmap = null;
                // A map whose bitmap can't be obtained is treated as absent below, but it still
                // counts in the key and in the transform choice.
                GltfBitmapBankEntry bkEntry = scene.mBitmapBank.GetBitmap(color, false, false);
                if (bkEntry != null)
                {
                    colorBitmap = bkEntry.mBitmap;
                }
                bkEntry = scene.mBitmapBank.GetBitmap(transparency, false, false);
                if (bkEntry != null)
                {
                    transparencyBitmap = bkEntry.mBitmap;
                }

                Bitmap bitmap = null;

                if (colorBitmap == null && transparencyBitmap == null)
                {
                    // Neither bitmap was found, so nothing is written to the bank or the scene.
                    return -1;
                }
                else if (colorBitmap != null && transparencyBitmap == null)
                {
                    TextureShaderPlastic shader = new TextureShaderPlastic();
                    ShaderTexture texture;
                    texture = shader.SetSourceColor(colorBitmap);

                    // Both scalar values go to the shader with no color mapping, so how colorValue
                    // and transparencyValue fill the channels is up to TextureShaderPlastic. The
                    // color map's transform isn't set here, so it is exported as an extension
                    // later.
                    shader.SetDefaultColor(colorValue);
                    shader.SetTransparencyValue(transparencyValue);

                    bitmap = shader.Render(colorBitmap.Width, colorBitmap.Height, null,
                                          null,
                                          null);
                }
                else if (colorBitmap == null && transparencyBitmap != null)
                {
                    TextureShaderPlastic shader = new TextureShaderPlastic();
                    // Sampling on the transparency source is set to None, and the output takes the
                    // transparency map's own size.
                    shader.SetSourceTransparency(transparencyBitmap).mSampling = ShaderTexture.Sampling.None;

                    shader.SetDefaultColor(colorValue);
                    shader.SetTransparencyValue(transparencyValue);

                    bitmap = shader.Render(transparencyBitmap.Width, transparencyBitmap.Height, null,
                                                 null,
                                                 null);
                }
                else
                {
                    int wid = 0;
                    int hei = 0;
                    // The output is twice the larger size on each axis. For example, 300x200 and
                    // 256x512 give 600x1024.
                    wid = Math.Max(colorBitmap.Width, transparencyBitmap.Width);
                    hei = Math.Max(colorBitmap.Height, transparencyBitmap.Height);
                    wid = wid << 1;
                    hei = hei << 1;

                    TextureShaderPlastic shader = new TextureShaderPlastic();
                    ShaderTexture texture;
                    // Each source carries its own rotation, tiling and shift into the render,
                    // because only one transform extension can be stored per texture ID.
                    texture = shader.SetSourceColor(colorBitmap);
                    texture.mRotation = color.Rotation;
                    texture.mTileS = color.TileS;
                    texture.mTileT = color.TileT;
                    texture.mShiftS = color.ShiftS;
                    texture.mShiftT = color.ShiftT;
                    texture = shader.SetSourceTransparency(transparencyBitmap);
                    texture.mRotation = transparency.Rotation;
                    texture.mTileS = transparency.TileS;
                    texture.mTileT = transparency.TileT;
                    texture.mShiftS = transparency.ShiftS;
                    texture.mShiftT = transparency.ShiftT;

                    bitmap = shader.Render(wid, hei, null,
                                                 null,
                                                 null);

                    // The transforms are now in the pixels, so no extension is added, and cache
                    // hits skip it as well through mWasBaked.
                    wasBaked = true;
                }

                if (bitmap != null)
                {
                    string filename = scene.GetTextureAssetFilename();
                    filename = GltfTextureOps.SaveBitmap(bitmap, filename, false);
                    // Same key as the lookup, including the X-only transparency value, so a repeat
                    // call finds this file.
                    scene.mTextureBank.AddFile(filename, color, transparency, colorValue, transparencyValue.X, postFix);
                    GltfTexture t = scene.AddTextureToScene(filename);
                    // Read back on the cache path to decide whether a transform extension is still
                    // needed.
                    t.mWasBaked = wasBaked;
                    id = t.mID;

                    if (!wasBaked)
                    {
                        // Only single-source renders reach here. They set no transform on the
                        // shader texture, so it is exported as a texture-transform extension
                        // instead.
                        TextureData transform = color;
                        if (transform == null)
                            transform = transparency;

                        if (GltfUtility.TextureHasTransform(transform))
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
        Convert(GltfMaterial material,
                TextureData color, TextureData transparency, Float3 defaultColor, Float3 defaultTransparency,
                 GltfScene scene)
        {
            // Public entry point. It fixes the postfix to "_c_pt", which becomes part of the bank
            // key.
            return ConvertPlasticTextureI(material, color, transparency, defaultColor, defaultTransparency, scene, "_c_pt");
        }
    }
}
