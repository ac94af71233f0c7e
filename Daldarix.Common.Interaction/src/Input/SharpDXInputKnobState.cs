/*
 * Serves as the state class that SharpDX's generic custom device reads into for the knob, pairing
 * DirectInputKnobState as the raw format with DirectInputKnobStateUpdate as the update record. Its
 * six axes can be set publicly, while the eight button bytes can only be set by derived classes
 * and are read through Buttons.
 */
using System;
using SharpDX.DirectInput;

namespace Daldarix.Common.Interaction.Input
{
    public class SharpDXInputKnobState : IDeviceState<DirectInputKnobState, DirectInputKnobStateUpdate>
    {
        #region Public Properties

        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int RX { get; set; }
        public int RY { get; set; }
        public int RZ { get; set; }

        #endregion


        #region Protected Properties

        protected byte Button0 { get; set; }
        protected byte Button1 { get; set; }
        protected byte Button2 { get; set; }
        protected byte Button3 { get; set; }
        protected byte Button4 { get; set; }
        protected byte Button5 { get; set; }
        protected byte Button6 { get; set; }
        protected byte Button7 { get; set; }

        #endregion


        #region Public Methods

        public byte[] Buttons
        {
            get
            {
                // Builds a new array from the eight protected bytes on each call, so changes to
                // the array do not reach the properties.
                return new[] { Button0, Button1, Button2, Button3, Button4, Button5, Button6, Button7, };
            }
        }

        public void Update(DirectInputKnobStateUpdate update)
        {
            throw new NotSupportedException();
        }

        public void MarshalFrom(ref DirectInputKnobState value)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
