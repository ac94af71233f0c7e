/*
 * Prepares a drawing pass's drawables before rendering, and builds their shaders. Setup resolves
 * the render target, then handles each draw sublist in turn. For each one it expands multi-layer
 * materials into one drawable per layer, and adds helper drawables in front of wireframe and
 * translucent ones. Every drawable in the sublist then gets its material override, planar
 * reflection map, environment maps and geometry executor. Compute executors are set up after all
 * lists. BuildShaders is a separate walk over the same lists that attaches a generated shader
 * sequence to each drawable. GetRequiredFilterByMaterial turns a material's description into the
 * environment-map request that SetupDrawable then adjusts for global and pass settings.
 */
using System;
using System.Collections.Generic;

using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Progress;

using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.Drawing.PassConstruction;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Shader;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;

using SharpDX.Direct3D11;

using BlendOperation = Daldarix.Common.Interfaces.Draw.BlendOperation;


namespace Daldarix.LorbeTra.Drawing.PassOperation
{
    public class SetupPass : ISetupPass
    {


        private readonly IShaderManager shaderManager;
        private readonly IPlanarReflectionPassGenerator planarReflectionPassGenerator;
        private readonly IEnvironmentMapPassGenerator environmentMapPassGenerator;
        private readonly GeometryBakingPassGenerator geometryBakingPassGenerator;
        private readonly GeometryBakingMapStorage geometryBakingMapStorage;

        /// <summary>
        /// Scratch lists shared by every iteration of CheckDrawables's second sweep; both are
        /// cleared at the start of each drawable.
        /// </summary>
        private readonly List<IDrawable> preEntryTemporaryList = new List<IDrawable>();
        private readonly List<IDrawable> postEntryTemporaryList = new List<IDrawable>();


        public SetupPass(IShaderManager shaderManager, IPlanarReflectionPassGenerator planarReflectionPassGenerator,
            IEnvironmentMapPassGenerator environmentMapPassGenerator, IDeviceContext deviceContext,
            GeometryBakingPassGenerator geometryBakingPassGenerator, GeometryBakingMapStorage geometryBakingMapStorage)
        {
            this.shaderManager = shaderManager;
            this.geometryBakingMapStorage = geometryBakingMapStorage;
            this.geometryBakingPassGenerator = geometryBakingPassGenerator;
            this.planarReflectionPassGenerator = planarReflectionPassGenerator;
            this.environmentMapPassGenerator = environmentMapPassGenerator;
            deviceContext.DeviceDisposingEvent += deviceContext_DeviceDisposing;
            deviceContext.DeviceLostEvent += deviceContext_DeviceLost;
        }


        public void Setup(IDrawingPass drawingPass, int iterationnumber)
        {
            // The render target is resolved before any drawable is examined.
            drawingPass.DrawingTarget.ResolveRenderTarget();

            foreach (var drawList in drawingPass.DrawList.Lists)
            {
                // Expansion runs before the setup loop below, so the layer copies and helper
                // drawables inserted here are set up as well.
                CheckDrawables(drawingPass, drawList);

                foreach (var drawableList in drawList.DrawableList)
                {
                    foreach (var drawable in drawableList.Drawables)
                    {
                        // DisableMaterialOverrides on the sublist's category exempts its drawables
                        // from the pass's MaterialOverride.
                        SetupDrawable(drawingPass, drawable, drawList.SubListCategory.DisableMaterialOverrides);
                    }
                }
            }


            // ComputeExecutors may be null. Each executor present is set up only after every
            // drawable list has been processed.
            if (drawingPass.DrawList.ComputeExecutors != null)
            {
                foreach (var computeExecutor in drawingPass.DrawList.ComputeExecutors)
                {
                    computeExecutor.Setup(drawingPass.DeviceContext, shaderManager,
                                           drawingPass.FrameContext.DrawTargetManager);
                }
            }
        }


