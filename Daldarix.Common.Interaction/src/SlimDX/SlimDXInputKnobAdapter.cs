/*
 * Mirrors one knob device into a KnobDeviceState held for the adapter's lifetime. Each Update
 * reads the device state once and replaces both vectors, with X/Y/Z going to Translation and
 * RX/RY/RZ going to Rotation.
 */
using Daldarix.Common.Interaction.Input;
using Daldarix.Common.Interfaces.Input;
using System;

namespace Daldarix.Common.Interaction.SlimDX
{
    /// <summary>
    /// Copies knob axes into translation and rotation vectors on every Update.
    /// </summary>
    public class SlimDXInputKnobAdapter : IDeviceAdapter
    {
        private readonly ISlimDXInputKnobDevice inputDevice;

        public Type InterfaceType
        {
            get { return typeof(IKnobDeviceState); }
        }

        public IVirtualDeviceState DeviceState
        {
            // The same instance is always returned, so a caller holding it sees the values Update
            // writes.
            get { return knobDeviceState; }
        }

        private readonly KnobDeviceState knobDeviceState = new KnobDeviceState();

        public SlimDXInputKnobAdapter(ISlimDXInputKnobDevice inputDevice)
        {
            this.inputDevice = inputDevice;
        }

        public void Update()
        {
            // If the device state read returns null, the field accesses below throw
            // NullReferenceException.
            SlimDXInputKnobState slimDXInputKnobState = inputDevice.State;
            // New vectors are assigned each time rather than changing the old ones.
            knobDeviceState.Translation = new Base.Types.Float3(slimDXInputKnobState.X, slimDXInputKnobState.Y, slimDXInputKnobState.Z);
            knobDeviceState.Rotation = new Base.Types.Float3(slimDXInputKnobState.RX, slimDXInputKnobState.RY, slimDXInputKnobState.RZ);
        }

        public override string ToString()
        {
            return "SlimDXInputKnobAdapter:\n" + inputDevice;
        }
    }
}
