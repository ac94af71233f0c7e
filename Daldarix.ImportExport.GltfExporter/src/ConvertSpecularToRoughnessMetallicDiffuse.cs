using System;
using System.Drawing;
using System.Linq;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Types;
using Daldarix.ImportExport.GltfExporter.Shaders;

namespace Daldarix.ImportExport.GltfExporter
{
    // from the diffuse/specular texture don't so much create a roughness and metallic texture
    // but create a diffuse texture that has been tweaked to factor in the NEW metallic roughness factors

    public class ConvertSpecularToRoughnessMetallicDiffuse
    {
        // scene is so we can add any new textures to the bank and scene list
        public static void Convert(GltfMaterial material, TextureData diffuse, Float3 diffuseFactor, TextureData transparency, float transparencyFactor, TextureData specular, Float3 specularFactor, float roughness, 
                                   GltfScene scene, out int DTout, out int RMout)
        {
            // Inputs with no source or that are inactive are treated as absent, so the later null
            // checks mean "no usable texture".
            if (diffuse != null && diffuse.Source == null)
            {
                diffuse = null;
            }
            if (diffuse != null && !diffuse.IsActive)
            {
                diffuse = null;
            }
            if (transparency != null && transparency.Source == null)
            {
                transparency = null;
            }
            if (transparency != null && !transparency.IsActive)
            {
                transparency = null;
            }
            if (specular != null && specular.Source == null)
            {
                specular = null;
            }
            if (specular != null && !specular.IsActive)
            {
                specular = null;
            }

            bool wasBaked = false; // we don't have to apply material tweaks if no baking occurred

            // count number of single/non-mixed entires
            int TextureExclusiveCount = 0;
            // Only a single texture can be passed through with its placement kept as a glTF
            // transform; none or several are baked with the transform applied in the pixels.
            TextureExclusiveCount = (diffuse == null ? 0 : 1) + (transparency == null ? 0 : 1) + (specular == null ? 0 : 1);
            if ( (TextureExclusiveCount == 0) || (TextureExclusiveCount > 1) )
            {
                wasBaked = true;
            }

            // gather textures for shaders
            Bitmap DiffuseBitmap = null;
            Bitmap TransparencyBitmap = null;
            Bitmap SpecularBitmap = null;
            {
                GltfBitmapBankEntry bitmap = scene.mBitmapBank.GetBitmap(diffuse, false);
                if (bitmap != null)
                {
                    DiffuseBitmap = bitmap.mBitmap;
                }
                bitmap = scene.mBitmapBank.GetBitmap(transparency, false);
                if (bitmap != null)
                {
                    TransparencyBitmap = bitmap.mBitmap;
                }
                bitmap = scene.mBitmapBank.GetBitmap(specular, false);
                if (bitmap != null)
                {
                    SpecularBitmap = bitmap.mBitmap;
                }
            }

            // find the largest width and height to use for re-baking the textures
            int maxTexSizeX = 8;
            int maxTexSizeY = 8;

            Bitmap[] FicticiousTextures = { DiffuseBitmap, TransparencyBitmap, SpecularBitmap };
            for (int FicTexIndex = 0; FicTexIndex < 3; ++FicTexIndex)
            {
                if (FicticiousTextures[FicTexIndex] != null)
                {
                    if (FicticiousTextures[FicTexIndex].Width > maxTexSizeX)
                    {
                        maxTexSizeX = FicticiousTextures[FicTexIndex].Width;
                    }
                    if (FicticiousTextures[FicTexIndex].Height > maxTexSizeY)
                    {
                        maxTexSizeY = FicticiousTextures[FicTexIndex].Height;
                    }
                }
            }

            // first bake/combine the diffuse and transparency texture maps
            TextureShaderDiffuseTransparency DiffuseAndTransparency = new TextureShaderDiffuseTransparency();
            if (DiffuseBitmap != null)
            {
                ShaderTexture DiffuseTexture = DiffuseAndTransparency.SetDiffuseTexSource(DiffuseBitmap);
                // diffuse cannot be null here, because a bitmap is only fetched for a non-null
                // texture.
                DiffuseTexture.mGammaCorrection = diffuse.GammaCorrection;
                if (wasBaked)
                {
                    DiffuseTexture.mRotation = diffuse.Rotation;
                    DiffuseTexture.mTileS = diffuse.TileS;
                    DiffuseTexture.mTileT = diffuse.TileT;
                    DiffuseTexture.mShiftS = diffuse.ShiftS;
                    DiffuseTexture.mShiftT = diffuse.ShiftT;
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
            if (diffuse != null)
            {
                DiffuseAndTransparency.mDiffuseTexBlend = diffuse.EnableModulation;
            }
            // this factor will apply to the base color also, so don't need to over-emphasize the value here
            DiffuseAndTransparency.mDiffuseFactor = diffuseFactor;
            DiffuseAndTransparency.mTransparencyFactor = transparencyFactor;
            if (transparency != null)
            {
                DiffuseAndTransparency.mTransparencyTexFromBrightness = !transparency.EnableTransparencyFromAlpha;
            }
            Bitmap DiffAndTransparency = DiffuseAndTransparency.Render(maxTexSizeX, maxTexSizeY);

            // next, use specular colors to drive metallic and diffuse colors
            TextureShaderSpecularToMetallic SpecularAndDiffuseColor = new TextureShaderSpecularToMetallic();
            SpecularAndDiffuseColor.mSpecularFactor = specularFactor;
            if (specular != null)
            {
                SpecularAndDiffuseColor.mSpecularTexBlend = specular.EnableModulation;
                ShaderTexture SpecularTexture = SpecularAndDiffuseColor.SetSpecularTexSource(SpecularBitmap);
                if (wasBaked)
                {
                    SpecularTexture.mRotation = specular.Rotation;
                    SpecularTexture.mTileS = specular.TileS;
                    SpecularTexture.mTileT = specular.TileT;
                    SpecularTexture.mShiftS = specular.ShiftS;
                    SpecularTexture.mShiftT = specular.ShiftT;
                }
            }
            // Order matters: the specular-to-metallic pass reads the combined diffuse/transparency
            // bitmap made above.
            SpecularAndDiffuseColor.SetDiffuseTransparencyTexSource(DiffAndTransparency);
            Bitmap SpecToMetallic = SpecularAndDiffuseColor.Render(maxTexSizeX, maxTexSizeY);

            // metallic map is the brightness/gray of the specular color
            // diffuse map is essentially the 'rest' of the 'color'

            // also bake this final diffuse that will be used in place of the diffuse/transparency
            TextureShaderSpecularToMetallicDiffuse DiffuseColor = new TextureShaderSpecularToMetallicDiffuse();
            DiffuseColor.mSpecularFactor = specularFactor;
            if (specular != null)
            {
                DiffuseColor.mSpecularTexBlend = specular.EnableModulation;
                ShaderTexture SpecularTexture = DiffuseColor.SetSpecularTexSource(SpecularBitmap);
                if (wasBaked)
                {
                    SpecularTexture.mRotation = specular.Rotation;
                    SpecularTexture.mTileS = specular.TileS;
                    SpecularTexture.mTileT = specular.TileT;
                    SpecularTexture.mShiftS = specular.ShiftS;
                    SpecularTexture.mShiftT = specular.ShiftT;
                }
            }
            // The final diffuse needs both the metallic map and the combined diffuse, so it must
            // be rendered after both.
            DiffuseColor.SetMetallicTexSource(SpecToMetallic);
            DiffuseColor.SetDiffuseTransparencyTexSource(DiffAndTransparency);
            Bitmap MetallicDiffuse = DiffuseColor.Render(maxTexSizeX, maxTexSizeY);

            // and finally bake the roughness and metallic texture together
            TextureShaderRoughnessMetallic RoughnessMetallic = new TextureShaderRoughnessMetallic();
            RoughnessMetallic.mRoughness = roughness; // again we don't need to over-emphasize this factor here since that should already 
                                                      // apply to it elsewhere like the base color
            RoughnessMetallic.SetMetallicTexSource(SpecToMetallic);
            Bitmap RoughnessAndMetallic = RoughnessMetallic.Render(maxTexSizeX, maxTexSizeY);

            // convert the combine diffuse back to a bitmap in the bank and scene
            string tempAssetFilenameDT = scene.GetTextureAssetFilename();
            tempAssetFilenameDT = GltfTextureOps.SaveBitmap(MetallicDiffuse, tempAssetFilenameDT, false);
            // The "_sdt" and "_srm" suffixes keep the two outputs apart in the texture bank for
            // the same inputs.
            scene.mTextureBank.AddFile(tempAssetFilenameDT, diffuse, transparency, diffuseFactor, transparencyFactor, "_sdt");
            GltfTexture DiffuseTransparencyTexture = scene.AddTextureToScene(tempAssetFilenameDT);
            DiffuseTransparencyTexture.mWasBaked = wasBaked;
            DTout = DiffuseTransparencyTexture.mID;

            // convert the roughness_metallic texture back to a bitmap in the bank and scene
            string tempAssetFilenameRM = scene.GetTextureAssetFilename();
            tempAssetFilenameRM = GltfTextureOps.SaveBitmap(RoughnessAndMetallic, tempAssetFilenameRM, false);
            scene.mTextureBank.AddFile(tempAssetFilenameRM, specular, null, specularFactor, 0.0f, "_srm");
            GltfTexture RoughnessMetallicTexture = scene.AddTextureToScene(tempAssetFilenameRM);
            RoughnessMetallicTexture.mWasBaked = wasBaked;
            RMout = RoughnessMetallicTexture.mID;
            
            // Without baking, the chosen texture's placement is written once as a
            // texture-transform extension and shared by both outputs; diffuse comes first, then
            // transparency, then specular.
            if (wasBaked == false)
            {
                TextureData tex = diffuse;
                if (tex == null)
                {
                    tex = transparency;
                }
                if (tex == null)
                {
                    tex = specular;
                }
                if (tex != null)
                {
                    if (GltfUtility.TextureHasTransform(tex))
                    {
                        GltfTextureTransformMaterialExtension ex = new GltfTextureTransformMaterialExtension();
                        ex.mRotation = tex.Rotation;
                        ex.mScale = new Float2(tex.TileS, tex.TileT);
                        ex.mOffset = new Float2(tex.ShiftS, tex.ShiftT);

                        // apply to both generated textures
                        material.mTextureExtensions[DiffuseTransparencyTexture.mID] = ex;
                        material.mTextureExtensions[RoughnessMetallicTexture.mID] = ex;
                    }
                }
            }
        }
    }
}
