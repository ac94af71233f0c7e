/*
 * Couples a model instance built from body, wheel and caliper parts to a PhysX vehicle held in a
 * PhysicsVehicle. SetModel must run first: it stores the model and picks a driving controller from
 * the car settings. InitializePhysics then collects the parts by joint type. It builds the chassis
 * and wheel colliders, records per-part offset matrices and sets up the vehicle at a start pose.
 * PreUpdate turns the controller's inputs into throttle, smoothed steering and brakes and advances
 * the vehicle. UpdateTransforms writes the resulting vehicle, wheel and caliper poses back to the
 * model and its parts through a transient data changer.
 */
using Daldarix.Common.Animation.Physics.Interfaces;
using Daldarix.Common.Animation.Physics.Manage.Control;
using Daldarix.Common.Base.GeometryMath;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interaction.WPF;
using Daldarix.Common.Interfaces.Input;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using PhysX;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using Vector3 = System.Numerics.Vector3;

namespace Daldarix.Common.Animation.Physics.Manage
{
    public class CarPhysicsBridge : IPhysicsNodeBridge, IDisposable
    {
        private readonly IModelHelpers _modelHelpers;
        private readonly IPhysicsHelpers _physicsHelpers;
        private readonly PhysicsController _physicsController;
        private readonly IVehicleBuilder _vehicleBuilder;
        private readonly ICollisionHelper _collisionHelper;
        
        /// <summary>
        /// Created in the constructor and owned here; ShutDown and Dispose are the only paths that
        /// release it.
        /// </summary>
        private readonly PhysicsVehicle _physicsCar;

        private readonly IAnimationDataProvider _animationDataProvider;
        private readonly ISimulationStateDataChanger _simulationStateDataChanger;
        private readonly IWPFInputManager _wpfInputManager;
        private IModelInstanceDataModel _model;
        private IPartInstanceDataModel _bodyJoint;
        /// <summary>
        /// Slots 0 to 3 are filled by BuildWheel in the order of joint-type slots 2 to 5;
        /// UpdateWheel indexes the same slots.
        /// </summary>
        private readonly IPartInstanceDataModel[] _wheelJoints = new IPartInstanceDataModel[4];
        private readonly IPartInstanceDataModel[] _caliperJoints = new IPartInstanceDataModel[4];
        /// <summary>
        /// Per wheel slot, the wheel part's world matrix with the inverse of its physics frame
        /// applied, so that offset times a physics wheel pose gives the part's world matrix.
        /// </summary>
        private readonly Matrix34[] _wheelToModel = new Matrix34[4];
        private readonly Matrix34[] _caliperToModel = new Matrix34[4];

        private IDrivingController _drivingController;

        /// <summary>
        /// Maps the physics car frame to the model's world matrix; stays Identity until BuildBody
        /// computes it.
        /// </summary>
        private Matrix34 _carToModel = Matrix34.Identity;
        private IAnimationCurrents _animationCurrents;
        /// <summary>
        /// Smoothed steering value carried from one PreUpdate call to the next.
        /// </summary>
        private float _currentWheelTurn;

        /// <summary>
        /// Once set by SetInitializationOverride, InitializePhysics uses _startPositionOverride
        /// instead of the computed start pose.
        /// </summary>
        private bool _overridePosition;
        private Matrix34 _startPositionOverride;
        private Scene _scene;

        public CarPhysicsBridge(IPhysicsHelpers physicsHelpers, IModelHelpers modelHelpers, PhysicsController physicsController,
        IVehicleBuilder vehicleBuilder, ICollisionHelper collisionHelper, ISimulationStateDataChanger simulationStateDataChanger, IAnimationDataProvider animationDataProvider, IWPFInputManager wpfInputManager)
        {
            _physicsHelpers = physicsHelpers;
            _vehicleBuilder = vehicleBuilder;
            _physicsController = physicsController;
            _modelHelpers = modelHelpers;
            _collisionHelper = collisionHelper;
            _simulationStateDataChanger = simulationStateDataChanger;
            _animationDataProvider = animationDataProvider;
            _wpfInputManager = wpfInputManager;
            _physicsCar = new PhysicsVehicle();            
        }

        public IDrivingController DrivingController => _drivingController;

        /// <summary>
        /// The as-cast gives null when the model's physics settings are not CarPhysics; PreUpdate
        /// checks for that case.
        /// </summary>
        public CarPhysics UserPhysics => _model.UserPhysics as CarPhysics;

