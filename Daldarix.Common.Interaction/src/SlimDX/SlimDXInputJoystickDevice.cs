/*
 * Wraps one DirectInput joystick or gamepad, tagged with the kind it was created as, and reads its
 * state fresh on every State access. GetState polls the device and reacquires it once when the
 * poll reports it is not acquired. It then copies out the current state and returns null when that
 * read fails. GetAndPrintState turns one such reading into a multi-line text dump.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Maths;
using Daldarix.Common.Interfaces.Input;
using SlimDX;
using SlimDX.DirectInput;
using System.Reflection;
using System.Text;

namespace Daldarix.Common.Interaction.SlimDX
{
    public interface ISlimDXInputJoystickDevice : ISlimDXInputDevice
    {
        bool IsJoystick { get; }
        bool IsGamepad { get; }
        JoystickState State { get; }
    }

    public class SlimDXInputJoystickDevice : SlimDXInputDevice<Joystick>, ISlimDXInputJoystickDevice
    {
        /// <summary>
        /// Fixed at construction; IsJoystick and IsGamepad only report it and do not inspect the
        /// device.
        /// </summary>
        private readonly Types type;

        [System.Reflection.Obfuscation(Exclude = true)]
        public enum Types
        {
            Joystick,
            Gamepad
        }

        public SlimDXInputJoystickDevice(DirectInput directInput, DeviceInstance deviceInstance, Types type)
        {
            this.type = type;
            // Only creates the device; the inherited Initialize sets its cooperative level and
            // acquires it.
            device = new Joystick(directInput, deviceInstance.InstanceGuid);
        }

        public JoystickState State
        {
            // Every access polls and reads the device again, so read State once into a local when
            // several fields are needed.
            get { return GetState(); }
        }

        /// <summary>
        /// Returns null if there is no device, if reading throws DirectInputException or if the
        /// read reports failure. Callers must handle null.
        /// </summary>
        public JoystickState GetState()
        {
            if (device == null)
                return null;

            try
            {
                device.Poll();
            }
            catch (DirectInputException x)
            {
                // Only the not-acquired case is handled, by acquiring and polling once more; any
                // other poll error is rethrown to the caller.
                if (x.ResultCode.Code == global::SlimDX.DirectInput.ResultCode.NotAcquired.Code)
                {
                    device.Acquire();
                    device.Poll();
                }
                else
                {
                    throw;
                }
            }
            try
            {
                // The first call yields a state object; the ref overload then refills it and
                // reports a Result, and a failure there maps to null.
                var state = device.GetCurrentState();
                Result result = device.GetCurrentState(ref state);

                if (result.IsFailure)
                {
                    return null;
                }

                return state;


            }
            catch (DirectInputException x)
            {
                // Read errors after a successful poll become null rather than an exception.
                return null;
            }
        }

        public bool IsJoystick { get { return type == Types.Joystick; } }
        public bool IsGamepad { get { return type == Types.Gamepad; } }


        /// <summary>
        /// Returns a fixed message instead of throwing when the read gives null.
        /// </summary>
        public override string GetAndPrintState()
        {
            JoystickState state = State;
            if (state == null)
                return "Failed to read JoystickState";
            return PrintJoystickState(state);
        }

        /// <summary>
        /// Lists each axis value on its own line, then the indices of pressed buttons, each
        /// followed by a space; with buttons 0 and 3 down the last line is "Buttons: 0 3 ".
        /// </summary>
        private static string PrintJoystickState(JoystickState joystickState)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("AccelerationX = " + joystickState.AccelerationX);
            sb.AppendLine("AccelerationY = " + joystickState.AccelerationY);
            sb.AppendLine("AccelerationZ = " + joystickState.AccelerationZ);
            sb.AppendLine("AngularAccelerationX = " + joystickState.AngularAccelerationX);
            sb.AppendLine("AngularAccelerationY = " + joystickState.AngularAccelerationY);
            sb.AppendLine("AngularAccelerationZ = " + joystickState.AngularAccelerationZ);
            sb.AppendLine("AngularVelocityX = " + joystickState.AngularVelocityX);
            sb.AppendLine("AngularVelocityY = " + joystickState.AngularVelocityY);
            sb.AppendLine("AngularVelocityZ = " + joystickState.AngularVelocityZ);
            sb.AppendLine("ForceX = " + joystickState.ForceX);
            sb.AppendLine("ForceY = " + joystickState.ForceY);
            sb.AppendLine("ForceZ = " + joystickState.ForceZ);
            sb.AppendLine("RotationX = " + joystickState.RotationX);
            sb.AppendLine("RotationY = " + joystickState.RotationY);
            sb.AppendLine("RotationZ = " + joystickState.RotationZ);
            sb.AppendLine("TorqueX = " + joystickState.TorqueX);
            sb.AppendLine("TorqueY = " + joystickState.TorqueY);
            sb.AppendLine("TorqueZ = " + joystickState.TorqueZ);
            sb.AppendLine("VelocityX = " + joystickState.VelocityX);
            sb.AppendLine("VelocityY = " + joystickState.VelocityY);
            sb.AppendLine("VelocityZ = " + joystickState.VelocityZ);
            sb.AppendLine("X = " + joystickState.X);
            sb.AppendLine("Y = " + joystickState.Y);
            sb.AppendLine("Z = " + joystickState.Z);
            sb.Append("Buttons: ");
            bool[] buttons = joystickState.GetButtons();
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i])
                    sb.Append(i + " ");
            }
            return sb.ToString();
        }
    }
}
