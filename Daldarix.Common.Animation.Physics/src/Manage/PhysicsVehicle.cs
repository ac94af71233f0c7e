/*
 * Runs a four-wheeled PhysX vehicle and exposes its poses to the caller. Init creates the surface
 * and chassis materials, then the vehicle manager and input controller; SetupVehicle then adjusts
 * the wheel offsets and creates the vehicle at its start pose. Each Update runs suspension
 * raycasts, steps the vehicle and passes throttle, brake, steering and handbrake to the input
 * controller. The pose getters write into reused arrays, so every call returns the same array
 * objects. GetCaliperPositions takes its translation from the last GetWheelsPositions call, so the
 * wheels must be read first.
 */
namespace Daldarix.Common.Animation.Physics.Manage {
    using System;
    using System.Collections.Generic;
    using System.Numerics;
    using PhysX;
    using Daldarix.Common.Graphics.Physics;

    public class PhysicsVehicle : IDisposable {
        /// <summary>
        /// Four slots, filled by CreateStandardMaterials and passed to the vehicle manager in Init.
        /// </summary>
        private PhysX.Material[] mStandardSurfaceMaterials = new PhysX.Material[] {null, null, null , null };
        private VehicleManager mVehicleManager;
        /// <summary>
        /// Length of the drivable surface type array; only its first four entries are set, the rest
        /// stay 0.
        /// </summary>
        private int MAX_NUM_INDEX_BUFFERS = 16;
        private VehicleInputController mVehicleInputController;
        private Material mChassisMaterialDrivable;
        private int[] mVehicleDrivableSurfaceTypes;
        private List<Transform> _caliperTransforms;
        /// <summary>
        /// Reused on every call, so a caller holding the returned array sees it overwritten by the
        /// next call.
        /// </summary>
        private readonly Matrix4x4[] _wheelPositions = new Matrix4x4[4];
        private readonly Matrix4x4[] _caliperPositions = new Matrix4x4[4];
        private Matrix4x4 mStartTransform;
        private bool _disposedValue;

        /// <summary>
        /// Call this before SetupVehicle. CreateStandardMaterials must run first because it fills
        /// the materials and surface types that the manager's Init receives. The four caliper
        /// transforms, one per wheel, are passed to the manager on each Update.
        /// </summary>
        public void Init(Scene scene, CarPhysics userPhysics) {
            CreateStandardMaterials(scene);
            mVehicleManager = new VehicleManager();
            mVehicleManager.Init(scene.Physics, mStandardSurfaceMaterials, mVehicleDrivableSurfaceTypes, userPhysics);
            mVehicleInputController = new VehicleInputController();
            _caliperTransforms = new List<Transform>();
            for (int i = 0; i < 4; i++) {
                _caliperTransforms.Add(new Transform());
            }
        }

        /// <summary>
        /// Setup and start a 4 wheel drive vehicle
        /// </summary>
        public void SetupVehicle(Scene scene, ConvexMeshGeometry[] chassisConvexMeshGeometries, Vector3 chassisOffset,
                                        float chassisMass, ConvexMeshGeometry[] wheelConvexMeshGeometries,
                                        Vector3[] wheelCentreOffsets, float wheelMass, float frontSuspensionShimHeight,
                                        float rearSuspensionShimHeight, Matrix4x4 carPos, float[] camberAnglesAtRest,
                                        float[] camberAnglesAtMaxDroop, float[] camberAnglesAtMaxCompression) {
            // Temporarily set these negated values so the entire Jeep class doesn't have to be rewritten
            float wheel0Z = wheelCentreOffsets[0].Z;
            // Swaps the front and rear Z values in the caller's array in place: with wheel 0 at Z
            // 1.5 and wheel 2 at Z -1.2, wheels 0 and 1 get -1.2 and wheels 2 and 3 get 1.5. The
            // original Z values of wheels 1 and 3 are discarded.
            float wheel2Z = wheelCentreOffsets[2].Z;
            wheelCentreOffsets[0].Z = wheel2Z;
            wheelCentreOffsets[1].Z = wheel2Z;
            wheelCentreOffsets[2].Z = wheel0Z;
            wheelCentreOffsets[3].Z = wheel0Z;

            // Front shims
            for (int i = 0; i <= 1; i++) {
                // Lowers each front wheel centre by the shim height, so a Y of 0.3 with a 0.05
                // shim becomes 0.25.
                wheelCentreOffsets[i].Y -= frontSuspensionShimHeight;
            }

            // Rear shims
            for (int i = 2; i <= 3; i++) {
                wheelCentreOffsets[i].Y -= rearSuspensionShimHeight;
            }

            bool useAutoGears = true;
            mStartTransform = carPos;
            // The chassis gets a translation-only local pose, and the wheel count is fixed at 4 to
            // match the four offsets.
            mVehicleManager.Create4WVehicle(scene, mChassisMaterialDrivable, chassisConvexMeshGeometries,
                                                new[] { Matrix4x4.CreateTranslation(chassisOffset) }, chassisMass,
                                                wheelConvexMeshGeometries, wheelCentreOffsets, wheelMass, 4,
                                                mStartTransform, useAutoGears, camberAnglesAtRest,
                                                camberAnglesAtMaxDroop, camberAnglesAtMaxCompression);
        }

