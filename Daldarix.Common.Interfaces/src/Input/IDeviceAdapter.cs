/*
 * Adapts one input device, exposing its virtual state, state interface Type and an Update call.
 */
namespace Daldarix.Common.Interfaces.Input
{
    using global::System;

    public interface IDeviceAdapter
    {
        IVirtualDeviceState DeviceState { get; }
        Type InterfaceType { get; }
        void Update();
    }
}
