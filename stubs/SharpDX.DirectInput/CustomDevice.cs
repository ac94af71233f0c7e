// Stand-in for SharpDX.DirectInput (not served): a device read in a caller-defined data format (a device; none is attached).
using System;

namespace SharpDX.DirectInput
{
    public class CustomDevice<T, TRaw, TUpdate> : Device
        where T : class, IDeviceState<TRaw, TUpdate>, new()
        where TRaw : struct
        where TUpdate : struct, IStateUpdate
    {
        public CustomDevice(IntPtr nativePtr)
        {
        }

        public CustomDevice(DirectInput directInput, Guid deviceGuid)
        {
        }

        public T GetCurrentState()
        {
            throw NotAttached();
        }
    }
}
