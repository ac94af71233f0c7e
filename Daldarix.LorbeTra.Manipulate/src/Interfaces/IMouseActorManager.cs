#region

using System;
using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Drawing;
// ReSharper restore RedundantUsingDirective

#endregion

namespace Daldarix.LorbeTra.Manipulate.Interfaces
{
    // MouseActorManager is passed Mouse Input Events from View3dControl, and
    // passes them to the top-priority actor that has set itself as the receiver
    // for that button.

    [Obfuscation(Exclude = true)]
    public interface IMouseActorManager
    {
        /// <summary>
        /// These events let other parts of the app observe mouse down, mouse up and wheel traffic
        /// passing through the manager.
        /// </summary>
        event EventHandler<MouseButtonEventArgs> MouseDownEvent;
        event EventHandler<MouseButtonEventArgs> MouseUpEvent;
        event EventHandler<MouseWheelEventArgs> MouseWheelEvent;

        /// <summary>
        /// Each actor slot is keyed by both the button and the priority, so one button can hold
        /// several actors.
        /// </summary>
        void SetMouseActor(MouseButton button, int priority, IMouseActor actor);
        void RemoveMouseActor(MouseButton button, int priority);
        /// <summary>
        /// Lets a caller check whether a slot is taken before setting it, since setting a slot that
        /// is already used takes it over.
        /// </summary>
        bool HasMouseActor(MouseButton button, int priority);

        /// <summary>
        /// Wheel actors are keyed by priority only, because the wheel has no button.
        /// </summary>
        void SetWheelActor(int priority, IMouseActor actor);
        void RemoveWheelActor(int priority);


        /// <summary>
        /// The return value reports whether an actor consumed the event, so the view can skip its
        /// own default handling.
        /// </summary>
        bool OnMouseDown(IViewport viewport, MouseButtonEventArgs eventArgs);
        bool OnMouseUp(IViewport viewport, MouseButtonEventArgs eventArgs);
        bool OnMouseMove(IViewport viewport, MouseEventArgs eventArgs);
        bool OnMouseWheel(IViewport viewport, MouseWheelEventArgs eventArgs);
    }
}
