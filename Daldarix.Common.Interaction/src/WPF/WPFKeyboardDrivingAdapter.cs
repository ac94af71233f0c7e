/*
 * Turns on/off driving key flags into smoothed analog values. Callers set ThrottleFront,
 * ThrottleReverse, SteerLeft, SteerRight and Brake, then call Update, which measures the time
 * since the previous Update and moves Throttle, Steering and Brake toward -1, 0 or 1 at a fixed
 * rate. HandBrake skips the smoothing and writes straight to the shared DrivingDeviceState.
 */
using System;
using Daldarix.Common.Interaction.Input;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.WPF
{
    public class WPFKeyboardDrivingAdapter : IWPFKeyboardDrivingAdapter
    {
        /// <summary>
        /// These are units per second: at 30, moving from 0 to 1 takes about a thirtieth of a
        /// second.
        /// </summary>
        public const float ThrottleRate = 30f;
        public const float SteeringRate = 30f;
        public const float BrakeRate = 30f;

        private readonly DrivingDeviceState drivingDeviceState = new DrivingDeviceState();

        /// <summary>
        /// Holds the time of the previous Update; it starts at DateTime's default, so the first
        /// call sees a huge gap, which the clamp cuts to 0.1 seconds.
        /// </summary>
        private DateTime time;

        private bool throttleFront;
        private bool throttleReverse;
        private bool steerLeft;
        private bool steerRight;
        private bool brake;

        #region Properties
        public IVirtualDeviceState DeviceState
        {
            get { return drivingDeviceState; }
        }

        public Type InterfaceType
        {
            get { return typeof(IDrivingDeviceState); }
        }

        public bool ThrottleFront
        {
            get { return throttleFront; }
            set { throttleFront = value; }
        }

        public bool ThrottleReverse
        {
            get { return throttleReverse; }
            set { throttleReverse = value; }
        }

        public bool SteerLeft
        {
            get { return steerLeft; }
            set { steerLeft = value; }
        }

        public bool SteerRight
        {
            get { return steerRight; }
            set { steerRight = value; }
        }

        public bool Brake
        {
            get { return brake; }
            set { brake = value; }
        }

        public bool HandBrake
        {
            get { return drivingDeviceState.HandBrake; }
            set { drivingDeviceState.HandBrake = value; }
        }

        #endregion

        #region Methods

        public void Update()
        {
            var deltaTime = (float) DateTime.Now.Subtract(time).TotalSeconds;
            if (deltaTime > 0.1f) deltaTime = 0.1f;

            // Parse keyboard state
            var throttle = (ThrottleFront ? 1 : 0) + (ThrottleReverse ? -1 : 0);
            // Opposite keys cancel: holding both throttle keys, or both steering keys, gives a
            // target of 0.
            var steering = (SteerRight ? 1 : 0) + (SteerLeft ? -1 : 0);
            var brake = Brake ? 1 : 0;
            
            // Apply to vehicle
            drivingDeviceState.Throttle = Approach(drivingDeviceState.Throttle, throttle, ThrottleRate, deltaTime);
            // Example: at 60 updates per second each step is 30 × 1/60 = 0.5, so steering goes
            // from 0 to 1 in two calls; any gap of 1/30 second or more reaches the target in one
            // call.
            drivingDeviceState.Steering = Approach(drivingDeviceState.Steering, steering, SteeringRate, deltaTime);
            drivingDeviceState.Brake = Approach(drivingDeviceState.Brake, brake, BrakeRate, deltaTime);

            time = DateTime.Now;
        }

        /// <summary>
        /// Moves current toward goal by rate times timeDelta and stops exactly on goal instead of
        /// overshooting; when the two are equal, current is returned unchanged.
        /// </summary>
        private static float Approach(float current, float goal, float rate, float timeDelta)
        {
            if (timeDelta > 1) timeDelta = 1;
            if(goal > current)
            {
                current += rate * timeDelta;
                if (current > goal) current = goal;
            }
            else if(goal < current)
            {
                current -= rate * timeDelta;
                if (current < goal) current = goal;
            }
            return current;
        }


        public override string ToString()
        {
            return "WPFKeyboardDrivingAdapter";
        }
        #endregion
    }
}
