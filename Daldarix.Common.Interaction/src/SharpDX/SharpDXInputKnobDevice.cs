/*
 * Wraps a knob opened through the CustomDevice type by instance GUID. GetState asks the device for
 * its current SharpDXInputKnobState, and GetAndPrintState formats that reading as text or returns
 * a fixed message when it is null.
 */
using System.Text;
using SharpDX.DirectInput;
using Daldarix.Common.Interaction.Input;

namespace Daldarix.Common.Interaction.SharpDX{
    public class SharpDXInputKnobDevice : SharpDXInputDevice<CustomDevice>, ISharpDXInputKnobDevice
    {
        public SharpDXInputKnobDevice(global::SharpDX.DirectInput.DirectInput directInput, System.Guid instanceGuid)
        {
            // The cooperative level and acquisition are left to the base class's Initialize.
            Device = new CustomDevice(directInput, instanceGuid);
        }

        public SharpDXInputKnobState State
        {
            get { return null; }
        }

        public SharpDXInputKnobState GetState()
        {
            return Device.GetCurrentState();
        }

        public override string GetAndPrintState()
        {
            var knobState = GetState();
            if (knobState == null)
            {
                return "Can't read SharpDXInputKnobState";
            }
            return PrintKnobState(knobState);
        }

        private static string PrintKnobState(SharpDXInputKnobState knobState)
        {
            // Prints the six axes one per line, then the index of each button whose byte is
            // nonzero. Example: with only bytes 0 and 3 nonzero, the text ends with "Buttons: 0 3"
            // and no trailing space.
            var builder = new StringBuilder();
            builder.AppendLine("X = " + knobState.X);
            builder.AppendLine("Y = " + knobState.Y);
            builder.AppendLine("Z = " + knobState.Z);
            builder.AppendLine("RX = " + knobState.RX);
            builder.AppendLine("RY = " + knobState.RY);
            builder.AppendLine("RZ = " + knobState.RZ);

            byte[] buttons = knobState.Buttons;
            builder.Append("Buttons:");
            for (var i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] != 0x00)
                {
                    builder.Append(" " + i);
                }
            }
            return builder.ToString();
        }
    }
}
