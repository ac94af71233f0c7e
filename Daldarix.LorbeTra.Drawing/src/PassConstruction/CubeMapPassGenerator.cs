/*
 * Schedules the GPU passes that rebuild the cube maps derived from an environment map set's
 * Reflection map: downsampled copies, a staged diffuse blur, per-roughness gloss maps, and
 * prefiltered and BRDF maps, plus compute work for spherical harmonics and PBR data. Each derived
 * map carries a version number, and a map is regenerated when its version is below the Reflection
 * map's. The new version is stamped before that map's passes are appended, so later checks in the
 * same call see it as current. Each filter stage becomes six passes, one per cube face, each
 * drawing a face mesh with a post-process material. BuildTexturesFor separately allocates the
 * render targets a request will need.
 */
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Interfaces.Draw;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using PostProcessFilterEnum = Daldarix.Common.Graphics.Material.MaterialDescription.PostProcessFilterEnum;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    /// <summary>
    /// Holds only injected services; all per-map state, such as versions and render targets, lives
    /// in the IEnvironmentMapSet passed to each call.
    /// </summary>
    public class CubeMapPassGenerator : ICubeMapPassGenerator
    {
        private readonly IPassGeneration passGeneration;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        /// <summary>
        /// Supplies the per-face screen meshes and is also passed on to the compute executors.
        /// </summary>
        private readonly IToolKit toolKit;
        /// <summary>
        /// Not used for drawing here; only handed to the compute executors that are created.
        /// </summary>
        private readonly ITextureAssetStorage textureAssetStorage;
        /// <summary>
        /// Passed only to the spherical harmonics projection executor.
        /// </summary>
        private readonly SurfaceToBitmap surfaceToBitmap;

        public CubeMapPassGenerator(IPassGeneration passGeneration, IToolKit toolKit, IGlobalDrawingSettings globalDrawingSettings, ITextureAssetStorage textureAssetStorage, SurfaceToBitmap surfaceToBitmap)
        {
            this.passGeneration = passGeneration;
            this.surfaceToBitmap = surfaceToBitmap;
            this.textureAssetStorage = textureAssetStorage;
            this.globalDrawingSettings = globalDrawingSettings;
            this.toolKit = toolKit;
        }

        /// <summary>
        /// Checks the request flags in a fixed order and appends passes for every stale map,
        /// returning an empty sequence when nothing is out of date. Versions are re-read at each
        /// check, so a map refreshed earlier in this call is skipped later. For example, when both
        /// PRT and IBL diffuse are requested, SourceDownsampled32 is stamped by the PRT block, and
        /// the IBL block's check for it then fails.
        /// </summary>
        public IPassSequence GenerateFilterPasses(IEnvironmentMapSet maps, BaseFrameContext frame, EnvironmentMapSetRequest request)
        {
            IPassSequence passes = new PassSequence();

            if (request.RequestPRTDiffuse && (maps.GetMapVersion(EnvironmentMapTypes.SourceDownsampled32) < maps.GetMapVersion(EnvironmentMapTypes.Reflection)))
            {
                GenerateFilterStagePasses(passes, frame, maps, EnvironmentMapTypes.SourceDownsampled32, maps.GetMapVersion(EnvironmentMapTypes.Reflection));
            }

            if (request.RequestIBLDiffuse)
            {
                // SourceDownsampled128 is refreshed before DiffuseBlur, so HandlePrerequisites
                // finds it already current when the blur is generated.
                if (maps.GetMapVersion(EnvironmentMapTypes.SourceDownsampled128) < maps.GetMapVersion(EnvironmentMapTypes.Reflection))
                {
                    GenerateFilterStagePasses(passes, frame, maps, EnvironmentMapTypes.SourceDownsampled128, maps.GetMapVersion(EnvironmentMapTypes.Reflection));
                }

                if (maps.GetMapVersion(EnvironmentMapTypes.SourceDownsampled32) < maps.GetMapVersion(EnvironmentMapTypes.Reflection))
                {
                    GenerateFilterStagePasses(passes, frame, maps, EnvironmentMapTypes.SourceDownsampled32, maps.GetMapVersion(EnvironmentMapTypes.Reflection));
                }

                if (maps.GetMapVersion(EnvironmentMapTypes.DiffuseBlur) < maps.GetMapVersion(EnvironmentMapTypes.Reflection))
                {
                    GenerateFilterStagePasses(passes, frame, maps, EnvironmentMapTypes.DiffuseBlur, maps.GetMapVersion(EnvironmentMapTypes.Reflection));
                }
            }

            // Gloss versions are looked up by roughness rather than by map type, since each
            // roughness bin has its own cube map.
            if (request.RequestIBLSpecular && (maps.GetGlossMapVersion(request.IBLSpecularRoughness) < maps.GetMapVersion(EnvironmentMapTypes.Reflection)))
            {
                GenerateGlossFilterStagePasses(passes, frame, request.IBLSpecularRoughness, maps, maps.GetMapVersion(EnvironmentMapTypes.Reflection));
            }

            if (request.RequestPBR && (maps.GetMapVersion(EnvironmentMapTypes.PreFiltered) < maps.GetMapVersion(EnvironmentMapTypes.Reflection)))
            {
                // BRDF is regenerated whenever PreFiltered is stale, whatever its own version is.
                GenerateFilterStagePasses(passes, frame, maps, EnvironmentMapTypes.PreFiltered, maps.GetMapVersion(EnvironmentMapTypes.Reflection));
                GenerateFilterStagePasses(passes, frame, maps, EnvironmentMapTypes.BRDF, maps.GetMapVersion(EnvironmentMapTypes.Reflection));
            }

            return passes;
        }

        /// <summary>
        /// Appends the passes for one derived map and stamps it with newversionnumber. Passes for
        /// prerequisites go into the same sequence first, so they run before the passes that read
        /// their output.
        /// </summary>
        private void GenerateFilterStagePasses(IPassSequence passes, BaseFrameContext frame, IEnvironmentMapSet maps, EnvironmentMapTypes target, int newversionnumber)
        {
            HandlePrerequisites(passes, frame, maps, target, newversionnumber);

            // Stamping before the passes are built means any recursive or later staleness check in
            // this generation treats the target as up to date, so its passes are not scheduled
            // twice.
            maps.SetMapVersion(target, newversionnumber);

            // The loop index is cast to CubeMapFaceEnum, so faces are expected to be the enum
            // values 0 to 5.
            for (int i = 0; i < 6; i++)
            {
                DrawingPass pass = new DrawingPass(frame, passGeneration, DrawingPassTypes.EnvironmentMap);
                // Shader sorting and camera distance recalculation are turned off, which keeps the
                // full-screen face draws in the order they are added below.
                pass.DrawingState.BlockShaderSorting = true;
                pass.DrawingCamera.BlockDistanceRecalculation = true;


                // The target must exist before maps[target] is read on the next line.
                maps.CreateRenderTarget(target, frame.DeviceContext);
                pass.DrawingTarget.SetCubeRenderTarget(maps[target] as RenderTarget, (CubeMapFaceEnum)i, true);
                // Each face is cleared to transparent black before filtering.
                pass.DrawingTarget.ClearColor = new Color4(00,00,00,00);
                pass.DrawingTarget.EnableClearDepth = true;
                pass.DrawingTarget.EnableClearColor = true;

                // The diffuse blur draws the same face mesh 64 times, each with its own stage
                // index from 0 to 63, so the blur is built up across stages within one pass.
                if (target == EnvironmentMapTypes.DiffuseBlur)
                {
                    for (int iteration = 0; iteration < 64; ++iteration)
                    {
                        UserMaterial blurMaterial = SetupFilteringShader(pass, maps, target, (CubeMapFaceEnum)i, iteration);
                        pass.DrawList.AddDrawable(blurMaterial, toolKit.GetScreenCubeFaceMesh((CubeMapFaceEnum)i), Matrix34.Identity);
                    }
                }
                else
                {
                    UserMaterial material = SetupFilteringShader(pass, maps, target, (CubeMapFaceEnum)i, 0);
                    pass.DrawList.AddDrawable(material, toolKit.GetScreenCubeFaceMesh((CubeMapFaceEnum)i), Matrix34.Identity);
                }

                passes.Passes.Add(pass);
            }

            // With compute shaders enabled, a separate pass with no render target runs the
            // spherical harmonics projection over the map set, after the six passes that fill
            // SourceDownsampled32.
            if (target == EnvironmentMapTypes.SourceDownsampled32 && globalDrawingSettings.EnableComputeShaders)
            {
                DrawingPass pass = new DrawingPass(frame, passGeneration, DrawingPassTypes.EnvironmentMap);
                pass.DrawingTarget.SetNoRenderTarget();

                SphericalHarmonicsProjectionComputeExecutor executor = new SphericalHarmonicsProjectionComputeExecutor(toolKit, textureAssetStorage, surfaceToBitmap);

                executor.TargetMaps = maps;
                pass.DrawList.AddComputeExecutor(executor);

                passes.Passes.Add(pass);
            }

            // Likewise, the PBR compute executor is queued after the six PreFiltered face passes.
            if (target == EnvironmentMapTypes.PreFiltered && globalDrawingSettings.EnableComputeShaders)
            {
                DrawingPass pass = new DrawingPass(frame, passGeneration, DrawingPassTypes.EnvironmentMap);
                pass.DrawingTarget.SetNoRenderTarget();

                PBRMapsComputeExecutor executor = new PBRMapsComputeExecutor(toolKit, textureAssetStorage);

                executor.TargetMaps = maps;
                pass.DrawList.AddComputeExecutor(executor);

                passes.Passes.Add(pass);
            }
        }

        /// <summary>
        /// Only DiffuseBlur has a prerequisite: SourceDownsampled128, which SetupFilteringShader
        /// reads as the blur's source. It is regenerated through GenerateFilterStagePasses when
        /// stale. Every other target falls through with nothing added.
        /// </summary>
        private void HandlePrerequisites(IPassSequence passes, BaseFrameContext frame, IEnvironmentMapSet maps, EnvironmentMapTypes target, int newversionnumber)
        {
            switch (target)
            {
                case EnvironmentMapTypes.DiffuseBlur:
                    if (maps.GetMapVersion(EnvironmentMapTypes.SourceDownsampled128) < newversionnumber)
                    {
                        GenerateFilterStagePasses(passes, frame, maps, EnvironmentMapTypes.SourceDownsampled128, newversionnumber);
                    }
                    break;
            }
        }

        /// <summary>
        /// Finds the roughness bin for the requested roughness, then fills that bin's gloss cube
        /// map face by face with staged gloss blur draws.
        /// </summary>
        private void GenerateGlossFilterStagePasses(IPassSequence passes, BaseFrameContext frame, float roughness, IEnvironmentMapSet maps, int newversionnumber)
        {
            GlossMapRoughnessBin bin = GlossMapBins.FindGlossBin(roughness, maps.UseBinnedGlossMaps);
            // Only the source map's own prerequisites are handled here, as listed in
            // HandlePrerequisites. The source map itself is not regenerated by this call.
            if (bin.SourceFilterMap != EnvironmentMapTypes.Reflection)
            {
                HandlePrerequisites(passes, frame, maps, bin.SourceFilterMap, newversionnumber);
            }

            // When the bin needs no filtering, nothing is appended and the gloss version is left
            // unchanged, so later calls reach this point again.
            if (bin.NoFilteringRequired)
            {
                return;
            };

            // The version is stored under the bin's roughness, so every roughness that falls in
            // the same bin shares it.
            maps.SetGlossMapVersion(bin.BinnedRoughness, newversionnumber);

            for (int i = 0; i < 6; i++)
            {
                DrawingPass pass = new DrawingPass(frame, passGeneration, DrawingPassTypes.EnvironmentMap);
                pass.DrawingState.BlockShaderSorting = true;
                pass.DrawingCamera.BlockDistanceRecalculation = true;


                maps.CreateGlossRenderTarget(bin.BinnedRoughness, frame.DeviceContext);
                pass.DrawingTarget.SetCubeRenderTarget(maps.GetGlossMap(bin.BinnedRoughness) as RenderTarget, (CubeMapFaceEnum)i, true);
                pass.DrawingTarget.ClearColor = new Color4(00,00,00,00);
                pass.DrawingTarget.EnableClearColor = true;
                pass.DrawingTarget.EnableClearDepth = true;

                // The face gets RequiredSamplingStages draws; with zero stages the face is only
                // cleared.
                for (int stage = 0; stage < bin.RequiredSamplingStages; ++stage)
                {
                    // The binned roughness is passed in, and SetupGlossFilteringShader looks the
                    // bin up again from that value.
                    UserMaterial blurMaterial = SetupGlossFilteringShader(bin.BinnedRoughness, maps, (CubeMapFaceEnum)i, stage);
                    pass.DrawList.AddDrawable(blurMaterial, toolKit.GetScreenCubeFaceMesh((CubeMapFaceEnum)i), Matrix34.Identity);
                }

                passes.Passes.Add(pass);
            }
        }

        /// <summary>
        /// Allocates the render targets each requested feature reads or writes, without scheduling
        /// any passes. Reflection may be requested by several branches. PreFiltered and BRDF are
        /// created whenever compute shaders are enabled, whether or not PBR is requested.
        /// </summary>
        public void BuildTexturesFor(IEnvironmentMapSet environmentMapSet, EnvironmentMapSetRequest requestedMaps, IDeviceContext deviceContext)
        {
            if (requestedMaps.RequestReflection)
            {
                environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.Reflection, deviceContext);
            }

            if (requestedMaps.RequestIBLDiffuse)
            {
                environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.Reflection, deviceContext);
                environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.SourceDownsampled128, deviceContext);
                environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.SourceDownsampled32, deviceContext);
                environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.DiffuseBlur, deviceContext);

            }

            if (requestedMaps.RequestPRTDiffuse)
            {
                environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.Reflection, deviceContext);
                environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.SourceDownsampled32, deviceContext);
                environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.SHData, deviceContext);
            }

            if (requestedMaps.RequestIBLSpecular)
            {
                GlossMapRoughnessBin bin = GlossMapBins.FindGlossBin(requestedMaps.IBLSpecularRoughness, environmentMapSet.UseBinnedGlossMaps);

                // A bin that needs no filtering uses the Reflection map directly, so only that map
                // is created; otherwise the bin's own gloss target is.
                if (bin.NoFilteringRequired)
                {
                    environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.Reflection, deviceContext);
                }
                else
                {
                    environmentMapSet.CreateGlossRenderTarget(bin.BinnedRoughness, deviceContext);

                }
            }

            if (globalDrawingSettings.EnableComputeShaders)
            {
                environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.PreFiltered, deviceContext);
                environmentMapSet.CreateRenderTarget(EnvironmentMapTypes.BRDF, deviceContext);
            }

        }

        /// <summary>
        /// Builds the post-process material for one draw of a filter stage, chosen by target map. A
        /// target that no case matches returns a material with nothing set.
        /// </summary>
        private static UserMaterial SetupFilteringShader(IDrawingPass pass, IEnvironmentMapSet maps, EnvironmentMapTypes target, CubeMapFaceEnum face, int iterationnumber)
        {
            PostProcessMaterial mat = new PostProcessMaterial();

            switch (target)
            {
                case EnvironmentMapTypes.SourceDownsampled128:
                    // Both downsampled maps read from Reflection, with the filter picked from the
                    // ratio between source and destination widths.
                    mat.PostProcessFilter = GetMipDownsampleFilter(maps[EnvironmentMapTypes.Reflection], maps[EnvironmentMapTypes.SourceDownsampled128]);
                    mat.PostProcessMap = maps[EnvironmentMapTypes.Reflection];
                    break;
                case EnvironmentMapTypes.SourceDownsampled32:
                    mat.PostProcessFilter = GetMipDownsampleFilter(maps[EnvironmentMapTypes.Reflection], maps[EnvironmentMapTypes.SourceDownsampled32]);
                    mat.PostProcessMap = maps[EnvironmentMapTypes.Reflection];
                    break;
                case EnvironmentMapTypes.DiffuseBlur:
                    // The stage index and a count of 64 match the 64 draws queued per face in
                    // GenerateFilterStagePasses.
                    mat.PostProcessFilter = PostProcessFilterEnum.CubeDiffuseBlurStaged;
                    mat.PostProcessStage = iterationnumber;
                    mat.PostProcessStagesCount = 64;
                    mat.PostProcessMap = maps[EnvironmentMapTypes.SourceDownsampled128];
                    break;
                // For BRDF and PreFiltered, only the map is set, and it points at the target map
                // itself; the filter is left as constructed.
                case EnvironmentMapTypes.BRDF:
                    mat.PostProcessMap = maps[EnvironmentMapTypes.BRDF];
                    break;
                case EnvironmentMapTypes.PreFiltered:
                    mat.PostProcessMap = maps[EnvironmentMapTypes.PreFiltered];
                    break;
            }
            return mat;
        }

        /// <summary>
        /// Picks a mip-based downsample filter from the ratio of source width to destination width.
        /// For example, a 512-wide source and a 32-wide destination give 16, which selects the
        /// Mip16 filter.
        /// </summary>
        private static PostProcessFilterEnum GetMipDownsampleFilter(ITextureUsage source, ITextureUsage dest)
        {
            float factor = (float)source.Resolution.x / (float)dest.Resolution.x;

            // Thresholds are tested from largest to smallest, so a ratio between two thresholds
            // rounds down: 24 picks Mip16. Any ratio below 8, including ratios below 1, picks
            // Mip4.
            if (factor >= 32f)
            {
                return PostProcessFilterEnum.CubeDownsampleViaMip32;
            }
            if (factor >= 16f)
            {
                return PostProcessFilterEnum.CubeDownsampleViaMip16;
            }
            else if (factor >= 8f)
            {
                return PostProcessFilterEnum.CubeDownsampleViaMip8;
            }
            else
            {
                return PostProcessFilterEnum.CubeDownsampleViaMip4;
            }
        }

        /// <summary>
        /// Runs the spherical harmonics projection directly, but only when the set is the concrete
        /// EnvironmentMapSet; for any other implementation it does nothing.
        /// </summary>
        private static void ProjectCubeMapToSH(IEnvironmentMapSet iEnvironmentMapSet)
        {
            EnvironmentMapSet project = iEnvironmentMapSet as EnvironmentMapSet;
            if (project != null)
            {
                project.DoSHProjection();
            }
        }

        /// <summary>
        /// Builds one stage of the staged gloss blur. It always samples the Reflection map, and
        /// takes the stage count and binned roughness from the bin found again for this roughness.
        /// </summary>
        private static UserMaterial SetupGlossFilteringShader(float roughness, IEnvironmentMapSet maps, CubeMapFaceEnum face, int stage)
        {
            var binData = GlossMapBins.FindGlossBin(roughness, maps.UseBinnedGlossMaps);

            PostProcessMaterial mat = new PostProcessMaterial();

            // The stage and stage count let each of the per-face draws know its place in the
            // sequence.
            mat.PostProcessFilter = PostProcessFilterEnum.CubeGlossBlurStaged;
            mat.PostProcessStage = stage;
            mat.CubeGlossPostProcessRoughness = binData.BinnedRoughness;
            mat.PostProcessMap = maps[EnvironmentMapTypes.Reflection];
            mat.PostProcessStagesCount = binData.RequiredSamplingStages;

            return mat;
        }

        /// <summary>
        /// Maps a cube face and a bilinear flag to one of twelve face-specific CubeDownsample44
        /// filters.
        /// </summary>
        private static PostProcessFilterEnum GetDownsampleFilterType(CubeMapFaceEnum face, bool bilinear)
        {
            switch (face)
            {
                case CubeMapFaceEnum.PositiveX:
                    if (bilinear)
                    {
                        return PostProcessFilterEnum.CubeDownsample44PosXBilinear;
                    }
                    else
                    {
                        return PostProcessFilterEnum.CubeDownsample44PosX;
                    }
                case CubeMapFaceEnum.NegativeX:
                    if (bilinear)
                    {
                        return PostProcessFilterEnum.CubeDownsample44NegXBilinear;
                    }
                    else
                    {
                        return PostProcessFilterEnum.CubeDownsample44NegX;
                    }
                case CubeMapFaceEnum.PositiveY:
                    if (bilinear)
                    {
                        return PostProcessFilterEnum.CubeDownsample44PosYBilinear;
                    }
                    else
                    {
                        return PostProcessFilterEnum.CubeDownsample44PosY;
                    }
                case CubeMapFaceEnum.NegativeY:
                    if (bilinear)
                    {
                        return PostProcessFilterEnum.CubeDownsample44NegYBilinear;
                    }
                    else
                    {
                        return PostProcessFilterEnum.CubeDownsample44NegY;
                    }
                case CubeMapFaceEnum.PositiveZ:
                    if (bilinear)
                    {
                        return PostProcessFilterEnum.CubeDownsample44PosZBilinear;
                    }
                    else
                    {
                        return PostProcessFilterEnum.CubeDownsample44PosZ;
                    }
                case CubeMapFaceEnum.NegativeZ:
                    if (bilinear)
                    {
                        return PostProcessFilterEnum.CubeDownsample44NegZBilinear;
                    }
                    else
                    {
                        return PostProcessFilterEnum.CubeDownsample44NegZ;
                    }
            }
            // A face value outside the six handled cases falls back to the positive X filter
            // without the bilinear variant.
            return PostProcessFilterEnum.CubeDownsample44PosX;
        }


    }
}
