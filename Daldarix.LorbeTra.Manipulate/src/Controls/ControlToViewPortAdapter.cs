/*
 * Adapts a draw control to the viewport interface. Width and height are the control's pixel
 * dimensions, and drag start and stop notifications are accepted but do nothing.
 */
using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.Manipulate.Controls
{
    public class ControlToViewPortAdapter : IViewport
    {
        public ControlToViewPortAdapter(IDrawControl drawControl)
        {
            this.drawControl = drawControl;
        }

        public IDrawControl DrawControl
        {
            get { return drawControl; }
        }

        public double Width
        {
            get { return drawControl.PixelWidth; }
        }

        public double Height
        {
            get { return drawControl.PixelHeight; }
        }

        public void StartDragging()
        {
        }

        public void StopDragging()
        {
        }

        private readonly IDrawControl drawControl;
    }
}
