/*
 * Packs an optional metallic map and an optional roughness map into one glTF metallic-roughness
 * texture and returns its scene texture ID or -1. Each map's red channel is routed by a color
 * mapping: metallic goes to blue and roughness to green, the channels glTF reads for those
 * properties. Results are cached in the texture bank, keyed by both maps, both scalar values and
 * the postfix. With both maps present, two render passes at doubled size bake each map's own
 * transform into the pixels. With one map, its transform is written to the material as a
 * texture-transform extension.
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
        ConvertMetallicRoughnessTexture
    {
        /// <summary>
        /// Returns the ID of the packed texture, or -1 when no map survives filtering, neither
        /// bitmap is found, or the render gives nothing. The postfix is optional here and defaults
        /// to "_m_r".
        /// </summary>
        public static int // returns image index in scene
         Convert(GltfMaterial material,
                            TextureData metallic, TextureData roughness, float metallicValue, float roughnessValue, 
                             GltfScene scene, string postFix = "_m_r" )
        {
            int id = -1;

            //Unset textures with NULL sources
            if (metallic != null && metallic.Source == null)
            {
                metallic = null;
            }
            if (roughness != null && roughness.Source == null)
            {
                roughness = null;
            }

            //Unset textures that are not active.
            if (metallic != null && !metallic.IsActive)
            {
                metallic = null;
            }
            if (roughness != null && !roughness.IsActive)
            {
                roughness = null;
            }

            //No metallic or roughness textures, so skip.
            if (metallic == null && roughness == null)
            {
                return id;
            }

            // metallicValue is widened to a Float3 of three equal parts to fill the bank's color
            // slot. AddFile below builds the key the same way, so equal inputs hit the cache.
            string file = scene.mTextureBank.GetFile(metallic, roughness, new Float3(metallicValue,metallicValue,metallicValue), roughnessValue, postFix);
            if (file != null)
            {
                GltfTexture t = scene.GetTextureFromStore(file);
                id = t.mID;

                if (!t.mWasBaked) // When a texture is baked, all of the extension data is already included in the source bitmap
                {
                    // The metallic transform is preferred. When metallic is set, the roughness
                    // transform is not checked, even if metallic has none.
                    if (metallic != null)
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
                    else if (roughness != null)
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
                }
            }
            else
            {
                // This stays false unless both maps are rendered together with their
                // transforms.
                bool wasBaked = false;

                Bitmap metallicBitmap = null;
                Bitmap roughnessBitmap = null;
                // A map whose bitmap can't be obtained is treated as absent below, but it still
                // counts in the key and in the transform choice.
                GltfBitmapBankEntry bkEntry = scene.mBitmapBank.GetBitmap(metallic, false,false );
                if (bkEntry != null)
                {
                    metallicBitmap = bkEntry.mBitmap;
                }
                bkEntry = scene.mBitmapBank.GetBitmap(roughness, false, false);
                if (bkEntry != null)
                {
                    roughnessBitmap = bkEntry.mBitmap;
                }

                Bitmap bitmap = null;

                if( metallicBitmap == null && roughnessBitmap == null )
                {
                    // Neither bitmap was found, so nothing is written to the bank or the scene.
                    return -1;
                }
                else if (metallicBitmap != null && roughnessBitmap == null)
                {
                    TextureShader shader = new TextureShader();
                    shader.SetSource(metallicBitmap);

                    // Metallic red is placed in blue, and the other three slots are Discard. The
                    // default color set here with roughnessValue as its alpha is not named by any
                    // slot of this mapping.
                    shader.SetDefaultColor(0, 0, 0, roughnessValue);

                    bitmap = shader.Render(metallicBitmap.Width, metallicBitmap.Height, null,
                                          Shader.CreateColorMapping(Shader.ColorMapping.Discard, // A G B
                                                              Shader.ColorMapping.Discard, // we only care about the red channel
                                                              Shader.ColorMapping.FromRed, 
                                                              Shader.ColorMapping.Discard),
                                          null);
                }
                else if (metallicBitmap == null && roughnessBitmap != null)
                {
                    TextureShader shader = new TextureShader();
                    shader.SetSource(roughnessBitmap);

                    // Roughness red is placed in green with the other slots discarded.
                    // metallicValue is given to the shader as its default color.
                    shader.SetDefaultColor(metallicValue);

                    bitmap = shader.Render(roughnessBitmap.Width, roughnessBitmap.Height, null,
                                                 Shader.CreateColorMapping(Shader.ColorMapping.Discard, //A R B
                                                                     Shader.ColorMapping.FromRed, // We only care about the red channel.
                                                                      Shader.ColorMapping.Discard, 
                                                                      Shader.ColorMapping.Discard),
                                                                    null);
                }
                else
                {
                    int wid = 0;
                    int hei = 0;
                    // The output is twice the larger size on each axis. For example, metallic
                    // 512x512 and roughness 1024x256 give 2048x1024.
                    wid = Math.Max(metallicBitmap.Width, roughnessBitmap.Width);
                    hei = Math.Max(metallicBitmap.Height, roughnessBitmap.Height);
                    wid = wid << 1;
                    hei = hei << 1;

                    TextureShader shader = new TextureShader();
                    ShaderTexture texture;
                    // Pass one renders metallic, with its own transform, into a new image at the
                    // doubled size and puts its red channel in blue.
                    texture = shader.SetSource(metallicBitmap);
                    texture.mRotation = metallic.Rotation;
                    texture.mTileS = metallic.TileS;
                    texture.mTileT = metallic.TileT;
                    texture.mShiftS = metallic.ShiftS;
                    texture.mShiftT = metallic.ShiftT;

                    bitmap = shader.Render(wid, hei,null,
                                          Shader.CreateColorMapping(Shader.ColorMapping.Discard,
                                                              Shader.ColorMapping.Discard,
                                                              Shader.ColorMapping.FromRed,
                                                              Shader.ColorMapping.Discard),
                                          null);

                    // Pass two replaces the source with roughness. It passes the first pass's
                    // bitmap back into Render with zero width and height, and maps roughness red
                    // to green with the other channels discarded.
                    texture = shader.SetSource(roughnessBitmap);
                    texture.SetColorScale(1, 1, 1, 1);// we don't want to blend the roughness into the source bitmap. 
                    // We just want to use the red channel to write to the alpha channel
                    texture.mRotation = roughness.Rotation;
                    texture.mTileS = roughness.TileS;
                    texture.mTileT = roughness.TileT;
                    texture.mShiftS = roughness.ShiftS;
                    texture.mShiftT = roughness.ShiftT;

                    bitmap = shader.Render(0, 0, bitmap,
                                          Shader.CreateColorMapping(Shader.ColorMapping.Discard,
                                                              Shader.ColorMapping.FromRed,
                                                              Shader.ColorMapping.Discard,
                                                              Shader.ColorMapping.Discard),
                                          null);

                    // Both maps keep their transforms in the render, so the texture is
                    // marked baked and no transform extension is added.
                    wasBaked = true;
                }

                if (bitmap != null)
                {
                    string filename = scene.GetTextureAssetFilename();
                    filename = GltfTextureOps.SaveBitmap(bitmap,filename, false);
                    // Same key as the lookup above, so a later call with equal inputs takes the
                    // cache path.
                    scene.mTextureBank.AddFile(filename, metallic, roughness, new Float3(metallicValue, metallicValue, metallicValue), roughnessValue, postFix);
                    GltfTexture t =  scene.AddTextureToScene(filename);
                    // Read back on the cache path to decide whether a transform extension is still
                    // needed.
                    t.mWasBaked = wasBaked;
                    id = t.mID;

                    if (!wasBaked)
                    {
                        // Only single-source renders reach here. They set no transform on the
                        // shader texture, so the transform is exported as an extension instead.
                        TextureData transform = metallic;
                        if (transform == null)
                            transform = roughness;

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
    }
}
