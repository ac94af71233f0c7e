/*
 * Binds SharpDX's generic CustomDevice to the knob state types, so its reads yield
 * SharpDXInputKnobState; it can wrap a native pointer or open a device by GUID.
 */
using System;
using SharpDX.DirectInput;
using SharpDX;

using Daldarix.Common.Interaction.Input;

namespace Daldarix.Common.Interaction.SharpDX
{
    /// <summary>
    /// Test device for knob
    /// </summary>
    public class CustomDevice : CustomDevice<SharpDXInputKnobState, DirectInputKnobState, DirectInputKnobStateUpdate>
    {
        public CustomDevice(IntPtr nativePtr) : base(nativePtr) {}
        public CustomDevice(global::SharpDX.DirectInput.DirectInput directInput, Guid deviceGuid) : base(directInput, deviceGuid) {}
    }
}
