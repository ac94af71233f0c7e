/*
 * Builds a ShaderDescription that records which shader features one drawable should use in one
 * drawing pass, starting from a MaterialDescription. BuildShaderDescription creates a fresh
 * description and runs three stages in a fixed order. First, pass and global drawing settings are
 * copied in. Next, the drawable's draw state, bake data and texture set switch features on. Last,
 * a chain of constraint methods switches off or clamps anything the mesh, environment maps, draw
 * state or pass cannot support. Later stages overwrite fields written by earlier ones, so this
 * order decides the final value of fields such as SpecialOutput, NumberOfClippingPlanes and the
 * IBL and PRT switches.
 */
using Daldarix.ObjectPanarchy.Panarchy;
using SharpDX;
using SharpDX.Mathematics.Interop;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Shader.Base;
using Daldarix.LorbeTra.Drawing.Shader.Interfaces;
using Daldarix.Common.Graphics.Material;
using MaterialDescription = Daldarix.Common.Graphics.Material.MaterialDescription;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Graphics.Direct3DWrapper;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// The helpers write into the ShaderDescription being built. ConstrainMaterialHashToMesh also
    /// calls BuildTangents on the drawable's mesh, so building a description can change mesh data
    /// as a side effect.
    /// </summary>
    public class ShaderDescriptionBuilder : IShaderDescriptionBuilder
    {
        #region Private Members
        private readonly IShaderManager shaderManager;
        #endregion

        #region Constructors

        /// <summary>
        /// Stores the shader manager in a readonly field. The builder has no other field and keeps
        /// nothing between calls, so one instance can serve every drawable and pass.
        /// </summary>
        public ShaderDescriptionBuilder(IShaderManager shaderManager)
        {
            this.shaderManager = shaderManager;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a new ShaderDescription for one drawable in one pass. The two Adjust methods
        /// enable features from settings and resources, then ConstrainMaterialHashByResources
        /// disables whatever cannot be supported. For example, PRT flags switched on by the
        /// resource step are cleared again by the constraint step when the drawable has no
        /// EnvironmentMaps. progressState is only handed on to ConstrainMaterialHashToMesh.
        /// </summary>
        public ShaderDescription BuildShaderDescription(MaterialDescription description, IDrawable drawable, IDrawingPass drawingPass, IProgressState progressState)
        {
            // The material description is attached before any adjustment, because the Adjust
            // methods and the constraint methods read and modify it through
            // shaderDescription.MaterialDescription.
            var shaderDescription = new ShaderDescription();
            shaderDescription.MaterialDescription = description;
                       
            // Context settings run first. The resource step relies on material switches such as
            // EnableIBLSpecular, which the context step does not touch. The SpecialOutput and
            // LightingModel chosen in the context step can still be replaced in the constraint
            // step.
            AdjustShaderDescriptionFromContextSettings(shaderDescription, drawingPass);
            AdjustShaderDescriptionFromResources(shaderDescription, drawable, drawingPass);

            // Runs last so its checks see every feature the two Adjust methods switched on. If it
            // ran earlier, the resource step could re-enable features it had cleared, such as PRT
            // flags or EnableSpecularAO.
            ConstrainMaterialHashByResources(shaderDescription, drawable, drawingPass, progressState);

            return shaderDescription;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Adjusts the shader description based on the widgets parameters (context).
        /// Must be done for any shader override and constrained.
        /// </summary>
        /// <param name="shaderDescription"></param>
        /// <param name="drawingPass"></param>
        private void AdjustShaderDescriptionFromContextSettings(ShaderDescription shaderDescription, IDrawingPass drawingPass)
        {
            // Only ever sets the flag to true. A pass without ForceTransparencyModulation leaves
            // the field as the new description had it.
            if (drawingPass.DrawingState.ForceTransparencyModulation)
            {
                shaderDescription.ForceTransparencyModulation = true;
            }
            // ShadowPassDistance wins over ShadowDepthPass because of the else-if. When neither is
            // set, SpecialOutput keeps the material's value for now. Several later steps can still
            // replace it: ShadowColorPass below, ForceSimpleShading in
            // ConstrainMaterialHashToShaderModel, and the baked-output reset in
            // ConstrainMaterialHashToMesh when no atlas channel exists.
            if (drawingPass.DrawingState.ShadowPassDistance)
            {
                shaderDescription.MaterialDescription.SpecialOutput = MaterialDescription.SpecialOutputEnum.ShadowPassDistance;
            }
            else if (drawingPass.DrawingState.ShadowDepthPass)
            {
                shaderDescription.MaterialDescription.SpecialOutput = MaterialDescription.SpecialOutputEnum.DepthRange;
            }

            // The camera type comes from the pass camera's view frustum, so the same material can
            // yield different descriptions when drawn through different cameras.
            shaderDescription.CameraType = drawingPass.DrawingCamera.ViewFrustum.CameraType;

            // Starts from the pass's clipping plane count. ConstrainMaterialHashToDrawState resets
            // it to 0 when the drawable disables cutting planes, and
            // ConstrainMaterialHashToContext then raises it to NumForcedClippingPlanes if that is
            // larger. Example: 4 planes with cutting disabled and 2 forced planes ends at 2.
            shaderDescription.NumberOfClippingPlanes = drawingPass.DrawingState.NumClippingPlanes;
            // Appends one light entry per pass light in index order from 0 to NumLights - 1, so a
            // light's position in the list matches its index in DrawingLighting. With NumLights of
            // 0, the Lights list is left as the new description created it.
            for (int i = 0; i < drawingPass.DrawingLighting.NumLights; i++)
            {
                ShaderDescription.ShaderLightDescription lightDescription = new ShaderDescription.ShaderLightDescription();
                lightDescription.type = drawingPass.DrawingLighting.GetLightType(i);
                lightDescription.shadowingType = DetermineShadowingTypeForLight(drawingPass, i);
                shaderDescription.Lights.Add(lightDescription);
            }
            shaderDescription.ShadowSamplingQuality = drawingPass.DeviceContext.GlobalDrawingSettings.ShadowMapQuality;
            if (drawingPass.DeviceContext.GlobalDrawingSettings.EnableRealTimePerformanceMode)
            {
                // In real-time performance mode the shadow sampling quality is capped at 1, and
                // lower values pass through unchanged. Example: a ShadowMapQuality of 3 becomes 1,
                // while 0 or 1 stays as it is.
                if (shaderDescription.ShadowSamplingQuality > 1)
                {
                    shaderDescription.ShadowSamplingQuality = 1;
                }
                // Performance mode also replaces SubSurfaceScattering with PhongBlinn. Other
                // lighting models are kept, and the change is written into the MaterialDescription
                // attached to this description.
                if (shaderDescription.MaterialDescription.LightingModel == MaterialDescription.LightingModelEnum.SubSurfaceScattering)
                {
                    shaderDescription.MaterialDescription.LightingModel = MaterialDescription.LightingModelEnum.PhongBlinn;
                }
            }

            // Copied on every call from the global settings' IsShaderModel3 result, independent of
            // the performance-mode adjustments above.
            shaderDescription.ShaderModel3 = drawingPass.DeviceContext.GlobalDrawingSettings.IsShaderModel3();
            // Tested after the distance and depth checks above. A pass that sets ShadowColorPass
            // together with either of them therefore ends with ShadowColor as its SpecialOutput.
            if (drawingPass.DrawingState.ShadowColorPass)
            {
                shaderDescription.MaterialDescription.SpecialOutput = MaterialDescription.SpecialOutputEnum.ShadowColor;
            }
        }

        /// <summary>
        /// Maps a light's shadow settings to a shadowing type with a fixed priority: no shadow
        /// gives None, then omnidirectional gives Cube, then colored gives NormalColored, otherwise
        /// Normal. A colored omnidirectional light gets Cube, because the omnidirectional test
        /// returns before the colored test is reached.
        /// </summary>
        private ShaderDescription.ShaderLightShadowingType DetermineShadowingTypeForLight(IDrawingPass drawingPass, int lightIndex)
        {
            if (!drawingPass.DrawingLighting.LightHasShadow(lightIndex))
            {
                return ShaderDescription.ShaderLightShadowingType.None;
            }
            if (drawingPass.DrawingLighting.IsLightShadowOmnidirectional(lightIndex))
            {
                return ShaderDescription.ShaderLightShadowingType.Cube;
            }
            if (drawingPass.DrawingLighting.IsLightShadowColored(lightIndex))
            {
                return ShaderDescription.ShaderLightShadowingType.NormalColored;
            }
            return ShaderDescription.ShaderLightShadowingType.Normal;
        }

        /// <summary>
        /// Adjusts the shader description if the IDrawable defines special states / amplification
        /// </summary>
        /// <param name="description"></param>
        /// <param name="drawable"></param>
        private static void AdjustShaderDescriptionFromResources(ShaderDescription description, IDrawable drawable, IDrawingPass drawingPass)
        {
            // Like the context step, these draw-state checks only switch features on. A false
            // EnableAlphaColorModulation leaves the field as the new description had it.
            if (drawable.DrawState.EnableAlphaColorModulation)
            {
                description.EnableAlphaColorModulation = true;
            }
            // Only multipliers strictly below 1.0 enable the opacity multiplier. 0.5 enables it;
            // exactly 1.0 or any larger value leaves it off.
            if (drawable.DrawState.OpacityMultiplier < 1.0f)
            {
                description.EnableOpacityMultiplier = true;
            }
            description.AlphaTestEnable = drawable.DrawState.EnableAlphaTest;
            description.AlphaTestFunction = drawable.DrawState.AlphaTestFunction;
            // With Never or Always the comparison does not depend on alpha: every pixel fails or
            // every pixel passes. The test is therefore switched off while the function is still
            // copied. Example: EnableAlphaTest true with Compare.Always ends with AlphaTestEnable
            // false.
            if (description.AlphaTestFunction == Compare.Never || description.AlphaTestFunction == Compare.Always)
            {
                description.AlphaTestEnable = false; // no need to calculate alpha test when it "Never" or "Always" pass
            }

            // Planar reflections are considered only when the material uses IBL specular or
            // clear-coat reflection. Three conditions must all hold: the mesh reports itself
            // planar, a planar reflection map exists, and that map is usable.
            // ConstrainMaterialHashToDrawableResources repeats the map check later.
            if (description.MaterialDescription.EnableIBLSpecular || description.MaterialDescription.EnableClearCoatReflection)
            {
                Daldarix.Common.Base.GeometryMath.Plane plane = new Daldarix.Common.Base.GeometryMath.Plane();
                // Only the boolean result of IsMeshPlanar drives the decision here.
                if (drawable.MeshWrapper.IsMeshPlanar(ref plane))
                {
                    // check that there is a planar reflection map and discard reference if not usable
                    if (drawable.PlanarReflectionMap != null && drawable.PlanarReflectionMap.IsUsableTexture())
                    {
                        // Set only here and only to true. If any condition fails the flag keeps
                        // its earlier value, and the constraint step can still clear it.
                        description.EnableReflectionsAsPlanar = true;
                    }
                }
            }

            // NOTE : Moved the drawState PackedNormals out of the materialDescription
            // as shaderDescription(was a mirror) now enclose it. 
            description.PackedNormals = drawable.DirectXMeshWrapper.PackedNormals;


            // Override the lighting maps if Prt Simulation is enabled
            if (description.MaterialDescription.EnableIBLSpecular || description.MaterialDescription.EnableClearCoatReflection || description.MaterialDescription.EnableIBLDiffuse)
            {
                // With PRT simulation on and any environment-based lighting requested, IBL diffuse
                // is swapped for PRT diffuse. At most one diffuse lighting mode is then chosen, in
                // this priority: baked lighting maps, mesh PRT coefficients, two-sided PRT
                // coefficients, two-sided AO coefficients, and finally PRT without shadows.
                if (drawingPass.DeviceContext.GlobalDrawingSettings.EnablePRTSimulation)
                {
                    // The material's IBL diffuse is turned off and PRT diffuse turned on.
                    // ConstrainMaterialHashToDrawableResources and ConstrainMaterialHashToContext
                    // can still turn EnablePRTDiffuse off again afterwards.
                    description.MaterialDescription.EnablePRTDiffuse = true;
                    description.MaterialDescription.EnableIBLDiffuse = false;

                    // Baked data counts only when BakeData exists and its intensity is strictly
                    // positive; an intensity of 0 skips the next four branches and ends at
                    // EnablePRTNoShadows. hasBakedLightingIntensity is tested first in each
                    // condition, so BakeData and MeshWrapper.Mesh are only dereferenced when it is
                    // true.
                    bool hasBakedLightingIntensity = drawable.BakeData != null && drawable.BakeData.BakeIntensity > 0.0f;

                    // A present, usable baked AO map selects a baked-lighting mode. The SH3 and
                    // SH4 pair is preferred and sets EnableBakedLightingSHTwoSided. Failing that,
                    // the SH1 and SH2 pair sets EnableBakedLightingSH. Any other combination,
                    // including a single usable SH map, falls back to
                    // EnableBakedLightingAOTwoSided. Each map counts only when it is non-null and
                    // usable.
                    if (hasBakedLightingIntensity && drawable.BakeData.BakedLightingAOMap != null &&
                        drawable.BakeData.BakedLightingAOMap.IsUsableTexture())
                    {
                        // BakeData maps utilized in evaluation of diffuse/specular lighting
                        // pre-computed diffuse by way of spherical harmonics, requires blending off env reflections
                        // to cleanup specular effects

                        if (drawable.BakeData.BakedLightingSH3Map != null && drawable.BakeData.BakedLightingSH3Map.IsUsableTexture()
                            && (drawable.BakeData.BakedLightingSH4Map != null && drawable.BakeData.BakedLightingSH4Map.IsUsableTexture()))
                        {
                            // get SH4 / PRT bake data
                            description.EnableBakedLightingSHTwoSided = true;
                        }
                        else if (drawable.BakeData.BakedLightingSH1Map != null && drawable.BakeData.BakedLightingSH1Map.IsUsableTexture()
                            && (drawable.BakeData.BakedLightingSH2Map != null && drawable.BakeData.BakedLightingSH2Map.IsUsableTexture()))
                        {
                            // get SH2 bake data
                            description.EnableBakedLightingSH = true;
                        }

                        else
                        {
                            // anything else forced through ambient occlusion path
                            description.EnableBakedLightingAOTwoSided = true;
                        }

                        // Each bake or PRT branch enables specular AO when IBL specular or
                        // clear-coat reflection is on. The EnablePRTNoShadows fallback does not
                        // set it.
                        if (description.MaterialDescription.EnableIBLSpecular ||
                            description.MaterialDescription.EnableClearCoatReflection)
                        {
                            description.EnableSpecularAO = true;
                        }
                    }
                    else if (hasBakedLightingIntensity && drawable.MeshWrapper.Mesh.HasPrtCoeffs)
                    {
                        // Mesh PRT coefficients select the uncompressed variant when
                        // SelfShadowCoeffs is present and the compressed variant otherwise, so
                        // exactly one of the two flags is set.
                        if (drawable.MeshWrapper.Mesh.PrtData.SelfShadowCoeffs != null)
                        {
                            description.EnableUncompressedPRT = true;
                        }
                        else
                        {
                            description.EnableCompressedPRT = true;
                        }
                        if (description.MaterialDescription.EnableIBLSpecular ||
                                description.MaterialDescription.EnableClearCoatReflection)
                        {
                            description.EnableSpecularAO = true;
                        }
                    }
                    else if (hasBakedLightingIntensity && drawable.MeshWrapper.Mesh.HasTwoSidedPrtCoeffs)
                    {
                        // For two-sided PRT the test runs the other way from the one-sided case: a
                        // non-null CompressedSelfShadowCoeffs selects the compressed variant,
                        // otherwise the uncompressed one.
                        if (drawable.MeshWrapper.Mesh.TwoSidedPrtData.CompressedSelfShadowCoeffs != null)
                        {
                            description.EnableTwoSidedCompressedPRT = true;
                        }
                        else
                        {
                            description.EnableTwoSidedUncompressedPRT = true;
                        }
                        if (description.MaterialDescription.EnableIBLSpecular ||
                            description.MaterialDescription.EnableClearCoatReflection)
                        {
                            description.EnableSpecularAO = true;
                        }
                    }
                    else if (hasBakedLightingIntensity && drawable.MeshWrapper.Mesh.HasTwoSidedAOCoeffs)
                    {
                            // EnableTwoSidedCompressedAO is set only when CompressedAOCoeffs
                            // exists. The specular AO check below runs independently of that test.
                            if(drawable.MeshWrapper.Mesh.TwoSidedAOData.CompressedAOCoeffs != null)
                            {
                                description.EnableTwoSidedCompressedAO = true;
                            }
                            if (description.MaterialDescription.EnableIBLSpecular || 
                                description.MaterialDescription.EnableClearCoatReflection)
                            {
                                description.EnableSpecularAO = true;
                            }
                    }
                    else
                    {
                        // Reached when bake intensity is missing or zero, or when none of the
                        // baked maps or mesh coefficient sets above apply.
                        description.EnablePRTNoShadows = true;
                    }
                }
            }

            // Without a texture usage set, every map lookup keeps the value the new description
            // started with. The post-process override below also sits inside this check.
            if (drawable.TextureUsageSet != null)
            {
                // Each map follows the same rule: a non-null, usable texture gets a lookup built
                // from its TextureOperations, and any other map leaves its lookup untouched.
                // ConstrainMaterialHashToMesh later clears lookups whose coordinate channel
                // resolves to -1, and its tangent checks can clear the bump, anisotropic and
                // clear-coat normal lookups.
                if (drawable.TextureUsageSet.DiffuseSurfaceMap != null && drawable.TextureUsageSet.DiffuseSurfaceMap.IsUsableTexture())
                {
                    description.DiffuseMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.DiffuseSurfaceMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.SpecularSurfaceMap != null && drawable.TextureUsageSet.SpecularSurfaceMap.IsUsableTexture())
                {
                    description.SpecularMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.SpecularSurfaceMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.MetallicMap != null && drawable.TextureUsageSet.MetallicMap.IsUsableTexture())
                {
                    description.MetallicMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.MetallicMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.RoughnessMap != null && drawable.TextureUsageSet.RoughnessMap.IsUsableTexture())
                {
                    description.RoughnessMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.RoughnessMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.TransparencyMap != null && drawable.TextureUsageSet.TransparencyMap.IsUsableTexture())
                {
                    description.TransparencyMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.TransparencyMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.DecalTransparencyMap != null && drawable.TextureUsageSet.DecalTransparencyMap.IsUsableTexture())
                {
                    description.DecalTransparencyMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.DecalTransparencyMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.BumpMap != null && drawable.TextureUsageSet.BumpMap.IsUsableTexture())
                {
                    description.BumpMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.BumpMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.DisplacementMap != null && drawable.TextureUsageSet.DisplacementMap.IsUsableTexture())
                {
                    description.DisplacementMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.DisplacementMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.AnisotropicMap != null && drawable.TextureUsageSet.AnisotropicMap.IsUsableTexture())
                {
                    description.AnisotropicMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.AnisotropicMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.AnisotropicRotationMap != null && drawable.TextureUsageSet.AnisotropicRotationMap.IsUsableTexture())
                {
                    description.AnisotropicRotationMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.AnisotropicRotationMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.FlakeColorMap != null && drawable.TextureUsageSet.FlakeColorMap.IsUsableTexture())
                {
                    description.FlakeColorMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.FlakeColorMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.FlakeCoverageMap != null && drawable.TextureUsageSet.FlakeCoverageMap.IsUsableTexture())
                {
                    description.FlakeCoverageMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.FlakeCoverageMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.FlakeRoughnessMap != null && drawable.TextureUsageSet.FlakeRoughnessMap.IsUsableTexture())
                {
                    description.FlakeRoughnessMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.FlakeRoughnessMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.FlakeSizeMap != null && drawable.TextureUsageSet.FlakeSizeMap.IsUsableTexture())
                {
                    description.FlakeSizeMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.FlakeSizeMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.FlipFlopAmountMap != null && drawable.TextureUsageSet.FlipFlopAmountMap.IsUsableTexture())
                {
                    description.FlipFlopAmountLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.FlipFlopAmountMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.FlipFlopColorMap != null && drawable.TextureUsageSet.FlipFlopColorMap.IsUsableTexture())
                {
                    description.FlipFlopColorLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.FlipFlopColorMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.ClearCoatMap != null && drawable.TextureUsageSet.ClearCoatMap.IsUsableTexture())
                {
                    description.ClearCoatMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.ClearCoatMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.ClearCoatRoughnessMap != null && drawable.TextureUsageSet.ClearCoatRoughnessMap.IsUsableTexture())
                {
                    description.ClearCoatRoughnessMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.ClearCoatRoughnessMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.ClearCoatNormalMap != null && drawable.TextureUsageSet.ClearCoatNormalMap.IsUsableTexture())
                {
                    description.ClearCoatNormalMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.ClearCoatNormalMap.TextureOperations);
                }
                if (drawable.TextureUsageSet.EmissiveMap != null && drawable.TextureUsageSet.EmissiveMap.IsUsableTexture())
                {
                    description.EmissiveMapLookup = CalculateTextureLookupFromOperations(drawable.TextureUsageSet.EmissiveMap.TextureOperations);
                }

                // Special case for post process drawables. Material / shader determines whether or not
                // the diffuse surface map is essential to computation, if filter in question passes
                // original texture through without change, no need to render out low-level content
                PostProcessMaterial postProcMaterial = drawable.Material as PostProcessMaterial;
                // The as-cast yields null for any material that is not a PostProcessMaterial, so
                // ordinary drawables skip this block.
                if (postProcMaterial != null)
                {
                    if (description.MaterialDescription.PostProcessFilter == MaterialDescription.PostProcessFilterEnum.HudComposite ||
                        description.MaterialDescription.PostProcessFilter == MaterialDescription.PostProcessFilterEnum.GaussianBlurScaled ||
                        description.MaterialDescription.PostProcessFilter == MaterialDescription.PostProcessFilterEnum.GaussianBlurScaledNoClamp ||
                        description.MaterialDescription.PostProcessFilter == MaterialDescription.PostProcessFilterEnum.GaussianBlurScaledNoClampAnamorphic)
                    {
                        // For the four listed filters, the diffuse lookup is rebuilt from the
                        // post-process map's operations and replaces any lookup taken from
                        // DiffuseSurfaceMap above. Other filters keep the diffuse lookup computed
                        // above.
                        description.DiffuseMapLookup = CalculateTextureLookupFromOperations(postProcMaterial.PostProcessMap.TextureOperations);
                    }
                }
            }
        }


        /// <summary>
        /// Constrains the MaterialHash that was initially made from a Material.
        /// After the MaterialDescription is constrained, it is used to modify the ShaderDescription.
        /// This is called once per drawable per pass. Meant to allow the ShaderDescription to decide what
        /// special processing has to be done and set that in the MaterialDescription.
        /// </summary>
        /// <remarks>This should set or unset all members that are needed for consistency in the Shader creation.</remarks>
        private void ConstrainMaterialHashByResources(ShaderDescription shaderDescription, IDrawable drawable, IDrawingPass drawingPass, IProgressState progressState)
        {
            // Runs the constraints in sequence on the same description, and the later ones win
            // where two write the same field. Example: ForceSimpleShading in the shader model step
            // replaces any SpecialOutput chosen before it, including a DiffuseSurface set by the
            // mesh step.
            ConstrainMaterialHashToDrawableResources(shaderDescription, drawable);

            // Mesh constraints are skipped when the drawable has no mesh wrapper. Lookups,
            // coordinate channels and baked-lighting flags then stay as the Adjust methods left
            // them.
            if (drawable.MeshWrapper != null)
            {
                ConstrainMaterialHashToMesh(shaderDescription, drawable, drawable.MeshWrapper, progressState);
            }

            // The clipping plane reset here has to come before the forced-plane minimum in
            // ConstrainMaterialHashToContext. In the opposite order, forced planes would be zeroed
            // for drawables with cutting planes disabled.
            ConstrainMaterialHashToDrawState(shaderDescription, drawable.DrawState);

            ConstrainMaterialHashToShaderModel(shaderDescription, drawingPass);

            // When present, the pass gets the last word on NumberOfClippingPlanes and, if it
            // disables IBL lighting, on the IBL, PRT and baked lighting switches.
            if (drawingPass != null)
            {
                ConstrainMaterialHashToContext(shaderDescription, drawingPass);
            }
        }

        /// <summary>
        /// Narrows the description to what the mesh and the drawable's coordinate mappings can
        /// feed. That covers vertex colors and normals, one coordinate channel per texture map, the
        /// baked-lighting atlas channel, and tangents for maps and models that use them. A channel
        /// result of -1 is the signal for a missing source.
        /// </summary>
        private void ConstrainMaterialHashToMesh(ShaderDescription shaderDescription, IDrawable drawable, IMeshWrapper mesh,
            IProgressState progressState)
        {
            // Check if need to turn vertex Color off
            if (shaderDescription.MaterialDescription.EnableVertexColor == true)
            {
                // Vertex color is switched off when the mesh cannot supply a color semantic at
                // index 0. It is never switched on here.
                if (mesh.CanGenerateSemantic(MeshComponent.Color, 0) == false)
                {
                    shaderDescription.MaterialDescription.EnableVertexColor = false;
                }
            }

            // Check if need to turn diffuse off

            if (shaderDescription.MaterialDescription.EnableDiffuse ||
                shaderDescription.MaterialDescription.EnableSpecular ||
                shaderDescription.MaterialDescription.EnableIBLSpecular)
            {
                // Without normals at index 0, diffuse, specular and IBL specular are switched off
                // together, even if only one of them was on.
                if (mesh.CanGenerateSemantic(MeshComponent.Normal, 0) == false)
                {
                    shaderDescription.MaterialDescription.EnableDiffuse = false;
                    shaderDescription.MaterialDescription.EnableSpecular = false;
                    shaderDescription.MaterialDescription.EnableIBLSpecular = false;
                }
            }

            // The same pattern repeats for every map below. A channel of -1 means no coordinate
            // source, so an enabled lookup is set to None. Any other value is recorded as the
            // map's lookup channel, even when the lookup itself is already None.
            int diffuseMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel);

            // Check if need to turn Diffuse Map off
            if (diffuseMapChannel == -1 && shaderDescription.DiffuseMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.DiffuseMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (diffuseMapChannel != -1)
            {
                shaderDescription.DiffuseMapLookupChannel = diffuseMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    diffuseMapChannel);
                // TextureCoordinateGenerationChannels is indexed by the resolved channel rather
                // than by map, so maps sharing a channel write the same slot. The channel must be
                // a valid index into that collection.
                shaderDescription.TextureCoordinateGenerationChannels[diffuseMapChannel] = gen;
            }

            int specularMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.SpecularSurfaceTextureCoordinateChannel);

            // Check if need to turn Specular Map off
            if (specularMapChannel == -1 && shaderDescription.SpecularMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.SpecularMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (specularMapChannel != -1)
            {
                shaderDescription.SpecularMapLookupChannel = specularMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    specularMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[specularMapChannel] = gen;
            }

            int metallicMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.MetallicMapTextureCoordinateChannel);

            // Check if need to turn Metallic Map off
            if (metallicMapChannel == -1 && shaderDescription.MetallicMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.MetallicMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (metallicMapChannel != -1)
            {
                shaderDescription.MetallicMapLookupChannel = metallicMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    metallicMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[metallicMapChannel] = gen;
            }

            int roughnessMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.RoughnessMapTextureCoordinateChannel);

            // Check if need to turn Roughness Map off
            if (roughnessMapChannel == -1 && shaderDescription.RoughnessMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.RoughnessMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (roughnessMapChannel != -1)
            {
                shaderDescription.RoughnessMapLookupChannel = roughnessMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    roughnessMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[roughnessMapChannel] = gen;
            }

            int transparencyMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.TransparencyMapTextureCoordinateChannel);

            // Check if need to turn Transparency Map off
            if (transparencyMapChannel == -1 && shaderDescription.TransparencyMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.TransparencyMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (transparencyMapChannel != -1)
            {
                shaderDescription.TransparencyMapLookupChannel = transparencyMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    transparencyMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[transparencyMapChannel] = gen;
            }

            // Check if need to turn decal Transparency Map off
            int decalTransparencyMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.TransparencyMapTextureCoordinateChannel);
            if (decalTransparencyMapChannel == -1 && shaderDescription.DecalTransparencyMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.DecalTransparencyMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (decalTransparencyMapChannel != -1)
            {
                shaderDescription.TransparencyMapLookupChannel = decalTransparencyMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    decalTransparencyMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[decalTransparencyMapChannel] = gen;
            }

            int anisotropicMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.AnisotropicMapTextureCoordinateChannel);

            // Check if need to turn Anisotropic Map off
            if (anisotropicMapChannel == -1 && shaderDescription.AnisotropicMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.AnisotropicMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (anisotropicMapChannel != -1)
            {
                shaderDescription.AnisotropicMapLookupChannel = anisotropicMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    anisotropicMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[anisotropicMapChannel] = gen;
            }

            int anisotropicRotationMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.AnisotropicRotationMapTextureCoordinateChannel);

            // Check if need to turn Anisotropic Rotation Map off
            if (anisotropicRotationMapChannel == -1 && shaderDescription.AnisotropicRotationMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.AnisotropicRotationMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (anisotropicRotationMapChannel != -1)
            {
                shaderDescription.AnisotropicRotationMapLookupChannel = anisotropicRotationMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    anisotropicRotationMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[anisotropicRotationMapChannel] = gen;
            }

            // Check if need to turn Flake Color Map off
            int flakeColorMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.FlakeColorMapTextureCoordinateChannel);
            if (flakeColorMapChannel == -1 && shaderDescription.FlakeColorMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.FlakeColorMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (flakeColorMapChannel != -1)
            {
                shaderDescription.FlakeColorMapLookupChannel = flakeColorMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    flakeColorMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[flakeColorMapChannel] = gen;
            }

            // Check if need to turn Flake Coverage Map off
            int flakeCoverageMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.FlakeCoverageMapTextureCoordinateChannel);
            if (flakeCoverageMapChannel == -1 && shaderDescription.FlakeCoverageMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.FlakeCoverageMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (flakeCoverageMapChannel != -1)
            {
                shaderDescription.FlakeCoverageMapLookupChannel = flakeCoverageMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    flakeCoverageMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[flakeCoverageMapChannel] = gen;
            }

            // Check if need to turn Flake Roughness Map off
            int flakeRoughnessMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.FlakeRoughnessMapTextureCoordinateChannel);
            if (flakeRoughnessMapChannel == -1 && shaderDescription.FlakeRoughnessMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.FlakeRoughnessMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (flakeRoughnessMapChannel != -1)
            {
                shaderDescription.FlakeRoughnessMapLookupChannel = flakeRoughnessMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    flakeRoughnessMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[flakeRoughnessMapChannel] = gen;
            }

            // Check if need to turn Flake Size Map off
            int flakeSizeMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.FlakeSizeMapTextureCoordinateChannel);
            if (flakeSizeMapChannel == -1 && shaderDescription.FlakeSizeMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.FlakeSizeMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (flakeSizeMapChannel != -1)
            {
                shaderDescription.FlakeSizeMapLookupChannel = flakeSizeMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    flakeSizeMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[flakeSizeMapChannel] = gen;
            }

            // Check if need to turn Flipflop Amount Map off
            int flipFlopAmountMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.FlipFlopAmountMapTextureCoordinateChannel);
            if (flipFlopAmountMapChannel == -1 && shaderDescription.FlipFlopAmountLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.FlipFlopAmountLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (flipFlopAmountMapChannel != -1)
            {
                shaderDescription.FlipFlopAmountLookupChannel = flipFlopAmountMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    flipFlopAmountMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[flipFlopAmountMapChannel] = gen;
            }

            // Check if need to turn Flipflop Color Map off
            int flipFlopColorMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.FlipFlopColorMapTextureCoordinateChannel);
            if (flipFlopColorMapChannel == -1 && shaderDescription.FlipFlopColorLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.FlipFlopColorLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (flipFlopColorMapChannel != -1)
            {
                shaderDescription.FlipFlopColorLookupChannel = flipFlopColorMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    flipFlopColorMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[flipFlopColorMapChannel] = gen;
            }

            int clearCoatChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.ClearCoatMapTextureCoordinateChannel);

            // Check if need to turn ClearCoat Map off
            if (clearCoatChannel == -1 && shaderDescription.ClearCoatMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.ClearCoatMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (clearCoatChannel != -1)
            {
                shaderDescription.ClearCoatMapLookupChannel = clearCoatChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    clearCoatChannel);
                shaderDescription.TextureCoordinateGenerationChannels[clearCoatChannel] = gen;
            }
            int clearCoatRoughnessChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.ClearCoatRoughnessTextureCoordinateChannel);

            // Check if need to turn ClearCoat Roughness Map off
            if (clearCoatRoughnessChannel == -1 && shaderDescription.ClearCoatRoughnessMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.ClearCoatRoughnessMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (clearCoatRoughnessChannel != -1)
            {
                shaderDescription.ClearCoatRoughnessMapLookupChannel = clearCoatRoughnessChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    clearCoatRoughnessChannel);
                shaderDescription.TextureCoordinateGenerationChannels[clearCoatRoughnessChannel] = gen;
            }
            int clearCoatNormalChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.ClearCoatNormalTextureCoordinateChannel);

            // Check if need to turn ClearCoat Normal Map off
            if (clearCoatNormalChannel == -1 && shaderDescription.ClearCoatNormalMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.ClearCoatNormalMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (clearCoatNormalChannel != -1)
            {
                shaderDescription.ClearCoatNormalMapLookupChannel = clearCoatNormalChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    clearCoatNormalChannel);
                shaderDescription.TextureCoordinateGenerationChannels[clearCoatNormalChannel] = gen;
            }
            int emissiveMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.EmissiveMapTextureCoordinateChannel);

            // Check if need to turn Emissive Map off
            if (emissiveMapChannel == -1 && shaderDescription.EmissiveMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.EmissiveMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (emissiveMapChannel != -1)
            {
                shaderDescription.EmissiveMapLookupChannel = emissiveMapChannel;

                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    emissiveMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[emissiveMapChannel] = gen;
            }

            // The bump map follows the same channel rule. Its lookup can still be cleared further
            // down if tangents cannot be produced.
            int bumpMapChannel = drawable.GetTextureCoordinateMappingSourceChannel(TextureCoordinateChannel.BumpMapTextureCoordinateChannel);
            // Check if need to turn bumpy Map off
            if (bumpMapChannel == -1 && shaderDescription.BumpMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                shaderDescription.BumpMapLookup = ShaderDescription.TextureLookupEnum.None;
            }
            if (bumpMapChannel != -1)
            {
                shaderDescription.BumpMapLookupChannel = bumpMapChannel;


                TextureCoordinateGenerationEnum gen = drawable.GetTextureCoordinateChannelGenerationType(
                    bumpMapChannel);
                shaderDescription.TextureCoordinateGenerationChannels[bumpMapChannel] = gen;

            }
            // if we have drawable atlas bake in place and available always bind it into buffer
            int atlasBakeTCCoordChannel = drawable.GetAtlasTCCoordinateIndex();
            // Baked lighting depends on the atlas channel. When it is -1, every baked-lighting
            // flag and specular AO is cleared, and a SpecialOutput showing baked AO or SH data
            // falls back to DiffuseSurface. Example: SpecialOutput BakedSH2 with no atlas channel
            // becomes DiffuseSurface.
            if(atlasBakeTCCoordChannel == -1)
            {
                // turn off all baked lighting options
                if (shaderDescription.EnableBakedLightingAO ||
                    shaderDescription.EnableBakedLightingAOTwoSided ||
                    shaderDescription.EnableBakedLightingSH ||
                    shaderDescription.EnableBakedLightingSHTwoSided ||
                    shaderDescription.MaterialDescription.SpecialOutput == MaterialDescription.SpecialOutputEnum.BakedAO ||
                    shaderDescription.MaterialDescription.SpecialOutput == MaterialDescription.SpecialOutputEnum.BakedSH1 ||
                    shaderDescription.MaterialDescription.SpecialOutput == MaterialDescription.SpecialOutputEnum.BakedSH2 ||
                    shaderDescription.MaterialDescription.SpecialOutput == MaterialDescription.SpecialOutputEnum.BakedSH3)
                {
                    // These clears happen only inside the guard. A specular AO flag set by a PRT
                    // branch therefore stays set when no baked flag or baked special output is
                    // present.
                    shaderDescription.EnableBakedLightingAO = false;
                    shaderDescription.EnableBakedLightingAOTwoSided = false;
                    shaderDescription.EnableBakedLightingSH = false;
                    shaderDescription.EnableBakedLightingSHTwoSided = false;

                    shaderDescription.EnableSpecularAO = false;

                    // override special outputs
                    if (shaderDescription.MaterialDescription.SpecialOutput == MaterialDescription.SpecialOutputEnum.BakedAO ||
                    shaderDescription.MaterialDescription.SpecialOutput == MaterialDescription.SpecialOutputEnum.BakedSH1 ||
                    shaderDescription.MaterialDescription.SpecialOutput == MaterialDescription.SpecialOutputEnum.BakedSH2 ||
                    shaderDescription.MaterialDescription.SpecialOutput == MaterialDescription.SpecialOutputEnum.BakedSH3)
                    {
                        shaderDescription.MaterialDescription.SpecialOutput = MaterialDescription.SpecialOutputEnum.DiffuseSurface;
                    }
                }
            }

            // to force special knowledge into alternative TC array, use special token values
            if (atlasBakeTCCoordChannel != -1)
            {
                // A valid atlas channel is recorded, and its generation slot gets an atlas token
                // instead of the drawable's usual generation type.
                shaderDescription.AtlasMapLookupChannel = atlasBakeTCCoordChannel;

                TextureCoordinateGenerationEnum gen = TextureCoordinateGenerationEnum.Identity;

                // constant definition copied from IDrawable::GetTextureCoordinateChannelGenerationType
                switch(atlasBakeTCCoordChannel)
                {
                    // Channels 0 to 3 map to ATLAS_X, ATLAS_Y, ATLAS_W and ATLAS_H in that order;
                    // channel 2, for example, stores ATLAS_W. Any other channel keeps Identity
                    // because no case matches.
                    case 0: gen = TextureCoordinateGenerationEnum.ATLAS_X; break;
                    case 1: gen = TextureCoordinateGenerationEnum.ATLAS_Y; break;
                    case 2: gen = TextureCoordinateGenerationEnum.ATLAS_W; break;
                    case 3: gen = TextureCoordinateGenerationEnum.ATLAS_H; break;
                }

                // This runs after all map channels, so it overwrites any generation type a texture
                // map stored at the same index above.
                shaderDescription.TextureCoordinateGenerationChannels[atlasBakeTCCoordChannel] = gen;
            }
            


            // Bump, anisotropic and clear coat normal maps require tangents
            if (shaderDescription.BumpMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                // Tangents are built on the mesh only when the drawable has no coordinate mapping
                // override and the mesh cannot already supply a tangent semantic.
                // CanGenerateTangents then decides, and a false result drops the bump lookup to
                // None. The same two-step check repeats for the anisotropic and clear-coat normal
                // maps, PBR and OrenNayar.
                if (drawable.TextureCoordinateMappingOverride == null && !mesh.CanGenerateSemantic(MeshComponent.Tangent, 0))
                {
                    mesh.BuildTangents();
                }
                if (!drawable.CanGenerateTangents())
                {
                    shaderDescription.BumpMapLookup = ShaderDescription.TextureLookupEnum.None;
                }
            }

            if (shaderDescription.AnisotropicMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                if (drawable.TextureCoordinateMappingOverride == null && !mesh.CanGenerateSemantic(MeshComponent.Tangent, 0))
                {
                    mesh.BuildTangents();
                }
                if (!drawable.CanGenerateTangents())
                {
                    shaderDescription.AnisotropicMapLookup = ShaderDescription.TextureLookupEnum.None;
                }
            }

            if (shaderDescription.ClearCoatNormalMapLookup != ShaderDescription.TextureLookupEnum.None)
            {
                if (drawable.TextureCoordinateMappingOverride == null && !mesh.CanGenerateSemantic(MeshComponent.Tangent, 0))
                {
                    mesh.BuildTangents();
                }
                if (!drawable.CanGenerateTangents())
                {
                    shaderDescription.ClearCoatNormalMapLookup = ShaderDescription.TextureLookupEnum.None;
                }
            }

            // PBR stays enabled whether or not tangents exist. Tangent support here only turns
            // CanDoAnisotropy on; without it the field keeps its previous value.
            if (shaderDescription.MaterialDescription.EnablePBR)
            {
                if (drawable.TextureCoordinateMappingOverride == null && !mesh.CanGenerateSemantic(MeshComponent.Tangent, 0))
                {
                    mesh.BuildTangents();
                }
                if (drawable.CanGenerateTangents())
                {
                    // CanDoAnisotropy is only ever set to true in this class.
                    shaderDescription.CanDoAnisotropy = true;
                }
            }

            // OrenNayar is kept only with tangent support. Without it the lighting model is
            // switched to SubSurfaceScattering rather than turned off.
            if (shaderDescription.MaterialDescription.LightingModel == MaterialDescription.LightingModelEnum.OrenNayar)
            {
                if (drawable.TextureCoordinateMappingOverride == null && !mesh.CanGenerateSemantic(MeshComponent.Tangent, 0))
                {
                    mesh.BuildTangents();
                }
                if (!drawable.CanGenerateTangents())
                {
                    shaderDescription.MaterialDescription.LightingModel = MaterialDescription.LightingModelEnum.SubSurfaceScattering;
                }
            }
        }

        /// <summary>
        /// Function constrains the shader hash correctly to the drawstates.
        /// </summary>
        private static void ConstrainMaterialHashToDrawState(ShaderDescription shaderDescription, DrawState drawState)
        {
            // EnableLightingShadow is overwritten in both directions from ReceiveShadows, so the
            // material's own setting does not survive this step.
            shaderDescription.MaterialDescription.EnableLightingShadow = (drawState.ReceiveShadows == true);

            if (!drawState.EnableCuttingPlanes)
            {
                // Disabling cutting planes zeroes the count taken from the pass. Forced planes are
                // added back later in ConstrainMaterialHashToContext.
                shaderDescription.NumberOfClippingPlanes = 0;
            }
        }

        private static void ConstrainMaterialHashToShaderModel(ShaderDescription description, IDrawingPass drawingPass)
        {
            // ForceSimpleShading replaces SpecialOutput with DiffuseSurface whatever was chosen
            // before, including shadow pass outputs. Example: a ShadowDepthPass first gets
            // DepthRange, then DiffuseSurface here when simple shading is forced.
            if (drawingPass.DeviceContext.GlobalDrawingSettings.ForceSimpleShading)
            {
                description.MaterialDescription.SpecialOutput = MaterialDescription.SpecialOutputEnum.DiffuseSurface;
            }
        }
        
        private static void ConstrainMaterialHashToDrawableResources(ShaderDescription shaderDescription, IDrawable d)
        {
            // Re-checks the planar reflection map, so EnableReflectionsAsPlanar stays true only
            // with a non-null, usable map.
            if (shaderDescription.EnableReflectionsAsPlanar)
            {
                if (d.PlanarReflectionMap == null || !d.PlanarReflectionMap.IsUsableTexture())
                {
                    shaderDescription.EnableReflectionsAsPlanar = false;
                }
            }
            // With no environment maps, IBL specular and clear-coat reflection survive only if
            // planar reflections are on. IBL diffuse, PRT diffuse, the five PRT variant flags and
            // PBR are switched off. Baked lighting flags and EnableTwoSidedCompressedAO are not
            // touched here.
            if (d.EnvironmentMaps == null)
            {
                // disable all environment lighting capableities
                if (!shaderDescription.EnableReflectionsAsPlanar)
                {
                    shaderDescription.MaterialDescription.EnableIBLSpecular = false;
                    shaderDescription.MaterialDescription.EnableClearCoatReflection = false;
                }

                shaderDescription.MaterialDescription.EnableIBLDiffuse = false;
                shaderDescription.MaterialDescription.EnablePRTDiffuse = false;

                shaderDescription.EnableTwoSidedCompressedPRT = false;
                shaderDescription.EnableTwoSidedUncompressedPRT = false;
                shaderDescription.EnableUncompressedPRT = false;
                shaderDescription.EnableCompressedPRT = false;
                shaderDescription.EnablePRTNoShadows = false;

                shaderDescription.MaterialDescription.EnablePBR = false;
            }
            else
            {
                // Check if need to turn the IBL Diffuse off
                if (shaderDescription.MaterialDescription.EnableIBLDiffuse)
                {
                    // IBL diffuse is kept when the DiffuseBlur map is usable, or failing that when
                    // bake data has a baked AO map. Example: with no DiffuseBlur map, BakeData
                    // holding a BakedLightingAOMap keeps it on, while no bake data turns it off.
                    if (d.EnvironmentMaps == null ||
                        d.EnvironmentMaps[EnvironmentMapTypes.DiffuseBlur] == null ||
                        !d.EnvironmentMaps[EnvironmentMapTypes.DiffuseBlur].IsUsableTexture())
                    {
                        if(d.BakeData == null || d.BakeData.BakedLightingAOMap == null)
                        {
                            // if there is no environment map and no bake data, turn EnableIBLDiffuse off.
                            shaderDescription.MaterialDescription.EnableIBLDiffuse = false;
                        }
                    }
                }

                // Check if we need to turn IBL Specular off
                if (shaderDescription.MaterialDescription.EnableIBLSpecular && !shaderDescription.EnableReflectionsAsPlanar)
                {
                    // The gloss map is chosen by the material's IBL specular roughness, and IBL
                    // specular is dropped when that map is null or unusable. When planar
                    // reflections are on, this test is skipped and IBL specular is kept.
                    ITextureUsage envMap = d.EnvironmentMaps.GetGlossMap(d.Material.GetIBLSpecularRoughness());
                    if (envMap == null || (envMap.IsUsableTexture() == false))
                    {
                        shaderDescription.MaterialDescription.EnableIBLSpecular = false;
                    }
                }

                if (shaderDescription.MaterialDescription.EnablePBR)
                {
                    // PBR needs both the PreFiltered and BRDF environment maps to be present and
                    // usable. If either one is missing or unusable, PBR is switched off.
                    if (d.EnvironmentMaps[EnvironmentMapTypes.PreFiltered] == null ||
                        d.EnvironmentMaps[EnvironmentMapTypes.BRDF] == null ||
                        !d.EnvironmentMaps[EnvironmentMapTypes.PreFiltered].IsUsableTexture() ||
                        !d.EnvironmentMaps[EnvironmentMapTypes.BRDF].IsUsableTexture())
                    {
                        shaderDescription.MaterialDescription.EnablePBR = false;
                    }
                }
                if (shaderDescription.MaterialDescription.EnableClearCoatReflection)
                {
                    // Clear-coat reflection needs a usable Reflection environment map. This is
                    // checked regardless of planar reflections.
                    if (d.EnvironmentMaps[EnvironmentMapTypes.Reflection] == null ||
                        !d.EnvironmentMaps[EnvironmentMapTypes.Reflection].IsUsableTexture())
                    {
                        shaderDescription.MaterialDescription.EnableClearCoatReflection = false;
                    }
                }
            }
        }
        /// <summary>
        /// Function constrains the shaderHash correctly for the context.
        /// </summary>
        private static void ConstrainMaterialHashToContext(ShaderDescription shaderDescription,
                                                           IDrawingPass drawingPass)
        {
            // Forced clipping planes act as a minimum: the count is raised to
            // NumForcedClippingPlanes when that is larger and otherwise left alone. Example: 3
            // planes with 1 forced stays at 3.
            if (drawingPass.DrawingState.NumForcedClippingPlanes > shaderDescription.NumberOfClippingPlanes)
            {
                shaderDescription.NumberOfClippingPlanes =
                    drawingPass.DrawingState.NumForcedClippingPlanes;
            }

            // A pass-level IBL disable clears IBL diffuse and specular, PRT diffuse, every PRT and
            // baked-lighting flag, and specular AO. Clear-coat reflection, planar reflections, PBR
            // and EnableTwoSidedCompressedAO are not changed here.
            if (drawingPass.DrawingState.DisableIBLLighting)
            {
                shaderDescription.MaterialDescription.EnableIBLDiffuse = false;
                shaderDescription.MaterialDescription.EnablePRTDiffuse = false;

                shaderDescription.EnablePRTNoShadows = false;

                shaderDescription.EnableSpecularAO = false;

                shaderDescription.EnableTwoSidedCompressedPRT = false;
                shaderDescription.EnableTwoSidedUncompressedPRT = false;
                shaderDescription.EnableUncompressedPRT = false;
                shaderDescription.EnableCompressedPRT = false;

                shaderDescription.EnableBakedLightingAO = false;
                shaderDescription.EnableBakedLightingAOTwoSided = false;
                shaderDescription.EnableBakedLightingSH = false;
                shaderDescription.EnableBakedLightingSHTwoSided = false;

                shaderDescription.MaterialDescription.EnableIBLSpecular = false;
            }
        }

        /// <summary>
        /// Calculates and fills in the TextureLookupEnum from the TextureOperations.
        /// </summary>
        /// <param name="ops"></param>
        /// <returns></returns>
        private static ShaderDescription.TextureLookupEnum CalculateTextureLookupFromOperations(
            TextureOperations ops)
        {
            // Null operations mean a plain lookup, so the result is Enable alone.
            if (ops == null)
            {
                return ShaderDescription.TextureLookupEnum.Enable;
            }
            // Every result includes Enable, and each active operation ORs in its own bit. The
            // return value is a bit combination, so the order of the tests below does not change
            // it.
            ShaderDescription.TextureLookupEnum op = ShaderDescription.TextureLookupEnum.Enable;

            if (ops.EnableInversion)
            {
                op |= ShaderDescription.TextureLookupEnum.Invert;
            }
            if (ops.EnableAmplifyOperation)
            {
                op |= ShaderDescription.TextureLookupEnum.Amplify;
            }
            if (ops.EnableGreyscaleOperation)
            {
                op |= ShaderDescription.TextureLookupEnum.Greyscale;
            }
            if (ops.EnableTileS)
            {
                op |= ShaderDescription.TextureLookupEnum.TileS;
            }
            if (ops.EnableTileT)
            {
                op |= ShaderDescription.TextureLookupEnum.TileT;
            }
            if (ops.EnableColorMatrix)
            {
                op |= ShaderDescription.TextureLookupEnum.ColorMatrix;
            }
            // ToneMap is added when the operations need tone mapping or when inversion is on.
            // Inversion alone therefore yields Enable | Invert | ToneMap.
            if ((ops.RequiresToneMapping()) || (ops.EnableInversion))
            {
                op |= ShaderDescription.TextureLookupEnum.ToneMap;
            }
            if (ops.EnableColorOffset)
            {
                op |= ShaderDescription.TextureLookupEnum.ColorOffset;
            }
            if (ops.EnableGammaCorrection)
            {
                op |= ShaderDescription.TextureLookupEnum.GammaCorrection;
            }
            if (ops.EnableTransparencyFromAlpha)
            {
                op |= ShaderDescription.TextureLookupEnum.TransparencyFromAlpha;
            }
            if (ops.EnableTransparentBorder)
            {
                op |= ShaderDescription.TextureLookupEnum.TransparentBorder;
            }
            if (ops.EnableTextureModulation)
            {
                op |= ShaderDescription.TextureLookupEnum.TextureModulate;
            }
            if (ops.EnableRotation)
            {
                op |= ShaderDescription.TextureLookupEnum.Rotation;
            }
            // FlipRB, DropAlpha and EnableScaledGaussian follow the same OR rule;
            // EnableScaledGaussian sets the GaussianDiamond bit.
            if (ops.FlipRB)
            {
                op |= ShaderDescription.TextureLookupEnum.FlipRB;
            }
            if (ops.DropAlpha)
            {
                op |= ShaderDescription.TextureLookupEnum.DropAlpha;
            }
            if (ops.EnableScaledGaussian)
            {
                op |= ShaderDescription.TextureLookupEnum.GaussianDiamond;
            }
            // Example: operations with only TileS and TileT set return Enable | TileS | TileT.
            return op;
        }
        #endregion
    }
}
