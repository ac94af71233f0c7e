// Stand-in for SharpDX.DirectInput (not served): the DirectInput result a device gives when it is not acquired.
namespace SharpDX.DirectInput
{
    public static class ResultCode
    {
        public static readonly ResultDescriptor NotAcquired = new ResultDescriptor(unchecked((int)0x8007000C), "SharpDX.DirectInput", "DIERR_NOTACQUIRED", "NotAcquired", "The device is not acquired.");
    }
}
