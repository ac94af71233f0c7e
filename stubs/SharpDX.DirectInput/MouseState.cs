// Stand-in for SharpDX.DirectInput (not served): the movement and buttons a mouse reports.
namespace SharpDX.DirectInput
{
    public class MouseState
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }

        public bool[] Buttons { get; set; } = new bool[0];
    }
}