        public void SetModel(IPositionableDataModel positionableDataModel)
        {
            _model = positionableDataModel as IModelInstanceDataModel;

            _vehicleBuilder.TurnFrontWheels(_model, 0);
            // A Behavior value outside these four cases leaves _drivingController as it was, which
            // is null on first use.
            switch (UserPhysics.Behavior)
            {
                case AutoDrivingBehavior.Controller:
                    // Returns null when the model's settings are not CarPhysics.
                    _drivingController = BuildDrivingController(_model);
                    break;
                case AutoDrivingBehavior.Straight:
                    // The flag is false for Straight and true for Turn.
                    _drivingController = new SimpleBehaviorDrivingController(false);
                    break;
                case AutoDrivingBehavior.Turn:
                    _drivingController = new SimpleBehaviorDrivingController(true);
                    break;
                case AutoDrivingBehavior.Path:
                    _drivingController = BuildPathDrivingController(_model);
                    break;
            }
        }

        public void SetInitializationOverride(Matrix34 startPos)
        {
            _overridePosition = true;
            _startPositionOverride = startPos;
        }

        /// <summary>
        /// Yields ten entries: the model, the body, four calipers, then four wheels. Entries are
        /// null until InitializePhysics fills them, and a caliper stays null when the model has no
        /// part of that type.
        /// </summary>
        public IEnumerable<IPositionableDataModel> ModifiedPositionableData
        {
            get
            {
                yield return _model;
                yield return _bodyJoint;
                foreach (var joint in _caliperJoints)
                    yield return joint;
                foreach (var joint in _wheelJoints)
                    yield return joint;
            }
        }        

