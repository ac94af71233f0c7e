using System;
using SharpDX.Direct3D11;

namespace Daldarix.Common.Interfaces.Framework
{
    /// <summary>
    /// Event Args that encapsulate events that are triggered when a new device is created 
    /// </summary>
    public class DeviceEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the Direct3D11 device.
        /// </summary>
        public Device Device { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceEventArgs"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        public DeviceEventArgs(Device device)
        {
            // Holds a reference to the caller's device; the args object does not own it and
            // nothing here disposes it.
            Device = device;
        }
    }
}