        private void CreateStandardMaterials(Scene scene) {

            // Sized by MAX_NUM_INDEX_BUFFERS, so it has 16 entries.
            mVehicleDrivableSurfaceTypes = new int[MAX_NUM_INDEX_BUFFERS];

            float[] staticFriction = new float[] { 0.2f, 0.2f, 0.2f, 0.2f};
            float[] dynamicFriction = new float[] { 0.5f, 0.5f, 0.5f, 0.5f};
            float[] restitution = new float[] { 0.5f, 0.5f, 0.5f, 0.5f};

            // create the standard surface materials
            for (int i = 0; i < 4; i++) {
                // Arguments go in the order dynamic, restitution, static; surface type i maps to
                // material i.
                mStandardSurfaceMaterials[i] = scene.Physics.CreateMaterial(dynamicFriction[i], restitution[i], staticFriction[i]);
                mVehicleDrivableSurfaceTypes[i] = i;
            }

            // The chassis material has all three coefficients set to zero.
            mChassisMaterialDrivable = scene.Physics.CreateMaterial(0.0f, 0.0f, 0.0f);
        }

        /// <summary>
        /// Raycasts come before the manager's Update so the step uses this frame's suspension
        /// results; the controller then receives this step's wheel query results.
        /// </summary>
        public void Update(TimeSpan elapsed, Scene scene, float deviceDrivingThrottle, float currWheelTurn,
                            float deviceBrake, bool deviceHandBrake) {

            // Raycasts.
            mVehicleManager.SuspensionRaycasts(scene);

            // Vehicle update
            mVehicleManager.Update(elapsed, scene, _caliperTransforms);

            // Only using the Y brake, but I could add another kb button if we want multipe brake values.
            mVehicleInputController.SetCarGamepadInputs(deviceDrivingThrottle, deviceBrake, currWheelTurn, false, false, deviceHandBrake);
            mVehicleInputController.Update((float)elapsed.TotalSeconds, mVehicleManager.GetVehicleWheelQueryResult(),
                                                       mVehicleManager.GetVehicle());
        }

        /// <summary>
        /// Clears all references, so Update and the getters cannot be called afterwards without
        /// calling Init again.
        /// </summary>
        public void Shutdown() {
            mVehicleManager.Shutdown();
            mVehicleManager = null;
            mVehicleInputController = null;

            mVehicleDrivableSurfaceTypes = null;

            for (int i = 0; i < 4; i++) {
                mStandardSurfaceMaterials[i] = null;
            }
            mChassisMaterialDrivable = null;
        }

        public void SetAcceleration(float acceleration) {
            // Passes index 0 with the second value twice the first: an acceleration of 3 gives 3
            // and 6.
            mVehicleInputController.SetPadSmoothingData(0, acceleration, acceleration * 2.0f);
        }

        /// <summary>
        /// Return the position of the vehicle.
        /// </summary>
        public Matrix4x4 GetVehiclePos() {
            // The chassis actor's global pose, including rotation and translation.
            var actor = mVehicleManager.GetVehicle().Actor as RigidActor;
            return actor.GlobalPose;
        }
        
        public Vector3 GetVehicleLinearVelocity() {
            var body = mVehicleManager.GetVehicle().Actor as RigidBody;
            return body.LinearVelocity;
        }

        /// <summary>
        /// Return the position of the vehicle wheels.
        /// </summary>
        public Matrix4x4[] GetWheelsPositions() {
            var actor = mVehicleManager.GetVehicle().Actor as PhysX.RigidActor;
            for (int i = 0; i < _wheelPositions.Length; i++) {
                // Takes the actor's first four shapes as the wheels, in order.
                _wheelPositions[i] = actor.Shapes[i].GlobalPose;
            }
            return _wheelPositions;
        }

        /// <summary>
        /// Return the position of the vehicle calipers.
        /// </summary>
        public Matrix4x4[] GetCaliperPositions() {
            for (int i = 0; i < _caliperPositions.Length; i++) {
                _caliperPositions[i] = _caliperTransforms[i].ToMatrix();
                // Need to update the offset.
                _caliperPositions[i].M41 = _wheelPositions[i].M41;
                _caliperPositions[i].M42 = _wheelPositions[i].M42;
                _caliperPositions[i].M43 = _wheelPositions[i].M43;
                _caliperPositions[i].M44 = _wheelPositions[i].M44;
            }
            return _caliperPositions;
        }

        protected virtual void Dispose(bool disposing) {
            // The flag makes repeat calls do nothing.
            if (!_disposedValue) {
                if (disposing) {
                    this.mVehicleInputController?.Dispose();
                    this.mVehicleManager?.Dispose();
                    this.mChassisMaterialDrivable?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose() {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

    }
}