        /// <summary>
        /// Requires SetModel first. The cylinder vertex and index lists are a template that
        /// BuildWheel copies and scales for each wheel.
        /// </summary>
        public void InitializePhysics(Scene scene, List<Float3> orgCylinderVertices, List<int> orgCylinderIndices)
        {
            _scene = scene;

            // Records default positions for the model here and for each recognised car part in the
            // loop, before any physics pose is applied.
            _simulationStateDataChanger.RecordDefaultCarPositions(_model);
            // Indexed by JointType cast to int; parts of other joint types are ignored, and if two
            // parts share a type the later one takes the slot.
            var joints = new IPartInstanceDataModel[10];
            foreach (var joint in _model.Parts)
            {
                switch (joint.JointType)
                {
                    case Project.Base.JointTypes.Body:
                    case Project.Base.JointTypes.FrontLeftWheel:
                    case Project.Base.JointTypes.FrontRightWheel:
                    case Project.Base.JointTypes.RearLeftWheel:
                    case Project.Base.JointTypes.RearRightWheel:
                    case Project.Base.JointTypes.FrontLeftCaliper:
                    case Project.Base.JointTypes.FrontRightCaliper:
                    case Project.Base.JointTypes.RearLeftCaliper:
                    case Project.Base.JointTypes.RearRightCaliper:
                        joints[(int)joint.JointType] = joint;
                        _simulationStateDataChanger.RecordDefaultCarPositions(joint);
                        break;
                }
            }

            if (_physicsCar == null)
            {
                throw new MinorApplicationException("Tried to build a car for physics: No body joint.");
            }

            var carInitialMatrix = Matrix34.Identity;
            var chassisConvexMeshGeometries = new ConvexMeshGeometry[1];
            var chassisOffset = Vector3.Zero;
            // Fills chassisConvexMeshGeometries[0] and sets carInitialMatrix to the car frame at
            // the bottom centre of the model's bounding box.
            BuildBody(joints, ref chassisConvexMeshGeometries, ref carInitialMatrix, ref chassisOffset);
            const int numberOfWheels = 4;
            var wheelConvexMeshGeometries = new ConvexMeshGeometry[numberOfWheels];
            var wheelCentreOffsets = new Vector3[numberOfWheels];
            float wheelHeight = 0;
            var wheelWidth = new float[numberOfWheels];
            // Slots 2 to 5 are read as the four wheels. The tallest wheel box sets a single height
            // for all wheels, while widths stay per wheel. For example, heights 0.60, 0.62, 0.65
            // and 0.64 give wheelHeight 0.65.
            int k = 0;
            for (int i = 2; i <= 5; i++)
            {
                var bb = _modelHelpers.GetJointBoundingBoxInModelSpace(joints[i], true, true);
                var height = bb.max.Y - bb.min.Y;
                if (height > wheelHeight)
                {
                    wheelHeight = height;
                }
                wheelWidth[k] = bb.max.X - bb.min.X;
                k++;
            }            
            // Wheel slot k here matches index k in wheelWidth, _wheelJoints and _wheelToModel.
            BuildWheel(joints[2], 0, carInitialMatrix, orgCylinderVertices, orgCylinderIndices, wheelHeight, wheelWidth, ref wheelConvexMeshGeometries, ref wheelCentreOffsets);
            BuildWheel(joints[3], 1, carInitialMatrix, orgCylinderVertices, orgCylinderIndices, wheelHeight, wheelWidth, ref wheelConvexMeshGeometries, ref wheelCentreOffsets);
            BuildWheel(joints[4], 2, carInitialMatrix, orgCylinderVertices, orgCylinderIndices, wheelHeight, wheelWidth, ref wheelConvexMeshGeometries, ref wheelCentreOffsets);
            BuildWheel(joints[5], 3, carInitialMatrix, orgCylinderVertices, orgCylinderIndices, wheelHeight, wheelWidth, ref wheelConvexMeshGeometries, ref wheelCentreOffsets);

            // Caliper joint-type slots 6 to 9 map to caliper slots 0 to 3, in the same order as
            // the wheels.
            BuildCaliper(joints[6], 0, carInitialMatrix);
            BuildCaliper(joints[7], 1, carInitialMatrix);
            BuildCaliper(joints[8], 2, carInitialMatrix);
            BuildCaliper(joints[9], 3, carInitialMatrix);

            // Wheel slots 0 and 1 get the front camber and slots 2 and 3 the rear; for example, -2
            // degrees becomes about -0.0349 radians.
            Single[] camberAngles = new float[numberOfWheels];
            camberAngles[0] = camberAngles[1] = MathHelpers.DegreesToRadians(UserPhysics.CamberAngleFrontWheels);
            camberAngles[2] = camberAngles[3] = MathHelpers.DegreesToRadians(UserPhysics.CamberAngleRearWheels);
            Matrix4x4 startMat;
            // The override replaces only the start pose; colliders and offsets are still measured
            // from the parts' current placement.
            if (_overridePosition)
            {
                startMat = _physicsHelpers.GetMatrix4x4FromDaldarixMatrix34(_startPositionOverride);
            }
            else
            {
                startMat = _physicsHelpers.GetMatrix4x4FromDaldarixMatrix34(carInitialMatrix);
            }

            _physicsCar.Init(_scene, UserPhysics);
            var rearWheelRideHeight = UserPhysics.RearWheelsRideHeight;
            var frontWheelRideHeight = UserPhysics.FrontWheelsRideHeight;
            // Every wheel gets the same mass.
            const float wheelMass = 20f;
            _physicsCar.SetupVehicle(_scene, chassisConvexMeshGeometries, chassisOffset, UserPhysics.Mass, wheelConvexMeshGeometries, wheelCentreOffsets, wheelMass, rearWheelRideHeight, frontWheelRideHeight, startMat, camberAngles, camberAngles, camberAngles);
        }

        private void BuildBody(IPartInstanceDataModel[] joints, ref ConvexMeshGeometry[] chassisConvexMeshGeometries, ref Matrix34 carInitialMatrix, ref Vector3 chassisOffset)
        {
            // The body slot may be null when the model has no body part.
            _bodyJoint = joints[(int)Project.Base.JointTypes.Body];

            // Compute matrix translation from world to model instance at the bottom center of bound box around all parts
            var modelInstanceWorldObb = _modelHelpers.GetModelInstanceWorldSpaceBoundingBox(_model);
            // GetBottomCenter is in the box's local space, so the box matrix moves it into world
            // space.
            var centerOfBottomWorld = modelInstanceWorldObb.matrix.Transform(modelInstanceWorldObb.aabb.GetBottomCenter());
            // Keeps the box orientation and replaces only the translation d. The car frame thus
            // has the box's axes and sits at the bottom centre.
            var worldToModelTransform = modelInstanceWorldObb.matrix;
            worldToModelTransform.d = centerOfBottomWorld;

            // Store matrix from model space of car (bottom center of all parts) to model of car
            _carToModel = _model.GetWorldMatrix() * worldToModelTransform.Invert();
            var bodyBox = _modelHelpers.GetJointBoundingBoxInModelSpace(_bodyJoint, true, true);
            // Places the body's model-space box using the model position expressed relative to the
            // car frame.
            var bodyOrientedBox = new OrientedBox(bodyBox, _model.Position * worldToModelTransform.Invert());
            MemoryStream colliderData = null;
            // The chassis collider is cooked from the box bounds alone, since the vertex and index
            // lists are empty; the returned collider data is not kept for the body.
            chassisConvexMeshGeometries[0] = _collisionHelper.CookConvexCollider(new List<Float3>(), new List<Int32>(), ref colliderData, _scene, bodyOrientedBox.GetBoundingBox());
            // This frame is the default start pose and the reference for every wheel and caliper
            // offset.
            carInitialMatrix = worldToModelTransform;
        }

