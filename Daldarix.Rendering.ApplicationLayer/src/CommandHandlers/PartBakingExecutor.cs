/*
 * Bakes lighting for selected part instances, as ambient occlusion or as spherical-harmonics
 * transfer, into textures or into per-vertex mesh coefficients. The bake uses an OptiX baker that
 * traces rays against one combined occlusion mesh of the current model set. Each public Execute
 * method hands the long-job manager a worker, a finalizer that receives the worker's yields, a
 * failure handler and a cancel handler. The texture worker first prepares every part (symmetry
 * flattening, optional clearing of old bake data, atlas generation, geometry preparation through
 * the dispatcher, baking-point computation) and then bakes the prepared parts in a second progress
 * job. The finalizers turn yields into inventory textures or replacement mesh assets and set
 * HasBakedLighting through the undo/redo changer. The only mutable field, bakeStorePath, is
 * created by the first texture run and then used to name every baked texture file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Image;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.Lightbaking.Optix.cx;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.LorbeTra.Drawing.MapStorage;
using Daldarix.LorbeTra.Drawing.Pass;
using static Daldarix.LorbeTra.Drawing.PassConstruction.GeometryBakingPassGenerator;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    /// <summary>
    /// Derives from DispatcherObject so the texture worker can reach this object's Dispatcher and
    /// run geometry preparation through it.
    /// </summary>
    public class PartBakingExecutor : DispatcherObject
    {
        private static readonly ILog log = LogManager.GetLogger();
        /// <summary>
        /// Maps part instances and models between their animation-side and document-side data
        /// models.
        /// </summary>
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IAnimationAssetAccessor animationAssetAccessor;
        private readonly IDeletionManager deletionManager;
        private readonly IUndoRedoChanger documentChanger;
        private readonly IUndoRedoDataProvider documentProvider;
        private readonly ITempDirectoryManager tempDirectoryManager;
        private readonly IProgressManager progressManager;
        private readonly ILongJobManager longJobManager;
        private readonly IAnimationCurrents animationCurrents;
        private readonly IProjectDrawingManager projectDrawingManager;
        private readonly IDeviceManager deviceManager;
        private readonly IDrawingManager drawingManager;
        private readonly IAssetWrapperBuilder assetWrapperBuilder;
        private readonly IProjectPackageDataStoreProvider projectPackageDataStoreProvider;
        private readonly IAssetAccessor assetAccessor;
        /// <summary>
        /// Folder for baked texture files. It is set once by the first texture bake run and reused
        /// afterwards, so ConstructTextureFromImage depends on a texture run having started first.
        /// </summary>
        private string bakeStorePath;

        /// <summary>
        /// Used with Dispatcher.Invoke, which returns object, so the caller casts the result back
        /// to bool.
        /// </summary>
        private delegate bool PreparePartBakingTextureDelegate(IPartInstanceDataModel part);

        #region DataStructures

        /// <summary>
        /// Images from one part's texture bake. SH0 ends up in the part's BakedMapAO slot and SH1
        /// to SH4 in BakedMapSH1 to BakedMapSH4. An AO bake fills SH0 only, and a null image leaves
        /// its slot empty after ApplyBakingTextureYield.
        /// </summary>
        private class PartTextureBakeYield
        {
            public Image SH0;
            public Image SH1;
            public Image SH2;
            public Image SH3;
            public Image SH4;
            public IPartInstanceDataModel Part;
        }

        /// <summary>
        /// Result of one part's vertex bake: a baked clone of the part's mesh, which
        /// DoFinalizePartBakingVertex stores in place of the current mesh asset. Part is the
        /// document-side instance.
        /// </summary>
        private class PartBakeVertexYield
        {
            public IMesh NewBakedMesh;
            public IPartInstanceDataModel Part;
        }

        #endregion

        /// <summary>
        /// Only stores the services; no baking and no store access happen here.
        /// </summary>
        public PartBakingExecutor(IAnimationDataProvider animationDataProvider,
                                  IAssetAccessor assetAccessor,
                                  IProjectPackageDataStoreProvider projectPackageDataStoreProvider,
                                  IAssetWrapperBuilder assetWrapperBuilder,
                                  IDrawingManager drawingManager,
                                  IDeviceManager deviceManager,
                                  IProjectDrawingManager projectDrawingManager,
                                  IAnimationCurrents animationCurrents,
                                  IAnimationAssetAccessor animationAssetAccessor,
                                  IDeletionManager deletionManager,
                                  IUndoRedoChanger documentChanger,
                                  IUndoRedoDataProvider documentProvider,
                                  ITempDirectoryManager tempDirectoryManager,
                                  IProgressManager progressManager,
                                  ILongJobManager longJobManager
            )
        {
            this.animationDataProvider = animationDataProvider;
            this.longJobManager = longJobManager;
            this.progressManager = progressManager;
            this.tempDirectoryManager = tempDirectoryManager;
            this.documentProvider = documentProvider;
            this.documentChanger = documentChanger;
            this.deletionManager = deletionManager;
            this.animationAssetAccessor = animationAssetAccessor;
            this.animationCurrents = animationCurrents;
            this.projectDrawingManager = projectDrawingManager;
            this.deviceManager = deviceManager;
            this.drawingManager = drawingManager;
            this.assetWrapperBuilder = assetWrapperBuilder;
            this.projectPackageDataStoreProvider = projectPackageDataStoreProvider;
            this.assetAccessor = assetAccessor;
        }

        /// <summary>
        ///     Build a mesh with all parts, adjust bounding box and transform it into world space.
        /// </summary>
        /// <returns></returns>
        private IMesh BuildOcclusionMesh()
        {
            IMesh combined = new Mesh();
            combined.CreateVertexList();
            combined.CreateFacesList();

            // Every model of the current model set contributes, mapped to its document-side
            // counterpart, so the mesh describes the whole scene and not only the parts being
            // baked.
            foreach (IModelInstanceDataModel model in animationCurrents.CurrentModelSet.Models)
            {
                foreach (IPartInstanceDataModel animationPartInstance in
                    animationDataProvider.GetMappedDataModelAnimationToDocument(model).Parts)
                {
                    // Parts without an inventory part and inactive parts are left out and cast no
                    // shadow in the bake.
                    if (animationPartInstance.InventoryPart == null)
                    {
                        continue;
                    }

                    if (!animationPartInstance.IsActive())
                    {
                        continue;
                    }

                    // Transparent materials are left out so they do not occlude.
                    // MultiLayerRuntimeMaterial is the exception and is kept as an occluder even
                    // when it reports transparency.
                    if (animationPartInstance.Material != null &&
                        animationPartInstance.Material.Material != null &&
                        animationPartInstance.Material.Material.IsTransparent() &&
                        !(animationPartInstance.Material.Material is MultiLayerRuntimeMaterial))
                    {
                        continue;
                    }

                    // The as cast lets assets that are not mesh wrappers drop out without an
                    // exception.
                    IMeshWrapper meshWrapper = this.assetAccessor.GetAsset(animationPartInstance.InventoryPart) as IMeshWrapper;
                    if (meshWrapper != null)
                    {
                        this.AddToOcclusionMesh(combined, meshWrapper.Mesh, animationPartInstance.GetWorldMatrix());

                        // For forced symmetry the mirrored half is added as well. It is flipped in
                        // part space before the world transform, so the occluders match the
                        // displayed geometry even before symmetry flattening turns it into real
                        // vertices.
                        if (meshWrapper.ForceSymmetry)
                        {
                            IMesh flippedMesh = (IMesh)meshWrapper.Mesh.Clone();
                            flippedMesh.Transform(meshWrapper.ForcedSymmetricPlane.BuildFlipMatrix());
                            this.AddToOcclusionMesh(combined, flippedMesh, animationPartInstance.GetWorldMatrix());
                        }
                    }
                }
            }

            // The bounding box is recalculated once, after all parts have been appended.
            combined.RecalculateBoundingBox();

            return combined;
        }

        /// <summary>
        /// Appends a mesh in world space. Vertices are transformed by partTransform, and each face
        /// index is shifted by the vertex count combined had before the append. For example, with
        /// 100 vertices already present, face (0, 1, 2) is added as (100, 101, 102).
        /// </summary>
        private void AddToOcclusionMesh(IMesh combined, IMesh additionalMesh, Matrix34 partTransform)
        {
            // Captured before the loop below grows the vertex list; reading it later would give
            // the wrong offset.
            int numOfVertices = combined.Vertices.Count;
            for (int vertex = 0; vertex < additionalMesh.Vertices.Count; ++vertex)
            {
                combined.AddVertex(partTransform.Transform(additionalMesh.Vertices[vertex]), false);
            }

            for (int face = 0; face < additionalMesh.Faces.Count; ++face)
            {
                Int3 toAdd = additionalMesh.Faces[face];
                toAdd.x += numOfVertices;
                toAdd.y += numOfVertices;
                toAdd.z += numOfVertices;
                combined.AddTriangle(toAdd);
            }
        }

        /// <summary>
        /// Only writes a debug log entry. Changes the worker already made to settings and asset
        /// stores stay as they are.
        /// </summary>
        private void DoCancelPartBaking()
        {
            log.Debug("DoCancelPartBaking() was called.");
        }

        /// <summary>
        /// Shared by the texture and vertex paths; it only logs the exception.
        /// </summary>
        private void DoPartBakingFailed(Exception exception)
        {
            log.Error("Error during Lightmap baking!", exception);
        }

        /// <summary>
        /// Turns a forced-symmetry mesh into real mirrored geometry. ForceSymmetry is switched off
        /// through an undoable property change, and the stored mesh asset and its wrapper are
        /// replaced by the mesh merged with its flipped copy. Every return path yields true,
        /// including parts without a mesh and parts without forced symmetry, where nothing changes.
        /// </summary>
        private bool DoSymmetryFlatteningIfNecessary(IInventoryPartDataModel inventoryPart)
        {
            IMeshWrapper meshWrapper = (IMeshWrapper)this.assetAccessor.GetAsset(inventoryPart);
            if (meshWrapper == null || !meshWrapper.HasMesh())
            {
                return true;
            }

            if (!meshWrapper.ForceSymmetry)
            {
                return true;
            }

            // The settings are cloned and set as a whole, so the change goes through the undo/redo
            // changer instead of editing the existing settings object in place.
            MeshSettings changedSettings = (MeshSettings)inventoryPart.MeshSettings.Clone();
            changedSettings.ForceSymmetry = false;
            this.documentChanger.ChangeProperty(inventoryPart, nameof(IInventoryPartDataModel.MeshSettings), changedSettings);

            // Works on a clone, so the wrapper's current mesh is not modified. The merge combines
            // the mesh with its copy transformed by the plane's flip matrix.
            MeshInstanceInfo symmetricInfo = new MeshInstanceInfo(MeshOperator.ApplyTransformAndMerge(((ICloneable)meshWrapper.Mesh).Clone() as IMesh, meshWrapper.ForcedSymmetricPlane.BuildFlipMatrix()));
            // The asset store is updated under the part's asset handle first. A wrapper is then
            // built from the same mesh info and stored under the inventory part, which keeps the
            // data and the wrapper in step.
            this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(inventoryPart.AssetHandle, symmetricInfo);

            IAssetWrapper symmetryAssetWrapper = this.assetWrapperBuilder.BuildAssetWrapper(inventoryPart, symmetricInfo, true);
            this.projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(inventoryPart, symmetryAssetWrapper);

            return true;
        }

        #region Bake Texture

        /// <summary>
        /// Removes previous bake results from each given part: deletes every baked texture and
        /// clears its slot, strips PRT and AO coefficient data from the part's mesh asset, and
        /// resets HasBakedLighting. Each part is mapped to its document-side instance, falling back
        /// to the given instance; an empty call does nothing.
        /// </summary>
        public void ClearBakeData(params IPartInstanceDataModel[] selectedParts)
        {
            foreach (IPartInstanceDataModel partAnimation in selectedParts)
            {
                IPartInstanceDataModel partPM = this.animationDataProvider.GetMappedDataModelAnimationToDocument(partAnimation) ?? partAnimation;
                if (partPM.BakedMapAO != null)
                {
                    // The texture is deleted through the deletion manager and the slot is
                    // explicitly set to null through the changer. The same pair repeats for SH1 to
                    // SH4.
                    this.deletionManager.Delete(new[] { partPM.BakedMapAO });
                    this.documentChanger.ChangeProperty(partPM, nameof(IPartInstanceDataModel.BakedMapAO), (IInventoryTextureDataModel)null);
                }

                if (partPM.BakedMapSH1 != null)
                {
                    this.deletionManager.Delete(new[] { partPM.BakedMapSH1 });
                    this.documentChanger.ChangeProperty(partPM, nameof(IPartInstanceDataModel.BakedMapSH1), (IInventoryTextureDataModel)null);
                }

                if (partPM.BakedMapSH2 != null)
                {
                    this.deletionManager.Delete(new[] { partPM.BakedMapSH2 });
                    this.documentChanger.ChangeProperty(partPM, nameof(IPartInstanceDataModel.BakedMapSH2), (IInventoryTextureDataModel)null);
                }

                if (partPM.BakedMapSH3 != null)
                {
                    this.deletionManager.Delete(new[] { partPM.BakedMapSH3 });
                    this.documentChanger.ChangeProperty(partPM, nameof(IPartInstanceDataModel.BakedMapSH3), (IInventoryTextureDataModel)null);
                }

                if (partPM.BakedMapSH4 != null)
                {
                    this.deletionManager.Delete(new[] { partPM.BakedMapSH4 });
                    this.documentChanger.ChangeProperty(partPM, nameof(IPartInstanceDataModel.BakedMapSH4), (IInventoryTextureDataModel)null);
                }

                // The mesh is read through the animation asset accessor from the given instance's
                // inventory part. The cleared mesh, however, is stored under the document-side
                // part's asset handle.
                IMeshWrapper meshWrapper = (IMeshWrapper)this.animationAssetAccessor.GetAsset(partAnimation.InventoryPart);
                if (meshWrapper != null && meshWrapper.HasMesh())
                {
                    // The mesh asset is rewritten only when it holds one of the three coefficient
                    // kinds; otherwise both stores stay untouched.
                    if (meshWrapper.Mesh.HasPrtCoeffs || meshWrapper.Mesh.HasTwoSidedPrtCoeffs || meshWrapper.Mesh.HasTwoSidedAOCoeffs)
                    {
                        // A clone is cleared, so the mesh held by the current wrapper is not
                        // modified before the stores are updated.
                        IMesh newMesh = (IMesh)meshWrapper.Mesh.Clone();
                        newMesh.ClearPRTData();
                        MeshInstanceInfo clearedMeshInfo = new MeshInstanceInfo(newMesh);
                        this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(partPM.InventoryPart.AssetHandle, clearedMeshInfo);

                        IAssetWrapper unBakedWrapper = this.assetWrapperBuilder.BuildAssetWrapper(partPM.InventoryPart, clearedMeshInfo);
                        this.projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(partPM.InventoryPart, unBakedWrapper);
                    }
                }

                // Set for every part, whether or not anything was found to clear.
                this.documentChanger.ChangeProperty(partPM, nameof(IPartInstanceDataModel.HasBakedLighting), false);
            }
        }

        /// <summary>
        /// Returns the largest face count among the parts whose mesh has no atlas yet, or 0 when
        /// none qualify or the call is empty. For example, meshes with 500 faces (no atlas), 2000
        /// faces (with atlas) and 800 faces (no atlas) give 800.
        /// </summary>
        public long FindHighestFaceCountWithoutAtlas(params IPartInstanceDataModel[] selectedParts)
        {
            long maxFaceCount = 0;
            foreach (IPartInstanceDataModel partAnimation in selectedParts)
            {
                IPartInstanceDataModel partPM = this.animationDataProvider.GetMappedDataModelAnimationToDocument(partAnimation) ?? partAnimation;
                IMeshWrapper meshWrapper = (IMeshWrapper)this.assetAccessor.GetAsset(partPM.InventoryPart);
                if (meshWrapper != null && meshWrapper.HasMesh() && !meshWrapper.Mesh.HasAtlas)
                {
                    maxFaceCount = Math.Max(maxFaceCount, meshWrapper.Mesh.Faces.Count);
                }
            }

            return maxFaceCount;
        }


        /// <summary>
        /// Counts one bake point per texel of a res.x by res.y texture for each part with a mesh,
        /// regardless of the mesh size. The casts to long keep the product from overflowing int:
        /// three parts at 1024 by 1024 give 3145728.
        /// </summary>
        public long EstimateNumTextureBakePoints(Int2 res, params IPartInstanceDataModel[] selectedParts)
        {
            long pm = 0;
            foreach (IPartInstanceDataModel partAnimation in selectedParts)
            {
                IPartInstanceDataModel partPM = this.animationDataProvider.GetMappedDataModelAnimationToDocument(partAnimation) ?? partAnimation;
                IMeshWrapper meshWrapper = (IMeshWrapper)this.assetAccessor.GetAsset(partPM.InventoryPart);
                if (meshWrapper != null && meshWrapper.HasMesh())
                {
                    pm += (long)res.x * (long)res.y;
                }
            }

            return pm;
        }

        /// <summary>
        /// Runs DoRunPartBakingTexture as a long job. Its yields go to DoFinalizePartBakingTexture,
        /// exceptions go to DoPartBakingFailed and cancellation goes to DoCancelPartBaking.
        /// </summary>
        public void ExecutePartBaking(List<IPartInstanceDataModel> selectedParts, Int2 res, BakingTypeEnum bake)
        {
            this.longJobManager.RunLongJob(() => this.DoRunPartBakingTexture(selectedParts, res, bake),
                                           this.DoFinalizePartBakingTexture,
                                           this.DoPartBakingFailed,
                                           this.DoCancelPartBaking);
        }


        /// <summary>
        /// Worker of the texture bake, in two progress jobs. The first prepares each selected part
        /// and collects the ones ready to bake; the second builds the occlusion mesh and bakes each
        /// collected part into a yield. Preparation already changes settings and asset stores,
        /// while the yields themselves are applied by the finalizer.
        /// </summary>
        private List<PartTextureBakeYield> DoRunPartBakingTexture(List<IPartInstanceDataModel> selectedParts, Int2 res, BakingTypeEnum bake)
        {
            // Created only on the first run; later runs reuse the same folder.
            if (this.bakeStorePath == null)
            {
                this.bakeStorePath = this.tempDirectoryManager.GenerateTempPath();
            }

            // Throwing here ends the run before any part is prepared.
            IDeviceAdapterContext adapterContext = this.deviceManager.GetDeviceContextForTarget(null);
            if (adapterContext == null)
            {
                throw new InvalidOperationException("Could not find a valid device adapter!");
            }

            List<PartTextureBakeYield> resultList = new List<PartTextureBakeYield>();
            using (new FunctionTimer("MultiPart Baking", 0f))
            {
                // Holds the document-side parts that passed every preparation step, in selection
                // order.
                List<IPartInstanceDataModel> partsToBake = new List<IPartInstanceDataModel>();

                ProgressJob job = new ProgressJob
                {
                    AbortionDelegate = () => {},
                    Category = ProgressCategories.Unspecified,
                    Description = ApplicationLayerResource.PBE_Building_Texture_Atlas_ProgressState
                };

                using (IProgressState jobState = this.progressManager.CreateJob(job))
                {
                    // The task index advances for skipped parts too, because it is incremented
                    // inside the CreateTask call.
                    int partId = 1;
                    foreach (IPartInstanceDataModel partAnimation in selectedParts)
                    {
                        using (ProgressTask task = jobState.CreateTask(partId++, selectedParts.Count, ApplicationLayerResource.PBE_Preparing_Texture_Atlas_ProgressState + partAnimation.Name))
                        {
                            task.SetProgress(0.02f, true);

                            // Preparation works on the document-side part, falling back to the
                            // given instance when there is no mapping.
                            IPartInstanceDataModel partPM = this.animationDataProvider.GetMappedDataModelAnimationToDocument(partAnimation) ?? partAnimation;
                            if (partPM.InventoryPart == null)
                            {
                                continue;
                            }

                            // Flattening runs before the atlas check because it replaces the mesh
                            // asset, so the atlas check and atlas generation see the final
                            // geometry.
                            if (!this.DoSymmetryFlatteningIfNecessary(partPM.InventoryPart))
                            {
                                continue;
                            }

                            // A part whose mesh still lacks an atlas loses its old bake data
                            // first. ClearBakeData takes the animation-side instance and does the
                            // mapping itself.
                            if (!this.PartHasAtlas(partPM))
                            {
                                this.ClearBakeData(partAnimation);
                            }

                            // Skips parts without a mesh, vertices or faces; otherwise makes sure
                            // the stored mesh has an atlas.
                            if (!this.DoAtlasGenerationIfNecessary(partPM, task))
                            {
                                continue;
                            }

                            // Invoke blocks until the dispatcher has run the preparation at
                            // Background priority, and it returns the result as object.
                            if (!(bool)this.Dispatcher.Invoke(new PreparePartBakingTextureDelegate(this.DoMainThreadPreparePartBakingTexture),
                                                              DispatcherPriority.Background,
                                                              partPM))
                            {
                                continue;
                            }

                            // Baking points are computed on the source entry for the inventory
                            // part's Guid, after geometry preparation for that Guid.
                            // OptixBakeTexture later reads them for the requested resolution.
                            adapterContext.GeometryBakingMapStorage.AcquireSourceEntry(partPM.InventoryPart.Guid).SourceData.ComputeBakingPoints();
                            partsToBake.Add(partPM);
                        }
                    }
                }

                job = new ProgressJob
                {
                    AbortionDelegate = () => {},
                    Category = ProgressCategories.Unspecified,
                    Description = ApplicationLayerResource.PBE_Texture_Part_Baking_ProgressTask
                };

                using (IProgressState jobState = this.progressManager.CreateJob(job))
                {
                    // One occlusion mesh and one baker serve every part of the run.
                    IMesh mesh = this.BuildOcclusionMesh();
                    // 4096UL * 512 equals 2097152, the same value the vertex path passes as
                    // optixMemorySize.
                    using (OptixBakerWrapper baker = new OptixBakerWrapper(true, (4096UL * 512), mesh.Vertices.ToArray(), mesh.Faces.ToArray()))
                    {
                        int partId = 1;
                        foreach (IPartInstanceDataModel part in partsToBake)
                        {
                            using (ProgressTask task = jobState.CreateTask(partId++, partsToBake.Count, ApplicationLayerResource.PBE_Baking_Part_ProgressState + part.Name))
                            {
                                // A null yield is dropped; this happens for a part without an
                                // inventory part, a mesh or a device context.
                                PartTextureBakeYield result = this.OptixBakeTexture(baker, part, res, bake, task);
                                if (result != null)
                                {
                                    resultList.Add(result);
                                }
                            }
                        }
                    }
                }
            }

            // May hold fewer entries than the selection, and is empty when no part got through
            // preparation.
            return resultList;
        }

        /// <summary>
        /// Applies each yield: old maps are replaced by new inventory textures, and then
        /// HasBakedLighting is set through the changer.
        /// </summary>
        private void DoFinalizePartBakingTexture(List<PartTextureBakeYield> result)
        {
            foreach (PartTextureBakeYield bf in result)
            {
                this.ApplyBakingTextureYield(bf);
                this.documentChanger.ChangeProperty(bf.Part, nameof(IPartInstanceDataModel.HasBakedLighting), true);
            }
        }

        /// <summary>
        /// Signature of DoComputeShaderTextureBake.
        /// </summary>
        [Obsolete]
        private delegate PartTextureBakeYield PartBakingTextureDelegate(IPartInstanceDataModel part, Int2 res, BakingTypeEnum bake);

        /// <summary>
        /// Returns false when the part has no inventory part or its geometry could not be prepared;
        /// the caller then skips the part.
        /// </summary>
        private bool DoMainThreadPreparePartBakingTexture(IPartInstanceDataModel partInstanceDataModel)
        {
            if (partInstanceDataModel.InventoryPart == null)
            {
                return false;
            }

            if (!this.DoReverseMapInitializationIfNecessary(partInstanceDataModel.InventoryPart))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Also returns false when the part has no mesh asset.
        /// </summary>
        private bool PartHasAtlas(IPartInstanceDataModel partInstance)
        {
            IMeshWrapper meshWrapper = (IMeshWrapper)this.assetAccessor.GetAsset(partInstance.InventoryPart);
            if (meshWrapper == null || !meshWrapper.HasMesh())
            {
                return false;
            }

            return meshWrapper.Mesh.HasAtlas;
        }

        /// <summary>
        /// Returns false, so the part is skipped, when it has no mesh, no vertices or no faces.
        /// Returns true when the mesh already has an atlas, or after an atlas mesh was generated
        /// and stored as the part's new mesh asset and wrapper.
        /// </summary>
        private bool DoAtlasGenerationIfNecessary(IPartInstanceDataModel partInstance, ProgressTask progress)
        {
            IMeshWrapper meshWrapper = (IMeshWrapper)this.assetAccessor.GetAsset(partInstance.InventoryPart);
            if (meshWrapper == null || !meshWrapper.HasMesh())
            {
                return false;
            }

            if (!meshWrapper.Mesh.HasVertices || !meshWrapper.Mesh.HasAnyFaces)
            {
                return false;
            }

            if (this.PartHasAtlas(partInstance))
            {
                return true;
            }

            // Atlas generation reports its progress through the part's progress task.
            MeshInstanceInfo atlassedInstanceInfo =
                new MeshInstanceInfo(MeshAtlasCalculator.GenerateAtlasMeshFor(meshWrapper.Mesh, progress));
            this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(partInstance.InventoryPart.AssetHandle, atlassedInstanceInfo);

            IAssetWrapper atlassedAssetWrapper = this.assetWrapperBuilder.BuildAssetWrapper(partInstance.InventoryPart, atlassedInstanceInfo);
            this.projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(partInstance.InventoryPart, atlassedAssetWrapper);

            return true;
        }

        /// <summary>
        /// Prepares the part's geometry for baking through the drawing manager and returns that
        /// call's result, or returns false when no device context exists. A 32 by 32 R16G16B16A16
        /// float offscreen frame context is created for the call, and a fresh DummyProgressState
        /// takes its progress.
        /// </summary>
        private bool DoReverseMapInitializationIfNecessary(IInventoryPartDataModel inventoryPart)
        {
            IMeshWrapper meshWrapper = (IMeshWrapper)this.assetAccessor.GetAsset(inventoryPart);

            IDeviceAdapterContext adapterContext = this.deviceManager.GetDeviceContextForTarget(null);
            if (adapterContext == null)
            {
                return false;
            }

            BaseFrameContext dummyContext = new BaseFrameContext();
            dummyContext.DrawIntoOffscreenTarget(new Int32Rect(0, 0, 32, 32), Format.R16G16B16A16_Float);

            return this.drawingManager.DoPrepareGeometryForBaking(dummyContext, inventoryPart.Guid, meshWrapper, new DummyProgressState());
        }

        /// <summary>
        /// Bakes one part by drawing through a part-baking strategy that targets the animation-side
        /// instance. DoGeometryBaking leaves maps in the device's map cache, keyed by the part
        /// instance Guid, and these are then read back into a yield. Returns null when no cache
        /// entry exists.
        /// </summary>
        [Obsolete]
        private PartTextureBakeYield DoComputeShaderTextureBake(IPartInstanceDataModel partInstanceDataModel, Int2 res, BakingTypeEnum bake)
        {
            using (new FunctionTimer("Texture Bake Timing"))
            {
                ProjectPartBakingDrawingStrategy projectPartBakingStrategy = this.projectDrawingManager.ConstructStrategyInBridgeContext<ProjectPartBakingDrawingStrategy>(null);
                projectPartBakingStrategy.LocalModelOnly = false;
                projectPartBakingStrategy.TargetPart = this.animationDataProvider.GetMappedDataModelDocumentToAnimation(partInstanceDataModel);

                projectPartBakingStrategy.Initialize(this.animationCurrents, null, this.animationAssetAccessor);

                BaseFrameContext dummyContext = new BaseFrameContext();
                dummyContext.DrawIntoOffscreenTarget(new Int32Rect(0, 0, 32, 32), Format.R16G16B16A16_Float);
                dummyContext.DrawingStrategy = projectPartBakingStrategy;

                this.drawingManager.DoGeometryBaking(dummyContext,
                                                     partInstanceDataModel.InventoryPart.Guid,
                                                     partInstanceDataModel.GetWorldMatrix(),
                                                     partInstanceDataModel.Guid,
                                                     res,
                                                     bake,
                                                     new DummyProgressState());
                IDeviceAdapterContext adapterContext = this.deviceManager.GetDeviceContextForTarget(null);

                GeometryBakingMapCacheEntry cacheEntry = adapterContext.GeometryBakingMapStorage.AcquireCacheEntry(partInstanceDataModel.Guid);
                if (cacheEntry != null)
                {
                    return this.StoreCachedBakeMapsToBakeYield(partInstanceDataModel, cacheEntry, adapterContext);
                }
            }

            return null;
        }

        /// <summary>
        /// Copies each cached map that exists from the GPU into an image; a null map leaves the
        /// matching yield image null.
        /// </summary>
        private PartTextureBakeYield StoreCachedBakeMapsToBakeYield(IPartInstanceDataModel partInstanceDataModel, GeometryBakingMapCacheEntry cacheEntry, IDeviceAdapterContext adapterContext)
        {
            PartTextureBakeYield result = new PartTextureBakeYield {Part = partInstanceDataModel};

            if (cacheEntry.Maps.SHMap0 != null)
            {
                result.SH0 = this.ConstructImageFromRenderedTarget(cacheEntry.Maps.SHMap0, adapterContext);
            }

            if (cacheEntry.Maps.SHMap1 != null)
            {
                result.SH1 = this.ConstructImageFromRenderedTarget(cacheEntry.Maps.SHMap1, adapterContext);
            }

            if (cacheEntry.Maps.SHMap2 != null)
            {
                result.SH2 = this.ConstructImageFromRenderedTarget(cacheEntry.Maps.SHMap2, adapterContext);
            }

            if (cacheEntry.Maps.SHMap3 != null)
            {
                result.SH3 = this.ConstructImageFromRenderedTarget(cacheEntry.Maps.SHMap3, adapterContext);
            }

            if (cacheEntry.Maps.SHMap4 != null)
            {
                result.SH4 = this.ConstructImageFromRenderedTarget(cacheEntry.Maps.SHMap4, adapterContext);
            }

            return result;
        }

        /// <summary>
        /// Old maps are deleted before the new ones are attached. The deletion clears the part's
        /// slots that point at them, so a slot without a new image stays empty.
        /// </summary>
        private void ApplyBakingTextureYield(PartTextureBakeYield p)
        {
            // Texture Deletion
            if (p.Part.BakedMapAO != null)
            {
                // Each existing baked texture is deleted, including slots the new yield will not
                // fill.
                this.deletionManager.Delete(new IBaseDataModel[] { p.Part.BakedMapAO });
            }

            if (p.Part.BakedMapSH1 != null)
            {
                this.deletionManager.Delete(new IBaseDataModel[] { p.Part.BakedMapSH1 });
            }

            if (p.Part.BakedMapSH2 != null)
            {
                this.deletionManager.Delete(new IBaseDataModel[] { p.Part.BakedMapSH2 });
            }

            if (p.Part.BakedMapSH3 != null)
            {
                this.deletionManager.Delete(new IBaseDataModel[] { p.Part.BakedMapSH3 });
            }

            if (p.Part.BakedMapSH4 != null)
            {
                this.deletionManager.Delete(new IBaseDataModel[] { p.Part.BakedMapSH4 });
            }

            // Texture Construction

            if (p.SH0 != null)
            {
                // SH0 fills the BakedMapAO slot in both bake types: it is the AO bake's only image
                // and the SH bake's first-coefficient image.
                IInventoryTextureDataModel bakedAO = this.ConstructTextureFromImage(p.SH0, "SH0", p.Part);
                this.documentChanger.ChangeProperty(p.Part, nameof(IPartInstanceDataModel.BakedMapAO), bakedAO);
            }

            if (p.SH1 != null)
            {
                IInventoryTextureDataModel bakedsh1 = this.ConstructTextureFromImage(p.SH1, "SH1", p.Part);
                this.documentChanger.ChangeProperty(p.Part, nameof(IPartInstanceDataModel.BakedMapSH1), bakedsh1);
            }

            if (p.SH2 != null)
            {
                IInventoryTextureDataModel bakedsh2 = this.ConstructTextureFromImage(p.SH2, "SH2", p.Part);
                this.documentChanger.ChangeProperty(p.Part, nameof(IPartInstanceDataModel.BakedMapSH2), bakedsh2);
            }

            if (p.SH3 != null)
            {
                IInventoryTextureDataModel bakedsh3 = this.ConstructTextureFromImage(p.SH3, "SH3", p.Part);
                this.documentChanger.ChangeProperty(p.Part, nameof(IPartInstanceDataModel.BakedMapSH3), bakedsh3);
            }

            if (p.SH4 != null)
            {
                IInventoryTextureDataModel bakedsh4 = this.ConstructTextureFromImage(p.SH4, "SH4", p.Part);
                this.documentChanger.ChangeProperty(p.Part, nameof(IPartInstanceDataModel.BakedMapSH4), bakedsh4);
            }
        }

        /// <summary>
        /// Creates an inventory texture for a baked image. The texture is added to the project
        /// inventory through the changer, and the image is put into the asset store under a URI
        /// handle in bakeStorePath, with a wrapper built for it. This method writes no file. It
        /// relies on bakeStorePath having been set by a texture run, since Path.Combine throws on
        /// null.
        /// </summary>
        private IInventoryTextureDataModel ConstructTextureFromImage(Image resultImage, string bakedesc, IPartInstanceDataModel part)
        {
            InventoryTextureDataModel texture = new InventoryTextureDataModel
            {
                Name = part.Name + "_" + part.Guid + "_" + bakedesc,
                TextureOperations = new TextureOperations(),
                TextureSettings = new TextureSettings()
            };

            // A fresh Guid per texture keeps file names unique across parts and repeated bakes in
            // the same folder.
            string filename = Path.Combine(this.bakeStorePath, Guid.NewGuid() + "_" + bakedesc + ".dds");
            UriImageHandle handle = new UriImageHandle { Uri = new Uri(filename) };
            texture.AssetHandle = handle;

            // The texture is registered in the inventory before its image and wrapper are stored.
            this.documentChanger.AddReference(this.documentProvider.Project.Inventory, nameof(IInventoryDataModel.Textures), texture);

            this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(handle, resultImage);
            IAssetWrapper assetWrapper = this.assetWrapperBuilder.BuildAssetWrapper(texture, resultImage);
            this.projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(texture, assetWrapper);

            return texture;
        }

        /// <summary>
        /// Reads a render target back from the GPU as HDR data and wraps it in an ARGB16F image of
        /// the target's resolution.
        /// </summary>
        private Image ConstructImageFromRenderedTarget(RenderTarget texture, IDeviceAdapterContext adapterContext)
        {
            MemoryStream resultStream = new MemoryStream();
            adapterContext.SurfaceToBitmap.ConvertGPUSurfaceToHDRMemoryStream(texture.GetUnderlyingResource(), resultStream);

            Image result = new Image();
            result.PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB16F, texture.Resolution.x, texture.Resolution.y);
            // GetBuffer returns the stream's internal array without copying. Its length is the
            // stream's capacity, which can be larger than the number of bytes written.
            result.PrimaryImageBuffer.PixelData = resultStream.GetBuffer();

            return result;
        }

        /// <summary>
        /// Bakes one part into texture images, returning null when the part has no inventory part,
        /// no mesh or no device context. Bake points come from the source entry prepared for the
        /// inventory part at this resolution; they are transformed to world space and traced. The
        /// per-point results are scattered into a res.x by res.y grid, blurred when the points
        /// cover every texel, and packed into half-float images.
        /// </summary>
        private PartTextureBakeYield OptixBakeTexture(OptixBakerWrapper optixBaker, IPartInstanceDataModel partInstanceDataModel, Int2 res, BakingTypeEnum bake, ProgressTask progress)
        {
            if (partInstanceDataModel.InventoryPart == null)
            {
                return null;
            }

            IMeshWrapper meshWrapper = (IMeshWrapper)this.assetAccessor.GetAsset(partInstanceDataModel.InventoryPart);
            if (meshWrapper == null || !meshWrapper.HasMesh())
            {
                return null;
            }

            IDeviceAdapterContext adapterContext = this.deviceManager.GetDeviceContextForTarget(null);
            if (adapterContext == null)
            {
                return null;
            }

            IInventoryPartDataModel animationPart = partInstanceDataModel.InventoryPart;
            GeometryBakingSourceData cacheEntry = adapterContext.GeometryBakingMapStorage.AcquireSourceEntry(animationPart.Guid).SourceData;
            BakePointGenerator bakePointGenerator = new BakePointGenerator(meshWrapper.Mesh, res, cacheEntry.GetCurrentResolutionBakingPoints(res));
            // Gaps between bake points are filled; overwriteIfInsideTriangle false keeps the
            // points that already exist inside triangles.
            bakePointGenerator.FillBakepointGaps(overwriteIfInsideTriangle: false);
            var myBakepoints = bakePointGenerator.BakePoints.ToList();

            List<Float3> positions = new List<Float3>(myBakepoints.Count());
            List<Float3> normals = new List<Float3>(myBakepoints.Count());
            List<Int2> bakePointTexels = new List<Int2>(myBakepoints.Count());
            Matrix34 partTransform = partInstanceDataModel.GetWorldMatrix();
            // Normals use the inverse transpose of the part matrix, which keeps them perpendicular
            // to surfaces under non-uniform scale, and they are renormalized after transforming.
            Matrix34 normalTransform = Matrix34.Transpose(partTransform.Invert());

            foreach (GeometryBakingPoint bakePoint in myBakepoints)
            {
                positions.Add(partTransform.Transform(bakePoint.Position));
                normals.Add(normalTransform.Transform3x3(bakePoint.Normal).Normalize());
                bakePointTexels.Add(bakePoint.Texel);
            }

            if (bake == BakingTypeEnum.SphericalHarmonics)
            {
                float[][] bakeResultsFront;
                float[][] bakeResultsBack;
                // Returns one array per bake point for each side. The 1024 is the baker's
                // optixMemorySize argument, as named in the vertex path.
                optixBaker.bakeSH(true, 1024, positions.ToArray(), normals.ToArray(), out bakeResultsFront, out bakeResultsBack, progress);

                // Transposed to one array per coefficient holding a value for each bake point,
                // which is the layout the grid fill and the blur work on.
                bakeResultsFront = this.TransposeArray(bakeResultsFront);
                bakeResultsBack = this.TransposeArray(bakeResultsBack);

                // Texels without a bake point get 0.
                bakeResultsFront = this.fillImageWithBakepoints(bakeResultsFront, res, bakePointTexels, 0);
                bakeResultsBack = this.fillImageWithBakepoints(bakeResultsBack, res, bakePointTexels, 0);

                // The blur runs only when the points cover all res.x * res.y texels. Sigma is
                // res.x / 128 in integer division, so 1024 gives 8 and any width below 128 gives
                // 0.
                if (myBakepoints.Count == res.x * res.y)
                {
                    log.Debug("Applying Gauss Filter to baked texture...");
                    int sigma = res.x / 128;
                    bakeResultsFront = GaussianFilter.BlurChannelsParallel(bakeResultsFront, res.x, res.y, sigma);
                    bakeResultsBack = GaussianFilter.BlurChannelsParallel(bakeResultsBack, res.x, res.y, sigma);
                    log.Debug("...done.");
                }

                return this.WriteOptixResultToTextureSH(partInstanceDataModel, res, bakeResultsFront, bakeResultsBack);
            }
            else
            { //AO
                // AO yields one value per bake point for each side, so no transpose is needed.
                float[] bakeResultsFront;
                float[] bakeResultsBack;
                optixBaker.bakeAO(true, 1024, positions.ToArray(), normals.ToArray(), out bakeResultsFront, out bakeResultsBack, progress);

                bakeResultsFront = this.fillImageWithBakepoints(bakeResultsFront, res, bakePointTexels, 0);
                bakeResultsBack = this.fillImageWithBakepoints(bakeResultsBack, res, bakePointTexels, 0);

                if (myBakepoints.Count == res.x * res.y)
                {
                    log.Debug("Applying Gauss Filter to baked texture...");
                    int sigma = res.x / 128;
                    bakeResultsFront = GaussianFilter.BlurSingleChannel(bakeResultsFront, res.x, res.y, sigma);
                    bakeResultsBack = GaussianFilter.BlurSingleChannel(bakeResultsBack, res.x, res.y, sigma);
                    log.Debug("...done.");
                }

                return this.WriteOptixResultToTextureAO(partInstanceDataModel, res, bakeResultsFront, bakeResultsBack);
            }
        }

        /// <summary>
        /// Scatters per-point values into a row-major res.x by res.y grid, with unusedValue
        /// everywhere else. Point j goes to index y * res.x + x of its texel: at res 4 by 4, texel
        /// (1, 2) lands at index 9. A texel listed twice keeps the later value, and inChannel needs
        /// at least one value per listed texel.
        /// </summary>
        private float[] fillImageWithBakepoints(float[] inChannel, Int2 res, IList<Int2> usedTexels, float unusedValue)
        {
            float[] filledOutputChannel = new float[res.x * res.y];
            for (int i = 0; i < res.x * res.y; ++i)
            {
                filledOutputChannel[i] = unusedValue;
            }

            for (int j = 0; j < usedTexels.Count(); ++j)
            {
                filledOutputChannel[usedTexels[j].y * res.x + usedTexels[j].x] = inChannel[j];
            }

            return filledOutputChannel;
        }

        /// <summary>
        /// Applies the single-channel fill to each channel; the result has as many channels as the
        /// input.
        /// </summary>
        private float[][] fillImageWithBakepoints(float[][] inChannels, Int2 res, IList<Int2> usedTexels, float unusedValue)
        {
            float[][] filledOutputChannels = new float[inChannels.Length][];
            for (int i = 0; i < inChannels.Length; ++i)
            {
                filledOutputChannels[i] = this.fillImageWithBakepoints(inChannels[i], res, usedTexels, unusedValue);
            }

            return filledOutputChannels;
        }

        /// <summary>
        /// Swaps the outer and inner index, so 3 arrays of 9 become 9 arrays of 3. The inner length
        /// is taken from input[0], so all rows are read as that long, and an empty outer array
        /// makes input[0] throw.
        /// </summary>
        private float[][] TransposeArray(float[][] input)
        {
            int x = input.Length;
            int y = input[0].Length;
            float[][] result = new float[y][];
            for (int i = 0; i < y; ++i)
            {
                result[i] = new float[x];
                for (int j = 0; j < x; ++j)
                {
                    result[i][j] = input[j][i];
                }
            }

            return result;
        }

        /// <summary>
        /// Packs the AO results into one ARGB16F image at 8 bytes per pixel: four half floats in
        /// the order back, front, back, front. Pixel i occupies bytes 8 * i to 8 * i + 7, so pixel
        /// 3 uses bytes 24 to 31.
        /// </summary>
        private PartTextureBakeYield WriteOptixResultToTextureAO(IPartInstanceDataModel part, Int2 res, float[] bakeResultsFront, float[] bakeResultsBack)
        {
            PartTextureBakeYield yield = new PartTextureBakeYield {Part = part};
            Image PrtBaked0 = new Image();
            PrtBaked0.PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB16F, res.x, res.y);

            // Loops over the front array, which has res.x * res.y entries after the grid fill.
            for (int i = 0; i < bakeResultsFront.Length; ++i)
            {
                byte[] mh = BitConverterHalf.GetBytes(bakeResultsFront[i]);
                byte[] mh2 = BitConverterHalf.GetBytes(bakeResultsBack[i]);

                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i] = mh2[0];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 1] = mh2[1];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 2] = mh[0];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 3] = mh[1];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 4] = mh2[0];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 5] = mh2[1];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 6] = mh[0];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 7] = mh[1];
            }

            yield.SH0 = PrtBaked0;

            return yield;
        }

        /// <summary>
        /// Spreads nine coefficients per side over five ARGB16F images. Coefficient 0 is packed
        /// like the AO image (back, front, back, front). Coefficients 1 to 4 and 5 to 8 fill four
        /// half floats each, with the back and front sides in separate images. Each side's array
        /// needs at least nine channels of res.x * res.y values.
        /// </summary>
        private PartTextureBakeYield WriteOptixResultToTextureSH(IPartInstanceDataModel part, Int2 res, float[][] bakeResultsFront,
                                                                 float[][] bakeResultsBack)
        {
            PartTextureBakeYield yield = new PartTextureBakeYield {Part = part};
            Image PrtBaked0 = new Image();
            PrtBaked0.PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB16F, res.x, res.y);

            for (int i = 0; i < res.x * res.y; ++i)
            {
                byte[] assImg0 = BitConverterHalf.GetBytes(bakeResultsFront[0][i]);
                byte[] assImg1 = BitConverterHalf.GetBytes(bakeResultsBack[0][i]);

                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i] = assImg1[0];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 1] = assImg1[1];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 2] = assImg0[0];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 3] = assImg0[1];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 4] = assImg1[0];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 5] = assImg1[1];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 6] = assImg0[0];
                PrtBaked0.PrimaryImageBuffer.PixelData[8 * i + 7] = assImg0[1];
            }

            // PrtBaked1 takes back-side coefficients 1 to 4, and PrtBaked2 takes the front-side
            // ones.
            Image PrtBaked1 = new Image();
            Image PrtBaked2 = new Image();
            PrtBaked1.PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB16F, res.x, res.y);
            PrtBaked2.PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB16F, res.x, res.y);
            for (int i = 0; i < res.x * res.y; ++i)
            {
                byte[] assImg12 = BitConverterHalf.GetBytes(bakeResultsFront[1][i]);
                byte[] assImg2 = BitConverterHalf.GetBytes(bakeResultsFront[2][i]);
                byte[] assImg3 = BitConverterHalf.GetBytes(bakeResultsFront[3][i]);
                byte[] assImg4 = BitConverterHalf.GetBytes(bakeResultsFront[4][i]);

                byte[] assImg12back = BitConverterHalf.GetBytes(bakeResultsBack[1][i]);
                byte[] assImg2back = BitConverterHalf.GetBytes(bakeResultsBack[2][i]);
                byte[] assImg3back = BitConverterHalf.GetBytes(bakeResultsBack[3][i]);
                byte[] assImg4back = BitConverterHalf.GetBytes(bakeResultsBack[4][i]);

                PrtBaked1.PrimaryImageBuffer.PixelData[8 * i] = assImg12back[0];
                PrtBaked1.PrimaryImageBuffer.PixelData[8 * i + 1] = assImg12back[1];
                PrtBaked1.PrimaryImageBuffer.PixelData[8 * i + 2] = assImg2back[0];
                PrtBaked1.PrimaryImageBuffer.PixelData[8 * i + 3] = assImg2back[1];
                PrtBaked1.PrimaryImageBuffer.PixelData[8 * i + 4] = assImg3back[0];
                PrtBaked1.PrimaryImageBuffer.PixelData[8 * i + 5] = assImg3back[1];
                PrtBaked1.PrimaryImageBuffer.PixelData[8 * i + 6] = assImg4back[0];
                PrtBaked1.PrimaryImageBuffer.PixelData[8 * i + 7] = assImg4back[1];

                PrtBaked2.PrimaryImageBuffer.PixelData[8 * i] = assImg12[0];
                PrtBaked2.PrimaryImageBuffer.PixelData[8 * i + 1] = assImg12[1];
                PrtBaked2.PrimaryImageBuffer.PixelData[8 * i + 2] = assImg2[0];
                PrtBaked2.PrimaryImageBuffer.PixelData[8 * i + 3] = assImg2[1];
                PrtBaked2.PrimaryImageBuffer.PixelData[8 * i + 4] = assImg3[0];
                PrtBaked2.PrimaryImageBuffer.PixelData[8 * i + 5] = assImg3[1];
                PrtBaked2.PrimaryImageBuffer.PixelData[8 * i + 6] = assImg4[0];
                PrtBaked2.PrimaryImageBuffer.PixelData[8 * i + 7] = assImg4[1];
            }

            // PrtBaked3 takes back-side coefficients 5 to 8, and PrtBaked4 takes the front-side
            // ones.
            Image PrtBaked3 = new Image();
            Image PrtBaked4 = new Image();
            PrtBaked3.PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB16F, res.x, res.y);
            PrtBaked4.PrimaryImageBuffer = new ImageBuffer(ImageBufferFormat.ARGB16F, res.x, res.y);
            for (int i = 0; i < res.x * res.y; ++i)
            {
                byte[] assImg5 = BitConverterHalf.GetBytes(bakeResultsFront[5][i]);
                byte[] assImg6 = BitConverterHalf.GetBytes(bakeResultsFront[6][i]);
                byte[] assImg7 = BitConverterHalf.GetBytes(bakeResultsFront[7][i]);
                byte[] assImg8 = BitConverterHalf.GetBytes(bakeResultsFront[8][i]);

                byte[] assImg5back = BitConverterHalf.GetBytes(bakeResultsBack[5][i]);
                byte[] assImg6back = BitConverterHalf.GetBytes(bakeResultsBack[6][i]);
                byte[] assImg7back = BitConverterHalf.GetBytes(bakeResultsBack[7][i]);
                byte[] assImg8back = BitConverterHalf.GetBytes(bakeResultsBack[8][i]);

                PrtBaked3.PrimaryImageBuffer.PixelData[8 * i] = assImg5back[0];
                PrtBaked3.PrimaryImageBuffer.PixelData[8 * i + 1] = assImg5back[1];
                PrtBaked3.PrimaryImageBuffer.PixelData[8 * i + 2] = assImg6back[0];
                PrtBaked3.PrimaryImageBuffer.PixelData[8 * i + 3] = assImg6back[1];
                PrtBaked3.PrimaryImageBuffer.PixelData[8 * i + 4] = assImg7back[0];
                PrtBaked3.PrimaryImageBuffer.PixelData[8 * i + 5] = assImg7back[1];
                PrtBaked3.PrimaryImageBuffer.PixelData[8 * i + 6] = assImg8back[0];
                PrtBaked3.PrimaryImageBuffer.PixelData[8 * i + 7] = assImg8back[1];

                PrtBaked4.PrimaryImageBuffer.PixelData[8 * i] = assImg5[0];
                PrtBaked4.PrimaryImageBuffer.PixelData[8 * i + 1] = assImg5[1];
                PrtBaked4.PrimaryImageBuffer.PixelData[8 * i + 2] = assImg6[0];
                PrtBaked4.PrimaryImageBuffer.PixelData[8 * i + 3] = assImg6[1];
                PrtBaked4.PrimaryImageBuffer.PixelData[8 * i + 4] = assImg7[0];
                PrtBaked4.PrimaryImageBuffer.PixelData[8 * i + 5] = assImg7[1];
                PrtBaked4.PrimaryImageBuffer.PixelData[8 * i + 6] = assImg8[0];
                PrtBaked4.PrimaryImageBuffer.PixelData[8 * i + 7] = assImg8[1];
            }

            // Slot order differs from build order. SH1 and SH2 carry the back side (coefficients 1
            // to 4, then 5 to 8), and SH3 and SH4 carry the front side in the same split.
            yield.SH0 = PrtBaked0;
            yield.SH1 = PrtBaked1;
            yield.SH2 = PrtBaked3;
            yield.SH3 = PrtBaked2;
            yield.SH4 = PrtBaked4;

            return yield;
        }

        #endregion

        #region Bake Vertex

        /// <summary>
        ///     Calculates the total number of vertices of the given parts.
        /// </summary>
        /// <param name="selectedParts"></param>
        /// <returns></returns>
        public long EstimateNumVertexBakePoints(params IPartInstanceDataModel[] selectedParts)
        {
            long pm = 0;
            foreach (IPartInstanceDataModel partAnimation in selectedParts)
            {
                // Each part is mapped to its document-side instance first, and parts without a
                // mesh add nothing.
                IPartInstanceDataModel partPM = this.animationDataProvider.GetMappedDataModelAnimationToDocument(partAnimation) ?? partAnimation;
                IMeshWrapper meshWrapper = (IMeshWrapper)this.assetAccessor.GetAsset(partPM.InventoryPart);
                if (meshWrapper != null && meshWrapper.HasMesh())
                    pm += meshWrapper.Mesh.Vertices.Count;
            }

            return pm;
        }

        /// <summary>
        /// Runs DoRunPartBakingVertex as a long job with the same failure and cancel handlers as
        /// the texture path; results go to DoFinalizePartBakingVertex.
        /// </summary>
        public void ExecutePartBakingVertex(List<IPartInstanceDataModel> selectedParts, BakingTypeEnum bake)
        {

            this.longJobManager.RunLongJob(() => this.DoRunPartBakingVertex(selectedParts, bake),
                                           this.DoFinalizePartBakingVertex,
                                           this.DoPartBakingFailed,
                                           this.DoCancelPartBaking);
        }


        /// <summary>
        /// Worker of the vertex bake: one progress job, one occlusion mesh and one baker serve all
        /// parts. Each part is symmetry-flattened and then baked into a mesh clone that carries the
        /// coefficients. Unlike the texture path, it needs no atlas, no geometry preparation and no
        /// device context check.
        /// </summary>
        private List<PartBakeVertexYield> DoRunPartBakingVertex(List<IPartInstanceDataModel> selectedParts, BakingTypeEnum bake)
        {
            List<PartBakeVertexYield> resultList = new List<PartBakeVertexYield>();

            ProgressJob job = new ProgressJob
            {
                AbortionDelegate = () => {},
                Category = ProgressCategories.Unspecified,
                Description = ApplicationLayerResource.PBE_Vertex_Part_Baking_ProgressState
            };
            using (new FunctionTimer("MultiPart Vertex Baking"))
            {
                using (IProgressState jobState = this.progressManager.CreateJob(job))
                {
                    // Built before symmetry flattening. The occlusion mesh already contains
                    // mirrored copies of forced-symmetry parts, so flattening later does not
                    // change the occluders.
                    IMesh mesh = this.BuildOcclusionMesh();
                    using (OptixBakerWrapper baker = new OptixBakerWrapper(useGpu: true, optixMemorySize: 2097152, positions: mesh.Vertices.ToArray(), indices: mesh.Faces.ToArray()))
                    {
                        long totalPoints = 0;
                        // Cumulative vertex counts in selection order give each part's progress
                        // fraction. With 100, 300 and 600 vertices the totals are 100, 400 and
                        // 1000, so the tasks get 0.1, 0.4 and 1.0. A part listed twice keeps the
                        // later total. When no part has vertices, 0 / 0 in float gives NaN rather
                        // than an exception. The counts are taken before flattening, which can
                        // enlarge a mesh.
                        Dictionary<IPartInstanceDataModel, long> selectedPartRunningTotalDict = new Dictionary<IPartInstanceDataModel, long>(selectedParts.Count);
                        foreach (IPartInstanceDataModel partAnimation1 in selectedParts)
                        {
                            totalPoints += this.EstimateNumVertexBakePoints(partAnimation1);
                            selectedPartRunningTotalDict[partAnimation1] = totalPoints;
                        }

                        foreach (IPartInstanceDataModel partAnimation in selectedParts)
                        {
                            using (ProgressTask task = jobState.CreateTask((float)selectedPartRunningTotalDict[partAnimation] / (float)totalPoints,
                                                                           ApplicationLayerResource.PBE_Baking_Part_ProgressState + partAnimation.Name))
                            {
                                IPartInstanceDataModel partPM = this.animationDataProvider.GetMappedDataModelAnimationToDocument(partAnimation) ?? partAnimation;
                                // OptixBakeVertex reads the mesh asset after this call, so it
                                // bakes the flattened geometry.
                                if (!this.DoSymmetryFlatteningIfNecessary(partPM.InventoryPart))
                                {
                                    continue;
                                }

                                IMesh newBakedMesh = this.OptixBakeVertex(baker, partPM, bake, task);
                                if (newBakedMesh != null)
                                {
                                    // The yield keeps the document-side part, whose inventory part
                                    // the finalizer updates.
                                    resultList.Add(new PartBakeVertexYield {NewBakedMesh = newBakedMesh, Part = partPM});
                                }
                            }
                        }
                    }
                }

                return resultList;
            }
        }


        /// <summary>
        /// Replaces each baked part's mesh asset and wrapper with the baked mesh and sets
        /// HasBakedLighting. Afterwards, CommandManager.InvalidateRequerySuggested makes WPF
        /// re-evaluate the CanExecute state of commands.
        /// </summary>
        private void DoFinalizePartBakingVertex(List<PartBakeVertexYield> result)
        {
            foreach (PartBakeVertexYield bf in result)
            {
                MeshInstanceInfo newMesh = new MeshInstanceInfo(bf.NewBakedMesh);
                this.projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(bf.Part.InventoryPart.AssetHandle, newMesh);

                IAssetWrapper assetWrapper = this.assetWrapperBuilder.BuildAssetWrapper(bf.Part.InventoryPart, newMesh, false);
                this.projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(bf.Part.InventoryPart, assetWrapper);

                this.documentChanger.ChangeProperty(bf.Part, nameof(IPartInstanceDataModel.HasBakedLighting), true);
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Signature of DoComputeShaderVertexBake.
        /// </summary>
        [Obsolete]
        private delegate IMesh PartBakingVertexDelegate(IPartInstanceDataModel part, BakingTypeEnum bake);

        /// <summary>
        /// Bakes one part's vertices on a mesh clone through a part-baking drawing strategy, then
        /// compresses the coefficients for the bake type. Returns null when the part has no mesh.
        /// </summary>
        [Obsolete]
        private IMesh DoComputeShaderVertexBake(IPartInstanceDataModel partInstanceDataModel, BakingTypeEnum bake)
        {
            IMeshWrapper meshWrapper = (IMeshWrapper)this.assetAccessor.GetAsset(partInstanceDataModel.InventoryPart);
            if (meshWrapper == null || !meshWrapper.HasMesh())
            {
                return null;
            }

            using (new FunctionTimer("Vertex Bake Timing"))
            {
                IMesh mesh = meshWrapper.Mesh.Clone() as IMesh;

                ProjectPartBakingDrawingStrategy projectPartBakingStrategy = this.projectDrawingManager.ConstructStrategyInBridgeContext<ProjectPartBakingDrawingStrategy>(null);
                projectPartBakingStrategy.LocalModelOnly = false;
                projectPartBakingStrategy.TargetPart =
                    this.animationDataProvider.GetMappedDataModelDocumentToAnimation(partInstanceDataModel);

                projectPartBakingStrategy.Initialize(this.animationCurrents, null, this.animationAssetAccessor);

                BaseFrameContext dummyContext = new BaseFrameContext();
                dummyContext.DrawIntoOffscreenTarget(new Int32Rect(0, 0, 32, 32), Format.R16G16B16A16_Float);
                dummyContext.DrawingStrategy = projectPartBakingStrategy;

                this.drawingManager.DoGeometryBakingVertex(dummyContext,
                                                           mesh,
                                                           partInstanceDataModel.GetWorldMatrix(),
                                                           bake,
                                                           new DummyProgressState());

                if (bake == BakingTypeEnum.SphericalHarmonics)
                {
                    MeshOperator.CompressPrtCoefficientsToBytes(mesh);
                }
                else
                {
                    MeshOperator.CompressAOCoefficientsToBytes(mesh);
                }

                return mesh;
            }
        }


        /// <summary>
        /// Bakes one part per vertex and returns a clone of its mesh carrying two-sided
        /// coefficients, leaving the stored mesh unchanged; returns null without an inventory part
        /// or a mesh. Positions go to world space through the part matrix, and normals go through
        /// its inverse transpose and are renormalized.
        /// </summary>
        private IMesh OptixBakeVertex(OptixBakerWrapper optixBaker, IPartInstanceDataModel partInstanceDataModel, BakingTypeEnum bake, ProgressTask prog)
        {
            if (partInstanceDataModel.InventoryPart == null)
            {
                return null;
            }

            IMeshWrapper meshWrapper = (IMeshWrapper)this.assetAccessor.GetAsset(partInstanceDataModel.InventoryPart);
            if (meshWrapper == null || !meshWrapper.HasMesh())
            {
                return null;
            }

            IMesh mesh = meshWrapper.Mesh.Clone() as IMesh;

            List<Float3> positions = new List<Float3>(mesh.Vertices.Count);
            List<Float3> normals = new List<Float3>(mesh.Normals.Count);
            Matrix34 partTransform = partInstanceDataModel.GetWorldMatrix();
            Matrix34 normalTransform = Matrix34.Transpose(partTransform.Invert());

            foreach (Float3 vertex in mesh.Vertices)
            {
                positions.Add(partTransform.Transform(vertex));
            }

            foreach (Float3 normal in mesh.Normals)
            {
                normals.Add(normalTransform.Transform3x3(normal).Normalize());
            }

            if (bake == BakingTypeEnum.SphericalHarmonics)
            {
                float[][] transfer;
                float[][] ucoeffs;

                // Both outputs are read with one entry per vertex and at least nine coefficients
                // in each entry.
                optixBaker.bakeSH(useGpu:true, optixMemorySize:1024, vertices: positions.ToArray(), normals: normals.ToArray(), transfer: out transfer, ucoeffs: out ucoeffs, prog: prog);

                // Old PRT and AO data are cleared first, so the clone carries only the new
                // coefficients.
                mesh.ClearPRTData();

                mesh.CreateTwoSidedPRTCoeffList(mesh.Vertices.Count);

                // Each vertex gets 18 floats: the nine ucoeffs values followed by the nine
                // transfer values.
                float[] result = new float[18];
                for (int i = 0; i < transfer.Length; ++i)
                {
                    for (int j = 0; j < 9; ++j)
                    {
                        result[j] = ucoeffs[i][j];
                        result[j + 9] = transfer[i][j];
                    }

                    mesh.AddTwoSidedPRTCoeffs(result);
                }

                MeshOperator.CompressPrtCoefficientsToBytes(mesh);
            }
            else
            {
                float[] transfer;
                float[] ucoeffs;

                optixBaker.bakeAO(useGpu:true, optixMemorySize:1024, vertices: positions.ToArray(), normals: normals.ToArray(), transfer: out transfer, ucoeffs: out ucoeffs, prog:prog);

                mesh.ClearPRTData();
                mesh.CreateTwoSidedAOCoeffList(mesh.Vertices.Count);

                for (int i = 0; i < transfer.Length; ++i)
                {
                    // Two floats per vertex: the ucoeffs value, then the transfer value.
                    float[] result = new float[2];

                    result[0] = ucoeffs[i]; //front
                    result[1] = transfer[i]; //back

                    mesh.AddTwoSidedAOCoeffs(result);
                }

                // The coefficients are compressed to bytes before the mesh is returned, as in the
                // SH branch.
                MeshOperator.CompressAOCoefficientsToBytes(mesh);
            }

            return mesh;
        }

        #endregion
    }
}
