/*
 * Builds and maintains a vehicle joint skeleton on a model instance: a Body root joint with four
 * caliper joints, each holding one wheel joint. The layout comes from a JointInfo tree in which
 * the nodes that carry a quadrant portion type name the joint that receives that quadrant of a
 * split mesh. BuildAndGatherJointVariantNodes walks that tree to find or create the joint parts
 * and records them in a two-way dictionary. The splitting paths then cut each selected part's mesh
 * into quadrant pieces, parent the new pieces to their joints, drop the originals and move each
 * joint's pivot to the centre of its bounding box, parents before children. Splitting runs either
 * in one step (BuildWheelsOrCalipersFromParts) or as GetSplittableParts followed by
 * ApplySplitPartsOnModelTree, and model edits go through the undo/redo manager inside composite
 * commands.
 */
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Project.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Interfaces.DataStore;

namespace Daldarix.LorbeTra.Manipulate.Operations
{
    /// <summary>
    /// Holds no state beyond the six services passed to the constructor, so separate calls share
    /// nothing except what they write into the model and the project data stores.
    /// </summary>
    public class VehicleBuilder : IVehicleBuilder
    {
        #region constructors

        /// <summary>
        /// Stores the services as given; no null checks are made here, so a missing service fails
        /// only when a method first uses it.
        /// </summary>
        public VehicleBuilder(IModelHelpers modelHelpers, IUndoRedoManager undoRedoManager, IDataProvider dataProvider, IProjectPackageDataStoreProvider projectDataStoreProvider, IPositionChanger positionChanger, IAnimationDataProvider animationDataProvider)
        {
            this.modelHelpers = modelHelpers;
            this.animationDataProvider = animationDataProvider;
            this.positionChanger = positionChanger;
            this.projectDataStoreProvider = projectDataStoreProvider;
            this.undoRedoManager = undoRedoManager;
            this.dataProvider = dataProvider;
        }

        #endregion

        #region public methods

        /// <summary>
        /// Counts parts whose joint type is a wheel, and only that count decides the result: four
        /// or more wheel parts give true. For example, three wheels and four calipers give false.
        /// </summary>
        public bool IsSetupAsVehicle(IModelInstanceDataModel modelInstanceDataModel)
        {
            var caliperCounter = 0;
            var wheelCounter = 0;
            foreach (var part in modelInstanceDataModel.Parts)
            {
                if (part.JointType.IsWheel())
                {
                    wheelCounter++;
                }
                else if (part.JointType.IsCaliper())
                {
                    caliperCounter++;
                }
            }
            return wheelCounter >= 4;
        }

        /// <summary>
        /// Builds the wheel layout and finds or creates every joint of it on the first part's
        /// model. No mesh is cut, so only empty joint parts can be added. An empty sequence throws
        /// after the layout tree is built but before any model change.
        /// </summary>
        public void AddEmptyJoints(IEnumerable<IPartInstanceDataModel> parts)
        {
            var rootJointInfo = GetRootJointInfoForWheels();

            var multiSelectedPart = parts.FirstOrDefault();

            if (multiSelectedPart == null)
            {
                throw new ApplicationException("Expected at least one part.");
            }

            // Groups the retyping of the root and the added joints into one composite command.
            using (undoRedoManager.BeginCompositeCommand())
            {
                BuildAndGatherJointVariantNodes(multiSelectedPart.Model, parts, rootJointInfo, true, out var jointVariantPartDictionary);
            }
        }

        /// <summary>
        /// asWheels picks which layout carries the quadrant portions: true puts the mesh pieces
        /// under wheel joints, false under caliper joints. An empty parts sequence throws inside
        /// BuildJointsFromPartDescriptions.
        /// </summary>
        public void BuildWheelsOrCalipersFromParts(IEnumerable<IPartInstanceDataModel> parts, bool asWheels, IProgressState progressState)
        {
            ITreeNode<JointInfo> rootJointInfo = null;
            rootJointInfo = asWheels ? GetRootJointInfoForWheels() : GetRootJointInfoForCalipers();

            using (undoRedoManager.BeginCompositeCommand())
            {
                BuildJointsFromPartDescriptions(parts, rootJointInfo);
            }
        }

