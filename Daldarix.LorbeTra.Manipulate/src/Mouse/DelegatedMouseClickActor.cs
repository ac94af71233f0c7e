using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Manipulate.Interfaces;

namespace Daldarix.LorbeTra.Manipulate.Mouse
{
    /// <summary>
    /// Click actor backed by delegates; a null delegate means it neither consumes nor handles a
    /// click.
    /// </summary>
    public class DelegatedMouseClickActor : IMouseClickActor
    {
        private readonly MouseDownClickDelegate consumeDelegate;
        private readonly MouseDownClickDelegate clickDelegate;

        public DelegatedMouseClickActor(MouseDownClickDelegate click, MouseDownClickDelegate consumptionDelegate)
        {
            // Both delegates are stored; a null one is treated as not consuming or not handling.
            clickDelegate = click;
            consumeDelegate = consumptionDelegate;
        }

        /// <summary>
        /// This defers to the consumption delegate, if one was given.
        /// </summary>
        public bool TestWouldConsumeMouseDown(IViewport viewport, Point mouseLocation)
        {
            return consumeDelegate != null && consumeDelegate(viewport, mouseLocation);
        }

        public bool MouseDown(IViewport viewport, Point mouseLocation)
        {
            return clickDelegate != null && clickDelegate(viewport, mouseLocation);
        }

        public delegate bool MouseDownClickDelegate (IViewport viewport, Point mouseLocation);

        public Cursor GetCursorForDraggingActor()
        {
            return Cursors.Arrow;
        }
    }
}
