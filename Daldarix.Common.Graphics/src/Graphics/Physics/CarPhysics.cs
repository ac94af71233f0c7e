/*
 * Holds the tuning data for a driven vehicle on top of rigid-body physics. This covers engine
 * torque and RPM, acceleration, wheel friction and damping, the steering limit, ride heights,
 * suspension travel, camber, and which wheels drive, brake and steer. It also stores
 * path-following settings: a path identifier, a reach range and whether to stop at the last point.
 * The class only stores values; its constructor replaces the inherited mass and sets the driving
 * behavior.
 */
using System;
using Daldarix.Common.Base.Types;


namespace Daldarix.Common.Graphics.Physics
{
    [Serializable()]
    public class CarPhysics : RigidBodyPhysics
    {
        private float _acceleration = 1.0f;
        private float _enginePeakTorque = 500.0f;
        private float _engineRpm = 6000.0f;
        private float _wheelFriction = 2.0f;
        private float _wheelDampingRate = 5.0f;
        private float _maxSteerAngleInDegrees = 60.0f;
        private float _frontWheelsRideHeight = 0.01f;
        private float _rearWheelsRideHeight = 0.01f;
        private float _suspensionSpringMaxCompressionDist = 0.3f;
        private float _suspensionSpringMaxDroopDist = 0.1f;
        /// <summary>
        /// Rear-wheel drive with braking on both axles by default. _steerWheels has no initializer
        /// and starts at the enum's zero value.
        /// </summary>
        private WheelAssignment _driveWheels = WheelAssignment.Rear;
        private WheelAssignment _brakeWheels = WheelAssignment.Both;
        private WheelAssignment _steerWheels;
        /// <summary>
        /// Starts as Guid.Empty until a path identifier is assigned.
        /// </summary>
        private Guid _assignedPathGuid = Guid.Empty;
        private float _targetReachCheckRange = 0.76f;
        private bool _stopOnLastPathPoint = true;
        private float _camberAngleRearWheels;
        private float _camberAngleFrontWheels;

        public AutoDrivingBehavior Behavior { get; set; }        

        public float Acceleration { get => _acceleration; set => _acceleration = value; }

        public float EnginePeakTorque { get => _enginePeakTorque; set => _enginePeakTorque = value; }
        
        public float EngineRpm { get => _engineRpm; set => _engineRpm = value; }

        public float WheelFriction { get => _wheelFriction; set => _wheelFriction = value; }

        public float WheelDampingRate { get => _wheelDampingRate; set => _wheelDampingRate = value; }

        public float MaxSteerAngleInDegrees { get => _maxSteerAngleInDegrees; set => _maxSteerAngleInDegrees = value; }

        public float FrontWheelsRideHeight { get => _frontWheelsRideHeight; set => _frontWheelsRideHeight = value; }

        public float RearWheelsRideHeight { get => _rearWheelsRideHeight; set => _rearWheelsRideHeight = value; }

        public float SuspensionSpringMaxCompressionDist { get => _suspensionSpringMaxCompressionDist; set => _suspensionSpringMaxCompressionDist = value; }

        public float SuspensionSpringMaxDroopDist { get => _suspensionSpringMaxDroopDist; set => _suspensionSpringMaxDroopDist = value; }

        public WheelAssignment DriveWheels { get => _driveWheels; set => _driveWheels = value; }

        public WheelAssignment BrakeWheels { get => _brakeWheels; set => _brakeWheels = value; }

        public WheelAssignment SteerWheels { get => _steerWheels; set => _steerWheels = value; }

        public Guid AssignedPathGuid { get => _assignedPathGuid; set => _assignedPathGuid = value; }

        public bool StopOnLastPathPoint { get => _stopOnLastPathPoint; set => _stopOnLastPathPoint = value; }

        public float TargetReachCheckRange { get => _targetReachCheckRange; set => _targetReachCheckRange = value; }
        
        public float CamberAngleFrontWheels { get => _camberAngleFrontWheels; set => _camberAngleFrontWheels = value; }

        public float CamberAngleRearWheels { get => _camberAngleRearWheels; set => _camberAngleRearWheels = value; }

        /// <summary>
        /// Runs after base construction and the field initializers, so Mass 1000 replaces the
        /// RigidBodyPhysics default of 1. Behavior is an auto-property with no initializer and gets
        /// Controller here. XML serialization also uses this parameterless constructor before
        /// applying stored values.
        /// </summary>
        public CarPhysics()
            : base()
        {
            Behavior = AutoDrivingBehavior.Controller;
            Mass = 1000.0f;
        }
    }
}
