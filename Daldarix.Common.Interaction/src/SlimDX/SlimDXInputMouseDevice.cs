/*
 * Wraps the system mouse as a DirectInput device and reads its state anew on each State access,
 * without polling or reacquiring; GetAndPrintState formats one reading as text.
 */
using Daldarix.Common.Base.Diagnostics;
using SlimDX;
using SlimDX.DirectInput;
using System.Text;

namespace Daldarix.Common.Interaction.SlimDX
{
    public interface ISlimDXInputMouseDevice : ISlimDXInputDevice
    {
        MouseState State { get; }
    }

    public class SlimDXInputMouseDevice : SlimDXInputDevice<Mouse>, ISlimDXInputMouseDevice
    {
        public SlimDXInputMouseDevice(DirectInput directInput)
        {
            device = new Mouse(directInput);
        }

        public MouseState State
        {
            get { return GetState(); }
        }

        public MouseState GetState()
        {
            return device.GetCurrentState();
        }

        public override string GetAndPrintState()
        {
            MouseState mouseState = GetState();
            // Returns a fixed message instead of throwing when the read gives null.
            if (mouseState == null)
                return "Failed to read MouseState";
            return PrintMouseState(mouseState);
        }

        /// <summary>
        /// Prints X, Y and Z one per line, then pressed button indices each with a leading space,
        /// so buttons 0 and 2 down give "Buttons: 0 2".
        /// </summary>
        private static string PrintMouseState(MouseState mouseState)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("X = " + mouseState.X);
            sb.AppendLine("Y = " + mouseState.Y);
            sb.AppendLine("Z = " + mouseState.Z);
            bool[] buttons = mouseState.GetButtons();
            sb.Append("Buttons:");
            for (int i = 0; i < buttons.Length; i++)
            {
                if (buttons[i])
                    sb.Append(" " + i);
            }
            return sb.ToString();
        }

    }
}
