/*
 * Maps a gamepad's readings onto the driving state each time Update runs. The left stick X sets
 * steering and the two trigger axes set throttle. The first eight buttons set action flags, and
 * the first point-of-view hat sets the scene and environment switches.
 */
using Daldarix.Common.Base.Maths;
using SlimDX.DirectInput;
using System;

namespace Daldarix.Common.Interaction.SlimDX
{
    public class SlimDXInputDrivingAdapterGamepad : SlimDXInputDrivingAdapter
    {
        public SlimDXInputDrivingAdapterGamepad(ISlimDXInputJoystickDevice inputDevice) : base(inputDevice)
        {
        }

        public override void Update()
        {
            JoystickState joystickState  = inputDevice.State;
            // A failed read leaves every field at its previous value.
            if (joystickState == null)
            {
                return;
            }

            //
            // Steering: Left Stick X Axis
            // 
            double x = MathHelpers.MapRange(0, 65535, -1, 1, joystickState.X);
            // Round it because it fluctuates too much
            x = Math.Round(x, 1);
            // Rounding to one decimal hides small drift: 0.04 becomes 0 and 0.37 becomes 0.4.
            drivingDeviceState.Steering = (float)x;

            //
            // Throttle: Left Trigger & Right Trigger
            // 
            double ry = MathHelpers.MapRange(0, 65535, -1, 1, joystickState.RotationY);
            double z = MathHelpers.MapRange(0, 65535, -1, 1, joystickState.Z);
            // The two trigger axes are combined into one value and its sign is then flipped, so a
            // combined -0.8 becomes a throttle of 0.8.
            double throttle = MathHelpers.MaximumMagnitude(ry, z);
            // Round it because it fluctuates too much
            throttle *= -1;
            throttle = Math.Round(throttle, 1);
            drivingDeviceState.Throttle = (float)throttle;

            //
            // HandBrake: A
            //
            bool[] buttons = joystickState.GetButtons();
            // Each flag below checks the count first, so a device with fewer buttons reports false
            // instead of throwing.
            int buttonCount = buttons.Length;
            drivingDeviceState.HandBrake = buttonCount > 0 && buttons[0];

            //
            // Record: B
            //
            drivingDeviceState.Record = buttonCount > 1 && buttons[1];

            //
            // PrevModelSet: X
            //
            drivingDeviceState.PrevModelSet = buttonCount > 2 && buttons[2];

            //
            // NextModelSet: Y
            // 
            drivingDeviceState.NextModelSet = buttonCount > 3 && buttons[3];

            //
            // PrevCamera: Left Bumper
            //
            drivingDeviceState.PrevCamera = buttonCount > 4 && buttons[4];

            //
            // NextCamera: Right Bumper
            //
            drivingDeviceState.NextCamera = buttonCount > 5 && buttons[5];

            //
            // Select: Back Button
            //
            drivingDeviceState.Select = buttonCount > 6 && buttons[6];

            //
            // Start: Start Button
            //
            drivingDeviceState.Start = buttonCount > 7 && buttons[7];

            //
            // POV Switches: Direction Pad
            //
            int[] pointOfViewControllers = joystickState.GetPointOfViewControllers();
            // DirectInput reports the hat in hundredths of a degree clockwise from up; with no hat
            // the value -1 matches no range below, so all four flags are false.
            int pov = pointOfViewControllers.Length > 0 ? pointOfViewControllers[0] : -1;

            // Ranges: 0 to 4499 is NextScene, 4500 to 13499 NextEnv, 13500 to 20499 PrevScene, and
            // 20500 and up PrevEnv; for example 9000 gives NextEnv and 31500 gives PrevEnv.
            drivingDeviceState.PrevScene = pov >= 13500 && pov < 20500;
            drivingDeviceState.NextScene = pov >= 0 && pov < 4500;
            drivingDeviceState.PrevEnv = pov >= 20500;
            drivingDeviceState.NextEnv = pov >= 4500 && pov < 13500;

        }
    }
}
