/*
 * Event arguments carrying the input device whose addition is being reported.
 */
using System;

namespace Daldarix.Common.Interfaces.Input;

public class DeviceAddedArgs : EventArgs
{
    public DeviceAddedArgs(IInputDevice device)
    {
        Device = device;
    }

    public IInputDevice Device { get; }
}