        /// <summary>
        /// Walks the same nested lists as Setup but inserts nothing; each drawable receives its
        /// shader sequence from the shader manager.
        /// </summary>
        public void BuildShaders(IDrawingPass drawingPass, IProgressState progressState)
        {
            foreach (var drawList in drawingPass.DrawList.Lists)
            {
                foreach (var drawableList in drawList.DrawableList)
                {
                    foreach (var drawable in drawableList.Drawables)
                    {
                        BuildShader(drawingPass, drawable, progressState);
                    }
                }
            }
        }


        /// <summary>
        /// Edits each drawable list in place in two sweeps. The first splits multi-layer materials
        /// into one drawable per layer, and the second inserts helper drawables in front of
        /// wireframe and translucent ones.
        /// </summary>
        private void CheckDrawables(IDrawingPass pass, IDrawableSubList drawlist)
        {
            for (var x = 0; x < drawlist.DrawableList.Count; x++)
            {
                var drawableList = drawlist.DrawableList[x];

                for (var i = 0; i < drawableList.Drawables.Count; i++)
                {
                    var drawable = drawableList.Drawables[i];

                    if (drawable.Material is MultiLayerMaterial)
                    {
                        var layeredMaterial = drawable.Material as MultiLayerMaterial;

                        // The drawable itself takes layer 0, and each further layer becomes a
                        // clone inserted at i + mi. Example: three layers at index 4 leave the
                        // original with layer 0 at 4, layer 1 at 5 and layer 2 at 6. The outer
                        // loop then reaches those clones too. TextureSequence must have at least
                        // as many entries as MaterialSequence.
                        var first = true;

                        for (var mi = 0; mi < layeredMaterial.MaterialSequence.Count; mi++)
                        {
                            if (first)
                            {
                                first = false;
                                drawable.Material = layeredMaterial.MaterialSequence[mi];
                                drawable.TextureUsageSet = layeredMaterial.TextureSequence[mi];
                            }
                            else
                            {
                                // Clones are made after the original has taken layer 0, so each
                                // starts from that state before its own material and textures are
                                // set.
                                var mdrawable1 = drawable.Clone() as IDrawable;
                                mdrawable1.Material = layeredMaterial.MaterialSequence[mi];
                                mdrawable1.TextureUsageSet = layeredMaterial.TextureSequence[mi];
                                // LessEqual lets later layers pass where earlier layers wrote the
                                // same depth. The layer material's ModifyDrawState runs after this
                                // and can change it, and the blend entries below are applied after
                                // that call.
                                mdrawable1.DrawState.DepthFunction = Compare.LessEqual;
                                mdrawable1.Material.ModifyDrawState(mdrawable1.DrawState);

                                // BlendSequence and DestinationBlend are optional and may be
                                // shorter than the layer count; a missing entry leaves the cloned
                                // value in place.
                                if (layeredMaterial.BlendSequence != null)
                                {
                                    if (layeredMaterial.BlendSequence.Count > mi)
                                    {
                                        mdrawable1.DrawState.BlendOperation = layeredMaterial.BlendSequence[mi];
                                    }
                                }

                                // Every extra layer blends with SourceAlpha as its source factor.
                                mdrawable1.DrawState.SourceBlend = Blend.SourceAlpha;

                                if (layeredMaterial.DestinationBlend != null)
                                {
                                    if (layeredMaterial.DestinationBlend.Count > mi)
                                    {
                                        mdrawable1.DrawState.DestinationBlend = layeredMaterial.DestinationBlend[mi];
                                    }
                                }

                                drawableList.Drawables.Insert(i + mi, mdrawable1);
                            }
                        }
                    }
                }


                for (var i = 0; i < drawableList.Drawables.Count; i++)
                {
                    preEntryTemporaryList.Clear();
                    postEntryTemporaryList.Clear();

                    var drawable = drawableList.Drawables[i];

                    // A drawable forced to wireframe gets a solid copy in front of it that writes
                    // no colour, with depth bias 1. Marking the original ControlDepthTest also
                    // stops a later run of this check from adding a second copy.
                    if (drawable.DrawState.ForceWireframe && !drawable.DrawState.ControlDepthTest)
                    {
                        var tempdrawable = drawable.Clone() as Drawable;

                        tempdrawable.Material = new ColorMaterial();
                        (tempdrawable.Material as ColorMaterial).Color = new Color4F(0f, 1.0f, 0.0f, 1.0f);
                        tempdrawable.DrawState.EnableColorWrite = 0;
                        tempdrawable.TextureUsageSet = new TextureUsageSet();
                        tempdrawable.DrawState.ForceWireframe = false;
                        tempdrawable.DrawState.DepthBias = 1;
                        drawable.DrawState.ControlDepthTest = true;

                        preEntryTemporaryList.Add(tempdrawable);
                    }

                    // OpacityMultiplier fades the material's coloured transparency toward white
                    // with factor clamp(1 - OpacityMultiplier, 0, 1). A multiplier of 1 gives 0,
                    // 0.25 gives 0.75, and multipliers above 1 or below 0 clamp to 0 and 1.
                    var transparencycolor = drawable.Material.GetColoredTransparency();
                    transparencycolor = Color3F.Lerp(transparencycolor, Color3F.White,
                                                      MathHelpers.Clamp(1f - drawable.DrawState.OpacityMultiplier, 0f, 1f));
                    var transparency = transparencycolor.Intensity();

                    // A drawable counts as translucent when the intensity lies in [0, 0.99999); 1
                    // or more, or a negative value, adds nothing. Blending overrides on the pass
                    // switch this path off.
                    if (!pass.DrawingState.EnableBlendingOverrides && transparency < 0.99999f && transparency >= 0f)
                    {
                        // The clone is taken before the changes below, so it carries the
                        // original's state. The original then gets additive blending and the clone
                        // becomes a tint pass.
                        var tempdrawable = drawable.Clone() as Drawable;

                        drawable.DrawState.BlendOperation = BlendOperation.Add;
                        // InvSourceAlpha destination blending is used for plastic materials or
                        // when the pass forces transparency modulation; otherwise the original's
                        // destination blend is kept.
                        if (pass.DrawingState.ForceTransparencyModulation ||
                             drawable.Material is PlasticMaterial)
                        {
                            drawable.DrawState.DestinationBlend = Blend.InvSourceAlpha;
                        }

                        var tcolormat = new ColorMaterial();
                        // The tint colour is white minus the transparency colour, gamma-adjusted,
                        // with alpha 1.
                        tcolormat.Color = (new Color3F(1f, 1f, 1f) - transparencycolor).Gamma().ToColor4F(1f);
                        tcolormat.UseVertexColor = false;
                        tempdrawable.Material = tcolormat;
                        drawable.DrawState.ControlDepthTest = true;
                        drawable.DrawState.DepthFunction = Compare.LessEqual;
                        // With One/SourceColor and Add, the tint pass writes src + dst * src, so
                        // colour already in the target is scaled by the tint. Depth Equal limits
                        // it to pixels at exactly the drawable's depth.
                        tempdrawable.DrawState.SourceBlend = Blend.One;
                        tempdrawable.DrawState.DestinationBlend = Blend.SourceColor;
                        tempdrawable.DrawState.BlendOperation = BlendOperation.Add;
                        tempdrawable.DrawState.AlphaSourceBlend = Blend.One;
                        tempdrawable.DrawState.AlphaDestinationBlend = Blend.InvSourceAlpha;
                        tempdrawable.DrawState.AlphaBlendOperation = BlendOperation.Add;
                        tempdrawable.DrawState.ControlDepthTest = true;
                        tempdrawable.DrawState.DepthFunction = Compare.Equal;

                        // Clearing these maps leaves the tint pass with only its flat colour; a
                        // null TextureUsageSet is left as it is.
                        if (tempdrawable.TextureUsageSet != null)
                        {
                            tempdrawable.TextureUsageSet.DiffuseSurfaceMap = null;
                            tempdrawable.TextureUsageSet.SpecularSurfaceMap = null;
                            tempdrawable.TextureUsageSet.AnisotropicMap = null;
                            tempdrawable.TextureUsageSet.AnisotropicRotationMap = null;
                            tempdrawable.TextureUsageSet.FlakeColorMap = null;
                            tempdrawable.TextureUsageSet.FlakeCoverageMap = null;
                            tempdrawable.TextureUsageSet.FlakeRoughnessMap = null;
                            tempdrawable.TextureUsageSet.FlakeSizeMap = null;
                            tempdrawable.TextureUsageSet.FlipFlopAmountMap = null;
                            tempdrawable.TextureUsageSet.FlipFlopColorMap = null;
                            tempdrawable.TextureUsageSet.ClearCoatMap = null;
                            tempdrawable.TextureUsageSet.ClearCoatRoughnessMap = null;
                            tempdrawable.TextureUsageSet.ClearCoatNormalMap = null;
                            tempdrawable.TextureUsageSet.EmissiveMap = null;
                            tempdrawable.TextureUsageSet.BumpMap = null;
                            tempdrawable.TextureUsageSet.MetallicMap = null;
                            tempdrawable.TextureUsageSet.RoughnessMap = null;
                        }

                        tempdrawable.DrawState.EnableAlphaColorModulation = true;

                        preEntryTemporaryList.Add(tempdrawable);
                    }

                    // Post entries go in at i + 1 before pre entries at i, so the second insert
                    // does not disturb the first. i then skips both, landing on the original, and
                    // the loop increment moves past it. Example: one pre entry at i = 2 gives
                    // helper at 2 and drawable at 3; i becomes 3 and the next check starts at 4.
                    drawableList.Drawables.InsertRange(i + 1, postEntryTemporaryList);
                    drawableList.Drawables.InsertRange(i, preEntryTemporaryList);
                    i += preEntryTemporaryList.Count + postEntryTemporaryList.Count;
                }
            }
        }


