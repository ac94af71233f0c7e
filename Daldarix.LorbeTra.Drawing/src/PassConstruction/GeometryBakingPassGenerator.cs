/*
 * Builds pass sequences that bake lighting data for meshes. A pre-bake draws a mesh twice in atlas
 * space into 32-bit float targets, once with position output and once with normal output. When
 * each pass finishes, its GPU surface is copied into one shared MemoryStream and saved into the
 * mesh's source entry in geometryBakingMapStorage. A later map bake looks up that source entry,
 * computes baking points and creates the AO or SH targets on a result entry keyed by its own Guid.
 * It then attaches a compute executor to a visibility pass. A vertex bake skips the storage and
 * writes into a given mesh. If GeneratePreBakingMeshPasses has not been called for a Guid, a map
 * bake with that Guid yields an empty sequence.
 */
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.Drawing.ComputeExecutors;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.Pass;
using Daldarix.LorbeTra.Drawing.MapStorage;
using SharpDX.DXGI;
using Format = SharpDX.DXGI.Format;
using System;
using System.IO;

namespace Daldarix.LorbeTra.Drawing.PassConstruction
{
    public class GeometryBakingPassGenerator : IDisposable
    {
        private readonly IPassGeneration passGeneration;
        private readonly IGlobalDrawingSettings globalDrawingSettings;
        private readonly IToolKit toolKit;
        /// <summary>
        /// Holds two kinds of entry, both keyed by Guid: source entries created by the pre-bake and
        /// result entries created by the map bake.
        /// </summary>
        private readonly GeometryBakingMapStorage geometryBakingMapStorage;
        private readonly SurfaceToBitmap surfaceToBitmap;
        private readonly ITextureAssetStorage textureAssetStorage;

        private bool _disposedValue;
        /// <summary>
        /// Both readback handlers share this stream. Each handler rewinds it before the GPU copy
        /// writes into it and again before the saved result reads it.
        /// </summary>
        private MemoryStream readbackStream = new MemoryStream();

        public enum BakingTypeEnum
        {
            AmbientOcclusion,
            SphericalHarmonics
        }

        public GeometryBakingPassGenerator(IPassGeneration passGeneration,
            IGlobalDrawingSettings globalDrawingSettings,
            IToolKit toolKit,
            GeometryBakingMapStorage geometryBakingMapStorage,
            SurfaceToBitmap surfaceToBitmap,
            ITextureAssetStorage textureAssetStorage)
        {
            this.passGeneration = passGeneration;
            this.textureAssetStorage = textureAssetStorage;
            this.surfaceToBitmap = surfaceToBitmap;
            this.geometryBakingMapStorage = geometryBakingMapStorage;
            this.globalDrawingSettings = globalDrawingSettings;
            this.toolKit = toolKit;
        }

        public IPassSequence GeneratePreBakingMeshPasses(BaseFrameContext frame, Guid meshGuid, IMeshWrapper meshWrapper)
        {
            // An existing source entry for the mesh is reused; otherwise one is created with empty
            // source data and tagged with the mesh Guid.
            var sourceDataStorage = geometryBakingMapStorage.AcquireSourceEntry(meshGuid);

            if (sourceDataStorage == null)
            {
                sourceDataStorage = geometryBakingMapStorage.CreateSourceEntry(meshGuid);
                sourceDataStorage.SourceData = new GeometryBakingSourceData();
                sourceDataStorage.MeshID = meshGuid;
            }

            // run atlas mesh positionmap pass
            var positionPass = GetAtlasOutputPass(sourceDataStorage, Common.Graphics.Material.MaterialDescription.SpecialOutputEnum.AtlasMapCoordinateShowPosition, frame, meshWrapper);
            // The handler runs after the pass has drawn and captures sourceDataStorage, so the
            // results reach the entry even though the sequence is returned before any drawing
            // happens.
            positionPass.PassDrawingComplete += (a, b) =>
            {
                readbackStream.Seek(0, System.IO.SeekOrigin.Begin);
                surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(positionPass.DrawingTarget.TargetTexture.GetUnderlyingResource(), readbackStream);
                // The copy leaves the stream positioned at its end, so it is rewound to let
                // SaveTempPositionPassResults read from the first byte.
                readbackStream.Seek(0, System.IO.SeekOrigin.Begin);
                sourceDataStorage.SourceData.SaveTempPositionPassResults(readbackStream);
            };

            var normalPass = GetAtlasOutputPass(sourceDataStorage, Common.Graphics.Material.MaterialDescription.SpecialOutputEnum.AtlasMapCoordinateShowNormal, frame, meshWrapper);
            normalPass.PassDrawingComplete += (a, b) =>
            {
                readbackStream.Seek(0, System.IO.SeekOrigin.Begin);
                surfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(normalPass.DrawingTarget.TargetTexture.GetUnderlyingResource(), readbackStream);
                readbackStream.Seek(0, System.IO.SeekOrigin.Begin);
                sourceDataStorage.SourceData.SaveTempNormalPassResults(readbackStream);
            };

            var passSequence = new PassSequence();

            // The position pass is added before the normal pass, so the sequence runs them in that
            // order.
            passSequence.Passes.Add(positionPass);
            passSequence.Passes.Add(normalPass);

            return passSequence;
        }

