/*
 * Maps a joystick's raw state onto DrivingDeviceState using one fixed layout of axes, buttons and
 * hat switch. Steering comes from X, and throttle comes from two buttons or from RotationZ. Brake
 * is set to 0 in every branch, so this layout never brakes.
 */
using Daldarix.Common.Interfaces.Input;
using SharpDX.DirectInput;

namespace Daldarix.Common.Interaction.SharpDX
{
    public class SharpDXInputDrivingAdapterJoystick : SharpDXInputDrivingAdapter
    {
        public SharpDXInputDrivingAdapterJoystick(ISharpDXInputJoystickDevice inputDevice)
            : base(inputDevice)
        {
        }

        /// <summary>
        /// Updates the device state, translates device-specific control mapping to abstract control states
        /// </summary>
        public override void Update()
        {
            UpdateLogitechCordlessAction();
        }

        /// <summary>
        /// Reads State once; a null state from a failed read keeps the last values, and fixed
        /// button indices up to 9 assume at least ten buttons.
        /// </summary>
        private void UpdateLogitechCordlessAction()
        {
            var rawState = InputDevice.State;
            if (rawState == null)
            {
                return;
            }

            // X is divided by 32767 and shifted down by one: raw 0 gives -1, 32767 gives 0, and
            // 65535 gives about 1.00003, so full right slightly exceeds 1.
            DrivingDeviceState.Steering = (rawState.X / 32767f) - 1.0f;
            DrivingDeviceState.HandBrake = rawState.Buttons[1];
            // Button 5 takes priority over button 4: with both held the throttle is 1, with only
            // button 4 it is -1, and otherwise the analog axis decides.
            if (rawState.Buttons[5])
            {
                DrivingDeviceState.Throttle = 1;
                DrivingDeviceState.Brake = 0;
            }
            else if (rawState.Buttons[4])
            {
                DrivingDeviceState.Throttle = -1;
                DrivingDeviceState.Brake = 0;
            }
            else
            {
                // RotationZ 0 gives 1, 32767 gives 0, and 65535 gives about -1.00003, so the axis
                // runs from full forward to full reverse.
                DrivingDeviceState.Throttle = 1.0f - (rawState.RotationZ / 32767f);
                DrivingDeviceState.Brake = 0;
            }

            DrivingDeviceState.PrevCamera = rawState.Buttons[6];
            DrivingDeviceState.NextCamera = rawState.Buttons[7];
            DrivingDeviceState.PrevModelSet = rawState.Buttons[0];
            DrivingDeviceState.NextModelSet = rawState.Buttons[3];
            DrivingDeviceState.Select = rawState.Buttons[8];
            DrivingDeviceState.Start = rawState.Buttons[9];
            DrivingDeviceState.Record = rawState.Buttons[2];

            // Five way switch
            var pov = rawState.PointOfViewControllers[0];
            // Uses the same bands as the gamepad mapping: below 4500 is NextScene, 4500 to 13499
            // is NextEnv, 13500 to 20499 is PrevScene, and 20500 or above is PrevEnv; -1 sets all
            // four to false.
            DrivingDeviceState.PrevScene = pov >= 13500 && pov < 20500;
            DrivingDeviceState.NextScene = pov >= 00000 && pov < 04500;
            DrivingDeviceState.PrevEnv = pov >= 20500;
            DrivingDeviceState.NextEnv = pov >= 04500 && pov < 13500;
        }

        private void UpdateLogitechDualAction()
        {
            var rawState = InputDevice.State;

            DrivingDeviceState.Throttle = 1.0f - (rawState.RotationZ / 32767f);
            DrivingDeviceState.Steering = (rawState.X / 32767f) - 1.0f;
            DrivingDeviceState.HandBrake = rawState.Buttons[11] || rawState.Buttons[4];
            if (rawState.Buttons[7])
            {
                DrivingDeviceState.Throttle = 1;
                DrivingDeviceState.Brake = 0;
            }
            else if (rawState.Buttons[6])
            {
                DrivingDeviceState.Throttle = 0;
                DrivingDeviceState.Brake = 1;
            }
            else
            {
                DrivingDeviceState.Throttle = 0;
                DrivingDeviceState.Brake = 0;
            }

            DrivingDeviceState.Select = rawState.Buttons[8];
            DrivingDeviceState.Start = rawState.Buttons[9];
            DrivingDeviceState.Record = rawState.Buttons[5];
        }
    }
}
