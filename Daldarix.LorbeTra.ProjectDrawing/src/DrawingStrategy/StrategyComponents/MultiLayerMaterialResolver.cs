/*
 * Expands materials that need several blended drawing layers into a MultiLayerMaterial and leaves
 * all other materials unchanged. ResolveMultiLayerMaterial picks a path by runtime type. A runtime
 * multi-layer material is rebuilt layer by layer, with textures loaded through the document's
 * project helpers. A reflective ground material is split into an unreflective ground layer plus a
 * glass reflection layer, and both layers share the caller's textures. Each produced layer appends
 * one entry to four parallel lists, so their indices stay aligned.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Material;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents
{
    public class MultiLayerMaterialResolver
    {
        private readonly IDeviceAdapterContext deviceAdapterContext;

        public MultiLayerMaterialResolver(IDeviceAdapterContext deviceAdapterContext)
        {
            this.deviceAdapterContext = deviceAdapterContext;
        }

        public UserMaterial ResolveMultiLayerMaterial(IProjectDrawingStrategy strategy, IDrawingPass pass, UserMaterial material, TextureUsageSet textures)
        {
            if(material is MultiLayerRuntimeMaterial)
            {
                return ResolveMultiLayer(material, strategy);
            }
            //Do multiLayer ground material
            if(material is GroundMaterial)
            {
                return ResolveGround(material as GroundMaterial, strategy, textures);
            }
            // A material of neither type is returned as the same instance.
            return material;
        }

        private UserMaterial ResolveGround(GroundMaterial material, IProjectDrawingStrategy strategy, TextureUsageSet textures)
        {
            // Reflection needs both a positive reflectivity and the enable flag. A reflectivity of
            // 0, or a disabled flag, returns the original ground material unchanged.
            if (material.Reflectivity <= 0f || !material.EnableReflection)
            {
                return material;
            }

            var multiLayer = new MultiLayerMaterial();

            var layer0Material = new GroundMaterial();
            // The base layer copies only the shadow intensity and has reflection switched off, so
            // the reflection comes solely from the glass layer.
            layer0Material.EnableReflection = false;
            layer0Material.Reflectivity = 0f;
            layer0Material.ShadowIntensity = material.ShadowIntensity;

            multiLayer.MaterialSequence.Add(layer0Material);
            multiLayer.TextureSequence.Add(textures);
            multiLayer.BlendSequence.Add(BlendOperation.Add);
            // The two layers use complementary destination blends: SourceAlpha here and
            // InvSourceAlpha on the glass layer.
            multiLayer.DestinationBlend.Add(Blend.SourceAlpha);
           
            var layer1Material = new GlassMaterial();
            layer1Material.GlassColor = Color3F.White;
            // The ground's reflectivity becomes the glass layer's minimum reflectivity, and the
            // roughness is set near zero.
            layer1Material.ReflectivityMin = material.Reflectivity;
            layer1Material.Roughness = 0.0001f;
            multiLayer.MaterialSequence.Add(layer1Material);
            multiLayer.TextureSequence.Add(textures);
            multiLayer.BlendSequence.Add(BlendOperation.Add);
            multiLayer.DestinationBlend.Add(Blend.InvSourceAlpha);

            return multiLayer;
        }

        private UserMaterial ResolveMultiLayer(UserMaterial material, IProjectDrawingStrategy strategy)
        {
            var multi = (MultiLayerRuntimeMaterial) material;
            var newMulti = new MultiLayerMaterial();
            for (var layerIndex = 0; layerIndex < multi.MaterialSequence.Count; layerIndex ++)
            {
                var inventoryMaterial = multi.MaterialSequence[layerIndex];
                // A layer with no entry or no material is skipped and adds nothing, so output
                // indices can fall behind input indices. Blend settings are still read by the
                // input index.
                if (inventoryMaterial != null && inventoryMaterial.Material != null)
                {
                    var helper = strategy.DocumentContext.GetService<IProjectHelpers>();
                    var textureSet = helper.GetTexturesFromMaterial(inventoryMaterial);
                    var textureUsageSet = new TextureUsageSet();
                    textureUsageSet.InitializeFrom(textureSet, deviceAdapterContext);

                    var blend = BlendOperation.Add;
                    // When the blend lists are missing or shorter than the material list, each
                    // layer falls back to Add and SourceAlpha. For example, three layers with a
                    // one-entry blend list use that entry for layer 0 and Add for layers 1 and 2.
                    if (multi.BlendSequence != null && multi.BlendSequence.Count > layerIndex)
                    {
                        blend = multi.BlendSequence[layerIndex];
                    }
                    var destBlend = Blend.SourceAlpha;
                    if (multi.DestinationBlend != null && multi.DestinationBlend.Count > layerIndex)
                    {
                        destBlend = multi.DestinationBlend[layerIndex];
                    }
                    newMulti.MaterialSequence.Add(inventoryMaterial.Material);
                    newMulti.TextureSequence.Add(textureUsageSet);
                    newMulti.BlendSequence.Add(blend);
                    newMulti.DestinationBlend.Add(destBlend);
                }
            }
            return newMulti;
        }
    }
}