        /// <summary>
        /// Sets the per-drawable inputs for this pass in order: the material, a planar reflection
        /// map, then environment maps from the first matching source (pass override, local
        /// lighting, scene lighting), and finally the geometry executor.
        /// </summary>
        private void SetupDrawable(IDrawingPass pass, IDrawable drawable, bool disableMaterialOverrides)
        {
            if (pass.DrawingState.MaterialOverride != null && !disableMaterialOverrides)
            {
                drawable.Material = pass.DrawingState.MaterialOverride;
            }

            // The hash is taken after any override, so the lighting requests follow the material
            // that will actually be drawn.
            var materialHash = drawable.Material.GenerateMaterialHash();

            Common.Base.GeometryMath.Plane planeData = new Common.Base.GeometryMath.Plane();

            // Planar detection is skipped in real-time performance mode. IsMeshPlanar fills
            // planeData, which is moved into world space below before the request.
            var planar = drawable.MeshWrapper.IsMeshPlanar(ref planeData) &&
                          !pass.DeviceContext.GlobalDrawingSettings.EnableRealTimePerformanceMode;

            // A planar mesh whose material uses IBL specular or clear-coat reflection gets a
            // planar reflection map, unless environment maps are overridden for the pass.
            if (planar && !pass.DrawingState.UseEnvironmentMapsOverride &&
                 (materialHash.EnableIBLSpecular || materialHash.EnableClearCoatReflection))
            {
                var worldmatrix = drawable.WorldMatrix;
                planeData = planeData.Transform(worldmatrix);

                drawable.PlanarReflectionMap =
                    planarReflectionPassGenerator.RequestPlanarReflectionEnvironmentMaps(drawable.PartNodeGuid,
                                                                                          drawable.Pickable, planeData, pass);
            }

            if (pass.DrawingState.UseEnvironmentMapsOverride)
            {
                drawable.EnvironmentMaps = pass.DrawingState.EnvironmentMapsOverride;
            }
            else if (drawable.UseLocalLighting &&
                      !pass.DeviceContext.GlobalDrawingSettings.EnableRealTimePerformanceMode)
            {
                // Local lighting with an empty guid leaves the drawable with no environment maps.
                if (drawable.LocalLightingGuid != Guid.Empty)
                {
                    EnvironmentMapSetRequest setrequest = GetRequiredFilterByMaterial(drawable.Material, materialHash);

                    // The adjustments run in order, and later ones win. Here DisableIBLLighting
                    // comes before the planar check, so on a planar mesh reflection ends false. In
                    // the scene branch the order is reversed and reflection ends true.
                    if (pass.DrawingState.DisableIBLLighting)
                    {
                        setrequest.RequestReflection = true;
                        setrequest.RequestPRTDiffuse = false;
                        setrequest.RequestIBLDiffuse = false;
                        setrequest.RequestIBLSpecular = false;
                    }
                    if (pass.DeviceContext.GlobalDrawingSettings.BlockGlossMapping ||
                         pass.DeviceContext.GlobalDrawingSettings.EnableRealTimePerformanceMode)
                    {
                        setrequest.RequestIBLSpecular = false;
                    }
                    if (planar)
                    {
                        setrequest.RequestIBLSpecular = false;
                        setrequest.RequestReflection = false;
                    }
                    // PRT simulation swaps a requested IBL diffuse for PRT diffuse plus
                    // reflection. It acts only if IBL diffuse is still requested after the earlier
                    // steps.
                    if (pass.DeviceContext.GlobalDrawingSettings.EnablePRTSimulation &&
                         setrequest.RequestIBLDiffuse)
                    {
                        setrequest.RequestIBLDiffuse = false;
                        setrequest.RequestReflection = true;
                        setrequest.RequestPRTDiffuse = true;
                    }

                    drawable.EnvironmentMaps =
                        environmentMapPassGenerator.RequestModelEnvironmentMaps(pass.FrameContext,
                                                                                 drawable.LocalLightingGuid,
                                                                                 drawable.WorldMatrix.d, setrequest);
                }
                else
                {
                    drawable.EnvironmentMaps = null;
                }
            }
            else if (pass.DrawingLighting.SceneGuid != Guid.Empty)
            {
                EnvironmentMapSetRequest setrequest = GetRequiredFilterByMaterial(drawable.Material, materialHash);

                if (planar)
                {
                    setrequest.RequestIBLSpecular = false;
                    setrequest.RequestReflection = false;
                }
                if (pass.DrawingState.DisableIBLLighting)
                {
                    setrequest.RequestReflection = true;
                    setrequest.RequestPRTDiffuse = false;
                    setrequest.RequestIBLDiffuse = false;
                    setrequest.RequestIBLSpecular = false;
                }
                if (pass.DeviceContext.GlobalDrawingSettings.BlockGlossMapping ||
                     pass.DeviceContext.GlobalDrawingSettings.EnableRealTimePerformanceMode)
                {
                    setrequest.RequestIBLSpecular = false;
                }
                if (pass.DeviceContext.GlobalDrawingSettings.EnablePRTSimulation &&
                     setrequest.RequestIBLDiffuse)
                {
                    setrequest.RequestIBLDiffuse = false;
                    setrequest.RequestReflection = true;
                    setrequest.RequestPRTDiffuse = true;
                }

                // Only the scene branch raises RequestPBR for compute shaders; the local branch
                // keeps whatever the material asked for.
                if (pass.DeviceContext.GlobalDrawingSettings.EnableComputeShaders)
                {
                    setrequest.RequestPBR = true;
                }

                drawable.EnvironmentMaps =
                    environmentMapPassGenerator.RequestSceneEnvironmentMaps(pass.DrawingLighting.SceneGuid,
                                                                             setrequest,
                                                                             pass.FrameContext);
            }
            else
            {
                drawable.EnvironmentMaps = null;
            }

            // GeometryExecutor is optional; drawables without one skip this step.
            drawable.GeometryExecutor?.Setup(shaderManager);
        }


