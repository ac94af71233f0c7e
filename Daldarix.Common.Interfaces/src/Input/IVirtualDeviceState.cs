namespace Daldarix.Common.Interfaces.Input
{
    /// <summary>
    /// State of a virtual input device, read through <see cref="IVirtualInputDeviceManager"/>.
    /// </summary>
    public interface IVirtualDeviceState
    {
    }
}
