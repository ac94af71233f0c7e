/*
 * Builds one combined specular-glossiness texture for a glTF material and returns its scene
 * texture ID. It works from an optional specular texture, an optional glossiness texture, two
 * constant factors and an index of refraction. Unusable inputs are dropped first, and the texture
 * bank is checked with both textures, both factors and the postfix as the key; a hit reuses the
 * stored texture. On a miss, the bitmaps come from the scene's bitmap bank and
 * TextureShaderSpecularGlossiness renders them into one image. The image is saved, banked, added
 * to the scene and flagged with whether UV transforms were baked into it. That flag decides, now
 * and on later hits, whether a transform extension goes on the material.
 */
using Daldarix.ImportExport.GltfExporter.Shaders;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Common.Types;
using System;
using System.Drawing;
using System.Collections.Concurrent;

namespace Daldarix.ImportExport.GltfExporter
{
    public class ConvertSpecularGlossinessTexture
    {
        /// <summary>
        /// Returns -1 when the render yields no bitmap; otherwise returns the ID of the reused or
        /// newly added texture. Either texture may be null.
        /// </summary>
        static int ConvertSpecularGlossinessTextureI(GltfMaterial material, TextureData specular, TextureData glossiness, Float3 specularValue, float glossinessValue, float ior, GltfScene scene, string postFix = "_s_g")
        {
            int pbrTexureIndex = -1;

            // Nulling a sourceless or inactive texture here makes every later step, including the
            // bank key, treat it exactly like an absent one.
            if (specular != null && specular.Source == null)
                specular = null;

            if (glossiness != null && glossiness.Source == null)
                glossiness = null;

            if (specular != null && !specular.IsActive)
                specular = null;

            if (glossiness != null && !glossiness.IsActive)
                glossiness = null;

            String fileName = scene.mTextureBank.GetFile(specular, glossiness, specularValue, glossinessValue, postFix);
            if (fileName != null)
            {
                GltfTexture texture = scene.GetTextureFromStore(fileName);
       
                pbrTexureIndex = texture.mID;

                // Only an unbaked texture needs the extension. The transform comes from specular
                // when it is present and from glossiness otherwise, the same order the render
                // branch uses below.
                if (!texture.mWasBaked)
                {
                    if (specular != null)
                    {
                        if (GltfUtility.TextureHasTransform(specular))
                        {
                            GltfTextureTransformMaterialExtension ext = new GltfTextureTransformMaterialExtension();
                            ext.mRotation = specular.Rotation;
                            ext.mScale = new Float2(specular.TileS, specular.TileT);
                            ext.mOffset = new Float2(specular.ShiftS, specular.ShiftT);
                            material.mTextureExtensions[texture.mID] = ext;
                        }
                    }
                    else if (glossiness != null)
                    {
                        if (GltfUtility.TextureHasTransform(glossiness))
                        {
                            GltfTextureTransformMaterialExtension ext = new GltfTextureTransformMaterialExtension();
                            ext.mRotation = glossiness.Rotation;
                            ext.mScale = new Float2(glossiness.TileS, glossiness.TileT);
                            ext.mOffset = new Float2(glossiness.ShiftS, glossiness.ShiftT);
                            material.mTextureExtensions[texture.mID] = ext;
                        }
                    }
                }
            }
            else
            {
                bool needBake = false;
                Bitmap specBitmap = null;
                Bitmap glossBitmap = null;

                GltfBitmapBankEntry specularData = scene.mBitmapBank.GetBitmap(specular);
                if (specularData != null)
                {
                    specBitmap = specularData.mBitmap;
                }

                GltfBitmapBankEntry glossinessData = scene.mBitmapBank.GetBitmap(glossiness);
                if (glossinessData != null)
                {
                    glossBitmap = glossinessData.mBitmap;
                }

                // One bitmap keeps its own size and leaves its transform to the extension. Two
                // bitmaps render at the larger width and the larger height (512x256 with 256x1024
                // gives 512x1024) and have their transforms baked, because the material holds only
                // one extension per texture ID. No bitmap renders an 8x8 image and is also marked
                // as baked.
                int bitmapWidth = 8;
                int bitmapHeight = 8;

                if (specBitmap != null && glossBitmap == null)
                {
                    bitmapWidth = specBitmap.Width;
                    bitmapHeight = specBitmap.Height;
                }
                else if (specBitmap == null && glossBitmap != null)
                {
                    bitmapWidth = glossBitmap.Width;
                    bitmapHeight = glossBitmap.Height;
                }
                else if (specBitmap != null && glossBitmap != null)
                {
                    bitmapWidth = Math.Max(specBitmap.Width, glossBitmap.Width);
                    bitmapHeight = Math.Max(specBitmap.Height, glossBitmap.Height);
                    needBake = true;
                }
                else
                {
                    needBake = true;
                }

                // Make the shader based on pbr specular<->glossness extension since it can blend the textures together in the shader
                System.Drawing.Bitmap bitmap = null;

                TextureShaderSpecularGlossiness shader = new TextureShaderSpecularGlossiness();

                if (specBitmap != null)
                {
                    ShaderTexture which = shader.SetSpecularTexSource(specBitmap);

                    // Gamma correction is carried over only for the specular texture; the
                    // glossiness texture keeps the shader's default.
                    which.mGammaCorrection = specular.GammaCorrection;

                    // When baking, each source's rotation, tiling and shift are handed to the
                    // shader so they end up in the output pixels rather than in an extension.
                    if (needBake)
                    {
                        which.mRotation = specular.Rotation;

                        which.mTileS = specular.TileS;
                        which.mTileT = specular.TileT;

                        which.mShiftS = specular.ShiftS;
                        which.mShiftT = specular.ShiftT;
                    }

                    shader.mSpecularTexBlend = specular.EnableModulation;
                }

                if (glossBitmap != null)
                {
                    ShaderTexture which = shader.SetGlossinessTexSource(glossBitmap);

                    if (needBake)
                    {
                        which.mRotation = glossiness.Rotation;

                        which.mTileS = glossiness.TileS;
                        which.mTileT = glossiness.TileT;

                        which.mShiftS = glossiness.ShiftS;
                        which.mShiftT = glossiness.ShiftT;
                    }

                    shader.mGlossinessTexBlend = glossiness.EnableModulation;
                }

                // The factors and index of refraction are set whether or not any texture was
                // supplied, so the no-texture case still renders an image from them.
                shader.mSpecularFactor = specularValue;
                shader.mGlossinessFactor = glossinessValue;
                shader.mIndexOfRefraction = ior;

                bitmap = shader.Render(bitmapWidth, bitmapHeight, null, null, null);
                if (bitmap != null)
                {
                    // Save out new file descriptor
                    string newTextureFileName = scene.GetTextureAssetFilename();

                    // Save out and bank the image
                    newTextureFileName = GltfTextureOps.SaveBitmap(bitmap, newTextureFileName, false);
                    // Banked under the same key passed to GetFile above, so a later call with
                    // matching inputs reuses this file.
                    scene.mTextureBank.AddFile(newTextureFileName, specular, glossiness, specularValue, glossinessValue, postFix);

                    // Add new texture to scene
                    GltfTexture newGltfTexture = scene.AddTextureToScene(newTextureFileName);

                    // Stored on the texture so a later hit on this file knows whether the
                    // transform is already in its pixels.
                    newGltfTexture.mWasBaked = needBake;

                    pbrTexureIndex = newGltfTexture.mID;

                    if (!needBake)
                    {
                        // Not baking means exactly one bitmap was used, so its transform goes into
                        // the extension. Specular is chosen whenever it is non-null, the same
                        // preference as in the reuse branch.
                        TextureData theData = specular != null ? specular : glossiness;

                        if (theData != null && GltfUtility.TextureHasTransform(theData))
                        {
                            GltfTextureTransformMaterialExtension ext = new GltfTextureTransformMaterialExtension();
                            ext.mRotation = theData.Rotation;
                            ext.mScale = new Float2(theData.TileS, theData.TileT);
                            ext.mOffset = new Float2(theData.ShiftS, theData.ShiftT);
                            material.mTextureExtensions[newGltfTexture.mID] = ext;
                        }
                    }
                }
            }
            return pbrTexureIndex;
        }

        /// <summary>
        /// Public entry point that always uses the default "_s_g" postfix in the bank key.
        /// </summary>
        public static int Convert(GltfMaterial material, TextureData specular, TextureData glossiness, Float3 specularValue, float glossinessValue, float ior, GltfScene scene)
        {
            return ConvertSpecularGlossinessTextureI(material, specular, glossiness, specularValue, glossinessValue, ior, scene);
        }
    }
}
