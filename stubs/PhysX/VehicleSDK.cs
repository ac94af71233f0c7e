// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the vehicle simulation; the stand-in casts no suspension rays and drives no vehicle, so vehicles stay at rest.
using System.Collections.Generic;
using System.Numerics;

namespace PhysX
{
    public class VehicleSDK
    {
        internal VehicleSDK()
        {
        }

        public void VehicleSetBasisVectors(Vector3 up, Vector3 forward) { }

        public void VehicleSetUpdateMode(VehicleUpdateMode updateMode) { }

        public void VehicleSuspensionRaycasts(BatchQuery batchQuery, VehicleDrive4W[] vehicles, VehicleSceneQueryData sceneQueryData) { }

        /// <summary>
        /// Advances the vehicles by one step and writes the brake caliper poses.
        /// </summary>
        public void Update(float timestep, float gravity, VehicleDrivableSurfaceToTireFrictionPairs frictionPairs, VehicleDrive4W[] vehicles,
            VehicleWheelQueryResult wheelQueryResult, List<Transform> caliperTransforms) { }
    }

    /// <summary>
    /// Surface friction per tyre type and surface type.
    /// </summary>
    public class VehicleDrivableSurfaceToTireFrictionPairs : System.IDisposable
    {
        public void Allocate(int maxNumberOfTireTypes, int maxNumberOfSurfaceTypes) { }
        public void Setup(int numberOfTireTypes, int numberOfSurfaceTypes, Material[] drivableSurfaceMaterials, int[] drivableSurfaceTypes) { }
        public void SetTypePairFriction(int surfaceType, int tireType, float friction) { }
        public void Release() { }
        public void Dispose() { }
    }

    /// <summary>
    /// Draws a vehicle's suspension, tyre forces and wheels for debugging.
    /// </summary>
    public class VehicleTelemetryData : System.IDisposable
    {
        public VehicleTelemetryData(Physics physics) { }

        public void Setup(float suspensionLineScale, float wheelCircleScale, float suspensionHeight, float tireHeight, Vector4 tireForceBaseColor,
            Vector4 tireForceMinColor, Vector3 suspensionForceColor, Vector3 suspensionSpringColor, Vector3 wheelColor) { }

        public void Free() { }
        public void Dispose() { }
    }

    /// <summary>
    /// The set-up arithmetic of the vehicle simulation.
    /// </summary>
    public static class VehicleUtilSetup
    {
        /// <summary>
        /// The stand-in shares the mass out evenly over the sprung masses.
        /// </summary>
        public static void ComputeSprungMasses(int numberOfSprungMasses, Vector3[] sprungMassCoordinates, Vector3 centreOfMass, float totalMass,
            int gravityDirection, float[] sprungMasses)
        {
            for (int i = 0; i < numberOfSprungMasses; i++)
                sprungMasses[i] = totalMass / numberOfSprungMasses;
        }
    }
}
