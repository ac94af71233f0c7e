/*
 * Sets up a vehicle model's wheel and caliper joints, either automatically from parts the user
 * picks or manually from parts the user has already sorted per joint type. The automatic path has
 * two phases. GetAutomaticModePreview runs the builder's split detection, checks that each wheel
 * and each caliper joint received the same number of split parts, and lists them per joint in the
 * setup data model. ApplyAutomaticMode later applies those stored split results to the model tree.
 * The manual path compares the four joint positions, builds joint nodes, moves the parts into
 * their joint groups and reorients the model pivot; the builder-driven paths then move each wheel
 * and caliper joint's pivot to its world bounding-box center.
 */
namespace Daldarix.Common.Animation.Physics.Manage
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Daldarix.Common.Animation.Physics.Interfaces;
    using Daldarix.Common.Base;
    using Daldarix.Common.Base.Collections;
    using Daldarix.Common.Base.GeometryMath;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.DataModels.Interfaces;
    using Daldarix.Common.DataModel.DataProvider;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.TransformHierarchy;
    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Graphics.Physics;
    using Daldarix.Common.Interfaces.Contexts;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Common.Project.Base;
    using Daldarix.LocalizationResources.UICommandResources;
    using Daldarix.Presentation.BasicControls.TreeView;
    using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
    using Daldarix.LorbeTra.Manipulate.Interfaces;
    using Daldarix.LorbeTra.Manipulate.Operations;

    using Context = ObjectPanarchy.Panarchy.IContext;
    using Daldarix.MetadataInjector.ExtensionMethods;

    /// <summary>
    ///     Handle vehicle build operations
    /// </summary>
    public class VehicleBuildingManager : IVehicleBuildingManager
    {
        #region fields

        /// <summary>
        /// Held as the concrete VehicleBuilder because the constructor converts the injected
        /// interface with as, so it is null when another IVehicleBuilder implementation is
        /// supplied. ApplyManualMode, ApplyAutomaticMode and ProcessAutomaticModePreview call it,
        /// while ConvertPartsForVehicle resolves its builder from documentContext instead.
        /// </summary>
        private readonly VehicleBuilder vehicleBuilder;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IUndoRedoManager undoRedoManager;
        private readonly IDocumentBaseContext documentContext;
        private readonly IUiPositionChanger positionChanger;
        /// <summary>
        /// Supplies the PartViewModel instances that ShowSplitPartsOnUi fills with split parts.
        /// </summary>
        private readonly Context context;
        private readonly IProgressManager progressManager;
        private readonly IModelHelpers modelHelpers;
        private readonly IUiChanger uiChanger;
        /// <summary>
        /// Source of the document view model, used to find the current model set, the selected
        /// models and the tree view models of parts.
        /// </summary>
        private readonly Daldarix.Rendering.ApplicationLayer.IMainDocumentController mainDocumentController;

        #endregion

        #region con-/destruction

        public VehicleBuildingManager(
            IVehicleBuilder vehicleBuilder,
            IAnimationDataProvider animationDataProvider,
            IUndoRedoManager undoRedoManager,
            IDocumentBaseContext documentContext,
            IUiPositionChanger positionChanger,
            IProgressManager progressManager,
            IModelHelpers modelHelpers,
            IUiChanger uiChanger,
            Daldarix.Rendering.ApplicationLayer.IMainDocumentController mainDocumentController,
            Context context)
        {
            this.vehicleBuilder = vehicleBuilder as VehicleBuilder;
            this.animationDataProvider = animationDataProvider;
            this.undoRedoManager = undoRedoManager;
            this.documentContext = documentContext;
            this.positionChanger = positionChanger;
            this.progressManager = progressManager;
            this.modelHelpers = modelHelpers;
            this.uiChanger = uiChanger;
            this.mainDocumentController = mainDocumentController;
            this.context = context;
        }

        #endregion

        #region methods

        #region public

        /// <summary>
        ///     Returns true if model is valid to be processed in automatic mode
        /// </summary>
        /// <param name="dataModel">Physics set up data model</param>
        /// <returns>True if model is valid to be processed in automatic mode</returns>
        public bool CanProcessAutomaticModePreview(IPhysicsVehicleSetupDataModel dataModel)
        {
            return true;
        }

        /// <summary>
        ///     Get joint parents that need to be splitted as parts
        /// </summary>
        /// <param name="dataModel">Physics set up data model</param>
        /// <returns>True if the split parts were found and shown on the UI</returns>
        public bool GetAutomaticModePreview(PhysicsVehicleSetupDataModel dataModel)
        {
            // If both lists are empty return
            if (!dataModel.AutomaticWheelsSetup.Any()
                && !dataModel.AutomaticCalipersSetup.Any())
            {
                // An empty input throws rather than returning false, so callers must catch it. One
                // empty list is allowed and yields an empty processed list for that kind.
                throw new Exception("No parts added to process");
            }

            if (!dataModel.CurrentVehicleBuilderOrientation.HasValue)
            {
                // Checked up front because both preview passes read the orientation's Value, which
                // would otherwise throw InvalidOperationException.
                throw new Exception("Vehicle build orientation not selected");
            }

            // Convert possible groups into Parts for calculation
            var wheels = this.ConvertGroupIntoPartsIfGroup(dataModel.AutomaticWheelsSetup);
            var calipers = this.ConvertGroupIntoPartsIfGroup(dataModel.AutomaticCalipersSetup);

            // Each pass returns a list of joint-type-to-split-part dictionaries. They are stored
            // on the data model so that ApplyAutomaticMode can reuse them without running
            // detection again.
            dataModel.AutoModeProcessedWheels = this.ProcessAutomaticModePreview(wheels, true, dataModel.CurrentVehicleBuilderOrientation.Value);
            dataModel.AutoModeProcessedCalipers = this.ProcessAutomaticModePreview(calipers, false, dataModel.CurrentVehicleBuilderOrientation.Value);


            // A processed list counts as valid when at least one of its dictionaries holds an
            // entry.
            var isValidWheel = dataModel.AutoModeProcessedWheels.Where(x => x.Values.Count > 0).ToList().Count > 0;
            var isValidCaliper = dataModel.AutoModeProcessedCalipers.Where(x => x.Values.Count > 0).ToList().Count > 0;

            // && binds tighter than ||, so this fails only when a kind has results but none of
            // them holds an entry. A kind with no parts at all has an empty list and does not fail
            // here.
            if (dataModel.AutoModeProcessedWheels.Any() && !isValidWheel || dataModel.AutoModeProcessedCalipers.Any() && !isValidCaliper)
            {
                return false;
            }

            // Groups the split parts under every wheel joint type whose enum value runs from
            // FrontLeftWheel to RearRightWheel. Each of those types gets a key, even when it has
            // no parts.
            var splitPartsMapWheel = this.GetSplitPartsByJointType(
                dataModel.AutoModeProcessedWheels,
                JointTypes.FrontLeftWheel,
                JointTypes.RearRightWheel);

            var splitPartsCountList = splitPartsMapWheel.Values.Select(item => item.Count).Distinct().ToList();

            // Every wheel joint must have the same number of split parts. Counts 2,2,2,2 give the
            // distinct list [2] and pass, while 2,2,1,2 give [2,1] and fail.
            if (splitPartsCountList.Count != 1)
            {
                return false;
            }

            var splitPartsMapCaliper = this.GetSplitPartsByJointType(
                dataModel.AutoModeProcessedCalipers,
                JointTypes.FrontLeftCaliper, JointTypes.RearRightCaliper);

            splitPartsCountList = splitPartsMapCaliper.Values.Select(item => item.Count).Distinct().ToList();
            // Same rule for calipers. With no caliper parts every caliper key has count 0, the
            // distinct list is [0], and the check passes.
            if (splitPartsCountList.Count != 1)
            {
                return false;
            }

            // reset double dictionary
            foreach (var parts in dataModel.UserSelectedParts)
            {
                parts.Value.Clear();
            }

            // Reached only after both count checks pass, so a false return leaves the previous
            // selection in place.
            this.ShowSplitPartsOnUi(splitPartsMapWheel, dataModel.UserSelectedParts);
            this.ShowSplitPartsOnUi(splitPartsMapCaliper, dataModel.UserSelectedParts);

            return true;
        }

        /// <summary>
        ///     Apply automatic mode for all the parts
        /// </summary>
        /// <param name="dataModel">Physics set up data model</param>
        public void ApplyAutomaticMode(IPhysicsVehicleSetupDataModel dataModel)
        {
            // Applies the same expansion as the preview to the same setup lists, so the parts
            // handed to the builder line up with the stored split results as long as the lists
            // were not changed in between.
            var wheels = this.ConvertGroupIntoPartsIfGroup(dataModel.AutomaticWheelsSetup);
            var calipers = this.ConvertGroupIntoPartsIfGroup(dataModel.AutomaticCalipersSetup);

            // Wheels are applied before calipers, and each pass opens its own composite undo
            // command. An empty list makes its pass a no-op. .Value throws
            // InvalidOperationException when no orientation is set.
            this.ApplyAutomaticMode(wheels, true, dataModel.CurrentVehicleBuilderOrientation.Value, dataModel.AutoModeProcessedWheels);
            this.ApplyAutomaticMode(calipers, false, dataModel.CurrentVehicleBuilderOrientation.Value, dataModel.AutoModeProcessedCalipers);

            // Save the orientation in the physics
            ((PartInstanceDataModel)((IPartParentViewModel)dataModel.AutomaticWheelsSetup.First()).GetDataModelInstance()).Model.UserPhysics.AutomaticModeVehicleBuilderOrientation = dataModel.CurrentVehicleBuilderOrientation.Value;
        }

        /// <summary>
        ///     Return true if manual mode setup was set correctly
        /// </summary>
        /// <param name="dataModel">Physics set up data model</param>
        /// <returns>True if manual mode setup was set correctly</returns>
        public bool IsManualModeSuccessful(IPhysicsVehicleSetupDataModel dataModel)
        {
            // Success is judged on the wheel joints only; ApplyManualMode itself checks the
            // caliper joints.
            return this.CheckIfPartsInCorrectContainers(dataModel, isCalipers: false);
        }

        /// <summary>
        ///     Check if parts is in correct container
        /// </summary>
        /// <param name="dataModel">Physics set up data model</param>
        /// <param name="isCalipers">Boolean value to check wheels or calipers</param>
        /// <returns></returns>
        private bool CheckIfPartsInCorrectContainers(IPhysicsVehicleSetupDataModel dataModel, bool isCalipers)
        {
            // The order is front left, front right, rear left, rear right, and the vector math
            // below depends on it.
            var jointIndex = new[] { JointTypes.FrontLeftWheel, JointTypes.FrontRightWheel, JointTypes.RearLeftWheel, JointTypes.RearRightWheel };

            if (isCalipers)
            {
                jointIndex[0] = JointTypes.FrontLeftCaliper;
                jointIndex[1] = JointTypes.FrontRightCaliper;
                jointIndex[2] = JointTypes.RearLeftCaliper;
                jointIndex[3] = JointTypes.RearRightCaliper;
            }

            // Every key in UserSelectedParts gets a box. The lookups below throw
            // KeyNotFoundException only when a needed joint type has no key at all.
            Dictionary<JointTypes, AxisAlignedBoundingBox> jointAabb = this.ComputeAabb(dataModel.UserSelectedParts);

            // Check orientation of each wheel part
            Float3 positionCenterPointFirstJoint = jointAabb[jointIndex[0]].GetCenter();
            Float3 positionCenterPointSecondJoint = jointAabb[jointIndex[1]].GetCenter();
            Float3 positionCenterPointThirdJoint = jointAabb[jointIndex[2]].GetCenter();
            Float3 positionCenterPointFourthJoint = jointAabb[jointIndex[3]].GetCenter();

            // x runs from the front right to the rear right center, z from front left to rear
            // left, y from front left to front right, and w from rear left to rear right. For
            // centers FL (0,0,0), FR (2,0,0), RL (0,0,4) and RR (2,0,4), x and z both normalize to
            // (0,0,1), and y and w to (1,0,0).
            Float3 x = new Float3(positionCenterPointFourthJoint.X - positionCenterPointSecondJoint.X, positionCenterPointFourthJoint.Y - positionCenterPointSecondJoint.Y, positionCenterPointFourthJoint.Z - positionCenterPointSecondJoint.Z).Normalize();
            Float3 z = new Float3(positionCenterPointThirdJoint.X - positionCenterPointFirstJoint.X, positionCenterPointThirdJoint.Y - positionCenterPointFirstJoint.Y, positionCenterPointThirdJoint.Z - positionCenterPointFirstJoint.Z).Normalize();
            Float3 y = new Float3(positionCenterPointSecondJoint.X - positionCenterPointFirstJoint.X, positionCenterPointSecondJoint.Y - positionCenterPointFirstJoint.Y, positionCenterPointSecondJoint.Z - positionCenterPointFirstJoint.Z).Normalize();
            Float3 w = new Float3(positionCenterPointFourthJoint.X - positionCenterPointThirdJoint.X, positionCenterPointFourthJoint.Y - positionCenterPointThirdJoint.Y, positionCenterPointFourthJoint.Z - positionCenterPointThirdJoint.Z).Normalize();

            // Check that both axis pairs point the same way
            const float epsilon = 0.1f;
            // Both side vectors must point the same way within 0.1, and both axle vectors must as
            // well. Swapping the right-side centers in the example to FR (2,0,4) and RR (2,0,0)
            // turns x into (0,0,-1) against z (0,0,1), so the check fails.
            return z.Matches(x, epsilon) && y.Matches(w, epsilon);
        }

        /// <summary>
        ///     Apply manual mode selection for Wheel/Caliper group or Single Tire/Caliper
        /// </summary>
        /// <param name="dataModel">Physics set up data model</param>
        /// <returns>True if process went successfully</returns>
        public bool ApplyManualMode(IPhysicsVehicleSetupDataModel dataModel)
        {
            // This tests only whether the dictionary has any entries. A dictionary whose
            // collections are all empty passes, then reaches First below, which throws for an
            // empty sequence.
            if (!dataModel.UserSelectedParts.Values.Any())
            {
                throw new Exception("No parts selected");
            }

            // Check if parts are in correct position 
            if (!this.CheckIfPartsInCorrectContainers(dataModel, isCalipers: true))
            {
                return false;
            }

            // Node building, group moves and pivot changes all run inside one composite undo
            // command.
            using (this.undoRedoManager.BeginCompositeCommand())
            {
                // Flattens the selected view models of every joint type into one list of part
                // instances mapped through animationDataProvider.
                var parts = dataModel.UserSelectedParts.Values.SelectMany(x => x).Select(
                    (p, i) => this.animationDataProvider.GetMappedDataModelAnimationToDocument(
                        ((IPartParentViewModel)p).GetDataModelInstance() as IPartInstanceDataModel))
                    .ToList();

                // Only the first flattened part decides which model receives the pivot changes
                // below.
                var selectedModelDataModel = parts.First().Model;

                // The first collection in the dictionary must not be empty, because its element 0
                // supplies the model instance handed to the builder.
                var secondaryWheels = dataModel.UserSelectedParts.Values.First().ToList();
                var userSelectedPartDataModel = this.animationDataProvider.GetMappedDataModelAnimationToDocument(secondaryWheels[0].GetModel())
                                                    as IModelInstanceDataModel;

                DoubleDictionary<JointTypes, IPartInstanceDataModel> assignedJointsMap;

                // Build, Gather and Assign jointTypeModels for wheels
                this.vehicleBuilder.BuildAndGatherJointVariantNodes(
                    userSelectedPartDataModel as IModelInstanceDataModel,
                    parts,
                    this.vehicleBuilder.GetRootJointInfoForWheels(),
                    true,
                    out assignedJointsMap);

                this.vehicleBuilder.BuildAndGatherJointVariantNodes(
                    userSelectedPartDataModel as IModelInstanceDataModel,
                    parts,
                    this.vehicleBuilder.GetRootJointInfoForCalipers(),
                    true,
                    out assignedJointsMap);

                // Walks every integer from FrontLeftWheel to RearRightCaliper, so
                // UserSelectedParts needs a key for each joint type in that range or the indexer
                // throws. MovePartsToGroup returns at once for empty collections.
                for (int jointType = (int)JointTypes.FrontLeftWheel; jointType <= (int)JointTypes.RearRightCaliper; jointType++)
                {
                    this.MovePartsToGroup(dataModel.UserSelectedParts[(JointTypes)jointType], (JointTypes)jointType);
                }

                // Set Model Pivot Point
                var jointAabb = this.ComputeAabb(dataModel.UserSelectedParts);
                Float3 positionCenterPoint = jointAabb[JointTypes.RearRightWheel].GetCenter();
                Float3 centerCarPoint = jointAabb[JointTypes.FrontRightWheel].GetCenter();
                // The direction from the front right to the rear right wheel center is placed in
                // the c row of an identity matrix. It is then carried through the model's
                // normalized pivot matrix before a Y-up frame is built around it.
                Float3 xAxis = new Float3(positionCenterPoint.X - centerCarPoint.X, positionCenterPoint.Y - centerCarPoint.Y, positionCenterPoint.Z - centerCarPoint.Z).Normalize();
                Matrix34 rotationMatrix = Matrix34.Identity;
                rotationMatrix.c = xAxis;
                Matrix34 modelMatrix = (selectedModelDataModel as IWorldPositionableDataModel).GetPivotPointMatrix();
#pragma warning disable 618
                modelMatrix.Normalize();
#pragma warning restore 618
                rotationMatrix *= modelMatrix;
                // The result has Z along the carried direction and Y from the cross products with
                // world up. Its D part is left as Matrix34.Identity holds it.
                Matrix34 rotationToY = this.GetRotationMatrixFromDir(rotationMatrix.C, Float3.YAxis);
                this.positionChanger.ChangePivotPoint(selectedModelDataModel, rotationToY);

                // Set Pivot Points of each joint part to the aabb center

                foreach (var jointParent in selectedModelDataModel.Parts)
                {
                    // After the model pivot changes, each wheel and caliper joint keeps its pivot
                    // rotation, but its pivot origin moves to the center of its world-space box.
                    if (jointParent.JointType.IsCaliper() || jointParent.JointType.IsWheel())
                    {
                        var part = this.animationDataProvider.GetMappedDataModelDocumentToAnimation(jointParent);
                        OrientedBox jointOrientedBoundingBox = this.modelHelpers.GetPartInstanceWorldSpaceBoundingBox(part);
                        // The oriented world box is reduced to the axis-aligned box around it,
                        // whose center becomes the pivot origin.
                        AxisAlignedBoundingBox jointBoundingBox = jointOrientedBoundingBox.GetBoundingBox();
                        Matrix34 viewpointToWorld = (part as IWorldPositionableDataModel).GetPivotPointMatrix();
                        viewpointToWorld.D = jointBoundingBox.GetCenter();
                        this.positionChanger.ChangePivotPoint(part, viewpointToWorld);
                    }
                }
            }

            return true;
        }

        /// <summary>
        ///     Return Matrix34 based on direction and up
        /// </summary>
        /// <param name="direction">Direction of Z axis</param>
        /// <param name="up">Up direction</param>
        /// <returns>Matrix34 of matrix</returns>
        private Matrix34 GetRotationMatrixFromDir(Float3 direction, Float3 up)
        {
            // Starts from identity, so D and anything not written below keep their identity
            // values.
            var result = Matrix34.Identity;

            // Worked example: direction (0,0,1) and up (0,1,0) give xAxis = up × direction =
            // (1,0,0) and yAxis = direction × xAxis = (0,1,0), which is the identity frame.
            var xAxis = Float3.Cross(up, direction);
            xAxis.Normalize();

            var yAxis = Float3.Cross(direction, xAxis);
            yAxis.Normalize();

            result.a.x = xAxis.x;
            result.a.y = xAxis.y;
            result.a.z = xAxis.Z;

            result.b.x = yAxis.x;
            result.b.y = yAxis.y;
            result.b.z = yAxis.z;

            // The direction is stored as given, so the c row has unit length only when the caller
            // passes a unit vector.
            result.c.x = direction.x;
            result.c.y = direction.y;
            result.c.z = direction.z;

            return result;
        }

        /// <summary>
        ///     Returns aabb for each joint type
        /// </summary>
        /// <param name="userSelectedParts">Double dictionary of parts selectd by the user</param>
        /// <returns>A list that contain aabb of each joint type</returns>
        private Dictionary<JointTypes, AxisAlignedBoundingBox> ComputeAabb(Dictionary<JointTypes, ObservableCollection<IPartViewModel>> userSelectedParts)
        {
            // Holds one box per key of the input, including keys whose collection is empty.
            var manualModeAabbList = new Dictionary<JointTypes, AxisAlignedBoundingBox>();

            foreach (var jointType in userSelectedParts)
            {
                var aabb = AxisAlignedBoundingBox.Empty;
                aabb.SetAccumulationStartValues();
                foreach (var jointAssets in jointType.Value)
                {
                    // Each view model must wrap a PartInstanceDataModel; anything else throws
                    // InvalidCastException.
                    var part = (PartInstanceDataModel)((IBaseDataModelWrapper)jointAssets).BaseDataModel;
                    // The last argument is false only for body parts.
                    var jointBoundingBox = this.modelHelpers.GetJointBoundingBoxInModelSpace(part, true, part.JointType != JointTypes.Body);

                    // Boxes with zero volume are skipped, so flat or empty parts do not stretch
                    // the joint's box.
                    if (jointBoundingBox.GetVolume() > 0)
                    {
                        aabb.ExpandToInclude(jointBoundingBox);
                    }
                }

                manualModeAabbList.Add(jointType.Key, aabb);
            }

            return manualModeAabbList;
        }

        /// <summary>
        ///     Get existing parts in scene such as cars/calipers
        /// </summary>
        /// <param name="dataModel">Physics set up data model</param>
        /// <returns>A dictionary that contain existing joint parts</returns>
        public Dictionary<JointTypes, ObservableCollection<IPartViewModel>> GetExistingParts(IPhysicsVehicleSetupDataModel dataModel)
        {
            // if no model selected no need to continue
            if (this.mainDocumentController.DocumentViewModel.CurrentModelSetDataModel == null)
            {
                // Without a current model set there is nothing to look up, so an empty map is
                // returned.
                return new Dictionary<JointTypes, ObservableCollection<IPartViewModel>>();
            }

            var existingParts = new Dictionary<JointTypes, ObservableCollection<IPartViewModel>>();

            // Takes the first selected model instance whose physics is CarPhysics, which the build
            // paths in this class assign. Models with other physics or none are passed over.
            var physicsVehicleSetupModel = this.mainDocumentController.DocumentViewModel.SelectedDataModels.OfType<IModelInstanceDataModel>().FirstOrDefault(
                x => x.UserPhysics != null && x.UserPhysics is CarPhysics);

            if (physicsVehicleSetupModel == null)
            {
                return new Dictionary<JointTypes, ObservableCollection<IPartViewModel>>();
            }

            // Lists the joint types whose children count as existing parts.
            var jointsToLookFor = new[]
                                      {
                                          JointTypes.FrontLeftWheel, JointTypes.FrontRightWheel, JointTypes.RearLeftWheel, JointTypes.RearRightWheel,
                                          JointTypes.FrontLeftCaliper, JointTypes.FrontRightCaliper, JointTypes.RearLeftCaliper,
                                          JointTypes.RearRightCaliper
                                      };

            foreach (IPartInstanceDataModel part in physicsVehicleSetupModel.Parts)
            {
                var parentPart = part.Parent as IPartInstanceDataModel;

                // Keeps only parts whose parent is a wheel or caliper joint and that are not such
                // joints themselves, so top-level parts and the joint parents are skipped.
                if (parentPart == null || !jointsToLookFor.Contains(parentPart.JointType) || jointsToLookFor.Contains(part.JointType))
                {
                    continue;
                }

                // The explicit cast throws if the found view model is not a PartViewModel.
                PartViewModel partViewModel = (PartViewModel)this.mainDocumentController.DocumentViewModel.FindViewModelFor(part);

                // Keys are created on first use, so joint types without children have no key in
                // the result.
                if (!existingParts.ContainsKey(parentPart.JointType))
                {
                    existingParts[parentPart.JointType] = new ObservableCollection<IPartViewModel>();
                }

                existingParts[parentPart.JointType].Add(partViewModel);
            }

            return existingParts;
        }

        /// <summary>
        ///     Update UI with existing parts and selection
        /// </summary>
        /// <param name="dataModel">Physics set up data model</param>
        /// <param name="setupType">Physics set up mode</param>
        /// <param name="existingParts">Dictionary with existing parts</param>
        public void UpdateExistingSetupPartsOnUi(IPhysicsVehicleSetupDataModel dataModel, SetupMode setupType, Dictionary<JointTypes,ObservableCollection<IPartViewModel>> existingParts)
        {
            // Also returns when UserSelectedParts has no entries. This matters for the manual
            // case, which indexes that dictionary by key.
            if (!dataModel.UserSelectedParts.Values.Any() || this.mainDocumentController.DocumentViewModel.CurrentModelSetDataModel == null)
            {
                return;
            }

            switch (setupType)
            {
                case SetupMode.Automatic:
                {
                    var wheelJoints = new[] { JointTypes.FrontLeftWheel, JointTypes.FrontRightWheel, JointTypes.RearLeftWheel, JointTypes.RearRightWheel };
                    var caliperJoints = new[] { JointTypes.FrontLeftCaliper, JointTypes.FrontRightCaliper, JointTypes.RearLeftCaliper, JointTypes.RearRightCaliper };

                    foreach (var part in existingParts)
                    {
                        // Keys that are neither wheel nor caliper joints are ignored;
                        // GetExistingParts only produces those two kinds.
                        if (wheelJoints.Contains(part.Key))
                        {
                            dataModel.AutomaticWheelsSetup.AddRange(part.Value);
                        }
                        else if (caliperJoints.Contains(part.Key))
                        {
                            dataModel.AutomaticCalipersSetup.AddRange(part.Value);
                        }
                    }

                    break;
                }

                case SetupMode.Manual:
                {
                    foreach (var part in existingParts)
                    {
                        // Every key in existingParts must already exist in UserSelectedParts, or
                        // the indexer throws KeyNotFoundException.
                        dataModel.UserSelectedParts[part.Key].AddRange(part.Value);
                    }

                    break;
                }
            }
        }

        /// <summary>
        ///     Cache split parts and wrap with proper format
        /// </summary>
        /// <param name="autoProcessedList">List of interface split part data</param>
        /// <param name="startJointIndex">Start index of the joint type</param>
        /// <param name="endJointIndex">End index of the joint type</param>
        /// <returns>Map of joint types and list of split parts</returns>
        private Dictionary<JointTypes, ObservableCollection<IVehicleSplitPartData>> GetSplitPartsByJointType(List<Dictionary<JointTypes, IVehicleSplitPartData>> autoProcessedList, JointTypes startJointIndex, JointTypes endJointIndex)
        {
            // Seeding every joint type in the range gives the count check in
            // GetAutomaticModePreview an entry of 0 for joints that received nothing.
            var result = new Dictionary<JointTypes, ObservableCollection<IVehicleSplitPartData>>();
            for (int jointType = (int)startJointIndex; jointType <= (int)endJointIndex; jointType++)
            {
                result[(JointTypes)jointType] = new ObservableCollection<IVehicleSplitPartData>();
            }

            foreach (var item in autoProcessedList)
            {
                foreach (var data in item)
                {
                    // A key outside the seeded range throws KeyNotFoundException, so the range
                    // must cover every joint type the processed dictionaries contain.
                    result[data.Key].Add(data.Value);
                }
            }

            return result;
        }

        /// <summary>
        ///     Convert list of parts into vehicles wheels/calipers
        /// </summary>
        /// <param name="parts">List of parts to be converted to vehicle</param>
        /// <param name="asWheels">True if wheels, false if calipers</param>
        /// <param name="orientation">Orientation of the vehicle</param>
        public void ConvertPartsForVehicle(List<IPartInstanceDataModel> parts, bool asWheels, Matrix34 orientation)
        {
            // An empty list returns before any undo command or pivot change.
            if (!parts.Any())
            {
                return;
            }

            using (this.undoRedoManager.BeginCompositeCommand())
            {
                var partInstanceDataModelList = parts.Select(
                    (p, i) => this.animationDataProvider.GetMappedDataModelAnimationToDocument(p)).ToList();

                var modelInstance = partInstanceDataModelList[0].Model;
                // The model pivot keeps its translation d, while its three axes are replaced by
                // those of orientation.
                var pivotMatrix = (modelInstance as IWorldPositionableDataModel).GetPivotPointMatrix();

                // Need to copy the orientation matrix
                this.positionChanger.ChangePivotPoint(
                    modelInstance,
                    new Matrix34(orientation.a, orientation.b, orientation.c, pivotMatrix.d));

                // The builder here is resolved from the document context rather than from the
                // vehicleBuilder field. The cast of documentContext to Context throws
                // InvalidCastException for any other context type.
                var vehicleBuilder = ((Context)this.documentContext).Get<IVehicleBuilder>();
                using (
                    var progress =
                        this.progressManager.CreateJob(UICommandResource.ModelCommands_Create_Wheels_from_Parts_Command))
                {
                    // Transform split parts into joint parts
                    vehicleBuilder.BuildWheelsOrCalipersFromParts(partInstanceDataModelList, asWheels, progress);

                    // Set Wheel/Caliper orientation
                    foreach (var jointParent in modelInstance.Parts)
                    {
                        if (jointParent.JointType.IsCaliper() || jointParent.JointType.IsWheel())
                        {
                            var part = this.animationDataProvider.GetMappedDataModelDocumentToAnimation(jointParent);

                            OrientedBox jointOrientedBoundingBox =
                                this.modelHelpers.GetPartInstanceWorldSpaceBoundingBox(part);
                            AxisAlignedBoundingBox jointBoundingBox = jointOrientedBoundingBox.GetBoundingBox();

                            Matrix34 viewpointToWorld = (part as IWorldPositionableDataModel).GetPivotPointMatrix();
                            viewpointToWorld.D = jointBoundingBox.GetCenter();
                            this.positionChanger.ChangePivotPoint(part, viewpointToWorld);
                        }
                    }
                }

                // Set physics for the model
                var carPhysics = new CarPhysics();
                // Read again from the first part after building, rather than reusing the earlier
                // reference.
                modelInstance = partInstanceDataModelList.First().Model;
                // A fresh CarPhysics replaces any existing UserPhysics. This is what
                // GetExistingParts looks for when it searches the selection for a set-up vehicle.
                this.uiChanger.ChangeProperty(modelInstance, nameof(modelInstance.UserPhysics), carPhysics);
            }
        }

        #endregion

        #region private

        /// <summary>
        ///     Apply automatic mode for list of parts
        /// </summary>
        /// <param name="parts">List of IPartViewModel</param>
        /// <param name="asWheels">Boolean flag to process calipers or wheels</param>
        /// <param name="orientation">Orientation of the vehicle</param>
        /// <param name="splitPartsMapDataList">List map of joint parts data</param>
        private void ApplyAutomaticMode(List<IPartViewModel> parts, bool asWheels, VehicleBuilderOrientation orientation, List<Dictionary<JointTypes, IVehicleSplitPartData>> splitPartsMapDataList)
        {
            // An empty list is a no-op. This lets a setup with only wheels or only calipers pass
            // through the call for the other kind.
            if (!parts.Any())
            {
                return;
            }

            using (this.undoRedoManager.BeginCompositeCommand())
            {
                var partInstanceDataModelList = parts.Select(
                    (p, i) => this.animationDataProvider.GetMappedDataModelAnimationToDocument(
                        ((IPartParentViewModel)p).GetDataModelInstance() as IPartInstanceDataModel))
                    .ToList();

                var modelInstance = partInstanceDataModelList[0].Model;

                // Need to copy the orientation matrix
                var orientationMatrix = this.GetOrientationMatrix(orientation);
                var pivotMatrix = (modelInstance as IWorldPositionableDataModel).GetPivotPointMatrix();
                this.positionChanger.ChangePivotPoint(
                    modelInstance,
                    new Matrix34(orientationMatrix.a, orientationMatrix.b, orientationMatrix.c, pivotMatrix.d));

                // The job is opened around the build but is not passed to
                // ApplySplitPartsOnModelTree.
                using (this.progressManager.CreateJob(UICommandResource.ModelCommands_Create_Wheels_from_Parts_Command))
                {
                    // Transform split parts into joint parts
                    this.vehicleBuilder.ApplySplitPartsOnModelTree(
                        partInstanceDataModelList,
                        asWheels,
                        splitPartsMapDataList);

                    // Set Wheel/Caliper orientation
                    foreach (var jointParent in modelInstance.Parts)
                    {
                        if (jointParent.JointType.IsCaliper() || jointParent.JointType.IsWheel())
                        {
                            var part = this.animationDataProvider.GetMappedDataModelDocumentToAnimation(jointParent);

                            OrientedBox jointOrientedBoundingBox =
                                this.modelHelpers.GetPartInstanceWorldSpaceBoundingBox(part);

                            AxisAlignedBoundingBox jointBoundingBox = jointOrientedBoundingBox.GetBoundingBox();

                            Matrix34 viewpointToWorld = (part as IWorldPositionableDataModel).GetPivotPointMatrix();
                            viewpointToWorld.D = jointBoundingBox.GetCenter();
                            this.positionChanger.ChangePivotPoint(part, viewpointToWorld);
                        }
                    }
                }

                // Set physics for the model
                var carPhysics = new CarPhysics();
                // Each of the wheel and caliper passes replaces UserPhysics with its own fresh
                // CarPhysics.
                this.uiChanger.ChangeProperty(modelInstance, nameof(modelInstance.UserPhysics), carPhysics);
            }
        }

        /// <summary>
        ///     Process the model temporally to process joints between parts/wheels
        /// </summary>
        /// <param name="parts">List of selected parts</param>
        /// <param name="asWheels">Boolean flag to process calipers or wheels</param>
        /// <param name="orientation">Orientation of the vehicle</param>
        /// <returns>List of map of joint types and split parts</returns>
        private List<Dictionary<JointTypes, IVehicleSplitPartData>> ProcessAutomaticModePreview(
            List<IPartViewModel> parts,
            bool asWheels,
            VehicleBuilderOrientation orientation)
        {
            // An empty result makes the validity and count checks in GetAutomaticModePreview pass
            // for this kind.
            if (!parts.Any())
            {
                return new List<Dictionary<JointTypes, IVehicleSplitPartData>>();
            }

            var partInstanceDataModelList = parts.Select(
                (p, i) => this.animationDataProvider.GetMappedDataModelAnimationToDocument(
                    ((IPartParentViewModel)p).GetDataModelInstance() as IPartInstanceDataModel))
                .ToList();

            var modelInstance = partInstanceDataModelList[0].Model;
            // Saved before the pivot is reoriented and restored at the end, so the preview does
            // not leave the model rotated.
            var pivotMatrix = (modelInstance as IWorldPositionableDataModel).GetPivotPointMatrix();

            // Need to copy the orientation matrix
            var orientationMatrix = this.GetOrientationMatrix(orientation);
            // Detection runs with the model axes set to the chosen orientation, and the
            // translation of the current pivot is kept.
            this.positionChanger.ChangePivotPoint(
                modelInstance,
                new Matrix34(orientationMatrix.a, orientationMatrix.b, orientationMatrix.c, (modelInstance as IWorldPositionableDataModel).GetPivotPointMatrix().d));

            // Transform split parts into joint parts
            var splitPartsMapList = this.vehicleBuilder.GetSplittableParts(
                partInstanceDataModelList,
                asWheels);

            // Joint pivots move to their box centers as in the apply paths. Unlike the model
            // pivot, they are not restored afterwards.
            foreach (var jointParent in modelInstance.Parts)
            {
                if (jointParent.JointType.IsCaliper() || jointParent.JointType.IsWheel())
                {
                    var part = this.animationDataProvider.GetMappedDataModelDocumentToAnimation(jointParent);
                    OrientedBox jointOrientedBoundingBox =
                        this.modelHelpers.GetPartInstanceWorldSpaceBoundingBox(part);

                    AxisAlignedBoundingBox jointBoundingBox = jointOrientedBoundingBox.GetBoundingBox();

                    Matrix34 viewpointToWorld = (part as IWorldPositionableDataModel).GetPivotPointMatrix();
                    viewpointToWorld.D = jointBoundingBox.GetCenter();
                    this.positionChanger.ChangePivotPoint(part, viewpointToWorld);
                }
            }

            // Set model pivot point back
            this.positionChanger.ChangePivotPoint(
                modelInstance,
                pivotMatrix);

            return splitPartsMapList;
        }

        /// <summary>
        ///     Show temporally created split parts on the UI
        /// </summary>
        /// <param name="jointTypesToSplitPartsMap">Map of joint part with list of vehicle split parts</param>
        /// <param name="userSelectedParts">Map of joint parts with list of part on the UI to show</param>
        private void ShowSplitPartsOnUi(Dictionary<JointTypes, ObservableCollection<IVehicleSplitPartData>> jointTypesToSplitPartsMap, Dictionary<JointTypes, ObservableCollection<IPartViewModel>> userSelectedParts)
        {
            // The outer loop runs over joint types and the inner loop over their split parts, so
            // each part is listed under the joint type it was grouped by.
            foreach (var jointTypeDictionary in jointTypesToSplitPartsMap)
            {
                foreach (var splitPartData in jointTypeDictionary.Value)
                {
                    var partInstanceDataModel = splitPartData.PartInstanceDataModel;

                    // Push undo operation to avoid reloading and lose entire automatic processing
                    var userCommit = this.undoRedoManager.BeginCompositeCommand();

                    // Each split part gets its own view model, obtained from the container.
                    var partViewModel = this.context.Get<PartViewModel>();

                    // The split part is added to its model's Parts list only while its view model
                    // is bound and listed, then removed again. The model ends up without it, while
                    // the UI list keeps the view model.
                    this.undoRedoManager.AddReference(partInstanceDataModel.Model, "Parts", partInstanceDataModel);
                    var instance = this.animationDataProvider.GetMappedDataModelDocumentToAnimation(splitPartData.PartInstanceDataModel);
                    // Checked against the animation data provider before the instance is assigned
                    // to the view model.
                    instance.VerifyOwnership(this.animationDataProvider);
                    partViewModel.DataModel = instance;

                    // userSelectedParts needs a key for every joint type in the map;
                    // GetAutomaticModePreview clears the collections but keeps those keys.
                    userSelectedParts[jointTypeDictionary.Key].Add(partViewModel);
                    this.undoRedoManager.RemoveReference(partInstanceDataModel.Model, "Parts", partInstanceDataModel);
                    this.undoRedoManager.EndCompositeCommand(userCommit);
                }
            }
        }

        /// <summary>
        ///     Get orientation from VehicleBuilderOrientation enum to Matrix34
        /// </summary>
        /// <param name="vehicleBuilderOrientation">Orientation enum</param>
        /// <returns>Matrix34 oriented matrix</returns>
        private Matrix34 GetOrientationMatrix(VehicleBuilderOrientation vehicleBuilderOrientation)
        {
            // Enum values without a case fall through and return identity.
            var orientation = Matrix34.Identity;
            switch (vehicleBuilderOrientation)
            {
                // Every case keeps Y as the b axis and turns the a and c axes about it. Px gives
                // the identity axes, while Pz maps a to +Z and c to -X.
                case VehicleBuilderOrientation.Pz:
                    {
                        orientation = new Matrix34(Float3.ZAxis, Float3.YAxis, Float3.NegXAxis, Float3.Origin);
                        break;
                    }

                case VehicleBuilderOrientation.Nz:
                    {
                        orientation = new Matrix34(Float3.NegZAxis, Float3.YAxis, Float3.XAxis, Float3.Origin);
                        break;
                    }

                case VehicleBuilderOrientation.Nx:
                    {
                        orientation = new Matrix34(Float3.NegXAxis, Float3.YAxis, Float3.NegZAxis, Float3.Origin);
                        break;
                    }

                case VehicleBuilderOrientation.Px:
                    {
                        orientation = new Matrix34(Float3.XAxis, Float3.YAxis, Float3.ZAxis, Float3.Origin);
                        break;
                    }
            }

            return orientation;
        }

        /// <summary>
        ///     Gets the group targets for Joint objects from the model.
        /// </summary>
        /// <param name="modelInstanceDataModel">The model instance data model to search.</param>
        /// <returns>Indexed array of joint parent instance models.</returns>
        public IPartInstanceDataModel[] GetGroupTargetJoints(IModelInstanceDataModel modelInstanceDataModel)
        {
            // Ten slots are indexed by the joint type's integer value, so each listed joint type
            // must have a value below 10. Slots whose joint type is missing from the model stay
            // null.
            var targetJoints = new IPartInstanceDataModel[10];

            foreach (IPartInstanceDataModel part in modelInstanceDataModel.Parts)
            {
                switch (part.JointType)
                {
                    case JointTypes.Body:
                    case JointTypes.FrontLeftWheel:
                    case JointTypes.FrontRightWheel:
                    case JointTypes.RearLeftWheel:
                    case JointTypes.RearRightWheel:
                    case JointTypes.FrontLeftCaliper:
                    case JointTypes.FrontRightCaliper:
                    case JointTypes.RearLeftCaliper:
                    case JointTypes.RearRightCaliper:
                    {
                        // A later part with the same joint type overwrites the earlier one.
                        targetJoints[(int)part.JointType] = part;
                        break;
                    }

                    default:
                    {
                        continue;
                    }
                }
            }

            return targetJoints;
        }

        /// <summary>
        ///     Move parts to a new group
        /// </summary>
        /// <param name="partViewModels">Part list that need to be moved</param>
        /// <param name="targetGroupJoint">New group to set</param>
        private void MovePartsToGroup(IList<IPartViewModel> partViewModels, JointTypes targetGroupJoint)
        {
            // No need to continue if empty
            if (!partViewModels.Any())
            {
                return;
            }

            // The target joint is looked up only in the model of the first view model.
            var jointParentsList = this.GetGroupTargetJoints(partViewModels.First().GetModel() as IModelInstanceDataModel);

            var partParenViewModel = this.mainDocumentController.DocumentViewModel.FindViewModelFor(jointParentsList[(int)targetGroupJoint]) as IPartParentViewModel;

            // When the target joint has no parent view model, nothing is moved and no error is
            // raised.
            if (partParenViewModel != null)
            {
                // Wraps the parts in reorder event arguments that target the joint parent, then
                // runs that parent's move command.
                var eventArgs = new ReorderItemsEventArgs(ExtendedTreeView.ReorderItemsEvent, partViewModels.ToList(), ReorderType.Above, partParenViewModel);
                partParenViewModel.MovePartsToGroupCommand.Execute(eventArgs);
            }
        }

        /// <summary>
        ///     Convert groups of parts into parts in case the group is selected by the user
        /// </summary>
        /// <param name="parts">Observable collecion of parts to check if they are groups</param>
        /// <returns>List of parts no duplicated</returns>
        private List<IPartViewModel> ConvertGroupIntoPartsIfGroup(ObservableCollection<IPartViewModel> parts)
        {
            // Works on a copy, so the caller's collection is not changed.
            var wheelParts = parts.ToList();

            // Get wheel groups
            var wheelGroups = parts.Where(x => ((x as PartViewModel)).IsGroup);

            foreach (var group in wheelGroups)
            {
                PartViewModel groupViewModel = group as PartViewModel;
                // A child that was selected both directly and through its group is added again
                // here and collapsed to one entry before returning.
                wheelParts.AddRange(groupViewModel.Children.Cast<IPartViewModel>());
            }

            // Example: a selection [G, A], where group G holds A and B, becomes [G, A, A, B], then
            // [A, A, B] after G is removed, then [A, B]. Only direct children are added, so a
            // child that is itself a group stays in the result.
            wheelParts.RemoveAll(x => wheelGroups.Contains(x));
            return wheelParts.Distinct().ToList();
        }

        /// <summary>
        ///     Check if the vehicle setup model is completed 
        /// </summary>
        /// <param name="modelInstanceDataModel"></param>
        /// <returns></returns>
        public bool IsVehicleSetupCompleted(IModelInstanceDataModel modelInstanceDataModel)
        {
            // Counts wheel joints, not distinct wheel joint types: two FrontLeftWheel and two
            // FrontRightWheel parts also reach 4 and return true.
            return modelInstanceDataModel.Parts.Where(x =>
                        x.JointType == JointTypes.FrontLeftWheel || x.JointType == JointTypes.FrontRightWheel
                        || x.JointType == JointTypes.RearLeftWheel || x.JointType == JointTypes.RearRightWheel).ToList().Count >= 4;
        }

        #endregion

        #endregion
    }
}
