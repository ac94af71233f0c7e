#region

using System.Reflection;
using System.Windows;
using Daldarix.Common.Interfaces.Drawing;

// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    /// <summary>
    /// A mouse actor that is asked whether it would take a button press before it is handed the
    /// press.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IMouseClickActor : IMouseActor
    {
        //This actor transitions from hovering to starting dragging.
        //When StartDragging is called, the source of the drag is the only actor that
        //is ignored until the mouse button has been cycled.

        //WouldConsume
        bool TestWouldConsumeMouseDown(IViewport viewport, Point mouseLocation);

        //did Consume
        //note that this is different than the other action translation:
        //	internally the actual button is still cycled
        //did start does not have the button cycled so that things such as the snap to phong
        // can be calculated, which involves stepping away from the mouse to calculate
        //the drop loc before refocusing later on.
        //	hovering around the button cycling stage is nebulous at best.
        bool MouseDown(IViewport viewport, Point mouseLocation);
    }
}
