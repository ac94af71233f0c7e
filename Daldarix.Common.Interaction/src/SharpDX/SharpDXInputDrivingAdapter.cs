/*
 * Shares the plumbing of the joystick-based driving adapters: it keeps the device to read from and
 * one DrivingDeviceState that each subclass's Update overwrites in place. DeviceState hands out
 * that same instance, and InterfaceType reports IDrivingDeviceState so callers can tell which kind
 * of state this adapter fills.
 */
using System;
using Daldarix.Common.Interaction.Input;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.SharpDX
{
    public abstract class SharpDXInputDrivingAdapter : IDeviceAdapter
    {
        protected ISharpDXInputJoystickDevice InputDevice { get; private set; }
        protected DrivingDeviceState DrivingDeviceState { get; private set; } = new DrivingDeviceState();

        public IVirtualDeviceState DeviceState
        {
            get { return DrivingDeviceState; }
        }

        protected SharpDXInputDrivingAdapter(ISharpDXInputJoystickDevice inputDevice)
        {
            InputDevice = inputDevice;
        }

        public Type InterfaceType
        {
            get { return typeof(IDrivingDeviceState); }
        }

        public override string ToString()
        {
            return "SharpDXInputDrivingAdapter: " + InputDevice;
        }

        /// <summary>
        /// Updates the device state, translates device-specific control mapping to abstract control states
        /// </summary>
        public abstract void Update();
    }
}