        private void BuildShader(IDrawingPass pass, IDrawable drawable, IProgressState progressState)
        {
            // A non-null override replaces the environment maps again here, whether or not
            // UseEnvironmentMapsOverride is set, before the shader sequence is acquired.
            if (pass.DrawingState.EnvironmentMapsOverride != null)
            {
                drawable.EnvironmentMaps = pass.DrawingState.EnvironmentMapsOverride;
            }

            drawable.GeneratedShaderSequence = FindOrCreateShaderSequence(drawable, pass, progressState);
        }


        private IGeneratedShaderSequence FindOrCreateShaderSequence(IDrawable drawable, IDrawingPass pass,
                                                                      IProgressState progressState)
        {
            return shaderManager.AcquireGeneratedShaderSequence(drawable, pass, progressState);
        }


        private void deviceContext_DeviceDisposing(object sender, EventArgs eventArgs)
        {
        }


        private void deviceContext_DeviceLost(object sender, EventArgs eventArgs)
        {
        }


        /// <summary>
        /// Orders drawables by shader count, then by first shader: equality by == gives 0,
        /// otherwise the lower hash code sorts first. GeneratedShaderSequence must be set, and
        /// ShaderSequence needs an element 0 once the counts match.
        /// </summary>
        private class DrawableShaderSorterComparer : IComparer<IDrawable>
        {
            public int Compare(IDrawable x, IDrawable y)
            {
                if (x.GeneratedShaderSequence.ShaderCount < y.GeneratedShaderSequence.ShaderCount)
                {
                    return -1;
                }

                if (x.GeneratedShaderSequence.ShaderCount > y.GeneratedShaderSequence.ShaderCount)
                {
                    return 1;
                }

                if (x.GeneratedShaderSequence.ShaderSequence[0] == y.GeneratedShaderSequence.ShaderSequence[0])
                {
                    return 0;
                }

                if (x.GeneratedShaderSequence.ShaderSequence[0].GetHashCode() <
                     y.GeneratedShaderSequence.ShaderSequence[0].GetHashCode())
                {
                    return -1;
                }

                return 1;
            }
        }