        private void BuildWheel(IPartInstanceDataModel joint, int carWheelID, Matrix34 initialCarMatrix
            , List<Float3> orgCylinderVertices, List<int> orgCylinderIndices
            , float wheelHeight, Single[] wheelsWidth
            , ref ConvexMeshGeometry[] wheelConvexMeshGeometries, ref Vector3[] wheelCentreOffsets)
        {
            // Copies, so the scaling below never alters the shared template used by the other
            // three wheels.
            var currentCylinderVertices = orgCylinderVertices.ToList();
            var currentCylinderIndices = orgCylinderIndices.ToList();
            _wheelJoints[carWheelID] = joint;            
            // Starts from the wheel's world bounding-box matrix and then swaps in the car frame's
            // axes a, b and c. The wheel frame therefore differs from the car frame only by its
            // translation.
            var wheelInitialMatrix = _modelHelpers.Get3DWorldSpacePartBoundingBox(_wheelJoints[carWheelID]).matrix;            
            wheelInitialMatrix.a = initialCarMatrix.a;
            wheelInitialMatrix.b = initialCarMatrix.b;
            wheelInitialMatrix.c = initialCarMatrix.c;
            // Same pattern as _carToModel: applying this offset to a physics wheel pose later
            // gives the wheel part's world matrix.
            _wheelToModel[carWheelID] = joint.GetWorldMatrix() * wheelInitialMatrix.Invert();
            // The wheel frame relative to the car frame; its translation D becomes the wheel
            // centre offset passed to the vehicle.
            var wheelToCarMatrix = wheelInitialMatrix * initialCarMatrix.Invert();
            wheelCentreOffsets[carWheelID] = _physicsHelpers.Vector3FromFloat3(wheelToCarMatrix.D);

            // The full wheel height from InitializePhysics is used as the radius scale.
            var wheelRadius = wheelHeight;
            var wheelWidth = wheelsWidth[carWheelID];
            // System.Numerics composes left to right for row vectors, so vertices are scaled, then
            // rotated 90 degrees about Z, then shifted. For example, height 0.65 and width 0.25
            // give scale (0.65, 0.5, 0.65), the cylinder axis turned from Y onto X, and a 0.125
            // shift along X.
            var matrix4x4TranslateToZeroAndScale = (Matrix4x4.CreateScale(1.0f * wheelRadius, 2.0f * wheelWidth, 1.0f * wheelRadius))
                * (Matrix4x4.CreateRotationZ((float)(Math.PI / 2)))
                * (Matrix4x4.CreateTranslation(wheelWidth / 2f, 0, 0));

            var translateToZeroAndScaleMatrix = _physicsHelpers.GetDaldarixMatrix34FromMatrix4x4(matrix4x4TranslateToZeroAndScale);

            for (var i = 0; i < currentCylinderVertices.Count; i++)
            {
                currentCylinderVertices[i] = translateToZeroAndScaleMatrix.Transform(currentCylinderVertices[i]);
            }
            MemoryStream colliderData = null;
            // The cooked collider data comes back through colliderData and is stored on the wheel
            // part.
            wheelConvexMeshGeometries[carWheelID] = _collisionHelper.CookConvexCollider(currentCylinderVertices, currentCylinderIndices, ref colliderData, _scene, default(AxisAlignedBoundingBox));
            joint.ColliderData = colliderData;
        }

