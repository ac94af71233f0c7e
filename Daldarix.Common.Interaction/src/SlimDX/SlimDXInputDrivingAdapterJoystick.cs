/*
 * Maps a joystick's raw readings onto the driving state, and Update uses one fixed layout of
 * buttons, axes and hat. Buttons 5 and 4 force full forward or reverse throttle; otherwise the
 * RotationZ axis sets it. The first hat drives the scene and environment switches in the same
 * ranges as the gamepad adapter.
 */
using Daldarix.Common.Base.Maths;
using SlimDX.DirectInput;

namespace Daldarix.Common.Interaction.SlimDX
{
    public class SlimDXInputDrivingAdapterJoystick : SlimDXInputDrivingAdapter
    {
        public SlimDXInputDrivingAdapterJoystick(ISlimDXInputJoystickDevice inputDevice) : base(inputDevice)
        {
        }

        public override void Update()
        {
            UpdateLogitechCordlessAction();
        }

        /// <summary>
        /// Indexes buttons up to 9 and hat 0 without checking lengths, so the device must report at
        /// least ten buttons and one hat or the read throws. Steering is X/32767 - 1: X of 0 gives
        /// -1, 32767 gives 0 and 65535 gives about 1.00003.
        /// </summary>
        private void UpdateLogitechCordlessAction()
        {
            JoystickState joystickState = inputDevice.State;
            // When the read fails, nothing is written and all fields keep their last values.
            if (joystickState == null)
            {
                return;
            }

            // P1+LEFT_X, no units, 0 to 65535, left 0, right 65535, center 32765 on first controller?
            drivingDeviceState.Steering = (joystickState.X / 32767f) - 1;

            // P1 -> Button 1
            drivingDeviceState.HandBrake = joystickState.GetButtons()[1];

            // P1 -> Fwd/Rev buttons
            if (joystickState.GetButtons()[5])
            {
                // Button 5 is tested first, so holding both 5 and 4 gives forward throttle 1.
                drivingDeviceState.Throttle = 1f;
                drivingDeviceState.Brake = 0f;
            }
            else if (joystickState.GetButtons()[4])
            {
                drivingDeviceState.Throttle = -1f;
                drivingDeviceState.Brake = 0f;
            }
            else
            {
                // P1 -RIGHT_Y, no units, 0 to 65535, front 0, back 65535, center 32765 on first controller?
                drivingDeviceState.Throttle = 1f - (joystickState.RotationZ / 32767f); ;
                // Brake is zeroed on every branch. The axis throttle above is 1 - RotationZ/32767,
                // so 0 gives 1, 32767 gives 0 and 65535 gives about -1.
                drivingDeviceState.Brake = 0f;
            }

            // Camera
            drivingDeviceState.PrevCamera = joystickState.GetButtons()[6];
            drivingDeviceState.NextCamera = joystickState.GetButtons()[7];

            // Model
            drivingDeviceState.PrevModelSet = joystickState.GetButtons()[0];
            drivingDeviceState.NextModelSet = joystickState.GetButtons()[3];

            // Toggles
            drivingDeviceState.Select = joystickState.GetButtons()[8];
            drivingDeviceState.Start = joystickState.GetButtons()[9];
            drivingDeviceState.Record = joystickState.GetButtons()[2];

            // Billboard
            int pov = joystickState.GetPointOfViewControllers()[0];
            // A negative hat value fails every range and clears all four flags; 18000 falls in
            // PrevScene and 27000 in PrevEnv.
            drivingDeviceState.PrevScene = pov >= 13500 && pov < 20500;
            drivingDeviceState.NextScene = pov >= 0 && pov < 4500;

            drivingDeviceState.PrevEnv = pov >= 20500;
            drivingDeviceState.NextEnv = pov >= 4500 && pov < 13500;
        }
        
        private void UpdateLogitechDualAction()
        {
            JoystickState joystickState = inputDevice.State;
            drivingDeviceState.Throttle = 1f - (joystickState.RotationZ / 32767f);
            drivingDeviceState.Steering = (joystickState.X / 32767f) - 1;

            drivingDeviceState.HandBrake = joystickState.GetButtons()[11] || joystickState.GetButtons()[4];

            if (joystickState.GetButtons()[7])
            {
                drivingDeviceState.Throttle = 1f;
                drivingDeviceState.Brake = 0f;
            }
            else if (joystickState.GetButtons()[6])
            {
                drivingDeviceState.Throttle = 0f;
                drivingDeviceState.Brake = 1f;
            }
            else
            {
                drivingDeviceState.Throttle = 0f;
                drivingDeviceState.Brake = 0f;
            }

            drivingDeviceState.Select = joystickState.GetButtons()[8];
            drivingDeviceState.Start = joystickState.GetButtons()[9];
            drivingDeviceState.Record = joystickState.GetButtons()[5];
        }
    }
}
