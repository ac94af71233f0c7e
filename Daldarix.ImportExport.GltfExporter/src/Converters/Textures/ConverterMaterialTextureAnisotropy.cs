/*
 * Builds one glTF texture that holds both anisotropy strength and anisotropy rotation for a
 * material. First, inputs with no source or marked inactive are treated as absent. Then the
 * texture bank is asked for a file already made from the same pair and postfix, and a hit reuses
 * that scene texture. On a miss, the bank bitmaps are rendered together by
 * TextureShaderAnisotropy, saved, recorded in the texture bank and added to the scene. Transforms
 * that are not baked into the pixels are attached to the material as a texture-transform extension
 * keyed by the texture ID.
 */
using System;
using Daldarix.Exchange.Scene.Types;
using Daldarix.ImportExport.GltfExporter.Shaders;
using Daldarix.ImportExport.GltfExporter.Extensions;

namespace Daldarix.ImportExport.GltfExporter.Converters.Textures
{
    /// <summary>
    /// Produces one glTF texture combining anisotropy strength and rotation, either reused from the
    /// texture bank or baked fresh.
    /// </summary>
    public class ConverterMaterialTextureAnisotropy
    {
        /// <summary>
        /// Returns the glTF texture ID, or -1 when there is nothing to bake. Either input may be
        /// null.
        /// </summary>
        static int ConvertMaterialAnisotropyTexture(GltfMaterial gltfmaterial, TextureData anisotropy, TextureData anisotropicRotation, GltfScene scene, string postFix)
        {
            // Stays -1 only on a miss where nothing is rendered; a bank hit always overwrites it
            // with the stored texture's ID.
            int textureID = -1;

            // for consistency: set unused to null
            if (null != anisotropy && null == anisotropy.Source)
            {
                // Nulling here, before the bank lookup and the bitmap fetch, makes every later
                // step treat a sourceless input exactly like a missing one.
                anisotropy = null;
            }
            if (null != anisotropicRotation && null == anisotropicRotation.Source)
            {
                anisotropicRotation = null;
            }

            // check if inactive
            if (null != anisotropy && !anisotropy.IsActive)
            {
                // An inactive input is dropped the same way, so a material whose inputs are all
                // inactive ends up with nothing to bake.
                anisotropy = null;
            }
            if (null != anisotropicRotation && !anisotropicRotation.IsActive)
            {
                anisotropicRotation = null;
            }

            // try to get one that already exists
            string foundTexture = scene.mTextureBank.GetFile(anisotropy, anisotropicRotation, new Exchange.Common.Types.Float3(0, 0, 0), 0.0f, postFix);
            if (null != foundTexture)
            {
                GltfTexture tex = scene.GetTextureFromStore(foundTexture);
                textureID = tex.mID;
                // else its already in the scene
                if (!tex.mWasBaked)
                {
                    // there isn't a way to unbake them
                    if (null != anisotropy)
                    {
                        // Anisotropy's transform wins, and the rotation input's transform is used
                        // only when anisotropy is null. This is the same choice the bake path
                        // makes when no transform was baked in.
                        if (GltfUtility.TextureHasTransform(anisotropy))
                        {
                            GltfTextureTransformMaterialExtension texCoords = new GltfTextureTransformMaterialExtension();
                            texCoords.mRotation = anisotropy.Rotation;
                            texCoords.mScale = new Exchange.Common.Types.Float2(anisotropy.TileS, anisotropy.TileT);
                            texCoords.mOffset = new Exchange.Common.Types.Float2(anisotropy.ShiftS, anisotropy.ShiftT);
                            // Indexed assignment replaces any extension already stored for this
                            // texture ID on this material.
                            gltfmaterial.mTextureExtensions[tex.mID] = texCoords;
                        }
                    }
                    else if (null != anisotropicRotation)
                    {
                        if (GltfUtility.TextureHasTransform(anisotropicRotation))
                        {
                            GltfTextureTransformMaterialExtension texCoords = new GltfTextureTransformMaterialExtension();
                            texCoords.mRotation = anisotropicRotation.Rotation;
                            texCoords.mScale = new Exchange.Common.Types.Float2(anisotropicRotation.TileS, anisotropicRotation.TileT);
                            texCoords.mOffset = new Exchange.Common.Types.Float2(anisotropicRotation.ShiftS, anisotropicRotation.ShiftT);
                            gltfmaterial.mTextureExtensions[tex.mID] = texCoords;
                        }
                    }
                }
            }
            else
            {
                bool anyTexTransform = false;

                System.Drawing.Bitmap anisoBmp = null;
                System.Drawing.Bitmap anisoRotBmp = null;
                // A null entry leaves the bitmap null. The same ret variable is reused for the
                // rotation lookup.
                GltfBitmapBankEntry ret = scene.mBitmapBank.GetBitmap(anisotropy, false, false);
                if (null != ret)
                {
                    anisoBmp = ret.mBitmap;
                }
                ret = scene.mBitmapBank.GetBitmap(anisotropicRotation, false, false);
                if (null != ret)
                {
                    anisoRotBmp = ret.mBitmap;
                }

                // The 8 by 8 fallback is never used: the early return below covers the case with
                // neither bitmap.
                int width = 8;
                int height = 8;
                // Returning here adds nothing to the bank, so a later call with the same inputs
                // misses again and reaches this point again.
                if (null == anisoBmp && null == anisoRotBmp)
                {
                    // we aren't going to bake this thing together if we don't have anything to bake
                    return -1;
                }

                if (null != anisoBmp && null == anisoRotBmp)
                {
                    width = anisoBmp.Width;
                    height = anisoBmp.Height;
                }
                else if (null == anisoBmp && null != anisoRotBmp)
                {
                    width = anisoRotBmp.Width;
                    height = anisoRotBmp.Height;
                }
                else if (null != anisoBmp && null != anisoRotBmp)
                {
                    // The larger of each dimension is used; e.g. 512x256 and 256x1024 bake to
                    // 512x1024.
                    width = Math.Max(anisoBmp.Width, anisoRotBmp.Width);
                    height = Math.Max(anisoBmp.Height, anisoRotBmp.Height);
                    // Only when both bitmaps exist are the transforms baked into the pixels. The
                    // output texture can carry just one transform extension, but the two inputs
                    // may each have a different transform.
                    anyTexTransform = true;
                }

                TextureShaderAnisotropy anisoShader = new TextureShaderAnisotropy();
                if (null != anisoBmp)
                {
                    // When only one input is present, its transform is not copied into the shader.
                    // That transform is instead emitted as an extension after rendering.
                    ShaderTexture tex = anisoShader.SetAnisotropyTexSource(anisoBmp);
                    if (anyTexTransform)
                    {
                        tex.mRotation = anisotropy.Rotation;
                        tex.mTileS = anisotropy.TileS;
                        tex.mTileT = anisotropy.TileT;
                        tex.mShiftS = anisotropy.ShiftS;
                        tex.mShiftT = anisotropy.ShiftT;
                    }
                }
                if (null != anisoRotBmp)
                {
                    ShaderTexture tex = anisoShader.SetAnisotropicRotationTexSource(anisoRotBmp);
                    if (anyTexTransform)
                    {
                        tex.mRotation = anisotropicRotation.Rotation;
                        tex.mTileS = anisotropicRotation.TileS;
                        tex.mTileT = anisotropicRotation.TileT;
                        tex.mShiftS = anisotropicRotation.ShiftS;
                        tex.mShiftT = anisotropicRotation.ShiftT;
                    }
                }
                // The output size comes from the branches above. For example, if only the rotation
                // bitmap exists at 256x128, the result is 256x128.
                System.Drawing.Bitmap retBmp = anisoShader.Render(width, height);
                // A null render saves nothing and leaves the bank and scene unchanged, so the
                // method returns -1.
                if (null != retBmp)
                {
                    string assetFilename = scene.GetTextureAssetFilename();
                    // SaveBitmap's return value replaces the name. That returned name is what the
                    // bank and the scene record.
                    assetFilename = GltfTextureOps.SaveBitmap(retBmp, assetFilename, false);
                    // Recorded with the nulled inputs and the postfix, so a later call with the
                    // same effective pair takes the reuse branch.
                    scene.mTextureBank.AddFile(assetFilename, anisotropy, anisotropicRotation, new Exchange.Common.Types.Float3(0, 0, 0), 0.0f, postFix);

                    GltfTexture tex = scene.AddTextureToScene(assetFilename, null);
                    // Records whether transforms were baked in, which the reuse branch above
                    // relies on.
                    tex.mWasBaked = anyTexTransform;
                    textureID = tex.mID;

                    // if a texture transform exists we will bake the transform into the texcoords
                    if (!anyTexTransform)
                    {
                        // Only one input can be present here, because two inputs set
                        // anyTexTransform. Anisotropy is tried first, then rotation.
                        TextureData transform = anisotropy;
                        if (null == transform)
                        {
                            transform = anisotropicRotation;
                        }
                        if (null != transform)
                        {
                            // The extension is added only when the input actually has a transform.
                            // Otherwise the texture is referenced with plain texcoords.
                            if (GltfUtility.TextureHasTransform(transform))
                            {
                                GltfTextureTransformMaterialExtension texCoords = new GltfTextureTransformMaterialExtension();
                                texCoords.mRotation = transform.Rotation;
                                texCoords.mScale = new Exchange.Common.Types.Float2(transform.TileS, transform.TileT);
                                texCoords.mOffset = new Exchange.Common.Types.Float2(transform.ShiftS, transform.ShiftT);
                                gltfmaterial.mTextureExtensions[tex.mID] = texCoords;
                            }
                        }
                    }
                }
            }

            return textureID;

        }

        /// <summary>
        /// Entry point; the postfix "_aniso" is passed on to the texture bank.
        /// </summary>
        public static int Convert(GltfMaterial material, TextureData anisotropy, TextureData anisotropicRotation, GltfScene scene)
        {
            // Fixes the postfix for anisotropy textures. The bank is given "_aniso" alongside the
            // input pair for both lookup and recording.
            return ConvertMaterialAnisotropyTexture(material, anisotropy, anisotropicRotation, scene, "_aniso");
        }
    }
}
