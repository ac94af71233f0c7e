/*
 * Defines the raw knob data layout and a matching update record for SharpDX's DirectInput
 * custom-device support. The state struct holds six absolute int axes followed by eight one-byte
 * buttons, and both types serve as type arguments of SharpDXInputKnobState.
 */
using SharpDX.DirectInput;

namespace Daldarix.Common.Interaction.Input
{
    public struct DirectInputKnobStateUpdate : IStateUpdate
    {
        #region Public Properties

        public int RawOffset { get; set; }
        public int Value { get; set; }
        public int Timestamp { get; set; }
        public int Sequence { get; set; }

        #endregion
    }

    /// <summary>
    /// The DataFormat attribute flags the axes as absolute; a struct's fields are laid out in
    /// declaration order, so reordering or resizing fields changes the layout this struct
    /// describes.
    /// </summary>
    [DataFormat(DataFormatFlag.AbsoluteAxis)]
    public struct DirectInputKnobState
    {
        #region Public Fields

        public int X;
        public int Y;
        public int Z;
        public int RX;
        public int RY;
        public int RZ;

        #endregion


        #region Private Fields

        private byte button0;
        private byte button1;
        private byte button2;
        private byte button3;
        private byte button4;
        private byte button5;
        private byte button6;
        private byte button7;

        #endregion


        #region Public Properties

        public byte[] Buttons
        {
            get
            {
                // Returns a fresh copy on each call, so writing into the array leaves the struct's
                // buttons unchanged.
                return new[] { button0, button1, button2, button3, button4, button5, button6, button7, };
            }
        }

        public static int MaxAxes
        {
            get { return 6; }
        }

        public static int MaxButtons
        {
            get { return 8; }
        }

        #endregion


        #region Public Methods

        public override string ToString()
        {
            // Example: axes 1 to 6 with only button2 set give "1, 2, 3  4, 5, 6 b2 ", with two
            // spaces between the groups and a trailing space.
            var s =  X + ", " + Y + ", " + Z + " ";
            s += " " + RX + ", " + RY + ", " + RZ + " ";
            if(button0!=0) s += "b0 ";
            if (button1 != 0) s += "b1 ";
            if (button2 != 0) s += "b2 ";
            if (button3 != 0) s += "b3 ";
            if (button4 != 0) s += "b4 ";
            if (button5 != 0) s += "b5 ";
            if (button6 != 0) s += "b6 ";
            if (button7 != 0) s += "b7 ";
            return s;
        }

        #endregion
    }
}
