/*
 * Produces a glTF texture index for one material texture, either by reusing an image the scene's
 * texture bank already holds for the same key or by re-rendering the source bitmap through a
 * TextureShader and saving the result as a new asset. On a miss, the saved file is registered with
 * the texture bank and the scene, and the AddFile call is what lets a later GetFile lookup with
 * the same key take the reuse branch. In both branches, UV rotation, tiling and offset are not put
 * into the pixels. Instead they are attached to the material as a texture-transform extension
 * keyed by the texture's ID.
 */
using Daldarix.ImportExport.GltfExporter.Shaders;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Common.Types;
using System;
using System.Drawing;
using System.Collections.Concurrent;

namespace Daldarix.ImportExport.GltfExporter
{
    public class ConvertMaterialTextureStandalone
    {
        /// <summary>
        /// Returns the scene texture ID. It returns -1 when the texture has no source, is inactive,
        /// has no bitmap in the bitmap bank, or the render yields no image. postFix is part of the
        /// bank key, so the same source exported with a different postFix is stored as a separate
        /// file.
        /// </summary>
        public static int Convert(GltfMaterial material, TextureData data, bool asNormal, GltfScene scene, string postFix = "c")
        {
            int textureIndex = -1;

            if (data != null && data.Source == null)
            {
                return textureIndex;
            }

            if (data != null && !data.IsActive)
            {
                return textureIndex;
            }

            // A standalone texture has no tint, but the bank key includes a colour and a factor.
            // AddFile below must pass the same white and 1 that GetFile receives here, or a later
            // lookup will not match.
            Float3 color = new Float3(1, 1, 1);
            float factor = 1;

            String fileName = scene.mTextureBank.GetFile(data, null, color, factor, postFix);
            if (fileName != null)
            {
                GltfTexture texture = scene.GetTextureFromStore(fileName);
       
                textureIndex = texture.mID;

                // A texture flagged as baked already carries its transform in its pixels, so
                // attaching the extension as well would apply it twice.
                if (!texture.mWasBaked)
                {
                    if (GltfUtility.TextureHasTransform(data))
                    {
                        GltfTextureTransformMaterialExtension ext = new GltfTextureTransformMaterialExtension();
                        ext.mRotation = data.Rotation;
                        ext.mScale = new Float2(data.TileS, data.TileT);
                        ext.mOffset = new Float2(data.ShiftS, data.ShiftT);
                        material.mTextureExtensions[texture.mID] = ext;
                    }
                }
            }
            else
            {
                System.Drawing.Bitmap bitmap = null;
            
                GltfBitmapBankEntry dataBitmap = scene.mBitmapBank.GetBitmap(data, asNormal);
                if (dataBitmap != null)
                {
                    bitmap = dataBitmap.mBitmap;
                }

                System.Drawing.Bitmap result = null;
                                    
                // Don't need to bake
                if (bitmap == null)
                {
                    return -1;
                }

                // Make the shader
                TextureShader shader = new TextureShader();

                ShaderTexture aTexture = shader.SetSource(bitmap);

                // For normal maps the shader texture's sampling is set to None; other textures
                // keep the shader's default sampling.
                if (asNormal)
                {
                    aTexture.mSampling = ShaderTexture.Sampling.None;
                }

                // Renders at the source's own size, with each output channel taken from the same
                // input channel (red to red, green to green, blue to blue, alpha to alpha).
                result = shader.Render(bitmap.Width, bitmap.Height, null, Shader.CreateColorMapping(Shader.ColorMapping.FromRed, Shader.ColorMapping.FromGreen, Shader.ColorMapping.FromBlue, Shader.ColorMapping.FromAlpha), null);
                if (result != null)
                {
                    // Save out new file descriptor
                    string newTextureFileName = scene.GetTextureAssetFilename();

                    // Save out image
                    newTextureFileName = GltfTextureOps.SaveBitmap(result, newTextureFileName, false);
                    // Stores the new file under the same key GetFile used above, so a later call
                    // for this texture reuses it instead of rendering again.
                    scene.mTextureBank.AddFile(newTextureFileName, data, null, color, factor, postFix);

                    // Add new texture to scene
                    GltfTexture newGltfTexture = scene.AddTextureToScene(newTextureFileName);

                    textureIndex = newGltfTexture.mID;

                    // Add transform
                    if (GltfUtility.TextureHasTransform(data))
                    {
                        GltfTextureTransformMaterialExtension ext = new GltfTextureTransformMaterialExtension();
                        ext.mRotation = data.Rotation;
                        ext.mScale = new Float2(data.TileS, data.TileT);
                        ext.mOffset = new Float2(data.ShiftS, data.ShiftT);
                        material.mTextureExtensions[newGltfTexture.mID] = ext;
                    }
                }
            }

            return textureIndex;
        }
    }
}