        /// <summary>
        /// Builds one pass that draws the mesh, with the given special output material, into a new
        /// square float target seen through a fixed orthographic camera.
        /// </summary>
        private DrawingPass GetAtlasOutputPass(GeometryBakingSourceCacheEntry entry, MaterialDescription.SpecialOutputEnum output, BaseFrameContext frame, IMeshWrapper meshWrapper)
        {
            // create special output materials
            SpecialOutputMaterial specialOutputMaterial = new SpecialOutputMaterial();
            specialOutputMaterial.OutputType = output;

            // make an atlas map using our special output material
            var drawingPass = new DrawingPass(frame, passGeneration, Base.DrawingPassTypes.GeometryBakeAtlasReverseMap);
            // The static flag picks the size. When it is true the target is 4096 x 4096 texels at
            // 16 bytes each, which is 256 MiB; when it is false it is 1024 x 1024, which is 16
            // MiB.
            var resolution = GeometryBakingSourceData.HIGH_RES_BAKEPOINT_PROJECTION ? 4096 : 1024;
            drawingPass.DrawingTarget.SetTemporaryRenderTarget(new Int2(resolution, resolution), Format.R32G32B32A32_Float, 0, false);
            // Clearing to all zeros leaves (0,0,0,0) in texels the mesh does not cover; depth is
            // not cleared.
            var clearColor = new Color4(0, 0, 0, 0);
            drawingPass.DrawingTarget.ClearColor = clearColor;
            drawingPass.DrawingTarget.EnableClearColor = true;
            drawingPass.DrawingTarget.EnableClearDepth = false;

            // build an orthographic camera for our pass

            //positive X is up on our target 
            //positive Y is right on our target
            //positive Z is out
            Matrix34 baseCameraMatrix = new Matrix34(Float3.XAxis * 0.5f, Float3.NegYAxis * 0.5f, Float3.ZAxis, new Float3(0.5f, 0.5f, 0.5f));

            Frustum frustum = new Frustum();
            frustum.CameraType = Common.Base.Types.CameraTypes.Ortho;
            frustum.AspectRatio = 1;
            frustum.CameraMatrix = baseCameraMatrix;
            frustum.FarPlane = 2;
            // With a near plane of -1 and a far plane of 2, the volume is 3 units deep and
            // includes points behind the camera origin.
            frustum.NearPlane = -1;
            frustum.OrthoHeight = 1;
            drawingPass.DrawingCamera.ViewFrustum = frustum;
            // The camera is kept exactly as set above and culling is off, so the whole mesh is
            // drawn.
            drawingPass.DrawingCamera.BlockDistanceRecalculation = true;
            drawingPass.DrawingCamera.DisableFrustumCulling = true;

            // apply that material to the mesh before drawing 
            drawingPass.DrawList.AddDrawable(specialOutputMaterial, meshWrapper, Matrix34.Identity);

            return drawingPass;
        }

