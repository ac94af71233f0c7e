/*
 * Extends IMouseActor with one scroll handler. It receives the viewport, the mouse location and an
 * integer scroll direction, and returns a bool.
 */
#region

using System.Reflection;
using System.Windows;
using Daldarix.Common.Interfaces.Drawing;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IMouseScrollActor : IMouseActor
    {
        bool MouseScroll(IViewport viewport, Point mouseLocation, int scrollDirection);
    }
}
