// Stand-in for SharpDX.DirectInput (not served): a joystick or gamepad (a device; none is attached).
using System;

namespace SharpDX.DirectInput
{
    public class Joystick : Device
    {
        public Joystick(DirectInput directInput, Guid deviceGuid)
        {
        }

        public JoystickState GetCurrentState()
        {
            throw NotAttached();
        }

        public void GetCurrentState(ref JoystickState state)
        {
            throw NotAttached();
        }
    }
}
