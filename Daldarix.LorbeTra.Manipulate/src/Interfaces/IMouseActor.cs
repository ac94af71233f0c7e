/*
 * Base mouse actor contract; it supplies the cursor to show while this actor drags.
 */
#region

using System.Windows.Input;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    public interface IMouseActor
    {
        Cursor GetCursorForDraggingActor();
    }
}
