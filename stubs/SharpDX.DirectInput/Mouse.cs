// Stand-in for SharpDX.DirectInput (not served): the system mouse read through DirectInput (a device; none is attached).
namespace SharpDX.DirectInput
{
    public class Mouse : Device
    {
        public Mouse(DirectInput directInput)
        {
        }

        public MouseState GetCurrentState()
        {
            throw NotAttached();
        }
    }
}
