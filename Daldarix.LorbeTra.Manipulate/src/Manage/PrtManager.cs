/*
 * Builds PRT data for the selected models and parts, then smooths it and stores the result back as
 * new mesh wrappers. BakeSelection sorts selected model instances, part instances and the models
 * inside selected model sets into two lists according to whether any part's inventory asset handle
 * is a ProceduralMeshHandle. It passes both lists to the mesh generator's external generation and
 * then smooths each list's parts. Smoothing works on a clone of each part's mesh wrapper, repairs
 * shadow coefficients for non-procedural parts, applies Laplacian smoothing, builds a Direct3D
 * mesh wrapper and replaces the entry in the project's asset wrapper store.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.LorbeTra.Manipulate.Manage
{
	using System;
    using System.Collections.Generic;
	using System.Linq;

	using Daldarix.Common.Asset.Asset;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.DataModel.Rendering;
	using Daldarix.Common.DataModel.Selections;
    using Daldarix.Common.Graphics.Geometry;
    using Daldarix.Common.Interfaces.Progress;

    public partial class PrtManager 
    {
        /// <summary>
        /// Bakes according to the project Selection
        /// </summary>
        /// <param name="numSamples">Number of Samples per vertex</param>
        /// <param name="modelSetWidePRT">For Model Sets, apply prt simulation across the whole model set</param>
        public void BakeSelection(int numSamples, bool modelSetWidePRT)
        {
            // prtList holds items with no procedural part and externalPrtList holds items with at
            // least one; they travel together as index 0 and index 1 of one array.
            List<IBaseDataModel> prtList = new List<IBaseDataModel>();
            List<IBaseDataModel> externalPrtList = new List<IBaseDataModel>();

            foreach (var item in this.projectSelection)
            {
                if (item is IModelInstanceDataModel)
                {
                    var model = item as IModelInstanceDataModel;

                    bool internalOnly = false;

                    // A single procedural part moves the whole model to the second list; for
                    // example, a model with three parts, one of them procedural, goes to
                    // externalPrtList.
                    foreach (IPartInstanceDataModel modelPart in model.Parts)
                    {
                        if (modelPart.InventoryPart.AssetHandle is ProceduralMeshHandle)
                        {
                            internalOnly = true;
                            break;
                        }
                    }

                    // if this is an internal only model
                    if (internalOnly)
                    {
                        externalPrtList.Add(item);
                    }
                    else
                    {
                        prtList.Add(item);
                    }
                }
                else if (item is IPartInstanceDataModel)
                {
                    // if this is an internal only model
                    if ((item as IPartInstanceDataModel).InventoryPart.AssetHandle is ProceduralMeshHandle)
                    {
                        externalPrtList.Add(item);
                    }
                    else
                    {
                        prtList.Add(item);
                    }
                }
                else if (item is IModelSetDataModel)
                {
                    // A model set is expanded into its models, so the set itself is in neither
                    // list. Selected items of any other type are skipped.
                    foreach (IModelInstanceDataModel modelInstance in ((IModelSetDataModel)item).Models)
                    {
                        bool internalOnly = false;

                        foreach (IPartInstanceDataModel modelPart in modelInstance.Parts)
                        {
                            if (modelPart.InventoryPart.AssetHandle is ProceduralMeshHandle)
                            {
                                internalOnly = true;
                                break;
                            }
                        }

                        // if this is an internal only model
                        if (internalOnly)
                        {
                            externalPrtList.Add(modelInstance);
                        }
                        else
                        {
                            prtList.Add(modelInstance);
                        }
                    }
                }
            }

            // The order must stay prtList then externalPrtList, because
            // BakeDataModelListsExternally reads the lists by these indices.
            var externalIBaseDataModelLists = new List<IBaseDataModel>[]{prtList, externalPrtList};
            this.BakeDataModelListsExternally(numSamples, externalIBaseDataModelLists, modelSetWidePRT);
        }

        /// <summary>
        /// Bakes the data models in the BakeNodes List
        /// </summary>
        /// <param name="numSamples">Number of Samples per vertex</param>
        /// <param name="bakeNodes">DataModels to Bake</param>
        /// <param name="modelSetWidePRT">For Model Sets, allow simulation across the entire model set</param>
        public void BakeDataModelList(int numSamples, IList<IBaseDataModel> bakeNodes, bool modelSetWidePRT)
        {
            // An empty list skips both generation and smoothing.
            if (bakeNodes.Count > 0)
            {
                prtMeshGenerator.GenerateModelPrtData(bakeNodes, numSamples, true, modelSetWidePRT);
                this.DoSmoothing(bakeNodes);
            }

            return;
        }

        public void BakeDataModelListsExternally(int numSamples, IList<IBaseDataModel>[] bakeNodes, bool modelSetWidePRT)
        {
            // Generation runs if either list has items; smoothing an empty list does nothing.
            if (bakeNodes[0].Count > 0 || bakeNodes[1].Count > 0) { 
                this.prtMeshGenerator.GenerateModelPrtDataExternally(bakeNodes, numSamples, modelSetWidePRT);
                this.DoSmoothing(bakeNodes[0]);
                this.DoSmoothing(bakeNodes[1]);
            }
        }

        /// <summary>
        /// Smooths the prt data of every part of the baked models and parts.
        /// </summary>
        private void DoSmoothing(IList<IBaseDataModel> bakeNodes)
        {
            // Flattens the nodes into parts: a model instance contributes all of its parts, a part
            // instance contributes itself, and any other node contributes nothing.
            var parts = bakeNodes.SelectMany(node => node is IModelInstanceDataModel model ? (IEnumerable<IPartInstanceDataModel>)model.Parts : node is IPartInstanceDataModel part ? new[] { part } : Enumerable.Empty<IPartInstanceDataModel>()).ToList();
            var progressState = new DummyProgressState();
            // partCounter is zero-based; SmoothPrtData adds one for the task number, so three
            // parts give tasks 1 of 3, 2 of 3 and 3 of 3.
            for (int partCounter = 0; partCounter < parts.Count; partCounter++)
            {
                this.SmoothPrtData(parts[partCounter], progressState, partCounter, parts.Count);
            }
        }

        /// <summary>
        /// Smooths the prt data for IMeshWrapper
        /// </summary>
        /// <param name="part">PartInstance</param>
        /// <param name="progressState">Progress State</param>
        /// <param name="partCounter">Task id</param>
        /// <param name="numParts">Number of tasks</param>
        private void SmoothPrtData(IPartInstanceDataModel part, IProgressState progressState, int partCounter, int numParts)
        {
            // A missing wrapper or one that is not an IMeshWrapper becomes null through the 'as'
            // cast, and the part is skipped.
            var meshWrapper = (this.projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(part.InventoryPart)) as Common.Interfaces.Asset.IMeshWrapper;

            if (meshWrapper == null)
            {
                return;
            }

            // Parts with neither one-sided nor two-sided self-shadow coefficients have nothing to
            // smooth.
            if (meshWrapper.Mesh.PrtData.SelfShadowCoeffs == null && meshWrapper.Mesh.TwoSidedPrtData.SelfShadowCoeffs == null)
            {
                return;
            }

            // The BeenSmoothed flag on the two-sided data marks a finished mesh. It is set on the
            // cloned mesh that the new stored wrapper is built from, so that mesh is not smoothed
            // a second time.
            if (!meshWrapper.Mesh.TwoSidedPrtData.BeenSmoothed)
            {
                // use a clone of the mesh for smoothing
                // Or else it would modify the GuidHashedAssetHandle
                meshWrapper = (Common.Interfaces.Asset.IMeshWrapper)meshWrapper.Clone();

                string taskName = string.Format(global::Daldarix.LocalizationResources.ManipulateResources.ManipulateResource.PrtManager_Smoothing_Rays_ProgressState, part.InventoryPart.Name, meshWrapper.Mesh.Vertices.Count);
                using (progressState.CreateTask(partCounter + 1, numParts, taskName))
                {
                    // The shadow fix applies only to non-procedural parts, using the two-sided
                    // variant when two-sided coefficients exist and the one-sided variant
                    // otherwise.
                    if (!(part.InventoryPart.AssetHandle is ProceduralMeshHandle))
                    {
                        if (meshWrapper.Mesh.TwoSidedPrtData.SelfShadowCoeffs != null)
                        {
                            MeshOperator.FixTwoSidedShadowProblem(meshWrapper.Mesh);
                        }
                        else
                        {
                            MeshOperator.FixShadowProblem(meshWrapper.Mesh);
                        }
                    }
                    // Laplacian smoothing runs for every part that reaches this point, procedural
                    // or not.
                    MeshOperator.LaplacianSmoothPrtCoefficients(meshWrapper.Mesh, 0.25F, 2);

                    meshWrapper.Mesh.TwoSidedPrtData.BeenSmoothed = true;

                    var direct3DMeshWrapper = new Daldarix.Common.Asset.Direct3DWrapper.MeshWrapper();
                    direct3DMeshWrapper.InitializeDirectMesh(meshWrapper.Mesh);

                    // ZeroNormals is cleared on the object returned by Clone, not on the part's
                    // own MeshOperations.
                    var meshOperations = (MeshOperations)part.InventoryPart.MeshOperations.Clone();
                    meshOperations.ZeroNormals = false;

                    direct3DMeshWrapper.ApplyMeshOperations(meshOperations);
                    direct3DMeshWrapper.ApplyMeshSettings(part.InventoryPart.MeshSettings);

                    // Replaces the stored wrapper, so later lookups for this inventory part return
                    // the smoothed Direct3D mesh.
                    this.projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(part.InventoryPart, direct3DMeshWrapper);
                }
            }
        }
    }
}
