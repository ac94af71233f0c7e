/*
 * Builds one glTF texture for a glass material from an optional color map and an optional
 * transparency map, and returns its scene texture ID or -1. Maps without a source or that are
 * inactive are dropped first. The remaining pair, the scalar values and a postfix form the texture
 * bank key. On a bank hit the stored texture is reused. On a miss, bitmaps come from the bitmap
 * bank, TextureShaderGlass renders them into one image, and that image is saved, added to the
 * scene and recorded in the bank. UV transforms are either rendered into the pixels, when both
 * maps are present, or written to the material as a texture-transform extension.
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
        ConvertMaterialTextureGlass
    {
        /// <summary>
        /// Returns the ID of the scene texture holding color in RGB and transparency in alpha. It
        /// returns -1 when no map survives filtering, when neither map has a bitmap, or when the
        /// render gives nothing. The only change to the material is a transform extension stored
        /// under that texture ID.
        /// </summary>
        private static int // returns image index in scene
         ConvertGlassTextureI(GltfMaterial material,
                            TextureData color, TextureData transparency, Float3 colorValue, float transparencyValue, 
                             GltfScene scene, string postFix = "_c_t" )
        {
            int id = -1;

            //Unset textures with NULL sources
            if (color != null && color.Source == null)
            {
                // A map dropped here is also left out of the bank key and the shader, so a
                // sourceless map is handled exactly as if none were passed.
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
                return id;
            }

            // AddFile below is called with the same arguments, so a later call with equal inputs
            // finds the file written by an earlier one.
            string file = scene.mTextureBank.GetFile(color, transparency, colorValue, transparencyValue, postFix);
            if (file != null)
            {
                GltfTexture t = scene.GetTextureFromStore(file);
                id = t.mID;

                if (!t.mWasBaked) // When a texture is baked, all of the extension data is already included in the source bitmap
                {
                    // Color wins when both maps are set, and the transparency transform is then
                    // not checked. The extension lives on the material, so each material that
                    // reuses a shared image writes its own entry.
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
                // A map whose bitmap can't be obtained is treated as absent in the branches below.
                // It still takes part in the bank key and in the choice of transform.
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
                    TextureShaderGlass shader = new TextureShaderGlass();
                    ShaderTexture texture;
                    texture = shader.SetSourceColor(colorBitmap);

                    // Only the alpha of the default color is used. With transparencyValue 0.4,
                    // every output pixel gets alpha 0.4 while RGB comes from the color map. No
                    // transform is set on the shader texture, so it is exported as an extension
                    // later.
                    shader.SetDefaultColor(0, 0, 0, transparencyValue);

                    bitmap = shader.Render(colorBitmap.Width, colorBitmap.Height, null,
                                          Shader.CreateColorMapping(Shader.ColorMapping.FromRed, // From R source, move to R destination.
                                                              Shader.ColorMapping.FromGreen, // From G source, move to G destination.
                                                              Shader.ColorMapping.FromBlue, // From B source, move to B destination.
                                                              Shader.ColorMapping.FromDefaultColor), // From A default color value (transparency value), move to A destination.
                                          null);
                }
                else if (colorBitmap == null && transparencyBitmap != null)
                {
                    TextureShaderGlass shader = new TextureShaderGlass();
                    // The transparency map's red channel becomes alpha and RGB is the flat
                    // colorValue. Sampling on this source is set to None before rendering.
                    shader.SetSourceTransparency(transparencyBitmap).mSampling = ShaderTexture.Sampling.None;

                    shader.SetDefaultColor(colorValue);
                    shader.SetTransparencyValue(transparencyValue);

                    bitmap = shader.Render(transparencyBitmap.Width, transparencyBitmap.Height, null,
                                                 Shader.CreateColorMapping(Shader.ColorMapping.FromDefaultColor, // From R channel default color value, move to R destination.
                                                                     Shader.ColorMapping.FromDefaultColor, // From G channel default color value, move to G destination.
                                                                     Shader.ColorMapping.FromDefaultColor, // From B channel default color value, move to B destination.
                                                                     Shader.ColorMapping.FromRed), // From R Source, move to A destination.
                                                                    null);
                }
                else
                {
                    int wid = 0;
                    int hei = 0;
                    // The output is twice the larger size on each axis. For example, color 512x256
                    // and transparency 1024x1024 give 2048x2048.
                    wid = Math.Max(colorBitmap.Width, transparencyBitmap.Width);
                    hei = Math.Max(colorBitmap.Height, transparencyBitmap.Height);
                    wid = wid << 1;
                    hei = hei << 1;

                    TextureShaderGlass shader = new TextureShaderGlass();
                    ShaderTexture texture;
                    texture = shader.SetSourceColor(colorBitmap);
                    // Each source gets its own rotation, tiling and shift. Both are sampled into
                    // one image here, and only one transform extension can be stored per texture
                    // ID.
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

                    // No color mapping is passed, so channel placement for the combined case is
                    // left to TextureShaderGlass.
                    bitmap = shader.Render(wid, hei, null, null, null);
                    wasBaked = true;
                }

                if (bitmap != null)
                {
                    string filename = scene.GetTextureAssetFilename();
                    filename = GltfTextureOps.SaveBitmap(bitmap, filename, false);
                    // Registered under the same key as the lookup above, so the next call with
                    // equal inputs takes the cache path.
                    scene.mTextureBank.AddFile(filename, color, transparency, colorValue, transparencyValue, postFix);
                    GltfTexture t = scene.AddTextureToScene(filename);
                    // Kept on the texture so the cache path knows whether the transform is already
                    // in the pixels.
                    t.mWasBaked = wasBaked;
                    id = t.mID;

                    if (!wasBaked)
                    {
                        // Reached only after a single-source render, which set no transform on the
                        // shader texture, so the transform is exported instead.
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
                TextureData color, TextureData transparency, Float3 defaultColor, float defaultTransparency,
                 GltfScene scene)
        {
            // Public entry point. It fixes the postfix to "_c_t", which becomes part of the bank
            // key.
            return ConvertGlassTextureI(material, color, transparency, defaultColor, defaultTransparency, scene, "_c_t");
        }
    }
}
