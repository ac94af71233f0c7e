namespace Daldarix.Common.Interfaces.Input
{
    /// <summary>
    /// A physical input device.
    /// </summary>
    public interface IInputDevice
    {
    }
}
