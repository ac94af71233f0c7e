/*
 * Reads a DirectInput device through a CustomDevice whose data layout is SlimDXInputKnobState: six
 * integer axes and eight button bytes. Each State access reads the device anew without polling or
 * reacquiring, unlike the joystick wrapper. GetAndPrintState formats one reading as text.
 */
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interaction.Input;
using SlimDX.DirectInput;
using System;
using System.Text;

namespace Daldarix.Common.Interaction.SlimDX
{
    public interface ISlimDXInputKnobDevice : ISlimDXInputDevice
    {
        SlimDXInputKnobState State { get; }
    }

    public class SlimDXInputKnobDevice : SlimDXInputDevice<CustomDevice<SlimDXInputKnobState>>, ISlimDXInputKnobDevice
    {
        public SlimDXInputKnobDevice(DirectInput directInput, Guid instanceGuid)
        {
            // Opens the device by instance GUID; cooperative level and acquisition still come from
            // the inherited Initialize.
            device = new CustomDevice<SlimDXInputKnobState>(directInput, instanceGuid);
        }

        public SlimDXInputKnobState State
        {
            get { return GetState(); }
        }

        public SlimDXInputKnobState GetState()
        {
            return device.GetCurrentState();
        }

        public override string GetAndPrintState()
        {
            SlimDXInputKnobState knobState = GetState();
            if (knobState == null)
                return "Can't read SlimDXKnobState";
            return PrintKnobState(knobState);
        }

        /// <summary>
        /// A button counts as pressed when its byte is nonzero: bytes 0,128,0,0,0,0,0,5 print as
        /// "Buttons: 1 7".
        /// </summary>
        private static string PrintKnobState(SlimDXInputKnobState knobState)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("X = " + knobState.X);
            sb.AppendLine("Y = " + knobState.Y);
            sb.AppendLine("Z = " + knobState.Z);
            sb.AppendLine("RX = " + knobState.RX);
            sb.AppendLine("RY = " + knobState.RY);
            sb.AppendLine("RZ = " + knobState.RZ);
            byte[] buttons = knobState.Buttons;
            sb.Append("Buttons:");
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i] != 0)
                    sb.Append(" " + i);
            }
            return sb.ToString();
        }

    }
}

namespace Daldarix.Common.Interaction.Input
{
    public class SlimDXInputKnobState
    {
        public int X;
        public int Y;
        public int Z;
        public int RX;
        public int RY;
        public int RZ;

        /// <summary>
        /// Kept as separate fields in a fixed order; Buttons is the only public view of them.
        /// </summary>
        protected byte button0;
        protected byte button1;
        protected byte button2;
        protected byte button3;
        protected byte button4;
        protected byte button5;
        protected byte button6;
        protected byte button7;
        public byte[] Buttons
        {
            get
            {
                // Builds a new eight-element array on each call, so changing it does not alter the
                // stored state.
                return new byte[] {button0, button1, button2, button3, button4,
                                   button5, button6, button7};
            }
        }
    }
}
