/*
 * Builds and steps a single four-wheel PhysX vehicle from convex meshes and user-tunable
 * CarPhysics values. Init must run first: it sets the vehicle SDK axes and update mode, allocates
 * the scene-query and wheel-result buffers, fills the tire friction table and stores the
 * CarPhysics used by later setup. Create4WVehicle derives chassis inertia, wheel sizes,
 * suspension, differential, engine, gear and clutch data, builds one rigid actor with the wheel
 * shapes first and the chassis shape after them, and stores the drive object in slot 0. Each frame
 * SuspensionRaycasts casts the wheels through a lazily built batch query and Update advances the
 * vehicles, while Shutdown and Dispose release the native objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Graphics.Physics;
using PhysX;

namespace Daldarix.Common.Animation.Physics.Manage
{
    /// <summary>
    /// Owns the native vehicle SDK objects it allocates; Shutdown frees them explicitly and the
    /// IDisposable path releases the buffers that are still set.
    /// </summary>
    class VehicleManager : IDisposable
    {
        /// <summary>
        /// Read only inside Init to size the vehicle array, the wheel query result array and the
        /// wheel query results manager, so changing it after Init does not resize anything.
        /// </summary>
        public static int MAX_NUM_4W_VEHICLES = 1;
        /// <summary>
        /// Passed to the vehicle SDK on every Update call as the gravity value.
        /// </summary>
        public static float GRAVITY = -9.8f;
        /// <summary>
        /// Raycast buffers sized for PX_MAX_NB_WHEELS wheels; allocated in Init and handed to both
        /// the batch query setup and the suspension raycasts.
        /// </summary>
        private VehicleSceneQueryData _sqData;
        /// <summary>
        /// Stays null until the first SuspensionRaycasts call builds it from that call's scene;
        /// Shutdown disposes it only if it was created.
        /// </summary>
        private BatchQuery _sqWheelRaycastBatchQuery = null;

        // pre-created material for drivable surfaces
        private VehicleDrivableSurfaceToTireFrictionPairs _surfaceTirePairs = null;

        // cache here for release
        private VehicleTelemetryData _telemetryData;

        // an enabled 4-wheel vehicle instance
        private VehicleDrive4W[] _vehicles;

        // wheel query results for up to 4 vehicles
        private VehicleWheelQueryResultsManager _wheelQueryResultsMgr;
        /// <summary>
        /// Parallel to _vehicles; slot 0 receives its per-wheel result storage from
        /// _wheelQueryResultsMgr when the vehicle is created, and Update passes only that slot.
        /// </summary>
        private VehicleWheelQueryResult[] _vehicleWheelQueryResults;

        // user physics properties that can be changed in realtime by the user
        private CarPhysics _userPhysics;
        /// <summary>
        /// Guards Dispose(bool) so a second Dispose call does nothing.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Used as the wheel count of every vehicle, as both dimensions of the friction table and
        /// as the capacity of the scene query and wheel result buffers.
        /// </summary>
        public const int PX_MAX_NB_WHEELS = 4;
        /// <summary>
        /// Both surface constants are written into Word3 of a shape's query filter data by the
        /// VehicleSetup…QueryFilterData helpers below.
        /// </summary>
        public const uint VEHICLE_DRIVABLE_SURFACE = 0xffff0000;
        public const uint VEHICLE_UNDRIVABLE_SURFACE = 0x0000ffff;
        /// <summary>
        /// Multiplies revolutions per minute into radians per second, e.g. an EngineRpm of 6000
        /// gives a MaxOmega of about 628.3.
        /// </summary>
        public const float RpmToRadps = 0.104719f;

        /// <summary>
        /// Only clears the batch query reference; all native allocation waits for Init because it
        /// needs the Physics instance.
        /// </summary>
        public VehicleManager()
        {
            _sqWheelRaycastBatchQuery = null;
        }

        /// <summary>
        /// Must run before Create4WVehicle and SuspensionRaycasts, which use the buffers, the
        /// arrays and the CarPhysics stored here.
        /// </summary>
        public void Init(PhysX.Physics physics, Material[] standardSurfaceMaterials, int[] vehicleDrivableSurfaceTypes, CarPhysics userPhysics)
        {
            // The vehicle SDK treats +Y as up and -Z as forward, so the chassis and wheel meshes
            // passed in later are read in that frame.
            Vector3 gUpAxis = new Vector3(0.0f, 1.0f, 0.0f);
            Vector3 gFwdAxis = new Vector3(0.0f, 0.0f, -1.0f);
            
            // Set the basis vectors.
            physics.VehicleSDK.VehicleSetBasisVectors(gUpAxis, gFwdAxis);

            // Set the updata mode to be used for each scene
            physics.VehicleSDK.VehicleSetUpdateMode(VehicleUpdateMode.VELOCITY_CHANGE);

            // Create a scene query that allows up to a maximum of PX_MAX_NB_WHEELS per vehicle
            _sqData = VehicleSceneQueryData.Allocate(PX_MAX_NB_WHEELS);

            // Create an array of wheel query results for up to PX_MAX_NB_WHEELS per vehicle on up to MAX_NB_VEHICLES
            _wheelQueryResultsMgr = VehicleWheelQueryResultsManager.Allocate(MAX_NUM_4W_VEHICLES * PX_MAX_NB_WHEELS);

            // Create a pair of materials that enable or disable tire/tarmac tire friction.
            _surfaceTirePairs = new VehicleDrivableSurfaceToTireFrictionPairs();
            // The friction table is PX_MAX_NB_WHEELS by PX_MAX_NB_WHEELS, which fixes the range of
            // surface and tire type indices the loop below writes.
            _surfaceTirePairs.Allocate(PX_MAX_NB_WHEELS, PX_MAX_NB_WHEELS);

            // Setup the friction values used when tires interact with tarmac and grass surface types
            _surfaceTirePairs.Setup(PX_MAX_NB_WHEELS, PX_MAX_NB_WHEELS, standardSurfaceMaterials, vehicleDrivableSurfaceTypes);

            // Overwrites every surface/tire type pair that Setup produced with the single
            // WheelFriction value, so each combination ends up with the same friction.
            for (int i = 0; i < PX_MAX_NB_WHEELS; i++)
            {
                for (int k = 0; k < PX_MAX_NB_WHEELS; k++)
                {
                    _surfaceTirePairs.SetTypePairFriction(i, k, userPhysics.WheelFriction);
                }
            }

            // Create a vehicle to visualise suspension, tire and chassis telemetry data
            _telemetryData = new VehicleTelemetryData(physics);

            // Set up the colour values to use for suspension/tire/chassis telemetry data.
            float suspensionLineScale	= 0.25f;
            // Scales and heights for the telemetry graphs; the colors below use two conventions,
            // 0–1 components for tire forces and 0–255 for suspension and wheel colors.
            float wheelCircleScale		= 0.25f;
            float suspHeight			= 0.5f;
            float tireHeight			= 0.5f;
           
            Vector4 tireForceBaseColor = new Vector4(0.75f, 0.25f, 0.75f, 0.25f);
            Vector4 tireForceMinColor =	new Vector4(0.75f, 0.75f, 0.25f, 0.25f);
			Vector3 suspensionForceColor = new Vector3(255.0f, 255.0f, 255.0f);
            Vector3 suspensionSpringColor =	new Vector3(255.0f, 0.0f, 0.0f);
            Vector3 wheelColor =	new Vector3(0.0f, 0.0f, 0.0f);
            _telemetryData.Setup(suspensionLineScale, wheelCircleScale, suspHeight, tireHeight, tireForceBaseColor,
                tireForceMinColor, suspensionForceColor, suspensionSpringColor, wheelColor);

            // Sized from MAX_NUM_4W_VEHICLES at this moment; Create4WVehicle writes only index 0.
            _vehicles = new VehicleDrive4W[MAX_NUM_4W_VEHICLES];
            _vehicleWheelQueryResults = new VehicleWheelQueryResult[MAX_NUM_4W_VEHICLES];

            // Stored last but read later by SetupWheelsSimulationData and SetupDriveSimData, so
            // values changed on this object take effect only on the next Create4WVehicle.
            _userPhysics = userPhysics;
        }

        /// <summary>
        /// Advances all vehicles by the elapsed time in seconds, using the shared friction table
        /// and gravity; only the slot-0 wheel query results are passed, matching the single vehicle
        /// this class creates. caliperTransforms is passed straight through to the SDK.
        /// </summary>
        public void Update(TimeSpan elapsed, Scene scene, List<Transform> caliperTransforms)
        {
            VehicleSDK vsdk = scene.Physics.VehicleSDK;
            // TimeSpan is converted to float seconds, so 16 ms becomes 0.016f.
            vsdk.Update((float)elapsed.TotalSeconds, GRAVITY, _surfaceTirePairs, _vehicles, _vehicleWheelQueryResults[0], caliperTransforms);
        }

        /// <summary>
        /// The batch query is built once from the first scene passed here and reused afterwards,
        /// even if a later call passes a different scene.
        /// </summary>
        public void SuspensionRaycasts(Scene scene)
        {
            if(_sqWheelRaycastBatchQuery == null)
                _sqWheelRaycastBatchQuery = _sqData.SetupBatchedSceneQuery(scene);

            VehicleSDK vsdk = scene.Physics.VehicleSDK;
            vsdk.VehicleSuspensionRaycasts(_sqWheelRaycastBatchQuery, _vehicles, _sqData);
        }

        /// <summary>
        /// Frees each vehicle slot in turn, so every slot must have been filled by Create4WVehicle
        /// before this runs; afterwards all released fields are null, which makes the later Dispose
        /// calls on them no-ops.
        /// </summary>
        public void Shutdown()
        {
            for (int i = 0; i < _vehicles.Length; i++)
            {
                _vehicles[i].Free();
                _vehicles[i] = null;
            }

            // Each native object is freed and its field cleared so that Dispose, which checks for
            // null, does not release it a second time.
            _sqData.Free();
            _sqData = null;
            _wheelQueryResultsMgr.Free();
            _wheelQueryResultsMgr = null;
            _surfaceTirePairs.Release();
            _surfaceTirePairs = null;

            _telemetryData.Free();
            _telemetryData = null;

            if (_sqWheelRaycastBatchQuery != null)
            {
                _sqWheelRaycastBatchQuery.Dispose();
                _sqWheelRaycastBatchQuery = null;
            }

            // Forces a full collection and waits for finalizers so managed wrappers of the freed
            // native objects are finalized before Shutdown returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Builds the simulation data, the actor, and the drive object in that order because
        /// VehicleDrive4W takes both the actor and the filled sim data; the result always goes into
        /// slot 0, so calling this again replaces the stored vehicle.
        /// </summary>
        public void Create4WVehicle(Scene scene, Material material, ConvexMeshGeometry[] chassisConvexMeshGeometries, Matrix4x4[] chassisPositions, float chassisMass, 
            ConvexMeshGeometry[] wheelConvexMeshGeometries4, Vector3[] wheelCentreOffsets4, float wheelMass, int numWheels, Matrix4x4 startTransform, bool useAutoGearFlag, 
            float[] camberAnglesAtRest, float[] camberAnglesAtMaxDroop, float[] camberAnglesAtMaxCompression)
        {
            // numWheels sizes this container, while CreateVehicle4WSimulationData fills
            // PX_MAX_NB_WHEELS entries, so numWheels is expected to be at least four.
            VehicleWheelsSimData wheelsSimData = new VehicleWheelsSimData(numWheels);
            VehicleDriveSimData4W driveSimData = new VehicleDriveSimData4W();
            VehicleChassisData chassisData = new VehicleChassisData();
            CreateVehicle4WSimulationData(chassisMass, chassisConvexMeshGeometries, wheelMass, wheelConvexMeshGeometries4, wheelCentreOffsets4, wheelsSimData, 
                driveSimData, chassisData, camberAnglesAtRest, camberAnglesAtMaxDroop, camberAnglesAtMaxCompression);

            RigidDynamic vehActor = CreateVehicleActor4W(chassisData, chassisConvexMeshGeometries, chassisPositions, wheelConvexMeshGeometries4, scene, material);

            VehicleDrive4W car = new VehicleDrive4W(scene.Physics, vehActor, wheelsSimData, driveSimData, 0);

            // Freed right after the drive object is constructed from it; from here on the wheel
            // data is reached through car.WheelSimData.
            wheelsSimData.Free();

            scene.AddActor(vehActor);

            // Wheel i maps to shape i, which depends on SetupActor creating the four wheel shapes
            // first, in order, before the chassis shape.
            car.WheelSimData.SetWheelShapeMapping(0, 0);
            car.WheelSimData.SetWheelShapeMapping(1, 1);
            car.WheelSimData.SetWheelShapeMapping(2, 2);
            car.WheelSimData.SetWheelShapeMapping(3, 3);

            // Every wheel gets the vehicle (undrivable) Word3 value as its raycast filter, the
            // same value written on the actor's own shapes.
            FilterData qryFilterData=new FilterData();
            VehicleSetupVehicleShapeQueryFilterData(ref qryFilterData);
            car.WheelSimData.SetSceneQueryFilterData(0, qryFilterData);

            car.WheelSimData.SetSceneQueryFilterData(1, qryFilterData);
            car.WheelSimData.SetSceneQueryFilterData(2, qryFilterData);
            car.WheelSimData.SetSceneQueryFilterData(3, qryFilterData);

            // Resets state and places the actor at startTransform after it is in the scene and its
            // wheels are mapped.
            ResetNWCar(startTransform, car);

            car.DriveDynData.SetUseAutoGears(useAutoGearFlag);

            _vehicles[0] = car;
            // The wheel result block holds PX_MAX_NB_WHEELS entries taken from the manager
            // allocated in Init, one per wheel of this vehicle.
            _vehicleWheelQueryResults[0] = new VehicleWheelQueryResult();
            _vehicleWheelQueryResults[0].nbWheelQueryResults = PX_MAX_NB_WHEELS;
            _vehicleWheelQueryResults[0].wheelQueryResults = _wheelQueryResultsMgr.AddVehicle(PX_MAX_NB_WHEELS);

            driveSimData.Free();
        }

        /// <summary>
        /// The cast means only a VehicleDrive4W can be passed; any other VehicleWheel throws
        /// InvalidCastException. The car is set to rest and put in first gear before the actor pose
        /// is moved, so it starts stationary at startTransform.
        /// </summary>
        public void ResetNWCar(Matrix4x4 startTransform, VehicleWheel vehWheels)
        {
            VehicleDrive4W car = (VehicleDrive4W)vehWheels;
            car.SetToRestState();
            car.DriveDynData.ForceGearChange((int)VehicleGears.FIRST);
            vehWheels.Actor.GlobalPose = startTransform;
        }

        /// <summary>
        /// Marks a shape as part of a vehicle by writing the undrivable value into Word3; the other
        /// filter words are left as they were.
        /// </summary>
        public static void VehicleSetupVehicleShapeQueryFilterData(ref FilterData qryFilterData)
        {
            qryFilterData.Word3 = VEHICLE_UNDRIVABLE_SURFACE;
        }

        /// <summary>
        /// Marks a shape as drivable for suspension raycasts by writing the drivable value into
        /// Word3.
        /// </summary>
        public static void VehicleSetupDrivableShapeQueryFilterData(ref FilterData qryFilterData)
        {
            qryFilterData.Word3 = VEHICLE_DRIVABLE_SURFACE;
        }

        /// <summary>
        /// Writes the same Word3 value as VehicleSetupVehicleShapeQueryFilterData, so vehicle
        /// shapes and non-drivable scenery share one marker.
        /// </summary>
        public static void VehicleSetupNonDrivableShapeQueryFilterData(ref FilterData qryFilterData)
        {
            qryFilterData.Word3 = VEHICLE_UNDRIVABLE_SURFACE;
        }

        /// <summary>
        /// Fills chassisData, wheelsSimData and driveSimData in place; the chassis values derived
        /// here are also the ones SetupActor later applies to the rigid body.
        /// </summary>
        private void CreateVehicle4WSimulationData(float chassisMass, ConvexMeshGeometry[] chassisConvexMeshGeometries, float wheelMass, 
            ConvexMeshGeometry[] wheelConvexMeshGeometries4, Vector3[] wheelCentreOffsets,  VehicleWheelsSimData wheelsSimData,
            VehicleDriveSimData4W driveSimData, VehicleChassisData chassisData, float[] camberAnglesAtRest, float[] camberAnglesAtMaxDroop, 
            float[] camberAnglesAtMaxCompression)
        {
            // The wheel count is fixed to PX_MAX_NB_WHEELS here whatever numWheels the caller
            // gave.
            int numWheels = PX_MAX_NB_WHEELS;

            //compute chassis mass and moment of inertia

            Vector3 chassisDims = ComputeChassisAABBDimensions(chassisConvexMeshGeometries[0]);
            //Moment of inertia is 1/12 * m * (y^2 + z^2)...
            Vector3 chassisMOI
                = new Vector3
                ((chassisDims.Y * chassisDims.Y + chassisDims.Z * chassisDims.Z) * chassisMass / 12.0f,
                    (chassisDims.X * chassisDims.X + chassisDims.Z * chassisDims.Z) * chassisMass / 12.0f,
                    (chassisDims.X * chassisDims.X + chassisDims.Y * chassisDims.Y) * chassisMass / 12.0f);
            //A bit of tweaking here.  Let's make a cube seem not-spherical.
            chassisMOI.Y *= 0.8f;

            // The centre of mass sits 0.65 above the bottom of the chassis box and 0.25 along +Z;
            // a 1.5-high box gives Y = -0.75 + 0.65 = -0.1, so the offset is (0, -0.1, 0.25).
            Vector3 chassisCMOffset = new Vector3(0.0f, -chassisDims.Y * 0.5f + 0.65f, 0.25f);

            //Set up chassis data.
            chassisData.Mass = chassisMass;
            // Worked example of the box inertia above: dimensions (2, 1, 4) and mass 1200 give X =
            // (1+16)·100 = 1700, Y = (4+16)·100 = 2000 scaled to 1600, Z = (4+1)·100 = 500.
            chassisData.MomentOfInertia = chassisMOI;
            chassisData.CenterOfMassOffset = chassisCMOffset;
            
            //Compute a sprung mass for each simulated wheel so that the sum of the sprung masses 
            //coincides with the mass of the chassis.
            float[] sprungMasses = new float[numWheels];
            // Sprung masses here use the same inputs as in SetupWheelsSimulationData, which
            // computes its own copy for the suspension.
            VehicleUtilSetup.ComputeSprungMasses(numWheels, wheelCentreOffsets, chassisCMOffset, chassisMass, 1, sprungMasses);

            //Extract the wheel radius and width from the wheel convex meshes.
            float[] wheelWidths = new float[4];
            float[] wheelRadii = new float[numWheels];
            // Both arrays must hold at least four entries because the helper always fills
            // PX_MAX_NB_WHEELS of them.
            ComputeWheelWidthsAndRadii(wheelConvexMeshGeometries4, wheelWidths, wheelRadii, numWheels);

            //Compute the moment of inertia of each wheel from its mass and radius.
            float[] wheelMOI = new float[numWheels];
            // Wheel inertia is 0.75·m·r²; a 20 kg wheel of radius 0.4 gets 0.75·20·0.16 = 2.4.
            float squarePatchScale = 0.75f;
            for (int i = 0; i < numWheels; i++){
                wheelMOI[i] = squarePatchScale * wheelMass * wheelRadii[i] * wheelRadii[i];
            }

            //Setup the wheel, tire and suspension data.
            SetupWheelsSimulationData(wheelMass, wheelMOI, wheelRadii, wheelWidths, numWheels, wheelCentreOffsets,
                chassisCMOffset, chassisMass, wheelsSimData, camberAnglesAtRest, camberAnglesAtMaxDroop, camberAnglesAtMaxCompression);

            //Setup the drive simulation data, including the torque curve of the engine, the gear ratios, and the clutch.
            SetupDriveSimData(driveSimData, wheelCentreOffsets);
        }

        /// <summary>
        /// Returns the size of the axis-aligned box around the mesh vertices; with no vertices each
        /// extent is float.MinValue − float.MaxValue, which overflows to negative infinity.
        /// </summary>
        private Vector3 ComputeChassisAABBDimensions(ConvexMeshGeometry chassisConvexMesh)
        {
            int numChassisVerts = chassisConvexMesh.ConvexMesh.GetVertices().Length;
            Vector3[] chassisVerts = chassisConvexMesh.ConvexMesh.GetVertices();
            
            Vector3 mins=new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            Vector3 maxs=new Vector3(float.MinValue, float.MinValue, float.MinValue);

            for(int i=0; i<numChassisVerts; i++)
            {
                mins.X=Math.Min(mins.X, chassisVerts[i].X);
                mins.Y=Math.Min(mins.Y, chassisVerts[i].Y);
                mins.Z=Math.Min(mins.Z, chassisVerts[i].Z);
                maxs.X=Math.Max(maxs.X, chassisVerts[i].X);
                maxs.Y=Math.Max(maxs.Y, chassisVerts[i].Y);
                maxs.Z=Math.Max(maxs.Z, chassisVerts[i].Z);
            }
            return new Vector3(maxs.X-mins.X, maxs.Y-mins.Y, maxs.Z-mins.Z);
        }

        /// <summary>
        /// Always processes PX_MAX_NB_WHEELS meshes, so the geometry array and both output arrays
        /// need at least four entries regardless of numWheels.
        /// </summary>
        private void ComputeWheelWidthsAndRadii(ConvexMeshGeometry[] wheelConvexMeshGeometries4, float[] wheelWidths, float[] wheelRadii,
            int numWheels)
        {
            for (int i = 0; i < PX_MAX_NB_WHEELS; i++)
            {
                int numWheelVerts = wheelConvexMeshGeometries4[i].ConvexMesh.GetVertices().Length;
                Vector3[] wheelVerts = wheelConvexMeshGeometries4[i].ConvexMesh.GetVertices();
                Vector3 mins=new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                Vector3 maxs=new Vector3(float.MinValue, float.MinValue, float.MinValue);

                for (int j=0;j<numWheelVerts;j++)
                {
                    mins.X = Math.Min(mins.X, wheelVerts[j].X);
                    mins.Y = Math.Min(mins.Y, wheelVerts[j].Y);
                    mins.Z = Math.Min(mins.Z, wheelVerts[j].Z);
                    maxs.X = Math.Max(maxs.X, wheelVerts[j].X);
                    maxs.Y = Math.Max(maxs.Y, wheelVerts[j].Y);
                    maxs.Z = Math.Max(maxs.Z, wheelVerts[j].Z);
                }
                // Width is the mesh extent along X, the axle direction in this frame.
                wheelWidths[i]=maxs.X-mins.X;
                // Radius is the larger of the top Y and top Z extents, scaled by 0.975, so it
                // depends on the mesh being centred on its origin; maxs.Y = 0.4 and maxs.Z = 0.38
                // give 0.39.
                wheelRadii[i]=Math.Max(maxs.Y, maxs.Z)*0.975f;

            }
        }

        /// <summary>
        /// Builds per-wheel wheel, tire and suspension records from the computed sizes and the
        /// stored CarPhysics, then copies them into wheelsSimData together with the offsets
        /// relative to the centre of mass.
        /// </summary>
        private void SetupWheelsSimulationData(float wheelMass, float[] wheelMOI, float[] wheelRadius, float[] wheelWidth, 
            int numWheels, Vector3[] wheelCenterActorOffsets, Vector3 chassisCMOffset, float chassisMass, VehicleWheelsSimData wheelsSimData,
            float[] camberAnglesAtRest, float[] camberAnglesAtMaxDroop, float[] camberAnglesAtMaxCompression)
        {
	        //Set up the wheels.
	        VehicleWheelData[] wheels=new VehicleWheelData[numWheels];
	        {
                //Set up the wheels.
		        for(int i = 0; i < numWheels; i++) 
		        { 
                    // Steer and brake limits start at zero here and are set per wheel below from
                    // the BrakeWheels and SteerWheels assignments.
                    wheels[i] = new VehicleWheelData();
                    wheels[i].Mass = wheelMass;
			        wheels[i].MomentOfInertia = wheelMOI[i];
                    wheels[i].Radius = wheelRadius[i];
                    wheels[i].Width = wheelWidth[i];
                    wheels[i].DampingRate = _userPhysics.WheelDampingRate;
                    wheels[i].MaxBrakeTorque = 0.0f;
                    wheels[i].MaxHandBrakeTorque = 1500.0f;
                    wheels[i].MaxSteer = 0.0f;
                    wheels[i].ToeAngle = 0.0f;
                   
                }

                // only apply brakes to back wheels (front for slow tunings)
                float maxBrakeTorque = 4000.0f;
                // BrakeWheels picks which axle gets the 4000 brake torque: Both gives all four
                // wheels 4000, Rear only the rear pair, Front only the front pair; unbraked wheels
                // keep 0.
                wheels[(int)VehicleDrive4WWheelOrder.REAR_LEFT].MaxBrakeTorque = 
                    (_userPhysics.BrakeWheels == WheelAssignment.Both
                    || _userPhysics.BrakeWheels == WheelAssignment.Rear)
                    ? maxBrakeTorque : 0.0f;
                wheels[(int)VehicleDrive4WWheelOrder.REAR_RIGHT].MaxBrakeTorque = 
                    (_userPhysics.BrakeWheels == WheelAssignment.Both
                    || _userPhysics.BrakeWheels == WheelAssignment.Rear)
                    ? maxBrakeTorque : 0.0f;
                wheels[(int)VehicleDrive4WWheelOrder.FRONT_LEFT].MaxBrakeTorque = 
                    (_userPhysics.BrakeWheels == WheelAssignment.Both
                    || _userPhysics.BrakeWheels == WheelAssignment.Front)
                    ? maxBrakeTorque : 0.0f;
                wheels[(int)VehicleDrive4WWheelOrder.FRONT_RIGHT].MaxBrakeTorque = 
                    (_userPhysics.BrakeWheels == WheelAssignment.Both
                    || _userPhysics.BrakeWheels == WheelAssignment.Front)
                    ? maxBrakeTorque : 0.0f;

		        // only steer with front wheels (back for slow tunings)
                float maxSteerAngle = _userPhysics.MaxSteerAngleInDegrees;
                // Front wheels use rightAngleMultiplier and rear wheels use leftAngleMultiplier,
                // so with the defaults the front steers at a negative angle and the rear at a
                // positive one.
                int leftAngleMultiplier = 1;
                int rightAngleMultiplier = -1;

                //if steering is reversed
                if (_userPhysics.SteerWheels == WheelAssignment.Both)
                {
                    // With Both, every wheel gets a positive angle; e.g. 30 degrees becomes about
                    // 0.5236 rad on all four wheels, whereas Front alone gives the front pair
                    // −0.5236 and the rear 0.
                    leftAngleMultiplier = rightAngleMultiplier = 1;
                }
                
                wheels[(int)VehicleDrive4WWheelOrder.FRONT_LEFT].MaxSteer = 
                    (_userPhysics.SteerWheels == WheelAssignment.Both
                    || _userPhysics.SteerWheels == WheelAssignment.Front)
                    ? MathHelpers.DegreesToRadians(maxSteerAngle) * rightAngleMultiplier : 0.0f;
                wheels[(int)VehicleDrive4WWheelOrder.FRONT_RIGHT].MaxSteer = 
                    (_userPhysics.SteerWheels == WheelAssignment.Both
                    || _userPhysics.SteerWheels == WheelAssignment.Front)
                    ? MathHelpers.DegreesToRadians(maxSteerAngle) * rightAngleMultiplier : 0.0f;                
                wheels[(int)VehicleDrive4WWheelOrder.REAR_LEFT].MaxSteer = 
                    (_userPhysics.SteerWheels == WheelAssignment.Both
                    || _userPhysics.SteerWheels == WheelAssignment.Rear)
                    ? MathHelpers.DegreesToRadians(maxSteerAngle) * leftAngleMultiplier : 0.0f;
                wheels[(int)VehicleDrive4WWheelOrder.REAR_RIGHT].MaxSteer = 
                    (_userPhysics.SteerWheels == WheelAssignment.Both
                    || _userPhysics.SteerWheels == WheelAssignment.Rear)
                    ? MathHelpers.DegreesToRadians(maxSteerAngle) * leftAngleMultiplier : 0.0f;                

		        
	        }

	        //Set up the tires.
            VehicleTireData[] tires = new VehicleTireData[numWheels];
	        {
                //Set up the tires.
		        for(int i=0;i<tires.Length;i++)
		        {
                    // All tires share these stiffness values; only the tire type differs between
                    // front and rear below.
                    tires[i] = new VehicleTireData();
                    tires[i].LateralStiffnessX = 2.0f;
			        tires[i].LateralStiffnessY = 17.904932f;
			        tires[i].LongitudinalStiffnessPerUnitGravity = 5000.0f;
			        tires[i].CamberStiffnessPerUnitGravity = 5.729578f;
		        }

		        // Front tires are trigger happy.
                tires[(int)VehicleDrive4WWheelOrder.FRONT_LEFT].Type=1;
                tires[(int)VehicleDrive4WWheelOrder.FRONT_RIGHT].Type=1;
                //Rear tires are slow to respond
                tires[(int)VehicleDrive4WWheelOrder.REAR_LEFT].Type=0;
                tires[(int)VehicleDrive4WWheelOrder.REAR_RIGHT].Type=0;
	        }

	        // suspension data
            VehicleSuspensionData[] suspensions = new VehicleSuspensionData[numWheels];
	        {
		        //Set up the simulation data for all tires.
		        for(int i = 0; i < numWheels; i++) 
		        {
                    // Compression and droop limits come straight from CarPhysics and are the same
                    // for every wheel.
                    suspensions[i] = new VehicleSuspensionData();
                    suspensions[i].MaxCompression = _userPhysics.SuspensionSpringMaxCompressionDist;
			        suspensions[i].MaxDroop = _userPhysics.SuspensionSpringMaxDroopDist;
				}
				
                //Compute the sprung masses.
		        float[] sprungMasses = new float[numWheels];
                // Distributes chassisMass over the wheels from their positions relative to the
                // centre of mass, so the sprung masses add up to the chassis mass.
                VehicleUtilSetup.ComputeSprungMasses(numWheels, wheelCenterActorOffsets, chassisCMOffset, chassisMass, 1, sprungMasses);

		        //Set the suspension data.
				float suspensionOscFrequency = 5.0f;
				float suspensionDampingRatio = 1.0f;
				for(int i = 0; i < numWheels; i++)
				{
					suspensions[i].SprungMass = sprungMasses[i];
					// Spring strength is frequency² × sprung mass and damping is ratio × 2 ×
					// √(k·m); a 300 kg sprung mass gives k = 25·300 = 7500 and a damper rate of
					// 2·√(7500·300) = 3000.
					suspensions[i].SpringStrength = suspensionOscFrequency * suspensionOscFrequency * suspensions[i].SprungMass;
					suspensions[i].SpringDamperRate = suspensionDampingRatio * 2.0f * (float)Math.Sqrt(suspensions[i].SpringStrength * suspensions[i].SprungMass);
		        }

                // The input camber arrays are read as rear-left, rear-right, front-left,
                // front-right at indices 0–3, and the left-side values are negated so both sides
                // can be given as the same positive number.
                suspensions[(int)VehicleDrive4WWheelOrder.REAR_LEFT].CamberAtRest = -camberAnglesAtRest[0];
                suspensions[(int)VehicleDrive4WWheelOrder.REAR_RIGHT].CamberAtRest = camberAnglesAtRest[1];
                suspensions[(int)VehicleDrive4WWheelOrder.FRONT_LEFT].CamberAtRest = -camberAnglesAtRest[2];
                suspensions[(int)VehicleDrive4WWheelOrder.FRONT_RIGHT].CamberAtRest = camberAnglesAtRest[3];
                suspensions[(int)VehicleDrive4WWheelOrder.REAR_LEFT].CamberAtMaxDroop = -camberAnglesAtMaxDroop[0];
                suspensions[(int)VehicleDrive4WWheelOrder.REAR_RIGHT].CamberAtMaxDroop = camberAnglesAtMaxDroop[1];
                suspensions[(int)VehicleDrive4WWheelOrder.FRONT_LEFT].CamberAtMaxDroop = -camberAnglesAtMaxDroop[2];
                suspensions[(int)VehicleDrive4WWheelOrder.FRONT_RIGHT].CamberAtMaxDroop = camberAnglesAtMaxDroop[3];
                suspensions[(int)VehicleDrive4WWheelOrder.REAR_LEFT].CamberAtMaxCompression = -camberAnglesAtMaxCompression[0];
                suspensions[(int)VehicleDrive4WWheelOrder.REAR_RIGHT].CamberAtMaxCompression = camberAnglesAtMaxCompression[1];
                suspensions[(int)VehicleDrive4WWheelOrder.FRONT_LEFT].CamberAtMaxCompression = -camberAnglesAtMaxCompression[2];
                suspensions[(int)VehicleDrive4WWheelOrder.FRONT_RIGHT].CamberAtMaxCompression = camberAnglesAtMaxCompression[3];
	        }

	        //Set up the simulation data for the wheels.
	        {
		        // in local space, using the wheel offsets from the drive object
                Vector3[] suspTravelDirections = new Vector3[numWheels];
                Vector3[] wheelCentreCMOffsets = new Vector3[numWheels];
                Vector3[] suspForceAppPointOffsets = new Vector3[numWheels];
                Vector3[] tireForceAppPointOffsets = new Vector3[numWheels];

		        for(int i = 0; i < numWheels; i++)
		        {		
			        // Suspension always travels straight down the actor's −Y axis.
			        suspTravelDirections[i] = new Vector3(0.0f, -1.0f, 0.0f);
			       	
                    // Wheel centres are given relative to the actor and converted to
                    // centre-of-mass space; (0.8, −0.3, 1.3) minus (0, −0.1, 0.25) gives (0.8,
                    // −0.2, 1.05).
                    wheelCentreCMOffsets[i] = wheelCenterActorOffsets[i] - chassisCMOffset;
                    // Suspension and tire forces act at the wheel's X and Z but at a fixed height
                    // of −0.3 relative to the centre of mass.
                    suspForceAppPointOffsets[i] = new Vector3(wheelCentreCMOffsets[i].X, -0.3f, wheelCentreCMOffsets[i].Z);
                    tireForceAppPointOffsets[i] = new Vector3(wheelCentreCMOffsets[i].X, -0.3f, wheelCentreCMOffsets[i].Z);
                }

                for (int i = 0; i < numWheels; i++)
                {
                    // Every per-wheel record is written by index, so wheel i here is wheel i in
                    // the shape mapping set in Create4WVehicle.
                    wheelsSimData.SetWheelData(i, wheels[i]);
                    wheelsSimData.SetTireData(i, tires[i]);
                    wheelsSimData.SetSuspensionData(i, suspensions[i]);
                    wheelsSimData.SetSuspensionTravelDirection(i, suspTravelDirections[i]);
                    wheelsSimData.SetWheelCentreOffset(i, wheelCentreCMOffsets[i]);
                    wheelsSimData.SetSuspensionForceApplicationPointOffset(i, suspForceAppPointOffsets[i]);
                    wheelsSimData.SetTireForceApplicationPointOffset(i, tireForceAppPointOffsets[i]);
                }
                wheelsSimData.SetSubStepCount(5.0f, 3, 1);
	        }
        }

        /// <summary>
        /// Fills driveSimData with differential, engine, gear, clutch and Ackermann data; only the
        /// drive split, peak torque and rev limit come from CarPhysics.
        /// </summary>
        private void SetupDriveSimData(VehicleDriveSimData4W driveSimData, Vector3[] wheelCentreOffsets)
        {
	        //Diff
            VehicleDifferential4WData diff = new VehicleDifferential4WData();
            // The drive split follows DriveWheels: Both gives 0.5, Rear gives 0.0, and any other
            // value gives 1.0.
            diff.Type = VehicleDifferentialType.LS_4W;

	        //Front vs rear split
            if(_userPhysics.DriveWheels == WheelAssignment.Both)
                diff.FrontRearSplit = 0.5f;
            else
                diff.FrontRearSplit = _userPhysics.DriveWheels != WheelAssignment.Rear? 1.0f : 0.0f;

	        //Left vs right split.
            diff.FrontLeftRightSplit = 0.5f;
            diff.RearLeftRightSplit = 0.5f;

	        //The advantage.
            diff.CentreBias = 1.3f;
            diff.FrontBias = 1.3f;
            diff.RearBias = 1.3f;
            driveSimData.SetDifferentialData(diff);

	        //Engine
            VehicleEngineData engine = new VehicleEngineData()
            {
                MomentumOfInertia = 1.0f,
                PeakTorque = _userPhysics.EnginePeakTorque,
                MaxOmega = _userPhysics.EngineRpm * RpmToRadps,//drop dead revs
                DampingRateFullThrottle = 0.15f,
                DampingRateZeroThrottleClutchEngaged = 2.0f,
                DampingRateZeroThrottleClutchDisengaged = 5.0f
            };
            // MaxOmega is EngineRpm converted to radians per second through RpmToRadps.
            driveSimData.SetEngineData(engine);

	        //Gears
            VehicleGearsData gears = new VehicleGearsData()
            {
                FinalRatio = 4.0f,
                NumberOfRatios = 7,
                SwitchTime = 0.5f
            };
			
            // Ratios are indexed by VehicleGears; entries 7 to 31 are zeroed, so the Ratios array
            // must hold at least 32 entries and only the first seven, matching NumberOfRatios, are
            // set to non-zero values.
            gears.Ratios[(int)VehicleGears.REVERSE] = -4.0f;
            gears.Ratios[(int)VehicleGears.NEUTRAL] = 0.0f;
            gears.Ratios[(int)VehicleGears.FIRST] = 4.0f;
            gears.Ratios[(int)VehicleGears.SECOND] = 2.0f;
            gears.Ratios[(int)VehicleGears.THIRD] = 1.5f;
            gears.Ratios[(int)VehicleGears.FOURTH] = 1.1f;
            gears.Ratios[(int)VehicleGears.FIFTH] = 1.0f;
            for (int i = 7; i < 32; i++)
            {
                gears.Ratios[i] = 0.0f;
            }

            driveSimData.SetGearsData(gears);

	        //Clutch.
            VehicleClutchData clutch = new VehicleClutchData()
            {
                Strength = 10.0f,
                AccuracyMode = VehicleClutchData.AccuracyModeEnum.BEST_POSSIBLE,
                EstimateIterations = 5,
            };
			
            // Clutch strength and estimate settings are fixed values, not taken from CarPhysics.
            driveSimData.SetClutchData(clutch);

	        //Ackermann steer accuracy
            VehicleAckermannGeometryData ackermannData = new VehicleAckermannGeometryData()
            {
                Accuracy = 1.0f,
                AxleSeparation = wheelCentreOffsets[0].Z - wheelCentreOffsets[2].Z,
                FrontWidth = (wheelCentreOffsets[1].X - wheelCentreOffsets[0].X),
                RearWidth = (wheelCentreOffsets[3].X - wheelCentreOffsets[2].X)
            };
			// The Ackermann values come from wheelCentreOffsets: axle separation is the Z of entry
			// 0 minus entry 2 (1.3 − (−1.2) = 2.5), front width is the X gap between entries 0 and
			// 1, and rear width the X gap between entries 2 and 3.
			driveSimData.SetAckermannGeometryData(ackermannData);
        }

        /// <summary>
        /// Prepares geometries, poses, materials and filter data for the four wheel shapes and the
        /// chassis, then lets SetupActor create the shapes and apply the chassis mass properties.
        /// </summary>
        private RigidDynamic CreateVehicleActor4W(VehicleChassisData chassisData, ConvexMeshGeometry[] chassisConvexMeshGeometries, 
            Matrix4x4[] chassisPositions, ConvexMeshGeometry[] wheelConvexMeshGeometries4, Scene scene, Material material)
        {
            //Construct a physx actor with shapes for the chassis and wheels.
            //Set the rigid body mass, moment of inertia, and center of mass offset.
            RigidDynamic vehActor = scene.Physics.CreateRigidDynamic();
            // The wheel shapes all get an identity local pose, so wheel placement comes from the
            // wheel geometries themselves, while the chassis uses chassisPositions[0].
            vehActor.Name = "Vehicle Actor";

            //Set up the wheel geometries.
            Geometry[] wheelGeometries = new Geometry[PX_MAX_NB_WHEELS] 
                { wheelConvexMeshGeometries4[0], wheelConvexMeshGeometries4[1], wheelConvexMeshGeometries4[2], wheelConvexMeshGeometries4[3] };

            //Set up the wheel shape local poses.
            Matrix4x4 identity = Matrix4x4.Identity;
            Matrix4x4[] wheelLocalPoses = new Matrix4x4[PX_MAX_NB_WHEELS] { identity, identity, identity, identity };

            //Set up the wheel material.
            Material wheelMaterial = material;

            //Set up the actor filtering.  Filters are needed to make sure we
            //can identify the wheel shapes in a raycast/sweep hit for suspension.
            FilterData wheelCollFilterData = new FilterData();
            // Wheel and chassis shapes get separate collision groups in Word0 and Word1, distinct
            // from the query marker in Word3 that every shape of the actor shares.
            wheelCollFilterData.Word0 = (uint)CollisionFlag.COLLISION_FLAG_WHEEL;
            wheelCollFilterData.Word1 = (uint)CollisionFlag.COLLISION_FLAG_WHEEL_AGAINST;

            //Set up the first chassis geometry
            Geometry[] chassisGeometries = new Geometry[] { chassisConvexMeshGeometries[0] };

            //Set up the chassis local pose.
            Matrix4x4[] chassisLocalPoses = new Matrix4x4[] { chassisPositions[0] };
            
            //Set up the chassis material.
            Material chassisMaterial = material;

            //Set up the actor filtering.  Filters can be used when raycasting to make sure that the vehicle doesn't artificially find itself on the road
            //during cast queries against the drivable surfaces.
            FilterData chassisCollFilterData = new FilterData();
            chassisCollFilterData.Word0 = (uint)CollisionFlag.COLLISION_FLAG_CHASSIS;
            chassisCollFilterData.Word1 = (uint)CollisionFlag.COLLISION_FLAG_CHASSIS_AGAINST;

            //Set up the vehicle query filter data.  Only wheels and chassis are non-driveable).
            FilterData vehQryFilterData = new FilterData();
            // Both wheel and chassis shapes get this undrivable Word3 marker, so the vehicle's own
            // shapes are set apart from drivable surfaces in the suspension raycasts.
            VehicleSetupVehicleShapeQueryFilterData(ref vehQryFilterData);

            //Now setup the base vehicle actor.
            SetupActor(ref vehActor, vehQryFilterData,
                wheelGeometries, wheelLocalPoses, wheelMaterial, PX_MAX_NB_WHEELS, wheelCollFilterData,
                chassisGeometries, chassisLocalPoses, chassisMaterial, MAX_NUM_4W_VEHICLES, chassisCollFilterData, chassisData);

            // The chassis shape count passed above is MAX_NUM_4W_VEHICLES, so with its value of 1
            // exactly the single chassis geometry prepared here is added.
            return vehActor;
        }

        /// <summary>
        /// Creates the wheel shapes before the chassis shapes, giving the wheels shape indices 0–3
        /// that Create4WVehicle's wheel-to-shape mapping relies on, then sets mass, inertia and
        /// centre-of-mass pose from chassisData.
        /// </summary>
        private void SetupActor(ref RigidDynamic vehActor, FilterData vehQryFilterData, Geometry[] wheelGeometries,
            Matrix4x4[] wheelLocalPoses, Material wheelMaterial, int numWheels, FilterData wheelCollFilterData,
            Geometry[] chassisGeometries, Matrix4x4[] chassisLocalPoses, Material chassisMaterial, int numChassisMeshes,
            FilterData chassisCollFilterData, VehicleChassisData chassisData)
        {
            //Add all the wheel shapes to the actor.
            for (int i = 0; i < wheelGeometries.Length; i++)
            {
                Shape wheelShape = vehActor.CreateShape(wheelGeometries[i], wheelMaterial);
                wheelShape.SetQueryFilterData(vehQryFilterData);
                wheelShape.SetSimulationFilterData(wheelCollFilterData);
                wheelShape.LocalPose = wheelLocalPoses[i];
                wheelShape.Name = "Wheel_" + i.ToString();
            }
            
            //Add the chassis shapes to the actor.
            for (int i = 0; i < numChassisMeshes; i++)
            {
                Shape chassisShape = vehActor.CreateShape(chassisGeometries[i], chassisMaterial);
                chassisShape.SetQueryFilterData(vehQryFilterData);
                chassisShape.SetSimulationFilterData(chassisCollFilterData);
                chassisShape.LocalPose = chassisLocalPoses[i];
                chassisShape.Name = "Chassis_" + i.ToString();
            }
            
            vehActor.Mass = chassisData.Mass;
            vehActor.MassSpaceInertiaTensor = chassisData.MomentOfInertia;
            // The centre of mass is set as a pure translation, matching the offset
            // CreateVehicle4WSimulationData used for the sprung masses.
            vehActor.CenterOfMassLocalPose = Matrix4x4.CreateTranslation(chassisData.CenterOfMassOffset);
        }

        /// <summary>
        /// Returns slot 0, which is empty until Create4WVehicle has run.
        /// </summary>
        public VehicleWheelQueryResult GetVehicleWheelQueryResult()
        {
            return _vehicleWheelQueryResults[0];
        }

        public VehicleWheel GetVehicle()
        {
            // Returns slot 0 as the base VehicleWheel type; null until Create4WVehicle has run.
            return _vehicles[0];
        }

        #region IDisposable Support
        

        /// <summary>
        /// Releases only the query data, batch query, friction table and telemetry; the
        /// null-conditional calls make this a no-op for objects Shutdown already cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _sqData?.Dispose();
                    _sqWheelRaycastBatchQuery?.Dispose();

                    _surfaceTirePairs?.Dispose();
                    _telemetryData?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppresses finalization because the managed releases above have already run.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
