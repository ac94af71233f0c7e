/*
 * Computes bounding boxes for models, parts, patterns and model sets, creates inventory parts, and
 * merges several model instances into one. Bounding boxes are built in two ways. Model space boxes
 * take each part's mesh asset box, move it by the part's mesh model matrix and keep the axis
 * aligned hull. World space boxes transform every mesh vertex by the part's mesh world matrix
 * through Compute3DBoundingBox. Accumulation starts from SetAccumulationStartValues, and the code
 * treats an IsInverted box as meaning nothing has been collected yet; most part loops return a
 * zero box at the origin when no part had a mesh. Mesh lookup always goes through
 * GetMeshAssetOfPart, and project edits run inside undo/redo composite commands.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Manipulate;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Project.Base;

namespace Daldarix.Common.DataModel.Manage
{
    public class ModelHelpers : IModelHelpers
    {
        /// <summary>
        /// Read only by MergeModelsByInstances, which uses it to find the deletion manager.
        /// </summary>
        readonly IDocumentBaseContext _documentContext;
        readonly IDataProvider dataProvider;
        readonly IUndoRedoManager undoRedoManager;
        readonly IPositionChanger positionChanger;
        /// <summary>
        /// Used only to check that merged instances are the undo/redo provider's own objects.
        /// </summary>
        readonly IUndoRedoDataProvider undoRedoDataProvider;
        readonly IAssetAccessor assetAccessor;
        readonly IAnimationAssetAccessor animationAssetAccessor;
        readonly IObjectNameManager objectNameManager;

        /// <summary>
        /// Exposed to callers through TurntableBufferPercentage.
        /// </summary>
        private const float TURNTABLE_BUFFER_PERCENTAGE = 1.1f;

        public ModelHelpers(IDocumentBaseContext documentContext, IDataProvider dataProvider,
            IUndoRedoManager undoRedoManager, IUndoRedoDataProvider undoRedoDataProvider,
            IAnimationAssetAccessor animationAssetAccessor, IPositionChanger positionChanger,
            IAssetAccessor assetAccessor, IObjectNameManager objectNameManager)
        {
            _documentContext = documentContext;
            this.dataProvider = dataProvider;
            this.assetAccessor = assetAccessor;
            this.positionChanger = positionChanger;
            this.animationAssetAccessor = animationAssetAccessor;
            this.undoRedoDataProvider = undoRedoDataProvider;
            this.undoRedoManager = undoRedoManager;
            this.objectNameManager = objectNameManager;
        }

        public float TurntableBufferPercentage { get { return TURNTABLE_BUFFER_PERCENTAGE; } }

        /// <summary>
        /// Parts are named "&lt;name&gt;: Part n", counting from 1 because of the pre-increment;
        /// for example, name "Gear" with two meshes gives "Gear: Part 1" and "Gear: Part 2". Each
        /// part is added to the project inventory's "Parts" collection through the undo manager
        /// inside one composite command. An empty input returns an empty list.
        /// </summary>
        public List<IInventoryPartDataModel> CreateInventoryParts(string name, IEnumerable<MeshConstructionInfo> meshHandlesAndSettings)
        {
            using (undoRedoManager.BeginCompositeCommand())
            {
                var inventoryPartDataModels = new List<IInventoryPartDataModel>();
                var partNumber = 0;
                foreach (var meshHandleAndSetting in meshHandlesAndSettings)
                {
                    var inventoryPartDataModel = new InventoryPartDataModel() { Name = string.Format("{0}: Part {1}", name, ++partNumber), AssetHandle = meshHandleAndSetting.MeshHandle, MeshSettings = meshHandleAndSetting.MeshSettings };
                    undoRedoManager.AddReference(dataProvider.Project.Inventory, "Parts", inventoryPartDataModel);
                    inventoryPartDataModels.Add(inventoryPartDataModel);
                }
                return inventoryPartDataModels;
            }
        }

        /// <summary>
        /// Computes the entire bounding box of all model level parts in model space
        /// </summary>
        public AxisAlignedBoundingBox GetModelModelSpaceBoundingBox(IModelInstanceDataModel modelInstance)
        {
            // A null model gives a zero-size box at the origin, not an inverted accumulator.
            if (modelInstance == null)
                return new AxisAlignedBoundingBox(Float3.Origin, Float3.Origin);

            return GetModelSpaceBoundingBoxOfParts(modelInstance.Parts);
        }

        /// <summary>
        /// Computes the entire bounding box of all model level parts in world space.
        /// </summary>
        public OrientedBox GetModelInstanceWorldSpaceBoundingBox(IModelInstanceDataModel modelInstance)
        {
            var modelSpaceBoundingBox = GetModelModelSpaceBoundingBox(modelInstance);
            return new OrientedBox(modelSpaceBoundingBox, modelInstance.GetWorldMatrix());
        }

        /// <summary>
        /// Computes the entire bounding box of all models of the pattern in world space
        /// </summary>
        public OrientedBox GetPatternInstanceWorldSpaceBoundingBox(IPatternInstanceDm patternInstance)
        {
            // Start values leave the box inverted, so an empty pattern returns it unchanged.
            var modelSpaceBoundingBox = new AxisAlignedBoundingBox();
            modelSpaceBoundingBox.SetAccumulationStartValues();

            foreach (var model in patternInstance.Models)
            {
                var modelSpaceBoundingBoxForChild = GetModelModelSpaceBoundingBox(model);
                // Multiplying the model's world matrix by the inverse of its parent's world matrix
                // gives the model's transform relative to its parent. The last line then uses the
                // pattern's world matrix for the whole box.
                var modelSpaceBoundingBoxForChildInPatternSpace = new OrientedBox(modelSpaceBoundingBoxForChild, model.GetWorldMatrix() * model.GetParentWorldMatrix().Invert());
                // The first model's box replaces the inverted accumulator instead of being unioned
                // into it.
                if (modelSpaceBoundingBox.IsInverted())
                    modelSpaceBoundingBox = modelSpaceBoundingBoxForChildInPatternSpace.GetBoundingBox();
                else
                    modelSpaceBoundingBox.Union(modelSpaceBoundingBoxForChildInPatternSpace.GetBoundingBox());
            }

            return new OrientedBox(modelSpaceBoundingBox, patternInstance.GetWorldMatrix());
        }

        /// <summary>
        /// Computes the bounding box of all model level parts in world space.
        /// </summary>
        public OrientedBox GetPartInstanceWorldSpaceBoundingBox(IPartInstanceDataModel partInstance,
            JointTypes[] skippableChildJointTypes = null)
        {
            // The box covers the part and all its descendants and is computed in model space. It
            // is then paired with the owning model's world matrix, not the part's.
            var worldSpaceBoundingBox = GetModelSpaceBoundingBoxOfParts(partInstance.FindAllRecursiveChildPartsAndSelf(),
                skippableChildJointTypes);
            return new OrientedBox(worldSpaceBoundingBox, partInstance.Model.GetWorldMatrix());
        }

        /// <summary>
        /// Models get the model-space box with the model's world matrix. Parts get the vertex-based
        /// world box from Get3DWorldSpacePartBoundingBox. Any other type gets a default box with
        /// the identity matrix.
        /// </summary>
        public OrientedBox GetInstanceWorldSpaceBoundingBox<T>(T instance)
        {
            var modelInstance = instance as IModelInstanceDataModel;
            if (modelInstance != null)
                return GetModelInstanceWorldSpaceBoundingBox(modelInstance);

            var partInstance = instance as IPartInstanceDataModel;
            if (partInstance != null)
                return Get3DWorldSpacePartBoundingBox(partInstance);

            return new OrientedBox(new AxisAlignedBoundingBox(), Matrix34.Identity);
        }

        /// <summary>
        /// Computes the entire bounding box of all model level parts in world space, center is the bounding box center
        /// </summary>
        public AxisAlignedBoundingBox Get3DWorldModelAxisBoundingBox(IModelInstanceDataModel modelInstance)
        {
            if (modelInstance == null)
                return new AxisAlignedBoundingBox(Float3.Origin, Float3.Origin);

            // Unlike GetModelModelSpaceBoundingBox, this transforms every vertex into world space,
            // so the box is tighter but costs a pass over all vertices.
            return GetWorldSpaceBoundingBoxOfParts(modelInstance.Parts);
        }

        public OrientedBox Get3DWorldSpaceModelBoundingBox(IModelInstanceDataModel modelInstance)
        {
            var worldSpaceBoundingBox = Get3DWorldModelAxisBoundingBox(modelInstance);
            // The world-space box is paired with a pure translation to its own center.
            return new OrientedBox(worldSpaceBoundingBox, Matrix34.Translation(worldSpaceBoundingBox.GetCenter()));
        }

        public OrientedBox Get3DWorldSpacePartBoundingBox(IPartInstanceDataModel partInstance)
        {
            var worldSpaceBoundingBox = GetWorldSpaceBoundingBoxOfParts(partInstance.FindAllRecursiveChildPartsAndSelf());
            return new OrientedBox(worldSpaceBoundingBox, Matrix34.Translation(worldSpaceBoundingBox.GetCenter()));
        }

        /// <summary>
        /// Computes the bounding box of several parts in the same model space
        /// </summary>
        /// <param name="parts"></param>
        /// <param name="skippableJointTypes">If a part has a parent part of this type, we skip it</param>
        public AxisAlignedBoundingBox GetModelSpaceBoundingBoxOfParts(IEnumerable<IPartInstanceDataModel> parts, JointTypes[] skippableJointTypes = null)
        {
            // The flag separates "no part had a mesh" from an accumulated box, so that case
            // returns a zero box at the origin.
            var boundingBox = new AxisAlignedBoundingBox();
            boundingBox.SetAccumulationStartValues();
            var boundingBoxCreated = false;

            foreach (IPartInstanceDataModel joint in parts)
            {
                var meshWrapper = GetMeshAssetOfPart(joint.InventoryPart);
                if (meshWrapper != null && meshWrapper.HasMesh())
                {
                    // A part is skipped only when its parent is a part instance whose JointType is
                    // in the array. Parts whose parent is not a part instance, and all parts when
                    // the array is null, are kept.
                    if (joint.Parent != null && skippableJointTypes != null)
                    {
                        var parentPart = joint.Parent as IPartInstanceDataModel;
                        if (parentPart != null && Array.FindIndex(skippableJointTypes,
                                x => x == parentPart.JointType) > -1)
                            continue;
                    }

                    // The flag is set only after the skip test, so if every mesh part is skipped
                    // the zero box is returned.
                    boundingBoxCreated = true;
                    // GetBoundingBox takes the axis aligned hull of the rotated mesh box, so the
                    // result can be larger than the true vertex bounds.
                    var meshBoundingBox = new OrientedBox(meshWrapper.BoundingBox, joint.GetMeshModelMatrix());
                    if (boundingBox.IsInverted())
                        boundingBox = meshBoundingBox.GetBoundingBox();
                    else
                        boundingBox.Union(meshBoundingBox.GetBoundingBox());
                }
            }

            if (boundingBoxCreated)
                return boundingBox;
            else
                return new AxisAlignedBoundingBox(new Float3(0.0f, 0.0f, 0.0f), new Float3(0.0f, 0.0f, 0.0f));

        }

        /// <summary>
        /// This is the world-space counterpart of GetModelSpaceBoundingBoxOfParts. It has no
        /// joint-type skipping and builds each part's box from transformed vertices.
        /// </summary>
        private AxisAlignedBoundingBox GetWorldSpaceBoundingBoxOfParts(IEnumerable<IPartInstanceDataModel> parts)
        {
            var boundingBox = new AxisAlignedBoundingBox();
            boundingBox.SetAccumulationStartValues();
            var boundingBoxCreated = false;

            foreach (IPartInstanceDataModel joint in parts)
            {
                var meshWrapper = GetMeshAssetOfPart(joint.InventoryPart);
                if (meshWrapper != null && meshWrapper.HasMesh())
                {
                    boundingBoxCreated = true;
                    var meshBoundingBox = Compute3DBoundingBox(meshWrapper.Mesh, joint.GetMeshWorldMatrix());
                    // A mesh with no vertices yields an inverted box from Compute3DBoundingBox and
                    // is left out of the union.
                    if (!meshBoundingBox.IsInverted())
                    {
                        if (boundingBox.IsInverted())
                            boundingBox = meshBoundingBox;
                        boundingBox.Union(meshBoundingBox);
                    }
                }
            }

            if (boundingBoxCreated)
                return boundingBox;
            else
                return new AxisAlignedBoundingBox(new Float3(0.0f, 0.0f, 0.0f), new Float3(0.0f, 0.0f, 0.0f));
        }

        /// <summary>
        /// Returns the world space 3D BB from the model space, rawMesh geometry of the given part instance data model
        /// </summary>
        /// <param name="mesh">The mesh we want to create a bounding box around</param>
        /// <param name="mat">The transform to apply to the mesh vertices</param>
        public AxisAlignedBoundingBox Compute3DBoundingBox(IMesh mesh, Matrix34 mat)
        {
            // Each vertex is transformed; the first one seeds both min and max, and later ones
            // only widen them.
            var boundingBox = new AxisAlignedBoundingBox();
            boundingBox.SetAccumulationStartValues();
            var first = true;

            if (mesh.HasVertices)
            {
                foreach (var p in mesh.Vertices)
                {
                    var pxf = mat.Transform(p);

                    if (first)
                    {
                        first = false;
                        boundingBox.min.X = pxf.X;
                        boundingBox.max.X = pxf.X;
                        boundingBox.min.Y = pxf.Y;
                        boundingBox.max.Y = pxf.Y;
                        boundingBox.min.Z = pxf.Z;
                        boundingBox.max.Z = pxf.Z;
                    }
                    else
                    {
                        // Once min and max are seeded, min is never above max, so a coordinate
                        // can't be both below min and above max and else-if is enough. Example on
                        // X: vertices 2, 5, 1 give min=max=2, then max=5, then min=1.
                        if (pxf.X < boundingBox.min.X)
                            boundingBox.min.X = pxf.X;
                        else if (pxf.X > boundingBox.max.X)
                            boundingBox.max.X = pxf.X;

                        // Y
                        if (pxf.Y < boundingBox.min.Y)
                            boundingBox.min.Y = pxf.Y;
                        else if (pxf.Y > boundingBox.max.Y)
                            boundingBox.max.Y = pxf.Y;

                        // Z
                        if (pxf.Z < boundingBox.min.Z)
                            boundingBox.min.Z = pxf.Z;
                        else if (pxf.Z > boundingBox.max.Z)
                            boundingBox.max.Z = pxf.Z;
                    }
                }
            }
            // If the mesh has no vertices, the start values come back unchanged and callers see
            // them as inverted.
            return boundingBox;
        }

        /// <summary>Retrieves the ModelInstanceDataModel associated with the specified model component.</summary>
        /// <param name="component">An IBaseDataModel that either is an IModelInstanceDataModel or is associated with an IModelInstanceDataModel.</param>
        /// <returns>The IModelInstanceDataModel associated with the specified model component, or null if no ModelInstanceDataModel is associated.</returns>
        public IModelInstanceDataModel FindModelFromModelComponent(IBaseDataModel component)
        {
            // Only model and part instances resolve to a model. Any other type, and null (for
            // which "is" is false), returns null.
            if (component is IModelInstanceDataModel)
                return (IModelInstanceDataModel)component;
            else if (component is IPartInstanceDataModel)
                return ((IPartInstanceDataModel)component).Model;

            return null;
        }

        /// <summary>
        /// The box holds the joint's own mesh, plus either the direct children's meshes or, when
        /// includeAllDescendants is set, whole subtrees. includeAllDescendants takes precedence
        /// over includeFirstDescendants.
        /// </summary>
        public AxisAlignedBoundingBox GetJointBoundingBoxInModelSpace(IPartInstanceDataModel joint, bool includeFirstDescendants, bool includeAllDescendants)
        {
            var boundingBox = new AxisAlignedBoundingBox();
            boundingBox.SetAccumulationStartValues();

            // A null joint returns the inverted accumulator, while a joint with nothing to include
            // returns a zero box at the origin.
            if (joint == null)
                return boundingBox;

            bool boundingBoxCreated = false;
            var meshWrapper = GetMeshAssetOfPart(joint.InventoryPart);
            if (meshWrapper != null && meshWrapper.HasMesh())
            {
                boundingBoxCreated = true;
                OrientedBox meshBoundingBox = new OrientedBox(meshWrapper.BoundingBox, joint.GetMeshModelMatrix());
                if (boundingBox.IsInverted())
                    boundingBox = meshBoundingBox.GetBoundingBox();
                else
                    boundingBox.Union(meshBoundingBox.GetBoundingBox());
            }

            if (includeFirstDescendants || includeAllDescendants)
            {
                foreach(var child in joint.GetChildJoints())
                {
                    if (includeAllDescendants)
                    {
                        // The recursion returns a zero box at the origin for mesh-less subtrees,
                        // not an inverted one, so such subtrees are skipped here.
                        var childParts = GetJointBoundingBoxInModelSpace(child, true, true);
                        if (!childParts.IsInverted() && JointTreeHasMesh(child))
                        {
                            boundingBox.Union(childParts);
                            boundingBoxCreated = true;
                        }
                    }
                    else
                    {
                        // Only each direct child's own mesh is added; grandchildren are not
                        // visited.
                        var childMeshWrapper = GetMeshAssetOfPart(child.InventoryPart);
                        if (childMeshWrapper != null && childMeshWrapper.HasMesh())
                        {
                            boundingBoxCreated = true;
                            OrientedBox childMeshBoundingBox = new OrientedBox(childMeshWrapper.BoundingBox, child.GetMeshModelMatrix());
                            if (boundingBox.IsInverted())
                                boundingBox = childMeshBoundingBox.GetBoundingBox();
                            else
                                boundingBox.Union(childMeshBoundingBox.GetBoundingBox());
                        }
                    }
                }
            }

            if (boundingBoxCreated)
                return boundingBox;
            else
                return new AxisAlignedBoundingBox(new Float3(0.0f, 0.0f, 0.0f), new Float3(0.0f, 0.0f, 0.0f));
        }

        /// <summary>
        /// Depth-first search that stops at the first joint with a mesh, since Any short-circuits.
        /// </summary>
        private bool JointTreeHasMesh(IPartInstanceDataModel joint)
        {
            var meshWrapper = GetMeshAssetOfPart(joint.InventoryPart);
            if (meshWrapper != null && meshWrapper.HasMesh())
                return true;
            return joint.GetChildJoints().Any(c => JointTreeHasMesh(c));
        }

        /// <summary>
        /// Clones every part of the given models into one new model and relinks parents among the
        /// clones. Then, in one composite command, it adds the model to the set, restores each
        /// clone's world position, deletes the old models and moves decal references onto the
        /// clones. It returns true unless an exception is thrown.
        /// </summary>
        public bool MergeModelsByInstances(IList<IModelInstanceDataModel> modelInstances, string newModelName, IModelSetDataModel modelSet)
        {
            // Get the deletion manager from the document context
            var deletionManager = _documentContext.FindAllDescendentsInclusive<IViewBaseContext>().First().Get<IDeletionManager>();

            // Prepare old to new part map
            var oldToNewPartMap = new DoubleDictionary<IPositionableDataModel, IPositionableDataModel>();

            // Ensure names are not duplicated
            var newModelNames = new Dictionary<string, int>();

            // Keep track of all existing decals and which parts they correspond to
            var decalToOldPartMap = new Dictionary<IDecalDataModel, IPartInstanceDataModel>();
            // Collects decals that list a part among their OtherPartVariants. One decal can gather
            // parts from several merged models.
            var decalToOldOtherPartsMap = new Dictionary<IDecalDataModel, List<IPartInstanceDataModel>>();

            // Create new model that will be appended with references to the parts of other models.
            var newModel = new ModelInstanceDataModel { Name = newModelName };

            // Clone parts adding to old to new and clone maps.
            foreach (var modelInstance in modelInstances)
            {
                // Verify that undoable model instances are given
                if (undoRedoDataProvider.Project.FindByGuid(modelInstance.Guid) as IModelInstanceDataModel != modelInstance)
                    throw new ApplicationException("Requires UndoRedoDataProvider versions of ModelInstances to be passed in");

                // Each part is checked against every decal in the set, so the cost grows with
                // parts times decals.
                foreach (var part in modelInstance.Parts)
                {
                    // The clone is cast to the concrete type so that Model, Name and Parent can be
                    // set. A Parent that still points at an old part is swapped in the loop after
                    // cloning.
                    var newInventoryPart = (PartInstanceDataModel)part.Clone(true);
                    oldToNewPartMap.Add(part, newInventoryPart);
                    newInventoryPart.Model = newModel;
                    newInventoryPart.Name = objectNameManager.CreateName(part.Name, newModelNames);

                    // remove all animation instances
                    foreach (var animation in part.Animations)
                    {
                        // Every animation listed on the original part is removed from the clone.
                        newInventoryPart.RemoveAnimation(animation);
                    }

                    // Add new part (from new model) to new model
                    newModel.AddPart(newInventoryPart);

                    // Create map of old decals to old parts from the parts of the old models.
                    foreach (var decal in modelSet.Decals)
                    {
                        if (decal.Part == part)
                            decalToOldPartMap.Add(decal, part);
                        else if (decal.OtherPartVariants.Contains(part))
                        {
                            if (decalToOldOtherPartsMap.ContainsKey(decal))
                                decalToOldOtherPartsMap[decal].Add(part);
                            else
                                decalToOldOtherPartsMap.Add(decal, new List<IPartInstanceDataModel> { part });
                        }
                    }

                }
            }

            // Go back and fix the references for clonable properties that are within the models (not referenced from the joint hierarchy).
            foreach (var newInventoryPart in newModel.Parts.OfType<PartInstanceDataModel>())
            {
                // Everything within the model(s).
                if (newInventoryPart.Parent != null && oldToNewPartMap.ContainsKey(newInventoryPart.Parent))
                {
                    // Parents outside the merged models are not keys in the map and stay
                    // unchanged.
                    newInventoryPart.Parent = oldToNewPartMap[newInventoryPart.Parent];
                }
            }

            // Use deletion manger to delete the old models, then update the decal references to the new parts
            using (undoRedoManager.BeginCompositeCommand())
            {
                undoRedoManager.AddReference(modelSet, "Models", newModel);

                // Give the new model parts the world positions of their original parts
                foreach (var part in newModel.Parts)
                {
                    // World matrices are read from the original parts before the delete below
                    // removes their models.
                    var originalWorldMatrix = oldToNewPartMap.ReverseDictionary[part].GetWorldMatrix();
                    positionChanger.ChangeWorldPosition(part, originalWorldMatrix);
                }

                // Delete the old models
                deletionManager.Delete(modelInstances, false);

                // Correct the references with undoable reference change
                foreach (var decal in decalToOldPartMap.Keys)
                {
                    // The decal's Part is switched to the clone of its old part as an undoable
                    // property change.
                    undoRedoManager.ChangeProperty(decal, "Part", oldToNewPartMap[decalToOldPartMap[decal]]);
                }

                // Update other variant references
                foreach (var decal in decalToOldOtherPartsMap.Keys)
                {
                    foreach (var part in decalToOldOtherPartsMap[decal])
                    {
                        // Each clone is added to the decal's OtherPartVariants; this step does not
                        // remove the old entries.
                        undoRedoManager.AddReference(decal, "OtherPartVariants", oldToNewPartMap[part]);
                    }
                }
            }

            return true;
        }

        public void SavePartMesh(IPartInstanceDataModel part, string filename)
        {
            // Writes the mesh of the asset that GetMeshAssetOfPart resolves, so an animation asset
            // is written when one exists.
            MeshIO.WriteMesh(GetMeshAssetOfPart(part.InventoryPart).Mesh, filename);
        }

        public IMeshWrapper GetMeshAssetOfPart(IInventoryPartDataModel part)
        {
            // The animation accessor is asked first, so its asset takes precedence over the plain
            // asset. The cast throws if a non-null asset is not an IMeshWrapper.
            var meshWrapper = (IMeshWrapper)animationAssetAccessor.GetAsset(part);
            if (meshWrapper != null)
                return meshWrapper;

            meshWrapper = (IMeshWrapper)assetAccessor.GetAsset(part);
            return meshWrapper;
        }

        public AxisAlignedBoundingBox GetModelSetBoundingBox(IModelSetDataModel modelSet)
        {
            // Each model's world box is widened to its axis aligned hull and unioned in. An empty
            // model set returns the start values.
            var boundingBox = new AxisAlignedBoundingBox();
            boundingBox.SetAccumulationStartValues();

            foreach (var modelInstance in modelSet.Models)
            {
                var orientedBox = GetModelInstanceWorldSpaceBoundingBox(modelInstance);
                var worldBoundingBox = orientedBox.GetBoundingBox();
                boundingBox.Union(worldBoundingBox);
            }

            return boundingBox;
        }
    }
}
