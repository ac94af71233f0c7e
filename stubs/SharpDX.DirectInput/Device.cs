// Stand-in for SharpDX.DirectInput (not served): an input device; none is attached here, so none can be opened.
using System;

namespace SharpDX.DirectInput
{
    public abstract class Device
    {
        protected Device()
        {
            throw NotAttached();
        }

        public DeviceInstance Information
        {
            get { throw NotAttached(); }
        }

        public void SetCooperativeLevel(IntPtr hwnd, CooperativeLevel level)
        {
            throw NotAttached();
        }

        public void Acquire()
        {
            throw NotAttached();
        }

        public void Poll()
        {
            throw NotAttached();
        }

        protected static SharpDXException NotAttached()
        {
            return new SharpDXException(ResultCode.NotAcquired);
        }
    }
}