        public IPassSequence GenerateBakingMeshPasses(
            BaseFrameContext frame,
            Guid sourceBakeGuid,
            Matrix34 transform,
            Guid bakeResultGuid,
            Int2 resolution,
            BakingTypeEnum bakeType)
        {
            // The public entry point hands everything to the single-bake builder unchanged.
            var passSequence = GenerateSingleBakingMeshPasses(frame, sourceBakeGuid, transform, bakeResultGuid, resolution, bakeType);

            return passSequence;
        }
        private IPassSequence GenerateSingleBakingMeshPasses(
            BaseFrameContext frame,
            Guid sourceBakeGuid,
            Matrix34 transform,
            Guid bakeResultGuid,
            Int2 resolution,
            BakingTypeEnum bakeType)
        {
            var passSequence = new PassSequence();
            // The result entry is reused or created, and SetResolution is applied on every call,
            // including calls for an existing entry.
            var storageEntry = geometryBakingMapStorage.AcquireCacheEntry(bakeResultGuid);
            if (storageEntry == null)
            {
                storageEntry = geometryBakingMapStorage.CreateEntry(bakeResultGuid);
                storageEntry.Maps = new GeometryBakingMaps();
                storageEntry.MapID = bakeResultGuid;
                storageEntry.Maps.BakingMapId = bakeResultGuid;
            }

            storageEntry.Maps.SetResolution(resolution);

            var sourceStorageEntry = geometryBakingMapStorage.AcquireSourceEntry(sourceBakeGuid);

            // Without a pre-bake for sourceBakeGuid, an empty sequence is returned; the result
            // entry has already been created and sized by this point.
            if (sourceStorageEntry == null)
            {
                return passSequence;
            }
            // Baking points are computed on each call, before any executor receives the source
            // data.
            sourceStorageEntry.SourceData.ComputeBakingPoints();

            // AO creates one render target and SH creates its two-sided set; any other enum value
            // creates none.
            switch (bakeType)
            {
                case BakingTypeEnum.AmbientOcclusion:
                    storageEntry.Maps.CreateAORenderTarget(frame.DeviceContext);
                    break;
                case BakingTypeEnum.SphericalHarmonics:
                    storageEntry.Maps.CreateSHTwoSidedRenderTargets(frame.DeviceContext);
                    break;
            }

            var projectionMapGeneratorPass = new DrawingPass(frame, passGeneration, Base.DrawingPassTypes.GeometryBakeVisibility);
            {
                projectionMapGeneratorPass.DrawingTarget.ClearColor = new Color4(255, 255, 255, 0);

                switch (bakeType)
                {
                    case BakingTypeEnum.AmbientOcclusion:
                        {
                            // For AO, the executor that projects spherical harmonics into
                            // two-sided AO is used; it takes the same inputs as the SH branch.
                            var executor = new BakingSphericalHarmonicsProjectionIntoAOTwoSidedComputeExecutor(toolKit, textureAssetStorage);

                            executor.ResultResolution = resolution;
                            executor.TargetMaps = storageEntry.Maps;
                            executor.SourceData = sourceStorageEntry.SourceData;
                            executor.Transform = transform;

                            // The visibility data is built against this pass and tagged with the
                            // result entry's MapID.
                            executor.AllMeshes = frame.DrawingStrategy.BuildVisibilityBakingData(projectionMapGeneratorPass, storageEntry.MapID);

                            projectionMapGeneratorPass.DrawList.AddComputeExecutor(executor);
                            break;
                        }
                    case BakingTypeEnum.SphericalHarmonics:
                        {
                            var executor = new BakingSphericalHarmonicsProjectionIntoSHTwoSidedComputeExecutor(toolKit, textureAssetStorage);

                            executor.ResultResolution = resolution;
                            executor.TargetMaps = storageEntry.Maps;
                            executor.SourceData = sourceStorageEntry.SourceData;
                            executor.Transform = transform;

                            executor.AllMeshes = frame.DrawingStrategy.BuildVisibilityBakingData(projectionMapGeneratorPass, storageEntry.MapID);

                            projectionMapGeneratorPass.DrawList.AddComputeExecutor(executor);
                            break;
                        }
                }
            }
            passSequence.Passes.Add(projectionMapGeneratorPass);

            return passSequence;
        }

        /// <summary>
        /// The vertex bake uses no map storage and no resolution; the executor receives the mesh
        /// directly, and Guid.Empty stands in where a map bake passes a MapID.
        /// </summary>
        public IPassSequence GenerateVertexBakingMeshPasses(
            BaseFrameContext frame,
            IMesh partMesh,
            Matrix34 transform,
            BakingTypeEnum bakeType)
        {
            var passSequence = new PassSequence();

            var projectionMapGeneratorPass = new DrawingPass(frame, passGeneration, Base.DrawingPassTypes.GeometryBakeVisibility);
            {
                projectionMapGeneratorPass.DrawingTarget.ClearColor = new Color4(255, 255, 255, 0);

                switch(bakeType)
                {
                    case BakingTypeEnum.AmbientOcclusion:
                    {
                        // Unlike the map executors, the vertex executors also receive
                        // surfaceToBitmap.
                        var bakeIntoVertices = new BakingSphericalHarmonicsProjectionIntoVerticesAOComputeExecutor(toolKit, textureAssetStorage, surfaceToBitmap);
                        bakeIntoVertices.TargetMesh = partMesh;
                        bakeIntoVertices.Transform = transform;

                        bakeIntoVertices.AllMeshes = frame.DrawingStrategy.BuildVisibilityBakingData(projectionMapGeneratorPass, Guid.Empty);

                        projectionMapGeneratorPass.DrawList.AddComputeExecutor(bakeIntoVertices);
                        break;
                    }
                    case BakingTypeEnum.SphericalHarmonics:
                    {
                        var bakeIntoVertices = new BakingSphericalHarmonicsProjectionIntoVerticesSHComputeExecutor(toolKit, textureAssetStorage, surfaceToBitmap);
                        bakeIntoVertices.TargetMesh = partMesh;
                        bakeIntoVertices.Transform = transform;

                        bakeIntoVertices.AllMeshes = frame.DrawingStrategy.BuildVisibilityBakingData(projectionMapGeneratorPass, Guid.Empty);

                        projectionMapGeneratorPass.DrawList.AddComputeExecutor(bakeIntoVertices);
                        break;
                    }
                }
            }
            passSequence.Passes.Add(projectionMapGeneratorPass);

            return passSequence;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // The readback stream is released only on the explicit Dispose path, and the
                    // flag makes repeated calls do nothing.
                    readbackStream?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
