/*
 * Holds a named snapshot of car physics tuning and converts it to and from a CarPhysics object.
 * FromCarPhysics copies the physics values into a new VehicleSetup, passing friction, damping rate
 * and both ride heights through MathHelpers.Range with fixed bounds. ToCarPhysics writes the
 * values back, turning those four through MathHelpers.Lerp with the same bounds. EqualTo compares
 * two setups field by field within a tolerance.
 */
using System;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Graphics.Physics;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes {
    /// <summary>
    /// Pairs a display name with a setup; neither property is checked for null here.
    /// </summary>
    public class VehiclePreset {
        public string Name { get; set; }
        public VehicleSetup Setup { get; set; }
    }

    public class VehicleSetup {
        /// <summary>
        /// Returns null for a null source instead of throwing, so callers must handle a missing
        /// setup.
        /// </summary>
        public static VehicleSetup FromCarPhysics(CarPhysics carPhysics) {
            if (carPhysics == null)
                return null; 
            
            // Mass is read through the RigidBodyPhysics cast. The bounds given to Range (0–4,
            // 0.25–100, 0–0.9) must stay identical to the Lerp bounds in ToCarPhysics, since both
            // methods convert the same four fields in opposite directions.
            return new VehicleSetup {
                Mass = ((RigidBodyPhysics)carPhysics).Mass,
                Acceleration = carPhysics.Acceleration,
                PeakTorque = carPhysics.EnginePeakTorque,
                Rpm = carPhysics.EngineRpm,
                DriveWheels = carPhysics.DriveWheels,
                BrakeWheels = carPhysics.BrakeWheels,
                SteerWheels = carPhysics.SteerWheels,
                MaxSteerAngle = carPhysics.MaxSteerAngleInDegrees,
                WheelFriction = MathHelpers.Range(carPhysics.WheelFriction, 0f, 4f),
                WheelDampingRate = MathHelpers.Range(carPhysics.WheelDampingRate, 0.25f, 100f),
                FrontWheelsHeight = MathHelpers.Range(carPhysics.FrontWheelsRideHeight, 0f, 0.9f),
                RearWheelsHeight = MathHelpers.Range(carPhysics.RearWheelsRideHeight, 0f, 0.9f),
                MaxCompression = carPhysics.SuspensionSpringMaxCompressionDist,
                MaxDroop = carPhysics.SuspensionSpringMaxDroopDist,
                FrontWheelsCamberAngle = carPhysics.CamberAngleFrontWheels,
                RearWheelsCamberAngle = carPhysics.CamberAngleRearWheels
            };
        }

        /// <summary>
        /// Overwrites the given physics object in place rather than creating one; a null target is
        /// silently ignored.
        /// </summary>
        public void ToCarPhysics(CarPhysics carPhysics) {
            if (carPhysics == null)
                return;

            ((RigidBodyPhysics)carPhysics).Mass = Mass;
            carPhysics.Acceleration = Acceleration;
            carPhysics.EnginePeakTorque = PeakTorque;
            carPhysics.EngineRpm = Rpm;
            carPhysics.DriveWheels = DriveWheels;
            carPhysics.BrakeWheels = BrakeWheels;
            carPhysics.SteerWheels = SteerWheels;
            carPhysics.MaxSteerAngleInDegrees = MaxSteerAngle;
            // WheelFriction is the interpolation factor for Lerp, so 0.5 gives 0 + 0.5 × 4 = 2 on
            // the physics object.
            carPhysics.WheelFriction = MathHelpers.Lerp(0f, 4f, WheelFriction);
            // The same pattern with a 0.25 lower bound: 0.5 gives 0.25 + 0.5 × 99.75 = 50.125.
            carPhysics.WheelDampingRate = MathHelpers.Lerp(0.25f, 100f, WheelDampingRate);
            // Both ride heights share the 0–0.9 range, so 1 gives 0.9 and 0 gives 0.
            carPhysics.FrontWheelsRideHeight = MathHelpers.Lerp(0f, 0.9f, FrontWheelsHeight);
            carPhysics.RearWheelsRideHeight = MathHelpers.Lerp(0f, 0.9f, RearWheelsHeight);
            carPhysics.SuspensionSpringMaxCompressionDist = MaxCompression;
            carPhysics.SuspensionSpringMaxDroopDist = MaxDroop;
            carPhysics.CamberAngleFrontWheels = FrontWheelsCamberAngle;
            carPhysics.CamberAngleRearWheels = RearWheelsCamberAngle;
        }

        public float Mass { get; set; }
        public float Acceleration { get; set; }
        public float PeakTorque { get; set; }
        public float Rpm { get; set; }
        public WheelAssignment DriveWheels { get; set; }
        public WheelAssignment BrakeWheels { get; set; }
        public WheelAssignment SteerWheels { get; set; }
        public float MaxSteerAngle { get; set; }
        /// <summary>
        /// WheelFriction, WheelDampingRate and both wheel heights hold the factor fed to Lerp, not
        /// the raw physics quantity; the other floats are copied unchanged.
        /// </summary>
        public float WheelFriction { get; set; }
        public float WheelDampingRate { get; set; }
        public float FrontWheelsHeight { get; set; }
        public float RearWheelsHeight { get; set; }
        public float MaxCompression { get; set; }
        public float MaxDroop { get; set; }
        public float FrontWheelsCamberAngle { get; set; }
        public float RearWheelsCamberAngle { get; set; }

        /// <summary>
        /// Returns false at the first field that differs. Floats count as equal when their absolute
        /// difference is at most epsilon, so an epsilon of 0 demands exact equality. The four
        /// Lerp-fed fields are compared in their stored scale, so for damping an epsilon of 0.01
        /// spans 0.9975 physics units.
        /// </summary>
        public bool EqualTo(VehicleSetup that, float epsilon) {
            if (that == null)
                return false;

            // With epsilon 0.01, masses 1000 and 1000.005 pass this check.
            if (Math.Abs(Mass - that.Mass) > epsilon)
                return false;

            if (Math.Abs(Acceleration - that.Acceleration) > epsilon)
                return false;

            if (Math.Abs(PeakTorque - that.PeakTorque) > epsilon)
                return false;

            if (Math.Abs(Rpm - that.Rpm) > epsilon)
                return false;

            // Wheel assignments get no tolerance and must match exactly.
            if (DriveWheels != that.DriveWheels)
                return false;

            if (BrakeWheels != that.BrakeWheels)
                return false;
            
            if (SteerWheels != that.SteerWheels)
                return false;

            if (Math.Abs(MaxSteerAngle - that.MaxSteerAngle) > epsilon)
                return false;

            if (Math.Abs(WheelFriction - that.WheelFriction) > epsilon)
                return false;

            if (Math.Abs(WheelDampingRate - that.WheelDampingRate) > epsilon)
                return false;

            if (Math.Abs(FrontWheelsHeight - that.FrontWheelsHeight) > epsilon)
                return false;

            if (Math.Abs(RearWheelsHeight - that.RearWheelsHeight) > epsilon)
                return false;

            if (Math.Abs(MaxCompression - that.MaxCompression) > epsilon)
                return false;

            if (Math.Abs(MaxDroop - that.MaxDroop) > epsilon)
                return false;

            if (Math.Abs(FrontWheelsCamberAngle - that.FrontWheelsCamberAngle) > epsilon)
                return false;

            if (Math.Abs(RearWheelsCamberAngle - that.RearWheelsCamberAngle) > epsilon)
                return false;

            // Reached only when all sixteen fields matched.
            return true;
        }
    }
}
