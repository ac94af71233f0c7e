using System;
using SharpDXDirectInput = SharpDX.DirectInput;

using Daldarix.Common.Interfaces.Input;
using Daldarix.Common.Interaction.Input;

namespace Daldarix.Common.Interaction.SharpDX
{

    /// <summary>
    /// Base class for all input device types from SharpDX
    /// </summary>
    public interface ISharpDXInputDevice : IInputDevice
    {
        /// <summary>
        /// Initializes the device
        /// </summary>
        /// <returns>True if hardware is available and the device could be connected</returns>
        bool Initialize(IntPtr hwnd);

        /// <summary>
        /// Reads the current device state, and triggers events as needed
        /// </summary>
        /// <returns>String representation of enough data for a reasonable human to tell what the state is</returns>
        string GetAndPrintState();
    }

    /// <summary>
    /// A joystick or gamepad
    /// </summary>
    public interface ISharpDXInputJoystickDevice : ISharpDXInputDevice
    {
        /// <summary>
        /// No method for determining this; presumed to be true if pedal data is false.
        /// </summary>
        bool IsJoystick { get; }

        /// <summary>
        /// True if the device is a gamepad.
        /// </summary>
        bool IsGamepad { get; }

        /// <summary>
        /// Provides the Joystick state.
        /// The properties for this are inconsistently implmemented by hardware manufacturer.
        /// </summary>
        SharpDXDirectInput.JoystickState State { get; }
    }

    /// <summary>
    /// A generic knob device
    /// </summary>
    public interface ISharpDXInputKnobDevice : ISharpDXInputDevice
    {
        /// <summary>
        /// Knob readings use SharpDXInputKnobState here rather than the joystick's SharpDX
        /// JoystickState.
        /// </summary>
        SharpDXInputKnobState State { get; }
    }
}
