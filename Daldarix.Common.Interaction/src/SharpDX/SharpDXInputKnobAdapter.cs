/*
 * Adapts a knob device to IKnobDeviceState: each Update reads the device's State once and copies
 * its X, Y, Z axes into Translation and its RX, RY, RZ axes into Rotation. DeviceState always
 * returns the same KnobDeviceState instance, which these updates overwrite.
 */
using System;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interaction.Input;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.SharpDX
{
    public class SharpDXInputKnobAdapter : IDeviceAdapter
    {
        private readonly ISharpDXInputKnobDevice inputDevice;
        private readonly KnobDeviceState knobDeviceState = new KnobDeviceState();

        public SharpDXInputKnobAdapter(ISharpDXInputKnobDevice inputDevice)
        {
            this.inputDevice = inputDevice;
        }

        public IVirtualDeviceState DeviceState
        {
            get { return knobDeviceState; }
        }

        public Type InterfaceType
        {
            get { return typeof(IKnobDeviceState); }
        }

        public void Update()
        {
            var rawState = inputDevice.State;
            knobDeviceState.Translation = new Float3(rawState.X, rawState.Y, rawState.Z);
            knobDeviceState.Rotation = new Float3(rawState.RX, rawState.RY, rawState.RZ);
        }

        public override string ToString()
        {
            // The device's own ToString follows on a new line.
            return "SharpDXInputKnobAdapter:\n" + inputDevice;
        }
    }
}
