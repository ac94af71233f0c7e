// Stand-in for SharpDX.DirectInput (not served): the DirectInput object; there is no DirectInput runtime here, so no device is attached.
using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public class DirectInput : IDisposable
    {
        public IList<DeviceInstance> GetDevices(DeviceType deviceType, DeviceEnumerationFlags enumerationFlags)
        {
            return new List<DeviceInstance>();
        }

        public void Dispose()
        {
        }
    }
}
