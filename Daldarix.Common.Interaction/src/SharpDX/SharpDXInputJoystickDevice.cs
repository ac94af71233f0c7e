/*
 * Wraps a SharpDX Joystick opened from a DeviceInstance and tags it as a joystick or gamepad, a
 * label chosen by the caller rather than read from hardware. Every read of State runs GetState,
 * which polls the device and re-acquires it once if DirectInput reports it as not acquired before
 * taking the state. Adapters read State once per update. GetAndPrintState turns one reading into
 * readable text.
 */
using System;
using System.Text;
using SharpDX;
using SharpDX.DirectInput;
using Daldarix.Common.Interfaces.Input;
using Daldarix.Common.Base.Diagnostics;
using System.Reflection;

namespace Daldarix.Common.Interaction.SharpDX
{
    public class SharpDXInputJoystickDevice : SharpDXInputDevice<Joystick>, ISharpDXInputJoystickDevice
    {
        /// <summary>
        /// Only IsJoystick and IsGamepad read this value.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum Types
        {
            Joystick,
            Gamepad
        }

        private readonly Types type;

        public SharpDXInputJoystickDevice(global::SharpDX.DirectInput.DirectInput directInput, DeviceInstance deviceInstance, Types type)
        {
            this.type = type;

            // Only the handle is created here; the cooperative level and acquisition come later
            // from the base class's Initialize.
            Device = new Joystick(directInput, deviceInstance.InstanceGuid);
        }

        /// <summary>
        /// The value is not cached: each access polls the device again, so reading State twice
        /// gives two separate samples.
        /// </summary>
        public JoystickState State
        {
            get { return GetState(); }
        }

        /// <summary>
        /// Returns null when there is no device or the state cannot be read, including
        /// when the second read fails; callers must handle null.
        /// </summary>
        public JoystickState GetState()
        {
            if(Device == null)
            {
                return null;
            }
            try
            {
                Device.Poll();
            }
            catch (SharpDXException e)
            {
                // Only a NotAcquired result is handled: the device is re-acquired and polled once
                // more. An exception from that retry, or any other SharpDX error, propagates to
                // the caller instead of producing null.
                if(e.ResultCode.Code == global::SharpDX.DirectInput.ResultCode.NotAcquired.Code)
                {
                    Device.Acquire();
                    Device.Poll();
                }
                else
                {
                    throw;
                }
            }
            try
            {
                // Reads the state twice: the second read into the same instance is guarded
                // separately, and its failure also yields null.
                var toReturn = Device.GetCurrentState();
                try
                {
                    // Fix for "The parameter is incorrect" exception
                    Device.GetCurrentState(ref toReturn);
                }
                catch(SharpDXException)
                {
                    return null;
                }
                return toReturn;
            }
            catch(SharpDXException)
            {
                return null;
            }
        }

        public bool IsJoystick
        {
            get { return type == Types.Joystick; }
        }

        public bool IsGamepad
        {
            get { return type == Types.Gamepad; }
        }

        public override string GetAndPrintState()
        {
            // Reads State once, so all printed values come from a single poll.
            var joystickState = State;
            if (joystickState == null)
            {
                return "Failed to read JoystickState";
            }
            return PrintJoystickState(joystickState);
        }

        private static String PrintJoystickState(JoystickState joystickState)
        {
            // Lists the linear and angular motion, force, torque and main axes one per line, then
            // the indices of pressed buttons; POV and slider values are not printed. Example: with
            // buttons 0 and 3 held, the text ends with "Buttons: 0 3 ", with a trailing space and
            // no final newline.
            var builder = new StringBuilder();
            builder.AppendLine("AccelerationX = " + joystickState.AccelerationX);
            builder.AppendLine("AccelerationY = " + joystickState.AccelerationY);
            builder.AppendLine("AccelerationZ = " + joystickState.AccelerationZ);
            builder.AppendLine("AngularAccelerationX = " + joystickState.AngularAccelerationX);
            builder.AppendLine("AngularAccelerationY = " + joystickState.AngularAccelerationY);
            builder.AppendLine("AngularAccelerationZ = " + joystickState.AngularAccelerationZ);
            builder.AppendLine("AngularVelocityX = " + joystickState.AngularVelocityX);
            builder.AppendLine("AngularVelocityY = " + joystickState.AngularVelocityY);
            builder.AppendLine("AngularVelocityZ = " + joystickState.AngularVelocityZ);
            builder.AppendLine("ForceX = " + joystickState.ForceX);
            builder.AppendLine("ForceY = " + joystickState.ForceY);
            builder.AppendLine("ForceZ = " + joystickState.ForceZ);
            builder.AppendLine("RotationX = " + joystickState.RotationX);
            builder.AppendLine("RotationY = " + joystickState.RotationY);
            builder.AppendLine("RotationZ = " + joystickState.RotationZ);
            builder.AppendLine("TorqueX = " + joystickState.TorqueX);
            builder.AppendLine("TorqueY = " + joystickState.TorqueY);
            builder.AppendLine("TorqueZ = " + joystickState.TorqueZ);
            builder.AppendLine("VelocityX = " + joystickState.VelocityX);
            builder.AppendLine("VelocityY = " + joystickState.VelocityY);
            builder.AppendLine("VelocityZ = " + joystickState.VelocityZ);
            builder.AppendLine("X = " + joystickState.X);
            builder.AppendLine("Y = " + joystickState.Y);
            builder.AppendLine("Z = " + joystickState.Z);
            builder.Append("Buttons: ");
            var buttons = joystickState.Buttons;
            for (var i = 0; i < buttons.Length; i++)
            {
                if (buttons[i])
                {
                    builder.Append(i + " ");
                }
            }
            return builder.ToString();
        }
    }
}
