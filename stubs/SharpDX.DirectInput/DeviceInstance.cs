// Stand-in for SharpDX.DirectInput (not served): the record of an attached device.
using System;

namespace SharpDX.DirectInput
{
    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }

        public string ProductName { get; set; }
    }
}
