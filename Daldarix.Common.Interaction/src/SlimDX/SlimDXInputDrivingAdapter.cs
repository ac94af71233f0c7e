/*
 * Base for adapters that turn one joystick-style device's readings into a DrivingDeviceState,
 * published as IDrivingDeviceState through DeviceState. Subclasses implement Update to overwrite
 * fields of that single state object, so readers see the latest values after each Update.
 */
using Daldarix.Common.Interaction.Input;
using Daldarix.Common.Interfaces.Input;
using System;

namespace Daldarix.Common.Interaction.SlimDX
{
    public abstract class SlimDXInputDrivingAdapter : IDeviceAdapter
    {
        protected readonly ISlimDXInputJoystickDevice inputDevice;

        public Type InterfaceType
        {
            get { return typeof(IDrivingDeviceState); }
        }

        public IVirtualDeviceState DeviceState
        {
            get { return drivingDeviceState; }
        }

        /// <summary>
        /// One instance for the adapter's lifetime; DeviceState hands out this same object.
        /// </summary>
        protected readonly DrivingDeviceState drivingDeviceState = new DrivingDeviceState();

        protected SlimDXInputDrivingAdapter(ISlimDXInputJoystickDevice inputDevice)
        {
            this.inputDevice = inputDevice;
        }

        public abstract void Update();

        public override string ToString()
        {
            return "SlimDXInputDrivingAdapter: " + inputDevice;
        }
    }
}
