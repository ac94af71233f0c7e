/*
 * Builds the set of input adapters once, in the constructor. It lists attached gamepads and then
 * attached joysticks, wraps each in a SlimDXInputJoystickDevice, and keeps only those whose
 * Initialize succeeds. Each kept device gets a driving adapter matching the kind it was listed as,
 * and GetAdapters hands out the resulting list.
 */
using Daldarix.Common.Interfaces.Input;
using SlimDX.DirectInput;
using System.Collections.Generic;

namespace Daldarix.Common.Interaction.SlimDX
{
    public class SlimDXInputManager : ISlimDXInputManager
    {
        private readonly DirectInput directInput;
        /// <summary>
        /// Filled in step with adapters: one device and one adapter per success, in the same order.
        /// </summary>
        internal readonly IList<ISlimDXInputDevice> devices = new List<ISlimDXInputDevice>();
        private readonly List<IDeviceAdapter> adapters = new List<IDeviceAdapter>();


        public SlimDXInputManager()
        {
            directInput = new DirectInput();

            devices.Clear();
            adapters.Clear();

            // Gamepads are listed first, so their adapters come before joystick adapters.
            IList<DeviceInstance> gamepadDeviceInstances = directInput.GetDevices(DeviceType.Gamepad, DeviceEnumerationFlags.AttachedOnly);
            AddControllers(gamepadDeviceInstances, SlimDXInputJoystickDevice.Types.Gamepad);

            IList<DeviceInstance> joystickDeviceInstances = directInput.GetDevices(DeviceType.Joystick, DeviceEnumerationFlags.AttachedOnly);
            AddControllers(joystickDeviceInstances, SlimDXInputJoystickDevice.Types.Joystick);
        }

        private void AddControllers(IEnumerable<DeviceInstance> deviceInstances, SlimDXInputJoystickDevice.Types type)
        {
            foreach (DeviceInstance deviceInstance in deviceInstances)
            {
                SlimDXInputJoystickDevice slimDXInputJoystickDevice = new SlimDXInputJoystickDevice(directInput, deviceInstance, type);
                // A zero window handle is passed; a device that fails to initialize is skipped and
                // gets no adapter.
                bool initialized = slimDXInputJoystickDevice.Initialize(System.IntPtr.Zero);
                if (initialized)
                {
                    devices.Add(slimDXInputJoystickDevice);

                    
                    SlimDXInputDrivingAdapter slimDXInputDrivingAdapter;
                    switch (type)
                    {
                        case SlimDXInputJoystickDevice.Types.Joystick:
                            slimDXInputDrivingAdapter = new SlimDXInputDrivingAdapterJoystick(slimDXInputJoystickDevice);
                            break;
                        case SlimDXInputJoystickDevice.Types.Gamepad:
                            slimDXInputDrivingAdapter = new SlimDXInputDrivingAdapterGamepad(slimDXInputJoystickDevice);
                            break;
                        default:
                            // Reached only for a value outside the two defined kinds.
                            throw new System.ArgumentOutOfRangeException(nameof(type));
                    }
                    adapters.Add(slimDXInputDrivingAdapter);
                }
            }
        }

        public IEnumerable<IDeviceAdapter> GetAdapters()
        {
            // Returns the backing list itself, not a copy.
            return adapters;
        }
    }
}
