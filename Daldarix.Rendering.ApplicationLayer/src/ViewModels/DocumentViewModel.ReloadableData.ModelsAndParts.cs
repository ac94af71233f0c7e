using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Material;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Import.Processors;
using Daldarix.Common.Interfaces.Import;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    public partial class DocumentViewModel
    {
        public partial class ReloadableData
        {
            /// <summary>
            /// Brings the model in line with its re-read source file, in the open undo step: parts
            /// new in the file are added under the parts that hold them (parents first), parts the
            /// file still has take its new geometry and, where the user has not edited their
            /// appearance, its new appearance, and parts whose nodes the file no longer has are
            /// removed along with groups left empty.
            /// </summary>
            private void ModifyModelsAndParts(LiveUpdateRequestResults result, IUndoRedoManager undoRedoManager,
                IProjectPackageDataStoreProvider projectPackageDataStoreProvider, IAssetWrapperBuilder assetWrapperBuilder, IDataProvider dataProvider,
                IProjectAssetAcquisitionManager projectAssetAcquisitionManager, IImportSession importSession, DocumentViewModel docViewModel,
                IAnimationDataProvider animationDataProvider, IMaterialManager materialManager, IProjectCurrents projectCurrents)
            {
                var model = result.Model;
                var inventory = dataProvider.Project.Inventory;

                foreach (var duplicate in result.DupSceneNodes.Where(d => d.Value.Count > 1))
                {
                    logger.Warn($"LiveUpdate: {duplicate.Value.Count} parts of \"{model.Name}\" come from the same node {duplicate.Key}; each of them is updated from it.");
                }

                // New parts: a part is added once the new part holding it is in the model.
                var newParts = result.NewParts.Where(p => p.Value.IsNewPart).Select(p => p.Key).ToList();
                var addedParts = new HashSet<IPartInstanceDataModel>();
                while (addedParts.Count < newParts.Count)
                {
                    var readyParts = newParts.Where(part => !addedParts.Contains(part)
                        && !(part.Parent is IPartInstanceDataModel parent && newParts.Contains(parent) && !addedParts.Contains(parent))).ToList();
                    if (!readyParts.Any())
                    {
                        break;
                    }

                    foreach (var part in readyParts)
                    {
                        if (part.Material != null && !inventory.Materials.Contains(part.Material))
                        {
                            ImportMaterial(part.Material, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);
                        }

                        AddGeometry(part.InventoryPart, result.NewParts[part].NewMesh, undoRedoManager, projectPackageDataStoreProvider, assetWrapperBuilder, inventory);
                        undoRedoManager.AddReference(model, nameof(IModelInstanceDataModel.Parts), part);
                        addedParts.Add(part);
                    }
                }

                // Parts the file still has.
                foreach (var pair in result.NewParts.Where(p => !p.Value.IsNewPart))
                {
                    var part = pair.Key;
                    var newPart = pair.Value.NewPartNode;

                    if (pair.Value.NewMesh != null && newPart.InventoryPart != null && newPart.InventoryPart != part.InventoryPart)
                    {
                        var oldInventoryPart = part.InventoryPart;
                        AddGeometry(newPart.InventoryPart, pair.Value.NewMesh, undoRedoManager, projectPackageDataStoreProvider, assetWrapperBuilder, inventory);
                        undoRedoManager.ChangeProperty(part, nameof(IPartInstanceDataModel.InventoryPart), newPart.InventoryPart);

                        if (oldInventoryPart != null && !oldInventoryPart.FindReferencingPartInstances(dataProvider.Project).Any())
                        {
                            undoRedoManager.RemoveReference(inventory, nameof(IInventoryDataModel.Parts), oldInventoryPart);
                        }
                    }

                    if (newPart.Material != null && newPart.Material != part.Material && (part.Material == null || part.Material.CanBeLiveUpdated))
                    {
                        if (!inventory.Materials.Contains(newPart.Material))
                        {
                            ImportMaterial(newPart.Material, projectAssetAcquisitionManager, importSession, undoRedoManager, dataProvider);
                        }
                        undoRedoManager.ChangeProperty(part, nameof(IPartInstanceDataModel.Material), newPart.Material);
                    }
                }

                // Parts none of whose nodes the file has any more.
                var keptParts = new HashSet<IPartInstanceDataModel>(result.NewParts.Keys);
                foreach (var found in result.ExistingSceneNodes.Where(n => n.Value.Found))
                {
                    keptParts.Add(found.Value.PartInstance);
                }

                var removedParts = new List<IPartInstanceDataModel>();
                foreach (var lost in result.ExistingSceneNodes.Where(n => !n.Value.Found))
                {
                    var lostParts = result.DupSceneNodes.TryGetValue(lost.Key, out var duplicates)
                        ? duplicates.Select(d => d.PartInstance)
                        : new[] { lost.Value.PartInstance };
                    foreach (var part in lostParts.Where(p => !keptParts.Contains(p)))
                    {
                        DeletePartInstanceRecursive(part, model, undoRedoManager, removedParts);
                    }
                }

                // Appearances and textures read again from the file that equal ones already in
                // the project become one.
                materialManager.UnifyIdenticalMaterials();
                materialManager.UnifyIdenticalTextures();
            }

            /// <summary>
            /// Puts the inventory part in the project's inventory and stores its new mesh, so the
            /// parts using it draw the new geometry.
            /// </summary>
            private void AddGeometry(IInventoryPartDataModel inventoryPart, MeshInstanceInfo mesh, IUndoRedoManager undoRedoManager,
                IProjectPackageDataStoreProvider projectPackageDataStoreProvider, IAssetWrapperBuilder assetWrapperBuilder, IInventoryDataModel inventory)
            {
                if (inventoryPart == null)
                {
                    return;
                }

                if (mesh != null)
                {
                    projectPackageDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(inventoryPart.AssetHandle, mesh);
                    projectPackageDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(inventoryPart, assetWrapperBuilder.BuildAssetWrapper(inventoryPart, mesh, false));
                }

                if (!inventory.Parts.Contains(inventoryPart))
                {
                    undoRedoManager.AddReference(inventory, nameof(IInventoryDataModel.Parts), inventoryPart);
                }
            }
        }
    }
}
