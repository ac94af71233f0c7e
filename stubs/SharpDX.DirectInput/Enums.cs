// Stand-in for SharpDX.DirectInput (not served): the device kinds, enumeration, access and data-format flags callers name.
using System;

namespace SharpDX.DirectInput
{
    public enum DeviceType
    {
        Joystick,
        Gamepad
    }

    public enum DeviceEnumerationFlags
    {
        AttachedOnly
    }

    [Flags]
    public enum CooperativeLevel
    {
        Nonexclusive = 1,
        Background = 2
    }

    public enum DataFormatFlag
    {
        AbsoluteAxis
    }
}
