/*
 * Wraps the DirectInput mouse; unlike the joystick wrapper, it reads state without polling or
 * re-acquiring, and State calls GetState on every access. GetAndPrintState formats one reading as
 * text.
 */
using System.Text;
using SharpDX.DirectInput;
using Daldarix.Common.Interfaces.Input;

namespace Daldarix.Common.Interaction.SharpDX
{
    public class SharpDXInputMouseDevice : SharpDXInputDevice<Mouse>, ISharpDXInputMouseDevice
    {
        public SharpDXInputMouseDevice(global::SharpDX.DirectInput.DirectInput directInput)
        {
            Device = new Mouse(directInput);
        }

        public MouseState State
        {
            get { return GetState(); }
        }

        public MouseState GetState()
        {
            // Exceptions from the read are not caught here and reach the caller.
            return Device.GetCurrentState();
        }

        public override string GetAndPrintState()
        {
            var mouseState = GetState();
            if (mouseState == null)
            {
                return "Failed to read MouseState";
            }
            return PrintMouseState(mouseState);
        }

        private static string PrintMouseState(MouseState mouseState)
        {
            // Lists X, Y and Z, then the indices of pressed buttons, such as "Buttons: 0 1" when
            // the first two are held.
            var builder = new StringBuilder();
            builder.AppendLine("X = " + mouseState.X);
            builder.AppendLine("Y = " + mouseState.Y);
            builder.AppendLine("Z = " + mouseState.Z);
            var buttons = mouseState.Buttons;
            builder.Append("Buttons:");
            for(var i = 0; i < buttons.Length; i++)
            {
                if(buttons[i])
                {
                    builder.Append(" " + i);
                }
            }
            return builder.ToString();
        }
    }
}
