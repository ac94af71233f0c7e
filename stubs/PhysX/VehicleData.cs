// Stand-in for PhysX.Net (managed wrapper of the native PhysX engine): the set-up values of a four-wheeled vehicle (chassis, wheels, tyres, suspension, drive train).
using System.Numerics;

namespace PhysX
{
    /// <summary>
    /// Every value in these classes starts at zero or the first enum member here, while PhysX's
    /// vehicle data classes start with working defaults, so a caller must set each field it relies
    /// on.
    /// </summary>
    public class VehicleChassisData
    {
        public float Mass { get; set; }
        public Vector3 MomentOfInertia { get; set; }
        public Vector3 CenterOfMassOffset { get; set; }
    }

    public class VehicleWheelData
    {
        public float Mass { get; set; }
        public float MomentOfInertia { get; set; }
        public float Radius { get; set; }
        public float Width { get; set; }
        public float DampingRate { get; set; }
        public float MaxBrakeTorque { get; set; }
        public float MaxHandBrakeTorque { get; set; }
        public float MaxSteer { get; set; }
        public float ToeAngle { get; set; }
    }

    public class VehicleTireData
    {
        public float LateralStiffnessX { get; set; }
        public float LateralStiffnessY { get; set; }
        public float LongitudinalStiffnessPerUnitGravity { get; set; }
        public float CamberStiffnessPerUnitGravity { get; set; }
        public int Type { get; set; }
    }

    public class VehicleSuspensionData
    {
        public float MaxCompression { get; set; }
        public float MaxDroop { get; set; }
        public float SprungMass { get; set; }
        public float SpringStrength { get; set; }
        public float SpringDamperRate { get; set; }
        public float CamberAtRest { get; set; }
        public float CamberAtMaxDroop { get; set; }
        public float CamberAtMaxCompression { get; set; }
    }

    public class VehicleDifferential4WData
    {
        public VehicleDifferentialType Type { get; set; }
        public float FrontRearSplit { get; set; }
        public float FrontLeftRightSplit { get; set; }
        public float RearLeftRightSplit { get; set; }
        public float CentreBias { get; set; }
        public float FrontBias { get; set; }
        public float RearBias { get; set; }
    }

    public class VehicleEngineData
    {
        public float MomentumOfInertia { get; set; }
        public float PeakTorque { get; set; }
        public float MaxOmega { get; set; }
        public float DampingRateFullThrottle { get; set; }
        public float DampingRateZeroThrottleClutchEngaged { get; set; }
        public float DampingRateZeroThrottleClutchDisengaged { get; set; }
    }

    public class VehicleGearsData
    {
        public float FinalRatio { get; set; }
        public int NumberOfRatios { get; set; }
        public float SwitchTime { get; set; }

        /// <summary>
        /// One ratio per gear, indexed by VehicleGears.
        /// </summary>
        public float[] Ratios { get; } = new float[32];
    }

    public class VehicleClutchData
    {
        public enum AccuracyModeEnum
        {
            ESTIMATE,
            BEST_POSSIBLE
        }

        public float Strength { get; set; }
        /// <summary>
        /// This defaults to ESTIMATE here, whereas PhysX's clutch data defaults to the
        /// best-possible accuracy mode.
        /// </summary>
        public AccuracyModeEnum AccuracyMode { get; set; }
        public int EstimateIterations { get; set; }
    }

    public class VehicleAckermannGeometryData
    {
        public float Accuracy { get; set; }
        public float AxleSeparation { get; set; }
        public float FrontWidth { get; set; }
        public float RearWidth { get; set; }
    }
}
