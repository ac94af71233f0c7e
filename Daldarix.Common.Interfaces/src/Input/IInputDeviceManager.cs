/*
 * Hands out the input device adapters as an enumerable sequence.
 */
namespace Daldarix.Common.Interfaces.Input
{
    using global::System.Collections.Generic;

    public interface IInputDeviceManager
    {
        IEnumerable<IDeviceAdapter> GetAdapters();
    }
}