        /// <summary>
        /// Builds the baseline request from the material. A roughness at or below 0.005 routes IBL
        /// specular into plain reflection. Example: roughness 0.003 with IBL specular gives
        /// RequestReflection true and RequestIBLSpecular false. Roughness 0.2 gives the reverse,
        /// unless clear-coat reflection keeps reflection on.
        /// </summary>
        private static EnvironmentMapSetRequest GetRequiredFilterByMaterial(UserMaterial material,
                                                                             MaterialDescription materialDescription)
        {
            // default leaves every request flag false and the roughness at 0 until they are set
            // below.
            EnvironmentMapSetRequest setrequest = default(EnvironmentMapSetRequest);
            setrequest.IBLSpecularRoughness = material.GetIBLSpecularRoughness();

            setrequest.RequestReflection = materialDescription.EnableClearCoatReflection ||
                                            (materialDescription.EnableIBLSpecular &&
                                              setrequest.IBLSpecularRoughness <= 0.005f);
            setrequest.RequestIBLDiffuse = materialDescription.EnableIBLDiffuse;
            setrequest.RequestPRTDiffuse = materialDescription.EnablePRTDiffuse;
            setrequest.RequestIBLSpecular = materialDescription.EnableIBLSpecular &&
                                             setrequest.IBLSpecularRoughness > 0.005f;

            // Within this method RequestPBR is only raised, never cleared, so a material without
            // PBR keeps the default false.
            if (materialDescription.EnablePBR)
            {
                setrequest.RequestPBR = materialDescription.EnablePBR;
            }

            // Ground materials always ask for reflection and IBL diffuse, and the front-light
            // reflectance output always asks for IBL diffuse, whatever the description says.
            // SetupDrawable's later adjustments can still clear them.
            if (material is GroundMaterial)
            {
                setrequest.RequestReflection = true;
                setrequest.RequestIBLDiffuse = true;
            }

            if (material is SpecialOutputMaterial &&
                 (material as SpecialOutputMaterial).OutputType ==
                 MaterialDescription.SpecialOutputEnum.FrontLightReflectance)
            {
                setrequest.RequestIBLDiffuse = true;
            }

            return setrequest;
        }
    }
}
