/*
 * Steers a car along the path points of a model instance by producing one driving device state per
 * update. AssignPath must come before FirstUpdate and Update, because both read the stored model.
 * Update also needs a current target point, so the path must hold at least one point. Each Update
 * reads the target point's world position, moves to the next point once the car is close enough,
 * and then sets throttle, brake and steering toward the target. A single state object is reused
 * and changed on every update, so the returned list always holds that same instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Base.Types;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.TransformHierarchy;
using Daldarix.Common.Graphics.Physics;
using Daldarix.Common.Interaction.Input;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Animation.Physics.Manage.Control
{
    public class PathAIDrivingController : IDrivingController
    {
        /// <summary>
        /// Exponent applied to how upright the car is, so that small tilts lower the value sharply:
        /// an up-axis dot of 0.9 becomes about 0.59.
        /// </summary>
        private const float c_PitchControlFactor = 5.0f;

        private IModelInstanceDataModel _model;
        private IPhysicsPointDataModel _currentTargetPoint;
        public Float3 CurrentTarget { get { return _currentTarget; } }
        private Float3 _currentTarget = Float3.Origin;
        private Boolean _targetPathPointReached;
        /// <summary>
        /// The one state instance handed out by Update; its fields are overwritten on every update
        /// rather than replaced.
        /// </summary>
        private readonly DrivingDeviceState _drivingDeviceState = new DrivingDeviceState();
        private readonly IList<IDrivingDeviceState> _drivingDeviceStates = new List<IDrivingDeviceState>();

        public PathAIDrivingController()
        {
            _drivingDeviceStates.Add(_drivingDeviceState);
        }

        /// <summary>
        /// If the path has no points, the previous target point is kept, and on a fresh controller
        /// that is null.
        /// </summary>
        public void AssignPath(IModelInstanceDataModel model)
        {
            _model = model;
            _targetPathPointReached = false;

            var allPoints = _model.PathPoints.ToList();
            if (allPoints != null)
            {
                if (allPoints.Any())
                    _currentTargetPoint = allPoints.First();
            }
        }

        /// <summary>
        /// Rewinds to the first path point and clears the stop flag, so a car that stopped at the
        /// last point drives again.
        /// </summary>
        public void FirstUpdate()
        {
            _targetPathPointReached = false;
            var allPoints = _model.PathPoints.ToList();
            if (allPoints == null)
                return;

            if (allPoints != null)
            {
                if (allPoints.Any())
                    _currentTargetPoint = allPoints.First();
            }
        }

        public IList<IDrivingDeviceState> Update(CarPhysicsBridge car)
        {
            // The target position is the translation column of the point's world matrix, read
            // again on each update so that a moved point is followed.
            _currentTarget = _currentTargetPoint.GetWorldMatrix().d;

            // Only one point is advanced per update, even if the next point is also in range.
            if (IsWithinRangeOfTarget(car.GetPhysicsCarMatrix(), _currentTarget, car.TargetReachCheckRange()))
            {
                SetNextTarget(car);
            }
            GetToTarget(car);

            return _drivingDeviceStates;
        }

        private void GetToTarget(CarPhysicsBridge car)
        {
            // Set once the last point is reached with StopOnLastPathPoint, and cleared when the
            // path is assigned or rewound, so the car brakes until then.
            if (_targetPathPointReached)
            {
                _drivingDeviceState.Throttle = 0.0f;
                _drivingDeviceState.Steering = 0.0f;
                _drivingDeviceState.Brake = 1.0f;
                return;
            }

            var carMat = car.GetPhysicsCarMatrix();

            // Forward is the negated c axis and sideways is the a axis, both flattened to the
            // horizontal plane so that slopes do not change the steering.
            var carDir = -carMat.c;
            carDir.Y = 0;
            carDir = carDir.Normalize();
            var carLeftDir = carMat.a;
            carLeftDir.Y = 0;
            carLeftDir = carLeftDir.Normalize();

            var carToTarget = _currentTarget - carMat.d;

            // Both dots use the normalized car-to-target vector, so inDirection is the cosine of
            // the heading error and inLeftRightDir is its sideways part, each in -1..1.
            var inDirection = carDir.Dot(carToTarget.Normalize());
            var inLeftRightDir = carLeftDir.Dot(carToTarget.Normalize());

            var speed = car.GetPhysicsCarVelocity().Magnitude();

            float inputOffset = 0.0f;
            float driveDir = 1.0f;

            // When the target is behind, the sideways part is forced to plus or minus one so the
            // car turns at full lock; for example 0.3 becomes 1 and -0.3 becomes -1.
            if (inDirection < 0)
            {
                inLeftRightDir /= Math.Abs(inLeftRightDir);
            }

            // The sign picks the steering direction; the magnitude is worked out separately below.
            if (inLeftRightDir > 0)
            {
                driveDir = 1.0f;
            }
            else
            {
                driveDir = -1.0f;
            }

            // The square root boosts small deviations: a sideways part of 0.25 gives a steering
            // magnitude of 0.5.
            inputOffset = (float)Math.Sqrt(Math.Abs(inLeftRightDir));

            // Throttle scales from 0.5 to 1 with alignment; for example 0.5 + 0.8 * 0.5 = 0.9 when
            // inDirection is 0.8. With the target behind, the car creeps at 0.5 below speed 5 and
            // coasts at 0 above it.
            if (inDirection > 0)
            {
                _drivingDeviceState.Throttle = 0.5f + inDirection * 0.5f;
            }
            else if (speed < 5)
            {
                _drivingDeviceState.Throttle = 0.5f;
            }
            else
            {
                _drivingDeviceState.Throttle = 0.0f;
            }

            // The steering limit falls linearly above speed 20 and is clamped at 0.4. At speed 32
            // it is 1 - 12 / 30 = 0.6, and from speed 38 upward it stays at 0.4.
            float maxSpeedAllowed = speed < 20 ? 1.0f : 1.0f - (speed - 20) / 30;
            if (maxSpeedAllowed < 0.4f)
                maxSpeedAllowed = 0.4f;

            inputOffset = Math.Min(maxSpeedAllowed, inputOffset);

            //orientation correction
            float verticalOrientation = Float3.Dot(carMat.b.Normalize(), Float3.YAxis);
            verticalOrientation = (float)Math.Pow(verticalOrientation, c_PitchControlFactor);
            // Tilted cars brake and steer less. A powered value below 0.5 gives full brake, and
            // 0.5 up to 0.9 gives brake 0.3; in both cases steering is multiplied by that value.
            // For example, an up dot of 0.85 becomes about 0.44, giving full brake and steering
            // times 0.44.
            if (verticalOrientation < 0.5f)
            {
                _drivingDeviceState.Brake = 1.0f;
                inputOffset *= verticalOrientation;
            }
            else if (verticalOrientation < 0.9f)
            {
                _drivingDeviceState.Brake = 0.3f;
                inputOffset *= verticalOrientation;
            }
            else
            {
                _drivingDeviceState.Brake = 0.0f;
            }

            // Final steering is the signed magnitude after the speed limit and the tilt scaling.
            _drivingDeviceState.Steering = inputOffset * driveDir;
        }

        #region Set Next Target

        /// <summary>
        /// Finds the current point by reference in a fresh copy of the path list; if that point is
        /// no longer on the path, nothing changes.
        /// </summary>
        private void SetNextTarget(CarPhysicsBridge car)
        {
            var allPoints = _model.PathPoints.ToList();
            for (int i = 0; i < allPoints.Count; i++)
            {
                if (allPoints[i] == _currentTargetPoint)
                {
                    if (i < allPoints.Count - 1)
                    {
                        _currentTargetPoint = allPoints[i + 1];
                    }
                    else
                    {
                        // At the last point the car either sets the stop flag, after which
                        // GetToTarget brakes on every update, or wraps back to the first point and
                        // loops.
                        if (car.StopOnLastPathPoint())
                            _targetPathPointReached = true;
                        else
                        {
                            _currentTargetPoint = allPoints[0];
                        }
                    }
                    break;
                }
            }
        }

        #endregion

        /// <summary>
        /// A strict distance test between the car's translation and the target, so a car exactly at
        /// the reach range has not yet arrived.
        /// </summary>
        private bool IsWithinRangeOfTarget(Matrix34 cur, Float3 target, float refDist)
        {
            return Float3.Distance(cur.d, target) < refDist;
        }
    }
}
