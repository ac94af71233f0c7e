/*
 * Maps a gamepad's raw joystick state onto DrivingDeviceState on each Update. Stick and trigger
 * axes become steering and throttle, eight buttons become flags, and the first directional pad
 * drives scene and environment navigation. Brake is never written here, so it keeps its previous
 * value.
 */
using System;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Interfaces.Input;
using SharpDX.DirectInput;

namespace Daldarix.Common.Interaction.SharpDX
{
    public class SharpDXInputDrivingAdapterGamepad : SharpDXInputDrivingAdapter
    {
        public SharpDXInputDrivingAdapterGamepad(ISharpDXInputJoystickDevice inputDevice)
            : base(inputDevice)
        {
        }

        /// <summary>
        /// Updates the device state, translates device-specific control mapping to abstract control states
        /// </summary>
        public override void Update()
        {
            var rawState = InputDevice.State;
            // A failed read keeps the previous values rather than zeroing them.
            if (rawState == null)
            {
                return;
            }

            var steering = MathHelpers.MapRange(0d, 65535d, -1d, 1d, rawState.X);
            // Math.Round defaults to round-half-to-even, so a mapped 0.25 becomes 0.2, and any
            // drift smaller than 0.05 in magnitude becomes 0.
            steering = Math.Round(steering, 1);
            DrivingDeviceState.Steering = (float)steering;

            var stickThrottle = MathHelpers.MapRange(0d, 65535d, -1d, 1d, rawState.RotationY);
            var triggerThrottle = MathHelpers.MapRange(0d, 65535d, -1d, 1d, rawState.Z);
            var throttle = MathHelpers.MaximumMagnitude(stickThrottle, triggerThrottle);
            // The sign is flipped after rounding, so a combined value of 0.7 is stored as a
            // throttle of -0.7.
            throttle = -1d * Math.Round(throttle, 1);
            DrivingDeviceState.Throttle = (float)throttle;

            var buttons = rawState.Buttons;
            var buttonCount = buttons.Length;
            // Each index is checked against the button count, so a pad with fewer than eight
            // buttons reports the missing ones as false instead of throwing.
            DrivingDeviceState.HandBrake = buttonCount > 0 && buttons[0];
            DrivingDeviceState.Record = buttonCount > 1 && buttons[1];
            DrivingDeviceState.PrevModelSet = buttonCount > 2 && buttons[2];
            DrivingDeviceState.NextModelSet = buttonCount > 3 && buttons[3];
            DrivingDeviceState.PrevCamera = buttonCount > 4 && buttons[4];
            DrivingDeviceState.NextCamera = buttonCount > 5 && buttons[5];
            DrivingDeviceState.Select = buttonCount > 6 && buttons[6];
            DrivingDeviceState.Start = buttonCount > 7 && buttons[7];

            // Directional pad
            var povs = rawState.PointOfViewControllers;
            // POV values are hundredths of a degree; -1, used here when there is no POV, matches
            // none of the bands. Example: 9000 sets only NextEnv, and 0 sets only NextScene.
            var pov = povs.Length != 0 ? povs[0] : -1;
            DrivingDeviceState.PrevScene = pov >= 13500 && pov < 20500;
            DrivingDeviceState.NextScene = pov >= 0 && pov < 4500;
            DrivingDeviceState.PrevEnv = pov >= 20500;
            DrivingDeviceState.NextEnv = pov >= 4500 && pov < 13500;
        }
    }
}