        /// <summary>
        /// Stores the caliper in slot jointID and records its offset using the same axis swap as
        /// BuildWheel: caliper translation with the car frame's axes.
        /// </summary>
        private void BuildCaliper(IPartInstanceDataModel joint, int jointID, Matrix34 initialCarMatrix)
        {
            _caliperJoints[jointID] = joint;
            var heightWorld = _caliperJoints[jointID].GetWorldMatrix();                     
            heightWorld.a = initialCarMatrix.a;
            heightWorld.b = initialCarMatrix.b;
            heightWorld.c = initialCarMatrix.c;
            _caliperToModel[jointID] = joint.GetWorldMatrix() * heightWorld.Invert();
        }

        public void FirstUpdate()
        {
            // Does nothing when no controller was chosen.
            _drivingController?.FirstUpdate();
        }

        public void PreUpdate(float timeStep)
        {
            // Skips the step when no model is set or its settings are not CarPhysics.
            if (_model == null || UserPhysics == null)
            {
                return;
            }
            // Pushed every step, so acceleration changes in the settings take effect without
            // rebuilding the vehicle.
            _physicsCar.SetAcceleration(UserPhysics.Acceleration);
            // By default only the first device returned by the controller drives the car.
            var drivingDevices = _drivingController.Update(this);
            var throttle = drivingDevices[0].Throttle;
            var steering = drivingDevices[0].Steering;
            var brake = drivingDevices[0].Brake;
            var handbreak = drivingDevices[0].HandBrake;

            // For device-driven cars all devices are merged. Throttle and steering ignore values
            // with magnitude 0.1 or less and take the largest signed value, so +0.5 and -0.8 give
            // 0.5. Brake uses the largest nonzero value and the handbrake the largest of all.
            if (_drivingController is DrivingDeviceDrivingController)
            {
                var longitudinalControls = drivingDevices.Where(x => Math.Abs(x.Throttle) > 0.1f);
                throttle = longitudinalControls.Any() ? longitudinalControls.Max(x => x.Throttle) : 0.0f;
                var lateralControls = drivingDevices.Where(x => Math.Abs(x.Steering) > 0.1f);
                steering = lateralControls.Any() ? lateralControls.Max(x => x.Steering) : 0.0f;
                var brakes = drivingDevices.Where(x => x.Brake != 0);                
                brake = brakes.Any() ? brakes.Max(x => x.Brake) : 0.0f;
                handbreak = drivingDevices.Max(x => x.HandBrake);            
            }

            // Applies a 0.1 dead zone, then squares while keeping the sign: 0.5 becomes 0.25, -0.5
            // becomes -0.25, and 0.05 becomes 0.
            float steeringDirect = steering;
            if (Math.Abs(steeringDirect) < 0.1f)
                steeringDirect = 0;
            steeringDirect = steeringDirect * steeringDirect * Math.Sign(steeringDirect);
            // Exponential smoothing per call, independent of timeStep. Held at 0.25 from zero, the
            // turn goes 0.05, 0.09, 0.122 and approaches 0.25.
            _currentWheelTurn = _currentWheelTurn * .8f + steeringDirect * .2f;

            var timeSpan = TimeSpan.FromSeconds(timeStep);
            _physicsCar.Update(timeSpan, _scene, throttle, _currentWheelTurn, brake, handbreak);
        }

        public void UpdateTransforms(ITransientDataChanger transientDataChanger)
        {
            var vehiclePose = _physicsCar.GetVehiclePos();
            // The pose is rebuilt from its translation, rotation and scale parts before the car
            // offset is applied.
            Matrix34.Decompose(_physicsHelpers.GetDaldarixMatrix34FromMatrix4x4(vehiclePose), out var t, out var r, out var s);
            var transform = Matrix34.Compose(t, r, s);
            // Undoes the car-frame shift from BuildBody, so the model's world matrix follows the
            // vehicle.
            transientDataChanger.ChangeWorldPosition(_model, _carToModel * transform);

            // Physics wheel indices 2 and 3 feed slots 0 and 1, and indices 0 and 1 feed slots 2
            // and 3.
            var wheelPoses = _physicsCar.GetWheelsPositions();
            var caliperPoses = _physicsCar.GetCaliperPositions();
            var k = 0;
            for (var i = 2; i <= 3; i++)
            {
                var physXWheelMat = _physicsHelpers.GetDaldarixMatrix34FromMatrix4x4(wheelPoses[i]);
                var physXCaliperMat = _physicsHelpers.GetDaldarixMatrix34FromMatrix4x4(caliperPoses[i]);
                UpdateWheel(transientDataChanger, physXWheelMat, physXCaliperMat, k);
                k++;
            }
            for (var i = 0; i <= 1; i++)
            {
                var physXWheelMat = _physicsHelpers.GetDaldarixMatrix34FromMatrix4x4(wheelPoses[i]);
                var physXCaliperMat = _physicsHelpers.GetDaldarixMatrix34FromMatrix4x4(caliperPoses[i]);
                UpdateWheel(transientDataChanger, physXWheelMat, physXCaliperMat, k);
                k++;
            }            
        }

