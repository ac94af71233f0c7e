/*
 * Finds the attached DirectInput gamepads and joysticks when constructed, and gives each one that
 * initializes a device object and a driving adapter suited to its kind. The devices and adapters
 * lists grow together, one adapter per initialized device. Disposal releases only the DirectInput
 * instance.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Interfaces.Input;
using SharpDX.DirectInput;

namespace Daldarix.Common.Interaction.SharpDX
{
    public class SharpDXInputManager : ISharpDXInputManager
    {
        private readonly global::SharpDX.DirectInput.DirectInput directInput;
        private bool _disposedValue;

        public SharpDXInputManager()
        {
            directInput = new global::SharpDX.DirectInput.DirectInput();
            devices.Clear();
            adapters.Clear();

            // Gamepads are enumerated before joysticks, so their adapters come first in the order
            // returned by GetAdapters.
            var gamepadInstances = directInput.GetDevices(DeviceType.Gamepad, DeviceEnumerationFlags.AttachedOnly);
            AddControllers(gamepadInstances, SharpDXInputJoystickDevice.Types.Gamepad);

            var joystickInstances = directInput.GetDevices(DeviceType.Joystick, DeviceEnumerationFlags.AttachedOnly);
            AddControllers(joystickInstances, SharpDXInputJoystickDevice.Types.Joystick);
        }

        internal readonly IList<ISharpDXInputDevice> devices = new List<ISharpDXInputDevice>();
        private readonly List<IDeviceAdapter> adapters = new List<IDeviceAdapter>();

        private void AddControllers(IEnumerable<DeviceInstance> deviceInstances,  SharpDXInputJoystickDevice.Types type)
        {
            foreach (var instance in deviceInstances)
            {
                var joystickDevice = new SharpDXInputJoystickDevice(directInput, instance, type);
                // A device whose Initialize returns false is left out entirely: it goes into
                // neither list and gets no adapter.
                if (joystickDevice.Initialize(IntPtr.Zero))
                {
                    devices.Add(joystickDevice);
                    SharpDXInputDrivingAdapter adapter;
                    switch (type)
                    {
                        case SharpDXInputJoystickDevice.Types.Joystick:
                            adapter = new SharpDXInputDrivingAdapterJoystick(joystickDevice);
                            break;
                        case SharpDXInputJoystickDevice.Types.Gamepad:
                            adapter = new SharpDXInputDrivingAdapterGamepad(joystickDevice);
                            break;
                        default:
                            // The constructor passes only Gamepad and Joystick, so this is reached
                            // only if AddControllers is called with some other Types value.
                            throw new ArgumentOutOfRangeException(nameof(type));
                    }


                    adapters.Add(adapter);
                }
            }
        }

        public IEnumerable<IDeviceAdapter> GetAdapters()
        {
            // Returns the internal list itself rather than a copy, so callers see the same
            // instance that construction filled.
            return this.adapters;
        }

        /// <summary>
        /// The flag makes repeated calls do nothing. With disposing false, nothing is released and
        /// only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    this.directInput?.Dispose();
                }

                this._disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
