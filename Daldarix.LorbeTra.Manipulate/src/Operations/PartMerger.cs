/*
 * Merges part instances into new parts that each carry one combined mesh, working either on a
 * caller's selection or on the eligible parts of a model grouped by visibility and material.
 * MergeAllPartsByMaterial sorts parts into buckets, passes each bucket to the private MergeParts,
 * and then prunes parts left with no mesh and no children. MergeParts picks a parent and has
 * CreateMergedMesh bake each part's transform, relative to that parent, into one mesh. Inside one
 * composite undo command it then removes the originals with their animations, drops inventory
 * parts nothing uses any more, registers a new inventory part and instance, and re-targets
 * affected decals. The name bookkeeping in _allPartNodes carries over between merges made by the
 * same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Asset.Asset;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.ManipulateResources;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Interfaces.Draw;

namespace Daldarix.LorbeTra.Manipulate.Operations
{
    public class PartMerger : IPartMerger
    {
        private static readonly ILog Log = LogManager.GetLogger();

        private readonly IDataProvider dataProvider;
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IChanger changer;
        private readonly IUserSettings _userSettings;
        private readonly IObjectNameManager _objectNameManager;

        /// <summary>
        /// Handed to the name manager on every merge together with the candidate name; being an
        /// instance field, its contents persist between merges made by the same PartMerger.
        /// </summary>
        private Dictionary<string, int> _allPartNodes = new Dictionary<string, int>();
        
        public PartMerger(IDataProvider dataProvider, IUndoRedoManager undoRedoManager, IProjectPackageDataStoreProvider projectDataStoreProvider, IChanger changer, IUserSettings userSettings, IObjectNameManager objectNameManager)
        {
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.changer = changer;
            this.dataProvider = dataProvider;
            this.undoRedoManager = undoRedoManager;
            _userSettings = userSettings;
            _objectNameManager = objectNameManager;
            _allPartNodes.Clear();
        }
        
        /// <summary>
        /// First half of the bucket key, keeping visible and hidden parts in separate merges;
        /// GetLabel turns it into text for the debug log line.
        /// </summary>
        private enum AppearanceGroupingMergeSets
        {
            Visible,
            Hidden,
            VisibleDecal,
            HiddenDecal
        }

        public void MergeAllPartsByMaterial(IModelInstanceDataModel model, IProgressState progressState)
        {
            // Created once per call, so every part whose material is null falls into a single
            // bucket per visibility, and this name appears in the log for it.
            var noMaterialOrDecal = new InventoryMaterialDataModel { Name = "(No material)" };
            var materials = new Dictionary<(AppearanceGroupingMergeSets, IInventoryMaterialDataModel), List<IPartInstanceDataModel>>();

            foreach (var part in model.Parts)
            {
                // Only parts with a parent, an inventory part and no decal are bucketed; the rest
                // can still be merged as descendants of a bucketed part.
                if (part.Parent == null || part.InventoryPart == null || part.DecalPresent) continue;

                var material = part.Material ?? noMaterialOrDecal;

                var group = part.VisibleResolved ? AppearanceGroupingMergeSets.Visible : AppearanceGroupingMergeSets.Hidden; 
                // The key compares the material object itself, so parts share a bucket only when
                // they share the same material instance; e.g. three visible parts and one hidden
                // part all using material M give two merges, one of three parts and one of one
                // part.
                var key = (group, material);
                if (!materials.TryGetValue(key, out var previousParts))
                {
                    previousParts = new List<IPartInstanceDataModel>();
                    materials[key] = previousParts;
                }

                previousParts.Add(part);
            }

            // Parts that belong to a group are merged only with their own group, never as a
            // descendant of a part in another group.
            var mergedSeparately = new HashSet<IPartInstanceDataModel>(materials.Values.SelectMany(v => v));
            // autoFindParent is false here, so each bucket's merged part goes under the model's
            // first root joint. Descendants outside any bucket, such as decal parts or nodes
            // without an inventory part, are pulled into the merge of their nearest bucketed
            // ancestor.
            foreach (var pair in materials)
            {
                MergeAndLog(pair.Value, GetLabel(pair.Key.Item1), pair.Key.Item2.Name, progressState, mergedSeparately);
            }


            List<IPartInstanceDataModel> emptyParts;
            // Removing a mesh-less leaf can leave its parent childless, so the scan repeats until
            // a pass finds nothing; e.g. a chain A→B of nodes without inventory parts needs two
            // passes, removing B and then A.
            do
            {
                emptyParts = model.Parts.Where(p => p.InventoryPart == null && !p.GetChildJoints().Any()).ToList();
                foreach (var previousPart in emptyParts)
                {
                    DeleteAnimationsForPart(previousPart);
                    undoRedoManager.RemoveReference(model, "Parts", previousPart);
                }
            } while (emptyParts.Any());
        }

        /// <summary>
        /// The material name doubles as the requested name, which only survives when
        /// UseOldPartNamingOnImport is set.
        /// </summary>
        private void MergeAndLog(List<IPartInstanceDataModel> parts, string groupLabel, string materialName, IProgressState progressState,
            ISet<IPartInstanceDataModel> mergedSeparately)
        {
            Log.Debug($"Merging {parts.Count} {groupLabel} Parts with material {materialName}.");
            MergeParts(parts, materialName, false, progressState, mergedSeparately);
        }

        private string GetLabel(AppearanceGroupingMergeSets group)
        {
            switch (group)
            {
                case AppearanceGroupingMergeSets.Visible:
                    return "Visible (no decal)";
                case AppearanceGroupingMergeSets.Hidden:
                    return "Hidden (no decal)";
                case AppearanceGroupingMergeSets.VisibleDecal:
                    return "Visible (with decal)";
                case AppearanceGroupingMergeSets.HiddenDecal:
                    return "Hidden (with decal)";

            }

            // Reached only for a value outside the four declared members.
            return "Unknown";
        }

        /// <summary>
        /// The skip set is empty, so every descendant of each given part is merged in as well.
        /// </summary>
        public void MergeParts(IEnumerable<IPartInstanceDataModel> partsToMerge, string newName, bool autoFindParent,
            IProgressState progressState)
        {
            MergeParts(partsToMerge, newName, autoFindParent, progressState, new HashSet<IPartInstanceDataModel>());
        }

        private void MergeParts(IEnumerable<IPartInstanceDataModel> partsToMerge, string newName, bool autoFindParent,
            IProgressState progressState, ISet<IPartInstanceDataModel> mergedSeparately)
        {
            using (progressState.CreateTask(1.0f, ManipulateResource.PartMerger_Preparing_data_for_part_merging_ProgressState))
            {
                // Materialises the sequence once so it can be enumerated repeatedly. The order
                // matters only for which entry ends up last in the flattened list, and so for
                // which values the merged part inherits.
                partsToMerge = partsToMerge.Reverse().ToList();
            
                // Find the lowest common ancestor.
                var firstPart = partsToMerge.FirstOrDefault();
                // The queue holds the first part's ancestors, nearest first. Each part then
                // dequeues from the front until the head is one of its own ancestors. Because
                // ancestors form a chain, everything behind a shared ancestor is shared too, so
                // the head ends up as the lowest common ancestor. Example: with ancestors B, A,
                // Root and a second part under A, B is dropped and A stays at the head. With no
                // shared ancestor the queue empties.
                var parents = new Queue<IPositionableDataModel>(FlattenParentsBottomUp(firstPart));
                var flattenedPartsToMerge = new List<IPartInstanceDataModel>();
            
                foreach (var part in partsToMerge)
                {
                    while (parents.Any() && !FlattenParentsBottomUp(part).Contains(parents.Peek()))
                    {
                        parents.Dequeue();
                    }

                    // Descendants are merged too. A part and its child can both be selected, so
                    // the same part can appear twice; Distinct below removes the duplicates.
                    // Descendants in mergedSeparately, and their subtrees, are left to their own merge.
                    flattenedPartsToMerge.AddRange(FlattenChildrenBottomUp(part, mergedSeparately));
                    // The part is added after all of its descendants.
                    flattenedPartsToMerge.Add(part);
                }
            
                // Create a single, so-called 'merged' model.
                IPositionableDataModel mergedParent = null;
                // With autoFindParent the merged part goes under the lowest common ancestor.
                // Otherwise it goes under the first root joint of the first (reversed) part's
                // model, wherever the parts sit.
                if (autoFindParent)
                {
                    if (parents.Any())
                    {
                        mergedParent = parents.Peek();
                    }	
                }
                else
                {
                    mergedParent = partsToMerge.First().Model.GetRootJoints().FirstOrDefault();
                }

                // A null parent also makes CreateMergedMesh fold in every ancestor up to the top
                // of the hierarchy, and the merged part is created with no parent.
                if (mergedParent == null)
                {
                    Log.Warn("No parent could be found; putting them under the model root!");
                }

                // Distinct keeps each part's first occurrence. Without it, a descendant shared by
                // overlapping selections would be added to the mesh twice and deleted twice.
                flattenedPartsToMerge = flattenedPartsToMerge.Distinct().ToList();
            
                // Built before the composite command starts, while the original parts and their
                // hierarchy are still in place.
                var mergedMesh = CreateMergedMesh(flattenedPartsToMerge, mergedParent);

                using (undoRedoManager.BeginCompositeCommand())
                {
                    // Gather required information and delete the original parts.
                    IModelInstanceDataModel model = null;
                    IInventoryMaterialDataModel material = null;
                    string importedMaterialName = null;
                    var visible = true;
                    var modelDrawState = new ModelDrawState();
                    // Model, visibility and imported material name come from the last entry of the
                    // flattened list, and material from the last entry that has one. When no given
                    // part is another's descendant, that last entry is the first part of the
                    // caller's sequence, because of the reversal.
                    foreach (var part in flattenedPartsToMerge)
                    {
                        model = part.Model;
                        visible = part.VisibleResolved;
                        if (part.Material != null)
                        {
                            material = part.Material;
                        }

                        importedMaterialName = part.ImportedMaterialName;
                        DeleteAnimationsForPart(part);
                        changer.RemoveReference(part.Model, "Parts", part);
                    }
                    // Create the new part, and add it to the merged part's model's parts.
                var partsInUse = dataProvider.Project.Worlds.SelectMany(w => w.Traverse().OfType<IPartInstanceDataModel>()).Select(p => p.InventoryPart).Where(ip=>ip != null);
                    
                // Except evaluates partsInUse when this loop starts, after the originals were
                // detached, so an inventory part still used anywhere in any world is kept. Except
                // also yields each inventory part once, even when several merged parts shared it.
                var unusedParts = flattenedPartsToMerge.Select(p => p.InventoryPart).Where(ip => ip != null).Except(partsInUse);
                foreach (var part in unusedParts)
                {
                    changer.RemoveReference(dataProvider.Project.Inventory, "Parts", part);
                    if (projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(part))
                    {
                        projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.Flush(part);
                    }
                    if (projectDataStoreProvider.ProjectDataStore.ThumbnailStore.ContainsKey(part))
                    {
                        projectDataStoreProvider.ProjectDataStore.ThumbnailStore.Flush(part);
                    }
                }


                // Gets a fresh mesh handle and draw state. The mesh is stored below only when the
                // merged mesh has both faces and vertices; otherwise nothing is stored for this
                // handle here.
                var inventoryPart = new InventoryPartDataModel
                {
                    Active = true,
                    AssetHandle = new PackagedMeshHandle(),
                    ModelDrawState = modelDrawState,
                    MeshSettings = new MeshSettings()
                };
                changer.AddReference(dataProvider.Project.Inventory, "Parts", inventoryPart);


                if (mergedMesh.HasFaces && mergedMesh.HasVertices)
                {
                    IMeshWrapper meshWrapper = new MeshWrapper();
                    meshWrapper.InitializeDirectMesh(mergedMesh);
                    var meshInstanceInfo = new MeshInstanceInfo(meshWrapper.Mesh);

                    // The asset store is keyed by the handle and the wrapper store by the
                    // inventory part, the same key that CreateMergedMesh and the cleanup above
                    // look up.
                    projectDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(inventoryPart.AssetHandle, meshInstanceInfo);
                    projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(inventoryPart, meshWrapper);
                }

                //Sort out naming
                newName = _userSettings.UseOldPartNamingOnImport ? newName : CommonResource.C_Part;
                // The setting chooses between the caller's name and the generic part name. The
                // name manager then derives the final name from that choice and _allPartNodes.
                newName = _objectNameManager.CreateName(newName, _allPartNodes);
                var mergedPart = new PartInstanceDataModel
                {
                    Name = newName,
                    InventoryPart = inventoryPart,
                    Visible = visible,
                    Model = model,
                    Material = material,
                    Parent = mergedParent,
                    ImportedMaterialName = importedMaterialName
                };
                // Added through undoRedoManager rather than changer, but still inside the
                // composite command opened above.
                undoRedoManager.AddReference(model, "Parts", mergedPart);


                // Update affected decals.
                var fixTheseDecals = new HashSet<IPartInstanceDataModel>(flattenedPartsToMerge);
                var allDecals = dataProvider.Project.Worlds.SelectMany(w => w.ModelSets)
                                             .Where(ms => ms.Models.Any(m => m == model)).SelectMany(ms => ms.Decals);
                foreach (var decal in allDecals)
                {
                    if (fixTheseDecals.Contains(decal.Part))
                    {
                        // Transform the decal.
                        var existingToWorld = (decal.Part.GetMeshWorldMatrix());
                        var newToWorld = ((IPartInstanceDataModel)mergedPart).GetMeshWorldMatrix();
                        var worldToNew = newToWorld.Invert();
                        // Re-expresses the projection relative to the merged part's mesh by
                        // combining the old mesh world matrix with the inverse of the new one. For
                        // example, if the merged part's mesh world matrix is identity, its inverse
                        // is identity and difference equals the old part's mesh world matrix.
                        var difference = existingToWorld * worldToNew;

                        changer.ChangeProperty(decal, "LocalSpaceProjection", decal.LocalSpaceProjection * difference);

                        // Change the decal's part.
                        changer.ChangeProperty(decal, "Part", mergedPart);
                    }

                    
                    // Check if the decal has part variants set.  If so replace the old with the new one if in the merged set.
                    for (var index=0;index<decal.OtherPartVariants.Count(); index++)
                    {
                        // Count() is re-evaluated on each pass. Removing and then inserting at the
                        // same index keeps the count unchanged and leaves the merged part in the
                        // replaced variant's slot.
                        var partVariant = decal.OtherPartVariants.ElementAtOrDefault(index);
                        if (partVariant != null && fixTheseDecals.Contains(partVariant))
                        {
                            changer.RemoveReference(decal, "OtherPartVariants", index);
                            changer.InsertReference(decal, "OtherPartVariants", mergedPart, index);
                        }
                    }
                }

                // The parent, either the lowest common ancestor or the model's root joint, is
                // renamed to the merged-parts resource name.
                if (mergedParent != null)
                {
                    changer.ChangeProperty(mergedParent, "Name", CommonResource.C_MergedParts);
                }
            }
            }
        }

        /// <summary>
        /// Parts without an inventory part, or without a mesh wrapper in the store, add nothing
        /// here, though MergeParts still deletes them. Each contributing mesh is cloned, and all
        /// edits work on the clone rather than the stored mesh.
        /// </summary>
        private Mesh CreateMergedMesh(IEnumerable<IPartInstanceDataModel> flattenedPartsToMerge,
            IPositionableDataModel parent)
        {
            var mergedMesh = new Mesh();
            foreach (var part in flattenedPartsToMerge)
            {
                var i = part.InventoryPart;
                if (i == null)
                {
                    continue;
                }
                
                IMeshWrapper iMeshWrapper = 
                    projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(i) 
                        ? projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(i) as IMeshWrapper
                        : null;

                if (iMeshWrapper != null)
                {
                    IMesh meshToMerge = (IMesh) ((ICloneable) iMeshWrapper.Mesh).Clone();

                    // Make this part symmetric if it's flagged to be so.
                    if (iMeshWrapper.ForceSymmetry)
                    {
                        // A copy is mirrored with the plane's flip matrix and appended, so the
                        // merged mesh receives both halves.
                        var symmetricHalf = (IMesh) ((ICloneable) meshToMerge).Clone();
                        symmetricHalf.Transform(iMeshWrapper.ForcedSymmetricPlane.BuildFlipMatrix());
                        MeshCombiner.Assimilate(meshToMerge, symmetricHalf);
                    }

                    // Ensure that there are texture coordinates.
                    if (iMeshWrapper.TextureCoordinateMappingSet.HasChannelData(TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel))
                    {
                        // Runs only when the diffuse mapping channel has data, and builds the
                        // coordinates from that channel's mapping.
                        MeshOperator.BuildTextureCoordinates(meshToMerge,
                            iMeshWrapper.TextureCoordinateMappingSet.GetChannel(
                                iMeshWrapper.TextureCoordinateMappingSet.GetChannelData(
                                    TextureCoordinateChannel.DiffuseSurfaceTextureCoordinateChannel)));
                    }

                    // Prepare the transformation to rotate this thing.
                    var stack = new Stack<Matrix34>();
                    // The part's own position times its mesh offset goes in first, then each
                    // ancestor's position up to, but not including, parent. A stack enumerates
                    // newest first, so the product starts at the ancestor nearest parent. Example:
                    // part P under A under parent gives A.Position × (P.Position × P.MeshOffset).
                    // Despite the name, toWorld is relative to parent, and it reaches the top of
                    // the hierarchy when parent is null or not an ancestor.
                    stack.Push(part.Position * part.MeshOffset);
                    for (var p = part.Parent; p != parent && p != null; p = p.Parent)
                    {
                        stack.Push(p.Position);
                    }

                    Matrix34 toWorld = Matrix34.Identity;
                    foreach (var c in stack)
                    {
                        toWorld *= c;
                    }

                    // A negative determinant means the transform mirrors geometry; that fact is
                    // passed to TranslateMesh along with the matrix.
                    MeshTranslator.TranslateMesh(meshToMerge, toWorld, toWorld.CalculateDeterminant() < 0);

                    MeshCombiner.Assimilate(mergedMesh, meshToMerge);
                }
            }

            return mergedMesh;
        }

        /// <summary>
        /// Despite the name, each child is yielded before its own descendants (depth-first,
        /// pre-order). A child in skip is neither yielded nor walked. The method is lazy, so it
        /// runs when AddRange consumes it.
        /// </summary>
        IEnumerable<IPartInstanceDataModel> FlattenChildrenBottomUp(IPartInstanceDataModel part, ISet<IPartInstanceDataModel> skip)
        {
            foreach (var child in part.GetChildJoints())
            {
                if (skip.Contains(child)) continue;
                yield return child;
                foreach (var c in FlattenChildrenBottomUp(child, skip))
                {
                    yield return c;
                }
            }
        }

        /// <summary>
        /// Yields ancestors nearest first, excluding the part itself; the common-ancestor queue in
        /// MergeParts relies on this order.
        /// </summary>
        IEnumerable<IPositionableDataModel> FlattenParentsBottomUp(IPositionableDataModel part)
        {
            for (var parent = part.Parent; parent != null; parent = parent.Parent)
            {
                yield return parent;
            }
        }

        /// <summary>
        /// The list is copied with ToList because the removals change part.Animations. An animation
        /// with a parent is removed from that parent. One without a parent is removed from the
        /// first animation set, in any world, that contains it, if there is one. Each animation is
        /// finally removed from the part, all within one composite command.
        /// </summary>
        private void DeleteAnimationsForPart(IPartInstanceDataModel part)
        {
            using (undoRedoManager.BeginCompositeCommand())
            {
                foreach (var animation in part.Animations.ToList())
                {
                    var animParent = animation.Parent;
                    if (animParent != null)
                    {
                        undoRedoManager.RemoveReference(animParent, "Animations",
                            animation);
                    }
                    else
                    {
                        //Incoming animation may not be in an animation set yet
                        foreach (var animSet in dataProvider.Project.Worlds
                                                             .SelectMany(x => x.AnimationSets).ToList())
                        {
                            if (!animSet.Animations.Contains(animation))
                            {
                                continue;
                            }
                            undoRedoManager.RemoveReference(animSet, "Animations", animation);
                            break;
                        }
                    }

                    undoRedoManager.RemoveReference(part, "Animations", animation);
                }
            }
        }
    }
}