        private void UpdateWheel(ITransientDataChanger transientDataChanger, Matrix34 physXWheelMat, Matrix34 physXCaliperMat, int i)
        {
            // Calipers are optional, so a missing one is skipped while the wheel in slot i is
            // still moved.
            if (_caliperJoints[i] != null)
            {
                transientDataChanger.ChangeWorldPosition(_caliperJoints[i], _wheelToModel[i] * physXCaliperMat);
            }
            transientDataChanger.ChangeWorldPosition(_wheelJoints[i], _wheelToModel[i] * physXWheelMat);
        }

        /// <summary>
        /// True only when a body and all four wheel parts exist; calipers are not required, and a
        /// null model gives false.
        /// </summary>
        public static bool DetermineIsCar(IModelInstanceDataModel model)
        {

            if (model == null)
            {
                return false;
            }

            var includesJoint = new bool[5];

            foreach (var joint in model.Parts)
            {
                switch (joint.JointType)
                {
                    case Project.Base.JointTypes.Body:
                        includesJoint[0] = true;
                        break;
                    case Project.Base.JointTypes.FrontLeftWheel:
                        includesJoint[1] = true;
                        break;
                    case Project.Base.JointTypes.FrontRightWheel:
                        includesJoint[2] = true;
                        break;
                    case Project.Base.JointTypes.RearLeftWheel:
                        includesJoint[3] = true;
                        break;
                    case Project.Base.JointTypes.RearRightWheel:
                        includesJoint[4] = true;
                        break;
                }
            }

            return includesJoint[0] && includesJoint[1] && includesJoint[2] && includesJoint[3] && includesJoint[4];
        }

        public void ShutDown()
        {
            // Releases the vehicle's physics state; Dispose separately calls Dispose on the
            // vehicle.
            _physicsCar.Shutdown();
        }

        private IDrivingController BuildDrivingController(IModelInstanceDataModel model)
        {
            // Only CarPhysics settings get a device-driven controller; otherwise the result is
            // null.
            if (!(model.UserPhysics is CarPhysics))
            {
                return null;
            }
            return new DrivingDeviceDrivingController(_physicsController);
        }

        private IDrivingController BuildPathDrivingController(IModelInstanceDataModel model)
        {
            // The controller takes its path from the model through AssignPath.
            var controller = new PathAIDrivingController();
            controller.AssignPath(model);
            return controller;
        }

        public Matrix34 GetPhysicsCarMatrix()
        {
            // Returns the raw physics car frame, not the model's world matrix, because _carToModel
            // is not applied.
            return _physicsHelpers.GetDaldarixMatrix34FromMatrix4x4(_physicsCar.GetVehiclePos());
        }

        public Float3 GetPhysicsCarVelocity()
        {
            // The vehicle's linear velocity converted to Float3.
            return _physicsHelpers.Float3FromVector3(_physicsCar.GetVehicleLinearVelocity());
        }

        public void SetAnimationCurrents(IAnimationCurrents animationCurrents)
        {
            _animationCurrents = animationCurrents;
        }

        public bool StopOnLastPathPoint()
        {
            // Read from the current CarPhysics settings on each call.
            return UserPhysics.StopOnLastPathPoint;
        }

        public float TargetReachCheckRange()
        {
            return UserPhysics.TargetReachCheckRange;
        }

        #region IDisposable Support
        private bool _disposedValue; // To detect redundant calls

        /// <summary>
        /// The _disposedValue flag makes repeated calls no-ops, so the vehicle is disposed at most
        /// once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _physicsCar?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            // No finalizer is declared in this class; SuppressFinalize tells the runtime that
            // cleanup has already run.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
