/*
 * Looks up virtual device states by state interface, either through a generic type argument or a
 * System.Type. A state can be fetched by index, as a whole list, or counted per interface. Default
 * and listed driving and knob states are exposed directly, alongside an Update call.
 */
namespace Daldarix.Common.Interfaces.Input
{
    using global::System.Collections.Generic;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IVirtualInputDeviceManager
    {
        STATE GetState<STATE>(int index) where STATE : IVirtualDeviceState;
        IVirtualDeviceState GetState(global::System.Type interfaceType, int index);
        IList<STATE> GetStates<STATE>() where STATE : IVirtualDeviceState;
        int GetCount<STATE>() where STATE : IVirtualDeviceState;
        int GetCount(global::System.Type interfaceType);

        IDrivingDeviceState DefaultDrivingDeviceState { get; }
        IKnobDeviceState DefaultKnobDeviceState { get; }

        IList<IDrivingDeviceState> DrivingDeviceStates { get; }
        IList<IKnobDeviceState> KnobDeviceStates { get; }

        void Update();
    }
}