        /// <summary>
        /// Checks the subtree under each root joint and stops at the first one that holds such a
        /// wheel; a model with no root joints gives false.
        /// </summary>
        public bool ContainsWheelWithoutCaliperParent(IModelInstanceDataModel model)
        {
            var rootJoints = model.GetRootJoints();

            foreach (var rootJoint in rootJoints)
            {
                if (ContainsWheelWithoutCaliperParent(rootJoint))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A wheel counts when its parent is not a part instance at all, or is a part whose joint
        /// type is not a caliper. Otherwise the check recurses depth-first into the child joints
        /// and returns at the first hit.
        /// </summary>
        public bool ContainsWheelWithoutCaliperParent(IPartInstanceDataModel joint)
        {
            if (joint.JointType.IsWheel() && (!(joint.Parent is IPartInstanceDataModel) ||
                (!((joint.Parent as IPartInstanceDataModel).JointType.IsCaliper()))))
            {
                return true;
            }
            var childJoints = joint.GetChildJoints();
            foreach (var childJoint in childJoints)
            {
                if (ContainsWheelWithoutCaliperParent(childJoint))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the skeleton from the parts that currently act as wheel or caliper joints: it
        /// records their inventory parts, removes the direct child joints of every root joint, then
        /// re-runs the caliper split and the wheel split on the parts that still share those
        /// inventory parts.
        /// </summary>
        public void UpdateSkeleton(IModelInstanceDataModel model, IProgressState progressState)
        {
            using (undoRedoManager.BeginCompositeCommand())
            {
                // Inventory parts are collected instead of part instances because instances can be
                // removed below, while the inventory part still identifies which remaining parts
                // belonged to a wheel or caliper.
                var wheelInventoryParts = new List<IInventoryPartDataModel>();
                var caliperInventoryParts = new List<IInventoryPartDataModel>();
                // A part can only be counted as wheel or caliper per its joint type; both checks
                // run, so a type that answered true to both would land in both lists.
                foreach (var part in model.Parts)
                {
                    if (part.JointType.IsWheel())
                    {
                        wheelInventoryParts.Add(part.InventoryPart);
                    }
                    if (part.JointType.IsCaliper())
                    {
                        caliperInventoryParts.Add(part.InventoryPart);
                    }
                }
                // Remove all child joints of root joints.
                foreach (var rootJoint in model.GetRootJoints())
                {
                    foreach (var childJoint in rootJoint.GetChildJoints())
                    {
                        // Each removal goes through the undo manager, so it falls inside the
                        // surrounding composite command.
                        undoRedoManager.RemoveReference(model, nameof(model.Parts), childJoint);
                    }
                }

                // Generate Caliper joints first
                var caliperParts = new List<IPartInstanceDataModel>();
                // Matching is by inventory part rather than by instance, so every part still in
                // model.Parts that shares an inventory part with a former caliper joint is fed to
                // the caliper rebuild.
                foreach (var part in model.Parts)
                {
                    if (caliperInventoryParts.Contains(part.InventoryPart))
                    {
                        caliperParts.Add(part);
                    }
                }

                // Calipers are split first; both layouts contain all nine joint types, so the
                // later wheel pass finds, in its gather step, the joints this pass already created
                // instead of adding them again.
                if (caliperInventoryParts.Count > 0)
                {
                    // The caliper pass runs inside a task created on the progress state; the wheel
                    // pass below does not.
                    using (progressState.CreateTask(0.5f))
                    {
                        BuildWheelsOrCalipersFromParts(caliperParts, false, progressState);
                    }
                }

                var wheelParts = new List<IPartInstanceDataModel>();
                foreach (var part in model.Parts)
                {
                    if (wheelInventoryParts.Contains(part.InventoryPart))
                    {
                        wheelParts.Add(part);
                    }
                }
                // Generate wheel joints afterwards
                if (wheelInventoryParts.Count > 0)
                {
                    // Uses the wheel layout, so the quadrant pieces of these parts are parented to
                    // the four wheel joints.
                    BuildWheelsOrCalipersFromParts(wheelParts, true, progressState);
                }
            }
        }

        /// <summary>
        /// The result is the constant 0 for any model.
        /// </summary>
        public float CalculateWheelTurn(IModelInstanceDataModel model)
        {
            var frontLeft = model
                .Parts
                .Where(p => p.JointType == JointTypes.FrontRightCaliper || p.JointType == JointTypes.FrontLeftCaliper)
                .FirstOrDefault();

            return 0;
        }

        /// <summary>
        /// When the animation provider maps the model to a document copy, that copy is turned;
        /// otherwise the given instance is used.
        /// </summary>
        public void TurnFrontWheels(IModelInstanceDataModel modelInstance, float radians)
        {
            modelInstance = animationDataProvider.GetMappedDataModelAnimationToDocument(modelInstance) ?? modelInstance;
            // The filter is lazy and is evaluated inside SetWheelTurn; it selects the front
            // caliper joints, which are the parents of the front wheel joints in both layouts.
            var frontWheels =
                modelInstance
                .Parts
                .Where(p => p.JointType == JointTypes.FrontRightCaliper || p.JointType == JointTypes.FrontLeftCaliper);

            SetWheelTurn(positionChanger, modelInstance, radians, frontWheels);
        }

        /// <summary>
        /// Sets an absolute turn, not an added one: each part keeps its world origin and scale,
        /// while its rotation is rebuilt from the model's orientation followed by a Y rotation.
        /// Calling it twice with the same radians gives the same pose, and 0 aligns the part with
        /// the model.
        /// </summary>
        private void SetWheelTurn(IPositionChanger changer, IModelInstanceDataModel modelInstanceDataModel, float radians, IEnumerable<IPositionableDataModel> wheels)
        {
            // The model's mesh offset and world matrix are combined once, outside the loop,
            // because every selected part is aligned to the same model orientation.
            var modelMatrix = modelInstanceDataModel.MeshOffset * modelInstanceDataModel.GetWorldMatrix();
            foreach (var wheel in wheels)
            {
                var wheelWorldMatrix = wheel.GetWorldMatrix();

                // Only origin and scale are kept; the part's current rotation is discarded, which
                // is what makes the turn absolute.
                Matrix34.Decompose(wheelWorldMatrix, out var origin, out var scale, out _, out _, out _);

                var wheelMatrixInModel = modelMatrix;
                wheelMatrixInModel.Normalize();
                // Clearing the translation row keeps the model's position out of the matrix before
                // the part's scale and turn are composed onto it.
                wheelMatrixInModel.d = Float3.Origin;
                wheelMatrixInModel *= Matrix34.Scale(scale);
                wheelMatrixInModel *= Matrix34.RotationY(radians);
                // Restoring the part's own world origin makes it turn in place rather than move.
                wheelMatrixInModel.d = origin;

                changer.ChangeWorldPosition(wheel, wheelMatrixInModel);
            }
        }

        /// <summary>
        /// Computes the split pieces without putting them in the model: joints are gathered with
        /// applyOnModelTree false, and the new inventory parts and part instances are neither
        /// registered nor added. Returns one dictionary per part, in enumeration order, which
        /// ApplySplitPartsOnModelTree later pairs with the parts by index. An empty sequence
        /// throws.
        /// </summary>
        public List<Dictionary<JointTypes, IVehicleSplitPartData>> GetSplittableParts(IEnumerable<IPartInstanceDataModel> parts, bool asWheels)
        {
            var firstPart = parts.FirstOrDefault();
            if (firstPart == null)
            {
                throw new ApplicationException("Expected at least one part.");
            }

            using (undoRedoManager.BeginCompositeCommand())
            {
                // Create wheel or caliper joints (if required)
                var rootJointInfo = asWheels ? GetRootJointInfoForWheels() : GetRootJointInfoForCalipers();

                // With applyOnModelTree false, any joint missing from the model is created only in
                // the dictionary, and the root part's joint type is not changed.
                BuildAndGatherJointVariantNodes(firstPart.Model, parts, rootJointInfo, true, out var jointTypeToJointVariantDictionary, false);
                var portionTypeToJointTypeDictionary = BuildPortionTypeToJointTypeDictionary(rootJointInfo);
                // Joints that exist only in the dictionary have no part of that type in
                // model.Parts, so their entries keep the box's accumulation start values.
                var accuJointTypeToBoundingBoxDictionary = ComputeAABB_By_JointTypes(firstPart.Model, jointTypeToJointVariantDictionary);

                var partList = parts.ToList();

                // Every part's mesh is cut against this one box shared by all selected parts, not
                // against its own bounds.
                var jointModelSpaceBB = modelHelpers.GetModelSpaceBoundingBoxOfParts(partList);

                var returnValueDictionaryList = new List<Dictionary<JointTypes, IVehicleSplitPartData>>();

                foreach (var part in parts)
                {
                    var jointTypeToVehiclePartDataDictionary = new Dictionary<JointTypes, IVehicleSplitPartData>();

                    var multiSelectedPart = part;
                    var inventoryPart = multiSelectedPart.InventoryPart;
                    // Parts without a mesh handle or without a mesh wrapper still add an empty
                    // dictionary at the end of the loop, which keeps the list index aligned with
                    // the part order.
                    if (inventoryPart?.AssetHandle is MeshHandle mesh)
                    {
                        if (projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(inventoryPart) is IMeshWrapper wrapperValue)
                        {
                            // Works on a clone so the symmetry merge and the transforms below do
                            // not change the stored mesh.
                            var combinedMesh = (Mesh)((Mesh)wrapperValue.Mesh).Clone();

                            if (wrapperValue.ForceSymmetry)
                            {
                                // When the wrapper forces symmetry, the mirror image across the
                                // forced plane is merged in, so the portions are cut from the full
                                // symmetric mesh.
                                MeshCombiner.Assimilate(combinedMesh, MeshOperator.GetReflection(combinedMesh, wrapperValue.ForcedSymmetricPlane));
                            }

                            // Part world matrix times the inverse model world matrix carries the
                            // mesh into the model's space, the same space as the shared box it is
                            // cut against.
                            var tm2 = multiSelectedPart.GetWorldMatrix() * multiSelectedPart.Model.GetWorldMatrix().Invert();

                            combinedMesh.Transform(tm2);

                            // Compute portions
                            foreach (var portionType in portionTypeToJointTypeDictionary.Keys)
                            {
                                // Portions without faces are skipped, so a part lying in only two
                                // quadrants yields just two pieces.
                                var mesh2 = MeshOperator.ComputeMeshPortion(combinedMesh, jointModelSpaceBB, portionType);
                                if (!mesh2.HasAnyFaces)
                                {
                                    continue;
                                }
                                // Inflate jointExtentAABB.
                                var jointType = portionTypeToJointTypeDictionary[portionType];
                                var aabb = accuJointTypeToBoundingBoxDictionary[jointType];

                                // The piece is carried back into the part's own space, so it fits
                                // the Position and MeshOffset copied from the original part below.
                                mesh2.Transform(tm2.Invert());
                                aabb.ExpandToInclude(mesh2.BoundingBox);

                                accuJointTypeToBoundingBoxDictionary[jointType] = aabb;

                                // Piece names join the source name and the portion enum name, for
                                // example "Tyre - QuadrantFrontLeft".
                                var newInventoryPartDataModel = new InventoryPartDataModel()
                                {
                                    Name = inventoryPart.Name + " - " + Enum.GetName(typeof(MeshOperator.PortionType), portionType)
                                };

                                var ip = new PartInstanceDataModel()
                                {
                                    // Transform properties
                                    Position = part.Position,
                                    MeshOffset = part.MeshOffset,

                                    Name = part.Name + " - " + Enum.GetName(typeof(MeshOperator.PortionType), portionType),

                                    // Material;
                                    Material = part.Material,
                                    InventoryPart = newInventoryPartDataModel
                                };

                                // Asset
                                var newMeshHandle = (MeshHandle)mesh.Clone(true);
                                // The cloned handle records which portion it holds, so each
                                // piece's asset handle differs from the source's.
                                newMeshHandle.Portion = portionType;
                                newInventoryPartDataModel.AssetHandle = newMeshHandle;

                                var assetWrapper = new MeshWrapper();
                                assetWrapper.InitializeDirectMesh(mesh2);

                                // Model is set directly on the new instance; it is not added to
                                // the model's part list here.
                                ip.Model = part.Model;

                                // Keyed by joint type; each layout maps its four quadrants to four
                                // different joints, so a part yields at most four entries and none
                                // overwrites another.
                                jointTypeToVehiclePartDataDictionary[jointType] = new VehicleSplitPartData(ip, assetWrapper);
                            }
                        }
                    }
                    returnValueDictionaryList.Add(jointTypeToVehiclePartDataDictionary);
                }

                return returnValueDictionaryList;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Applies the output of GetSplittableParts: splitPartDataList must follow the same order
        /// as parts and be at least as long, since the two are paired by index. This time the
        /// gather runs with applyOnModelTree left true, so missing joints and the Body retyping do
        /// reach the model. An empty parts list throws.
        /// </summary>
        public void ApplySplitPartsOnModelTree(List<IPartInstanceDataModel> parts, bool asWheels, List<Dictionary<JointTypes, IVehicleSplitPartData>> splitPartDataList)
        {
            var firstPart = parts.FirstOrDefault();

            if (firstPart == null)
            {
                throw new ApplicationException("Expected at least one part.");
            }

            using (undoRedoManager.BeginCompositeCommand())
            {
                // Create wheel or caliper joints (if required)
                var rootJointInfo = asWheels ? GetRootJointInfoForWheels() : GetRootJointInfoForCalipers();

                BuildAndGatherJointVariantNodes(firstPart.Model, parts, rootJointInfo, true, out var DictionaryOfjointTypePartInstance);

                // A copy of the gathered joint types serves as the work list for the pivot passes
                // below.
                var jointTypesOfSplittedParts = new List<JointTypes>(DictionaryOfjointTypePartInstance.Keys);


                for (var i = 0; i < parts.Count; i++)
                {
                    // Each part is replaced by its pieces, or left alone when its dictionary is
                    // empty.
                    ApplySplitPartOnModelTree(parts[i], splitPartDataList[i], DictionaryOfjointTypePartInstance);
                }

                // Boxes are taken after the pieces are attached, so each joint's box comes from
                // the model as it stands now.
                var jointTypeToLocalAABBDictionary = ComputeAABB_By_JointTypes(firstPart.Model, DictionaryOfjointTypePartInstance);

                // This is the same parent-first ordering as when splitting from part descriptions.
                // A joint becomes ready only once it has no gathered parent joint or that parent
                // has been handled, so a caliper's pivot is settled before its wheel moves it.
                while (jointTypesOfSplittedParts.Count > 0)
                {
                    var toBeRemoved = new List<JointTypes>();

                    foreach (var jointType in jointTypesOfSplittedParts)
                    {
                        var part = DictionaryOfjointTypePartInstance[jointType];

                        // ReverseDictionary maps a part back to its joint type. For the nine-joint
                        // layout the passes run Body first, then the four calipers, then the four
                        // wheels, because a joint's parent leaves the list only at the end of the
                        // pass that handled it.
                        var isReady = part.Parent == null || !DictionaryOfjointTypePartInstance.ReverseDictionary.ContainsKey((IPartInstanceDataModel)part.Parent);

                        if (part.Parent != null && (DictionaryOfjointTypePartInstance.ReverseDictionary.ContainsKey((IPartInstanceDataModel)part.Parent)))
                        {
                            var parentPartJointType = DictionaryOfjointTypePartInstance.ReverseDictionary[(IPartInstanceDataModel)part.Parent];
                            if (!jointTypesOfSplittedParts.Contains(parentPartJointType))
                            {
                                isReady = true;
                            }
                        }

                        if (isReady)
                        {
                            var jointCenter = jointTypeToLocalAABBDictionary[jointType].GetCenter();
                            // The box centre is carried through the model's Position before being
                            // used as the pivot translation.
                            var jointCenterInModelSpace = ((IPositionableDataModel)part.Model).Position.Transform(jointCenter);

                            // A centre whose squared length is not above float.Epsilon, such as
                            // one at the origin, leaves the pivot unchanged.
                            if (jointCenterInModelSpace.Magnitude2() > float.Epsilon)
                            {
                                if (part.JointType.IsWheel())
                                {
                                    // The wheel's parent is cast to a part instance; its pivot
                                    // keeps its rotation and only the translation row d is
                                    // replaced by the wheel's centre.
                                    var partOnModel = (IPartInstanceDataModel)part.Parent;
                                    var pivotPointMatrixOfParentPart = partOnModel.GetPivotPointMatrix();
                                    pivotPointMatrixOfParentPart.d = jointCenterInModelSpace;
                                    positionChanger.ChangePivotPoint(partOnModel, pivotPointMatrixOfParentPart);
                                }

                                var pivotPointMatrix = part.GetPivotPointMatrix();
                                pivotPointMatrix.d = jointCenterInModelSpace;
                                positionChanger.ChangePivotPoint(part, pivotPointMatrix);
                            }
                            // The joint is taken out of the work list only after the whole pass,
                            // so its children become ready on the next pass, not this one.
                            toBeRemoved.Add(jointType);
                        }
                    }

                    foreach (var remover in toBeRemoved)
                    {
                        jointTypesOfSplittedParts.Remove(remover);
                    }
                }
            }
        }
        /// <summary>
        /// Replaces one original part with its pieces: each piece's inventory part joins the
        /// project inventory, the piece joins the model under its joint, takes the original's world
        /// and pivot matrices, and gets its mesh wrapper and mesh instance info stored. Then the
        /// original is removed and its cached wrapper and thumbnail are flushed.
        /// </summary>
        private void ApplySplitPartOnModelTree(IPartInstanceDataModel part, Dictionary<JointTypes, IVehicleSplitPartData> splitPartDataCollection, DoubleDictionary<JointTypes, IPartInstanceDataModel> jointTypeToJointVariantDictionary)
        {
            // A part without split pieces keeps its place and its assets.
            if (splitPartDataCollection.Count == 0)
            {
                return;
            }

            foreach (var jointTypeToVehiclePartData in splitPartDataCollection)
            {
                // Both layouts contain the same nine joint types, so the key is found whenever the
                // gather built every joint.
                var selectedJoint = jointTypeToJointVariantDictionary[jointTypeToVehiclePartData.Key];

                var partDataModel = jointTypeToVehiclePartData.Value.PartInstanceDataModel;

                undoRedoManager.AddReference(dataProvider.Project.Inventory, "Parts", partDataModel.InventoryPart);

                undoRedoManager.AddReference(part.Model, nameof(part.Model.Parts), partDataModel);
                undoRedoManager.ChangeProperty(partDataModel, nameof(partDataModel.Parent), selectedJoint);

                // Copying the original's world and pivot matrices puts the piece where the
                // original was, since its mesh was stored in the original's own space.
                positionChanger.ChangeWorldPosition(partDataModel, part.GetWorldMatrix());
                positionChanger.ChangePivotPoint(partDataModel, part.GetPivotPointMatrix());

                projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(partDataModel.InventoryPart, jointTypeToVehiclePartData.Value.MeshWrapper);
                projectDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(partDataModel.InventoryPart.AssetHandle, new MeshInstanceInfo(jointTypeToVehiclePartData.Value.MeshWrapper.Mesh));
            }

            // Remove minimized original model
            if (part.Model.Parts.Contains(part))
            {
                // Removal goes through the undo manager and only when the part is still listed, so
                // a part already removed is not removed twice.
                undoRedoManager.RemoveReference(part.Model, nameof(part.Model.Parts), part);
            }

            // Assign assets

            if (part.InventoryPart == null)
            {
                // An original without an inventory part has no cached wrapper or thumbnail to
                // flush.
                return;
            }

            // The ContainsKey guard keeps Flush from being called for a key the store does not
            // hold.
            if (projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(part.InventoryPart))
            {
                projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.Flush(part.InventoryPart);
            }

            if (projectDataStoreProvider.ProjectDataStore.ThumbnailStore.ContainsKey(part.InventoryPart))
            {
                projectDataStoreProvider.ProjectDataStore.ThumbnailStore.Flush(part.InventoryPart);
            }
        }

        /// <summary>
        /// Builds a fresh nine-node tree on each call: Body at the root, four caliper children,
        /// each with one wheel child. Only the wheel nodes carry quadrant portions, so mesh pieces
        /// made with this layout are parented to wheel joints.
        /// </summary>
        public TreeNode<JointInfo> GetRootJointInfoForWheels()
        {
            var root = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.None, JointTypes.Body));
            var caliperFrontLeft = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.None, JointTypes.FrontLeftCaliper));
            var caliperFrontRight = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.None, JointTypes.FrontRightCaliper));
            var caliperBackLeft = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.None, JointTypes.RearLeftCaliper));
            var caliperBackRight = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.None, JointTypes.RearRightCaliper));
            var wheelFrontLeft = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.QuadrantFrontLeft, JointTypes.FrontLeftWheel));
            var wheelFrontRight = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.QuadrantFrontRight, JointTypes.FrontRightWheel));
            var wheelBackLeft = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.QuadrantRearLeft, JointTypes.RearLeftWheel));
            var wheelBackRight = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.QuadrantRearRight, JointTypes.RearRightWheel));
            root.AddChild(caliperFrontLeft);
            root.AddChild(caliperFrontRight);
            root.AddChild(caliperBackLeft);
            root.AddChild(caliperBackRight);
            caliperFrontLeft.AddChild(wheelFrontLeft);
            caliperFrontRight.AddChild(wheelFrontRight);
            caliperBackLeft.AddChild(wheelBackLeft);
            caliperBackRight.AddChild(wheelBackRight);
            return root;
        }
        /// <summary>
        /// Same tree shape as the wheel layout, but here the caliper nodes carry the quadrant
        /// portions and the wheel nodes carry none, so pieces are parented to caliper joints.
        /// </summary>
        public TreeNode<JointInfo> GetRootJointInfoForCalipers()
        {
            var root = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.None, JointTypes.Body));
            var caliperFrontLeft = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.QuadrantFrontLeft, JointTypes.FrontLeftCaliper));
            var caliperFrontRight = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.QuadrantFrontRight, JointTypes.FrontRightCaliper));
            var caliperBackLeft = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.QuadrantRearLeft, JointTypes.RearLeftCaliper));
            var caliperBackRight = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.QuadrantRearRight, JointTypes.RearRightCaliper));

            var wheelFrontLeft = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.None, JointTypes.FrontLeftWheel));
            var wheelFrontRight = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.None, JointTypes.FrontRightWheel));
            var wheelBackLeft = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.None, JointTypes.RearLeftWheel));
            var wheelBackRight = new TreeNode<JointInfo>(new JointInfo(MeshOperator.PortionType.None, JointTypes.RearRightWheel));

            root.AddChild(caliperFrontLeft);
            root.AddChild(caliperFrontRight);
            root.AddChild(caliperBackLeft);
            root.AddChild(caliperBackRight);
            caliperFrontLeft.AddChild(wheelFrontLeft);
            caliperFrontRight.AddChild(wheelFrontRight);
            caliperBackLeft.AddChild(wheelBackLeft);
            caliperBackRight.AddChild(wheelBackRight);
            return root;
        }

        /// <summary>
        /// For each gathered joint type, takes the model-space joint box of the first part in
        /// model.Parts with that type; both branches break, so at most one part contributes. A type
        /// with no such part, or whose first box has zero or negative volume, keeps the
        /// accumulation start values.
        /// </summary>
        public Dictionary<JointTypes, AxisAlignedBoundingBox> ComputeAABB_By_JointTypes(IModelInstanceDataModel model, DoubleDictionary<JointTypes, IPartInstanceDataModel> jointTypeToJointVariantDictionary)
        {
            var jointTypeToJointLocalAABBDictionary = new Dictionary<JointTypes, AxisAlignedBoundingBox>();

            foreach (var jointType in jointTypeToJointVariantDictionary.Keys)
            {
                var jointExtentAABB = AxisAlignedBoundingBox.Empty;
                // The box begins at accumulation start values so the first ExpandToInclude sets
                // its extent instead of growing an empty box at the origin.
                jointExtentAABB.SetAccumulationStartValues();

                foreach (var partInstance in model.Parts)
                {
                    if (partInstance.JointType != jointType)
                    {
                        continue;
                    }

                    // Body is the only joint type passed with the last flag false.
                    var aabb = modelHelpers.GetJointBoundingBoxInModelSpace(partInstance, true, jointType != JointTypes.Body);
                    if (aabb.GetVolume() <= 0.0f)
                    {
                        // This happens when joints are not assigned. Eg. the model instance does not have wheels assigned. In such
                        //  cases, we return first encountered invalid joint.
                        break;
                    }

                    jointExtentAABB.ExpandToInclude(aabb);
                    break;
                }

                jointTypeToJointLocalAABBDictionary.Add(jointType, jointExtentAABB);
            }

            return jointTypeToJointLocalAABBDictionary;
        }
        /// <summary>
        /// One-step split that edits the model directly: joints are gathered and built, each part's
        /// mesh is cut against the whole model's box, pieces are added under their joints,
        /// originals that had a mesh wrapper are removed, their caches are flushed, and joint
        /// pivots are then moved parent-first.
        /// </summary>
        private void BuildJointsFromPartDescriptions(IEnumerable<IPartInstanceDataModel> parts, ITreeNode<JointInfo> rootJointInfo)
        {
            var multiSelectedPart = parts.FirstOrDefault();

            if (multiSelectedPart == null)
            {
                throw new ApplicationException("Expected at least one part.");
            }

            // Gather Visibility and InventoryPart info for all the parts, as we will be modifying them shortly.
            var originalPartVariantInvisibilityDictionary = new Dictionary<IPartInstanceDataModel, bool>();
            var originalPartVariantInventoryPartDictionary = new Dictionary<IPartInstanceDataModel, IInventoryPartDataModel>();
            // Captures each model part's inventory part and resolved visibility before anything
            // changes; a part listed twice in model.Parts would make Dictionary.Add throw.
            var multiSelectedPartInventoryList = GetInventoryParts(multiSelectedPart.Model.Parts, originalPartVariantInvisibilityDictionary, originalPartVariantInventoryPartDictionary);

            // Opens its own composite command, nested inside the one
            // BuildWheelsOrCalipersFromParts already opened.
            using (undoRedoManager.BeginCompositeCommand())
            {
                BuildAndGatherJointVariantNodes(multiSelectedPart.Model, parts, rootJointInfo, true, out var jointVariantPartDictionary);

                var portionTypeToJointTypeDictionary = BuildPortionTypeToJointTypeDictionary(rootJointInfo);

                var jointExtentsAABBMap = new Dictionary<JointTypes, AxisAlignedBoundingBox>();
                // Same per-joint box rule as ComputeAABB_By_JointTypes: the first part of each
                // joint type supplies the box, and a zero-volume box keeps the start values.
                foreach (var jointType in jointVariantPartDictionary.Keys)
                {
                    var jointExtentAABB = AxisAlignedBoundingBox.Empty;
                    jointExtentAABB.SetAccumulationStartValues();

                    foreach (var partInstance in multiSelectedPart.Model.Parts)
                    {
                        if (partInstance.JointType != jointType)
                        {
                            continue;
                        }

                        var aabb = modelHelpers.GetJointBoundingBoxInModelSpace(partInstance, true, jointType != JointTypes.Body);
                        if (aabb.GetVolume() <= 0.0f)
                        {
                            // This happens when joints are not assigned. Eg. the model instance does not have wheels assigned. In such
                            //  cases, we return first encountered invalid joint.
                            break;
                        }

                        jointExtentAABB.ExpandToInclude(aabb);
                        break;
                    }

                    jointExtentsAABBMap.Add(jointType, jointExtentAABB);
                }

                var partsToRemove = new List<IPartInstanceDataModel>();

                foreach (var part in parts)
                {
                    var multiSelectedPart2 = part;
                    // Unlike GetSplittableParts, the cut uses the bounding box of the part's whole
                    // model, so quadrants are judged against the full vehicle.
                    var modelAABB = modelHelpers.GetModelModelSpaceBoundingBox(part.Model);
                    var inventoryPart = multiSelectedPart2.InventoryPart;
                    if (inventoryPart.AssetHandle is MeshHandle mh1)
                    {
                        if (projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.GetValue(inventoryPart) is IMeshWrapper wrapperValue)
                        {
                            var combinedMesh = (Mesh)((Mesh)wrapperValue.Mesh).Clone();

                            if (wrapperValue.ForceSymmetry)
                            {
                                MeshCombiner.Assimilate(combinedMesh, MeshOperator.GetReflection(combinedMesh, wrapperValue.ForcedSymmetricPlane));
                            }

                            // Here the mesh is moved only by the model's mesh offset, not by the
                            // part's world matrix, before cutting.
                            combinedMesh.Transform(part.Model.MeshOffset);

                            // Compute portions
                            foreach (var portionType in portionTypeToJointTypeDictionary.Keys)
                            {
                                var mesh2 = MeshOperator.ComputeMeshPortion(combinedMesh, modelAABB, portionType);
                                if (!mesh2.HasAnyFaces)
                                {
                                    continue;
                                }

                                // Inflate jointExtentAABB.
                                var jointType = portionTypeToJointTypeDictionary[portionType];
                                // The joint the piece will hang under, taken from the gathered
                                // dictionary.
                                var partInstance = jointVariantPartDictionary[jointType];
                                var aabb = jointExtentsAABBMap[jointType];
                                // The inverse offset returns the piece to the source mesh's space
                                // before its box is added and before it is stored.
                                mesh2.Transform(part.Model.MeshOffset.Invert());
                                aabb.ExpandToInclude(mesh2.BoundingBox);

                                jointExtentsAABBMap[jointType] = aabb;

                                // The source's inventory part leaves the list on its first piece;
                                // each piece's new inventory part is appended.
                                if (multiSelectedPartInventoryList.Contains(multiSelectedPart2.InventoryPart))
                                {
                                    multiSelectedPartInventoryList.Remove(multiSelectedPart2.InventoryPart);
                                }

                                var newInventoryPartDataModel = new InventoryPartDataModel()
                                {
                                    Name = inventoryPart.Name + " - " + Enum.GetName(typeof(MeshOperator.PortionType), portionType)
                                };

                                multiSelectedPartInventoryList.Add(newInventoryPartDataModel);

                                var ip = new PartInstanceDataModel()
                                {
                                    // Transform properties
                                    Position = part.Position,
                                    MeshOffset = part.MeshOffset,

                                    Name = newInventoryPartDataModel.Name,
                                    // Material;
                                    Material = part.Material,
                                    InventoryPart = newInventoryPartDataModel
                                };

                                // Asset
                                var newMeshHandle = (MeshHandle)mh1.Clone(true);
                                newMeshHandle.Portion = portionType;
                                newInventoryPartDataModel.AssetHandle = newMeshHandle;

                                var assetWrapper = new MeshWrapper();
                                assetWrapper.InitializeDirectMesh(mesh2);

                                // Unlike the preview path, the new inventory part is registered
                                // with the project inventory at once.
                                undoRedoManager.AddReference(dataProvider.Project.Inventory, "Parts", newInventoryPartDataModel);

                                ip.Model = part.Model;

                                undoRedoManager.AddReference(part.Model, nameof(part.Model.Parts), ip);

                                // Parenting goes through the undo manager after the part is added,
                                // so both steps are recorded in order.
                                undoRedoManager.ChangeProperty(ip, nameof(ip.Parent), partInstance);

                                // Reset positions
                                positionChanger.ChangeWorldPosition(ip, part.GetWorldMatrix());
                                positionChanger.ChangePivotPoint(ip, part.GetPivotPointMatrix());

                                projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.UpdateValue(newInventoryPartDataModel, assetWrapper);
                                projectDataStoreProvider.ProjectDataStore.AssetStore.UpdateValue(newInventoryPartDataModel.AssetHandle, new MeshInstanceInfo(assetWrapper.Mesh));
                            }

                            // Only parts that reached the mesh wrapper branch are queued; parts
                            // without a mesh handle or wrapper stay in the model.
                            partsToRemove.Add(part);
                        }
                    }
                }

                // Remove minimized original model
                foreach (var part in partsToRemove)
                {
                    if (part.Model.Parts.Contains(part))
                    {
                        undoRedoManager.RemoveReference(part.Model, nameof(part.Model.Parts), part);
                    }
                }

                // Assign assets
                foreach (var inventoryPart in partsToRemove.Select(partInst => partInst.InventoryPart).Distinct())
                {
                    if (projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(inventoryPart))
                    {
                        projectDataStoreProvider.ProjectDataStore.AssetWrapperStore.Flush(inventoryPart);
                    }

                    if (projectDataStoreProvider.ProjectDataStore.ThumbnailStore.ContainsKey(inventoryPart))
                    {
                        projectDataStoreProvider.ProjectDataStore.ThumbnailStore.Flush(inventoryPart);
                    }
                }

                // Move joints, so that the joints are located at the map's center.
                var toBeRemoved = new List<JointTypes>(jointVariantPartDictionary.Keys);
                // Joints are processed parent-first. A joint is ready when it has no gathered
                // parent, or when its parent is a gathered joint that a previous pass already took
                // out of the list. Because of this, the pivot a caliper gets from its wheel child
                // is set after the caliper's own centring.
                while (toBeRemoved.Count > 0)
                {
                    // Ready joints of a pass are collected here and removed only after the pass,
                    // which gives Body, then calipers, then wheels for the nine-joint layout.
                    var toBeRemovedOnThisStep = new List<JointTypes>();

                    foreach (var jointType in toBeRemoved)
                    {
                        var part = jointVariantPartDictionary[jointType];
                        var isReady = part.Parent == null || !jointVariantPartDictionary.ReverseDictionary.ContainsKey((IPartInstanceDataModel)part.Parent);

                        if (part.Parent != null && (jointVariantPartDictionary.ReverseDictionary.ContainsKey((IPartInstanceDataModel)part.Parent)))
                        {
                            var parentPartJointType = jointVariantPartDictionary.ReverseDictionary[(IPartInstanceDataModel)part.Parent];
                            if (!toBeRemoved.Contains(parentPartJointType))
                            {
                                isReady = true;
                            }
                        }

                        if (isReady)
                        {
                            var jointCenter = jointExtentsAABBMap[jointType].GetCenter();
                            var jointCenterInModelSpace = part.Model.Position.Transform(jointCenter);

                            // A centre at the origin, within float.Epsilon of squared length,
                            // leaves both pivots unchanged.
                            if (jointCenterInModelSpace.Magnitude2() > float.Epsilon)
                            {
                                // If this is a wheel joint: move your parent caliper as well
                                if (part.JointType.IsWheel())
                                {
                                    var partOnModel = (IPartInstanceDataModel)part.Parent;
                                    var pivotPointMatrixOfParentPart = partOnModel.GetPivotPointMatrix();
                                    pivotPointMatrixOfParentPart.d = jointCenterInModelSpace;
                                    positionChanger.ChangePivotPoint(partOnModel, pivotPointMatrixOfParentPart);
                                }

                                var pivotPointMatrix = part.GetPivotPointMatrix();
                                pivotPointMatrix.d = jointCenterInModelSpace;
                                positionChanger.ChangePivotPoint(part, pivotPointMatrix);
                            }

                            // Every ready joint is removed, even when its pivot was not moved.
                            toBeRemovedOnThisStep.Add(jointType);
                        }
                    }

                    foreach (var jointType in toBeRemovedOnThisStep)
                    {
                        toBeRemoved.Remove(jointType);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a two-way dictionary from joint type to joint part by walking the layout tree
        /// pre-order. When buildIfNotPresent is true, missing joints are made; with
        /// applyOnModelTree false, those changes stay in the dictionary and never reach the model.
        /// </summary>
        public void BuildAndGatherJointVariantNodes(IModelInstanceDataModel model, IEnumerable<IPartInstanceDataModel> selectedParts,
            ITreeNode<JointInfo> rootJointInfo, bool buildIfNotPresent,
            out DoubleDictionary<JointTypes, IPartInstanceDataModel> jointTypeToJointVariantDictionary, bool applyOnModelTree = true)
        {
            // The dictionary also keeps a reverse map from part to joint type, which the pivot
            // passes use to find a joint's parent type.
            jointTypeToJointVariantDictionary = new DoubleDictionary<JointTypes, IPartInstanceDataModel>();
            BuildAndGatherJointVariantNodesRecursively(jointTypeToJointVariantDictionary, model, selectedParts, rootJointInfo, buildIfNotPresent, applyOnModelTree);
        }

        private void BuildAndGatherJointVariantNodesRecursively(IDictionary<JointTypes, IPartInstanceDataModel> jointTypeToJointVariantDictionary,
            IModelInstanceDataModel model, IEnumerable<IPartInstanceDataModel> selectedParts,
            ITreeNode<JointInfo> jointInfo, bool buildIfNotPresent, bool applyOnModelTree)
        {
            // Step 1: Attempt to find already existing joint variants on the model
            foreach (var partInstance in model.Parts)
            {
                // Only the first part with the node's joint type is taken; further parts of that
                // type are ignored.
                if (partInstance.JointType == jointInfo.Data.JointType)
                {
                    jointTypeToJointVariantDictionary.Add(partInstance.JointType, partInstance);
                    break;
                }
            }

            // Step 2: Build missing joints, if they are not already present
            if (buildIfNotPresent && !jointTypeToJointVariantDictionary.ContainsKey(jointInfo.Data.JointType))
            {
                // Only the layout root has no parent, so it is the only node that can claim an
                // existing root joint instead of creating a part.
                if (jointInfo.Parent == null) // If this is the root node
                {
                    // Skipping the selected parts keeps a part that is about to be split from
                    // being made the Body joint.
                    var firstRootJointInModel = FindRootJoint(model, selectedParts);
                    if (firstRootJointInModel != null)
                    {
                        if (applyOnModelTree)
                        {
                            // The retyping goes through the undo manager so it joins the
                            // surrounding composite command.
                            undoRedoManager.ChangeProperty(firstRootJointInModel, nameof(firstRootJointInModel.JointType), jointInfo.Data.JointType);
                        }
                        jointTypeToJointVariantDictionary.Add(jointInfo.Data.JointType, firstRootJointInModel);
                    }
                }
                else
                {
                    // Pre-order recursion means the parent node was visited first, so its entry is
                    // present whenever that parent was gathered.
                    var normalisedParentPartInstance = jointTypeToJointVariantDictionary[jointInfo.Parent.Data.JointType];
                    // The new joint is an empty node: it gets a name, joint type, parent and
                    // model, but no inventory part or material.
                    var newPartInstance = new PartInstanceDataModel
                    {
                        Name = Enum.GetName(typeof(JointTypes), jointInfo.Data.JointType),
                        JointType = jointInfo.Data.JointType,
                        Parent = normalisedParentPartInstance,
                        Model = model
                    };
                    if (applyOnModelTree)
                    {
                        undoRedoManager.AddReference(model, nameof(model.Parts), newPartInstance);
                    }

                    jointTypeToJointVariantDictionary.Add(jointInfo.Data.JointType, newPartInstance);
                }
            }

            foreach (var child in jointInfo.GetChildren())
            {
                // Children are visited after their parent, keeping the parent-before-child order
                // the lookup above depends on.
                BuildAndGatherJointVariantNodesRecursively(jointTypeToJointVariantDictionary, model, selectedParts, child, buildIfNotPresent, applyOnModelTree);
            }
        }

        /// <summary>
        /// Returns the first root joint of the model that is not one of the selected parts, or null
        /// when the model, its root list, or any such candidate is missing.
        /// </summary>
        private static IPartInstanceDataModel FindRootJoint(IModelInstanceDataModel model, IEnumerable<IPartInstanceDataModel> selectedParts)
        {
            if (model == null)
            {
                return null;
            }

            var rootJoints = model.GetRootJoints();

            if (rootJoints == null)
            {
                return null;
            }

            return rootJoints.FirstOrDefault(x => !selectedParts.Contains(x));
        }

        /// <summary>
        /// Collects only the nodes whose portion is not None, so each layout yields four
        /// quadrant-to-joint entries; a portion used twice in one tree would make Add throw.
        /// </summary>
        private static Dictionary<MeshOperator.PortionType, JointTypes> BuildPortionTypeToJointTypeDictionary(ITreeNode<JointInfo> rootJointInfo)
        {
            var portionTypeToJointTypeDictionary = new Dictionary<MeshOperator.PortionType, JointTypes>();
            BuildPortionTypeToJointTypeDictionaryRecursively(portionTypeToJointTypeDictionary, rootJointInfo);
            return portionTypeToJointTypeDictionary;
        }

        private static void BuildPortionTypeToJointTypeDictionaryRecursively(IDictionary<MeshOperator.PortionType, JointTypes> portionTypeToJointTypeDictionary,
            ITreeNode<JointInfo> jointInfo)
        {
            if (jointInfo.Data.PortionType != MeshOperator.PortionType.None)
            {
                portionTypeToJointTypeDictionary.Add(jointInfo.Data.PortionType, jointInfo.Data.JointType);
            }

            foreach (var child in jointInfo.GetChildren())
            {
                BuildPortionTypeToJointTypeDictionaryRecursively(portionTypeToJointTypeDictionary, child);
            }
        }

        /// <summary>
        /// Returns every part's inventory part in order, nulls and duplicates included, and fills
        /// the two dictionaries keyed by part.
        /// </summary>
        private static IList<IInventoryPartDataModel> GetInventoryParts(IEnumerable<IPartInstanceDataModel> parts, IDictionary<IPartInstanceDataModel, bool> partVariantToVisibilityDictionary,
            IDictionary<IPartInstanceDataModel, IInventoryPartDataModel> partVariantToInventoryPartDictionary)
        {
            var inventoryParts = new List<IInventoryPartDataModel>();
            foreach (var part in parts)
            {
                inventoryParts.Add(part.InventoryPart);
                partVariantToVisibilityDictionary.Add(part, part.VisibleResolved);
                partVariantToInventoryPartDictionary.Add(part, part.InventoryPart);
            }

            return inventoryParts;
        }
        #endregion

        #region private members

        /// <summary>
        /// Set once in the constructor and never reassigned.
        /// </summary>
        private readonly IModelHelpers modelHelpers;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IDataProvider dataProvider;
        private readonly IProjectPackageDataStoreProvider projectDataStoreProvider;
        private readonly IPositionChanger positionChanger;
        private readonly IAnimationDataProvider animationDataProvider;
        #endregion

        /// <summary>
        /// Immutable pair of a mesh portion and a joint type; PortionType.None marks a joint that
        /// receives no mesh piece.
        /// </summary>
        public class JointInfo
        {
            public JointInfo(MeshOperator.PortionType portionType, JointTypes jointType)
            {
                PortionType = portionType;
                JointType = jointType;
            }

            public MeshOperator.PortionType PortionType { get; }

            public JointTypes JointType { get; }
        }
    }
}
