/*
 * Turns an optional colour texture, an optional transparency texture and their plain values into
 * one glTF texture index plus the factor that goes with it. Textures without a source, or inactive
 * ones, are dropped first. The texture bank is then checked for the same inputs. On a hit, the
 * stored texture is reused. On a miss, the bitmaps are fetched from the bitmap bank, rendered
 * together through TextureShaderDiffuseTransparency, saved, and registered in both the bank and
 * the scene. A UV transform is either rendered into the pixels or, for unbaked textures, written
 * as a per-material extension.
 */
using System;
using System.Drawing;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.ImportExport.GltfExporter.Shaders;

namespace Daldarix.ImportExport.GltfExporter
{
    /// <summary>
    /// Holds only static members; the public Convert picks the bank suffix and hands everything to
    /// the private worker.
    /// </summary>
    public class ConvertColorTransparencyTexture
    {
        /// <summary>
        /// Returns a texture ID, or -1 when neither input is usable; plainColorOut is always set
        /// and becomes the factor that goes with the texture.
        /// </summary>
        static int ConvertColorTransparencyTextureI(GltfMaterial material, Daldarix.Exchange.Scene.Types.TextureData color, Daldarix.Exchange.Scene.Types.TextureData transparency,
                                         Float3 colorValue, float transparencyValue, GltfScene scene, out Float4 plainColorOut, bool invertAlpha, string postFix)
        {
            // Stays -1 if every texture is discarded below, or if the render on the miss path
            // returns null.
            int texIndex = -1;

            // A texture with no source is treated exactly like a missing one, and so is an
            // inactive one, so later code only has to test for null.
            if (color != null)
            {
                if (color.Source == null)
                {
                    color = null;
                }
            }
            if (transparency != null)
            {
                if (transparency.Source == null)
                {
                    transparency = null;
                }
            }
            if (color != null)
            {
                if (!color.IsActive)
                {
                    color = null;
                }
            }
            if (transparency != null)
            {
                if (!transparency.IsActive)
                {
                    transparency = null;
                }
            }

            if ( (color == null) && (transparency == null) )
            {
                // With no textures, the plain colour goes through a 2.2 gamma step and carries the
                // transparency value as alpha.
                plainColorOut = new Float4(GltfUtility.ColorGamma(colorValue, 2.2f), transparencyValue);
                return (-1);
            }

            // When only a transparency texture is left, the factor is opaque white and the colour
            // value reaches the output only through the shader factor set further down.
            if (color == null)
            {
                plainColorOut = new Float4(1.0f, 1.0f, 1.0f, 1.0f);
            }
            else
            {
                // With modulation, the texture is multiplied by the colour factor; without it, the
                // factor is white so the texture shows unchanged.
                if (color.EnableModulation)
                {
                    plainColorOut = new Float4(GltfUtility.ColorGamma(colorValue, 2.2f), 1.0f);
                }
                else
                {
                    plainColorOut = new Float4(1.0f, 1.0f, 1.0f, 1.0f);
                }
            }

            // The bank lookup uses both textures, both values and the suffix, so the same
            // combination is reused rather than baked again.
            string asset = scene.mTextureBank.GetFile(color, transparency, colorValue, transparencyValue, postFix);

            if (asset != null)
            {
                GltfTexture newTexIndex = scene.GetTextureFromStore(asset);
                // The reused texture's ID is returned as is; the shared bank entry is never
                // rendered again.
                texIndex = newTexIndex.mID;

                // A reused unbaked texture still needs its transform extension on this material,
                // because extensions are stored per material.
                if (newTexIndex.mWasBaked == false)
                {
                    // The colour texture's transform takes precedence; the transparency transform
                    // is only used when there is no colour texture.
                    if (color != null)
                    {
                        if (GltfUtility.TextureHasTransform(color))
                        {
                            GltfTextureTransformMaterialExtension ex = new GltfTextureTransformMaterialExtension();
                            ex.mRotation = color.Rotation;
                            ex.mScale = new Float2(color.TileS, color.TileT);
                            ex.mOffset = new Float2(color.ShiftS, color.ShiftT);
                            material.mTextureExtensions[newTexIndex.mID] = ex;
                        }
                    }
                    else if (transparency != null)
                    {
                        if (GltfUtility.TextureHasTransform(transparency))
                        {
                            GltfTextureTransformMaterialExtension ex = new GltfTextureTransformMaterialExtension();
                            ex.mRotation = transparency.Rotation;
                            ex.mScale = new Float2(transparency.TileS, transparency.TileT);
                            ex.mOffset = new Float2(transparency.ShiftS, transparency.ShiftT);
                            material.mTextureExtensions[newTexIndex.mID] = ex;
                        }
                    }
                }
            }
            else
            {
                bool wasBaked = false; // we don't have to apply material tweaks if no baking occurred
                Bitmap ColorBitmap = null;
                Bitmap TransparencyBitmap = null;
                // Either lookup may yield no entry, in which case that bitmap stays null and its
                // texture takes no part in the render.
                GltfBitmapBankEntry bitmap = scene.mBitmapBank.GetBitmap(color, false);
                if (bitmap != null)
                {
                    ColorBitmap = bitmap.mBitmap;
                }
                bitmap = scene.mBitmapBank.GetBitmap(transparency, false);
                if (bitmap != null)
                {
                    TransparencyBitmap = bitmap.mBitmap;
                }
                // The 8x8 size is used only when neither bitmap was found; the output is then a
                // small render of the plain factors and counts as baked.
                int maxTexSizeX = 8;
                int maxTexSizeY = 8;
                // A single texture keeps its own size and stays unbaked; two textures or none are
                // baked, with the larger of each dimension used.
                if ((ColorBitmap != null) && (TransparencyBitmap == null))
                {
                    maxTexSizeX = ColorBitmap.Width;
                    maxTexSizeY = ColorBitmap.Height;
                }
                else if ((ColorBitmap == null) && (TransparencyBitmap != null))
                {
                    maxTexSizeX = TransparencyBitmap.Width;
                    maxTexSizeY = TransparencyBitmap.Height;
                }
                else if ((ColorBitmap != null) && (TransparencyBitmap != null))
                {
                    // For example, a 512x256 colour map with a 256x1024 transparency map renders
                    // at 512x1024.
                    maxTexSizeX = Math.Max(ColorBitmap.Width, TransparencyBitmap.Width);
                    maxTexSizeY = Math.Max(ColorBitmap.Height, TransparencyBitmap.Height);
                    wasBaked = true;
                }
                else
                {
                    wasBaked = true;
                }
                TextureShaderDiffuseTransparency DiffuseAndTransparency = new TextureShaderDiffuseTransparency();
                if (ColorBitmap != null)
                {
                    ShaderTexture DiffuseTexture = DiffuseAndTransparency.SetDiffuseTexSource(ColorBitmap);
                    // Gamma correction is copied whether or not the texture is baked, because it
                    // affects the pixel values rather than the UVs.
                    DiffuseTexture.mGammaCorrection = color.GammaCorrection;
                    // Transforms go to the shader only when baking; an unbaked texture gets its
                    // transform as a material extension further down instead.
                    if (wasBaked)
                    {
                        DiffuseTexture.mRotation = color.Rotation;
                        DiffuseTexture.mTileS = color.TileS;
                        DiffuseTexture.mTileT = color.TileT;
                        DiffuseTexture.mShiftS = color.ShiftS;
                        DiffuseTexture.mShiftT = color.ShiftT;
                    }
                }
                if (TransparencyBitmap != null)
                {
                    ShaderTexture TransparencyTexture = DiffuseAndTransparency.SetTransparencyTexSource(TransparencyBitmap);
                    if (wasBaked)
                    {
                        TransparencyTexture.mRotation = transparency.Rotation;
                        TransparencyTexture.mTileS = transparency.TileS;
                        TransparencyTexture.mTileT = transparency.TileT;
                        TransparencyTexture.mShiftS = transparency.ShiftS;
                        TransparencyTexture.mShiftT = transparency.ShiftT;
                    }
                }
                if (color != null)
                {
                    // Modulation is only set when a colour texture exists, so in that case the
                    // shader decides whether the diffuse factor multiplies the texture.
                    DiffuseAndTransparency.mDiffuseTexBlend = color.EnableModulation;
                }
                DiffuseAndTransparency.mDiffuseFactor = colorValue;
                DiffuseAndTransparency.mTransparencyFactor = transparencyValue;
                if (transparency != null)
                {
                    // When alpha is not enabled as the source, transparency is read from the
                    // texture's brightness.
                    DiffuseAndTransparency.mTransparencyTexFromBrightness = !transparency.EnableTransparencyFromAlpha;
                    // Inversion is only applied when a transparency texture exists; the suffix
                    // passed in keeps inverted and normal results apart in the bank.
                    DiffuseAndTransparency.mInvertTransparency = invertAlpha;
                }
                // The render uses the size chosen above; a null result skips all registration, and
                // the caller gets -1 with the factor already set.
                Bitmap DiffAndTransparency = DiffuseAndTransparency.Render(maxTexSizeX, maxTexSizeY);
                if (DiffAndTransparency != null)
                {
                    // convert the combine diffuse back to a bitmap in the bank and scene
                    string tempAssetFilenameDT = scene.GetTextureAssetFilename();
                    // The name returned by SaveBitmap replaces the requested one and is the name
                    // used for the bank and the scene.
                    tempAssetFilenameDT = GltfTextureOps.SaveBitmap(DiffAndTransparency, tempAssetFilenameDT, false);
                    // It is stored under the same five-part key that GetFile checks, so a later
                    // call with equal inputs takes the reuse branch.
                    scene.mTextureBank.AddFile(tempAssetFilenameDT, color, transparency, colorValue, transparencyValue, postFix);
                    GltfTexture DiffuseTransparencyTexture = scene.AddTextureToScene(tempAssetFilenameDT);
                    // The flag is kept on the scene texture so the reuse branch can tell whether
                    // this material still needs a transform extension.
                    DiffuseTransparencyTexture.mWasBaked = wasBaked;
                    texIndex = DiffuseTransparencyTexture.mID;

                    if (wasBaked == false)
                    {
                        // The colour texture is preferred as the source of the transform, with the
                        // transparency texture as the fallback.
                        TextureData tex = color;
                        if (tex == null)
                        {
                            tex = transparency;
                        }

                        if (tex != null)
                        {
                            if (GltfUtility.TextureHasTransform(tex))
                            {
                                GltfTextureTransformMaterialExtension ex = new GltfTextureTransformMaterialExtension();
                                ex.mRotation = tex.Rotation;
                                ex.mScale = new Float2(tex.TileS, tex.TileT);
                                ex.mOffset = new Float2(tex.ShiftS, tex.ShiftT);
                                // The extension is keyed by texture ID, so a second entry for the
                                // same ID on this material replaces the first.
                                material.mTextureExtensions[DiffuseTransparencyTexture.mID] = ex;
                            }
                        }
                    }
                }
            }

            return (texIndex);
        }

        /// <summary>
        /// The caller's ref value is passed on as out, so any value it held before is always
        /// overwritten. invertAlpha defaults to false.
        /// </summary>
        public static int Convert(GltfMaterial material, Daldarix.Exchange.Scene.Types.TextureData color, Daldarix.Exchange.Scene.Types.TextureData transparency,
                                  Float3 defaultColor, float defaultTransparency, GltfScene scene, ref Float4 plainColorOut, bool invertAlpha = false)
        {
            // Inverted-alpha results use "_c_it" and normal ones "_c_t", so the two are never
            // mixed up in the texture bank.
            return ConvertColorTransparencyTextureI(material, color, transparency, defaultColor, defaultTransparency, scene, out plainColorOut, invertAlpha, invertAlpha?"_c_it":"_c_t");
        }
    }
}
