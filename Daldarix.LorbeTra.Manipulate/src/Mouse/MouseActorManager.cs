/*
 * Routes mouse input from a viewport to prioritized actors, with one actor stack per button plus a
 * separate stack for the wheel. A mouse down in Waiting picks the first actor that would take a
 * click or start a drag. A drag moves to DraggingStart, and the first real mouse move promotes it
 * to DraggingActive and forwards motion deltas. Mouse up either ends the drag or, if no move
 * happened, delivers a click. A change at the top of the dragging button's stack aborts the drag.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.AppFramework.Modes;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Manipulate.Camera;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.Cursors;

namespace Daldarix.LorbeTra.Manipulate.Mouse
{
    public class MouseActorManager : IMouseActorManager
    {
        /// <summary>
        /// Down, up and wheel events are raised before any other handling, with the viewport as the
        /// sender.
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> MouseDownEvent;

        public event EventHandler<MouseButtonEventArgs> MouseUpEvent;
        public event EventHandler<MouseWheelEventArgs> MouseWheelEvent;

        /// <summary>
        /// Only left, middle and right are registered in the lookup. The wheel stack is reached
        /// through its own methods, and other buttons have no stack.
        /// </summary>
        public MouseActorManager(IManipulateMode manipulateMode)
        {
            mouseIndexedActorStacks.Add(MouseButton.Left, leftMouseCurrentActor);
            mouseIndexedActorStacks.Add(MouseButton.Middle, middleMouseCurrentActor);
            mouseIndexedActorStacks.Add(MouseButton.Right, rightMouseCurrentActor);

            leftMouseCurrentActor.HighestPriorityChanged += leftMouseCurrentActor_HighestPriorityChanged;
            middleMouseCurrentActor.HighestPriorityChanged += middleMouseCurrentActor_HighestPriorityChanged;
            rightMouseCurrentActor.HighestPriorityChanged += rightMouseCurrentActor_HighestPriorityChanged;
            wheelMouseCurrentActor.HighestPriorityChanged += wheelMouseCurrentActor_HighestPriorityChanged;

            this.manipulateMode = manipulateMode;
        }

        private void wheelMouseCurrentActor_HighestPriorityChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When the right-button set reports a new highest-priority actor during a right-button
        /// drag, the drag is ended so it does not continue with an actor that is no longer on top.
        /// </summary>
        private void rightMouseCurrentActor_HighestPriorityChanged(object sender, EventArgs e)
        {
            if (state == State.DraggingStart || state == State.DraggingActive)
                if (draggingMouseButton == MouseButton.Right)
                    ExitDraggingState();
        }

        /// <summary>
        /// Same rule as the right-button handler, for a middle-button drag.
        /// </summary>
        private void middleMouseCurrentActor_HighestPriorityChanged(object sender, EventArgs e)
        {
            if (state == State.DraggingStart || state == State.DraggingActive)
                if (draggingMouseButton == MouseButton.Middle)
                    ExitDraggingState();
        }


        /// <summary>
        /// Same rule, for a left-button drag.
        /// </summary>
        private void leftMouseCurrentActor_HighestPriorityChanged(object sender, EventArgs e)
        {
            if (state == State.DraggingStart || state == State.DraggingActive)
                if (draggingMouseButton == MouseButton.Left)
                    ExitDraggingState();
        }

        /// <summary>
        /// Buttons without a registered stack are ignored rather than rejected.
        /// </summary>
        public void SetMouseActor(MouseButton button, int priority, IMouseActor actor)
        {
            if (mouseIndexedActorStacks.ContainsKey(button)) mouseIndexedActorStacks[button].SetEntry(priority, actor);
        }

        public void RemoveMouseActor(MouseButton button, int priority)
        {
            if (mouseIndexedActorStacks.ContainsKey(button)) mouseIndexedActorStacks[button].RemoveEntry(priority);
        }

        /// <summary>
        /// Is there a bevahior attached to the specified <paramref name="button"/> at the specified <paramref name="priority"/>?
        /// </summary>
        public bool HasMouseActor(MouseButton button, int priority)
        {
            return mouseIndexedActorStacks.ContainsKey(button) && mouseIndexedActorStacks[button].HasEntry(priority);
        }

        /// <summary>
        /// Wheel actors live in their own stack, and OnMouseWheel uses only its top entry.
        /// </summary>
        public void SetWheelActor(int priority, IMouseActor actor)
        {
            wheelMouseCurrentActor.SetEntry(priority, actor);
        }

        public void RemoveWheelActor(int priority)
        {
            wheelMouseCurrentActor.RemoveEntry(priority);
        }

        public bool OnMouseDown(IViewport viewport, MouseButtonEventArgs eventArgs)
        {
            MouseDownEvent?.Invoke(viewport, eventArgs);

            // Recording the press position makes the first following move measure its delta from
            // where the button went down.
            lastMousePoint = eventArgs.GetPosition((IInputElement) viewport.DrawControl);
          
            // Pressing a different button during an active drag cancels the drag. During
            // DraggingStart the extra press is ignored, because the state is not Waiting.
            if (state == State.DraggingActive && eventArgs.ChangedButton != draggingMouseButton)
            {
                ExitDraggingState();
                return false;
            }


            if (state == State.Waiting)
            {
                var queue = GetActorStackForButton(eventArgs.ChangedButton); // either left, middle, or right

                if (queue != null) //the return for default is null, ignore input.
                {
                    var mousePoint = eventArgs.GetPosition((IInputElement) viewport.DrawControl);

                    // Actors are asked top first. A click actor that would consume the press ends
                    // the search and leaves the state at Waiting, so the release later reaches it
                    // as a click. The first drag actor willing to start enters DraggingStart.
                    // Example: a consuming click actor above a drag actor keeps that drag actor
                    // from starting.
                    foreach (var actor in queue.GetTopDownList())  //GetTopDownList returns the actors in a list
                    {
                        if (actor is IMouseClickActor && (actor as IMouseClickActor).TestWouldConsumeMouseDown(viewport,
                                mousePoint))
                            break;

                        if (actor is IMouseDragActor && ((IMouseDragActor) actor).TestWouldStartDragging(viewport, mousePoint))
                        {
                            EnterDraggingStartState(eventArgs.ChangedButton, actor, viewport, mousePoint);
                            break;
                        }
                    }
                }
            }
            //do not return true here, the base function should still use these events to trigger mouse click callbacks for mesh selection and the drag workspace!
            return false;
        }

        /// <summary>
        /// Retrieves the priority-actor stack for the specified <paramref name="button"/> from the data structure. If
        /// <paramref name="button"/> is invalid or an actor stack is not declared for it, <see langword="null"/> is returned.
        /// </summary>
        private PrioritySet<IMouseActor> GetActorStackForButton(MouseButton button)
        {
            if (mouseIndexedActorStacks.ContainsKey(button))
                return mouseIndexedActorStacks[button];
            return null;
        }

        /// <summary>
        /// Mouse up has three outcomes. A release without movement becomes a click, a release after
        /// movement ends the drag, and a release in Waiting is a plain click.
        /// </summary>
        public bool OnMouseUp(IViewport viewport, MouseButtonEventArgs eventArgs)
        {
            MouseUpEvent?.Invoke(viewport, eventArgs);

            // The drag never started, so the drag state is cleared first. The release is then
            // offered to click actors top first, through their MouseDown method, and the first one
            // to return true consumes it.
            if (state == State.DraggingStart && eventArgs.ChangedButton == draggingMouseButton)
            {
                ExitDraggingState();
                var queue = GetActorStackForButton(eventArgs.ChangedButton);
                if (queue == null) return false; // ignore mouse-ups on unsupported buttons
                foreach (var actor in queue.GetTopDownList())
                {
                    if (actor is IMouseClickActor)
                    {

                        var consumed =
                            ((IMouseClickActor) actor).MouseDown(viewport, eventArgs.GetPosition((IInputElement) viewport.DrawControl));

                        if (consumed) return true;
                    }
                }
                return false;
            }

            // Ending an active drag calls the actor's StopDragging through ExitDraggingState, and
            // the release is always reported as consumed.
            if (state == State.DraggingActive && eventArgs.ChangedButton == draggingMouseButton)
            {
                ExitDraggingState();
                return true;
            }

            // Reached when the press was taken by a click actor or found no actor, and the click
            // is delivered the same way. A release of another button during DraggingStart falls
            // past all three branches and returns false.
            if (state == State.Waiting)
            {
                var queue = GetActorStackForButton(eventArgs.ChangedButton);
                if (queue == null) return false; // ignore mouse-ups on unsupported buttons
                foreach (var actor in queue.GetTopDownList())
                {
                    if (actor is IMouseClickActor)
                    {
                        var consumed =
                            ((IMouseClickActor) actor).MouseDown(viewport, eventArgs.GetPosition((IInputElement) viewport.DrawControl));
                        if (consumed) return true;
                    }
                }
            }

            return false;
        }

        public bool OnMouseMove(IViewport viewport, System.Windows.Input.MouseEventArgs eventArgs)
        {
            // The default point (0, 0) marks that no position is known yet, so the first move only
            // records the position.
            if (lastMousePoint == new Point())
            {
                lastMousePoint = eventArgs.GetPosition((IInputElement) viewport.DrawControl);
                return false;
            }

            var startMouseLoc = new Point(lastMousePoint.X, lastMousePoint.Y);
            var currentMouseLoc = eventArgs.GetPosition((IInputElement) viewport.DrawControl);
            lastMousePoint = eventArgs.GetPosition((IInputElement) viewport.DrawControl);

            // A zero-length move changes nothing, so it cannot promote DraggingStart into an
            // active drag.
            if (startMouseLoc == currentMouseLoc) return false;

            // The first real move promotes the drag and forwards that same move in this call.
            // Example: a press at (100, 100) followed by a move to (103, 98) starts the drag and
            // passes the actor (100, 100) and (103, 98).
            if (state == State.DraggingStart)
                EnterDraggingActiveState(viewport, currentMouseLoc);

            if (state == State.DraggingActive && currentDraggingActor != null && currentDraggingActor is IMouseDragActor)
            {
                var consumed =
                    ((IMouseDragActor) currentDraggingActor).MouseMotion(viewport, startMouseLoc, currentMouseLoc);
                if (consumed) return true;
            }

            return false;
        }

        /// <summary>
        /// Only the top wheel actor is used. It is checked as a drag actor first, then as a click
        /// actor, then as a scroll actor, and an actor of several kinds is handled by the first
        /// match.
        /// </summary>
        public bool OnMouseWheel(IViewport viewport, MouseWheelEventArgs eventArgs)
        {
            MouseWheelEvent?.Invoke(viewport, eventArgs);

            if (wheelMouseCurrentActor != null && wheelMouseCurrentActor.GetTopActor() != null)
            {
                var actor = wheelMouseCurrentActor.GetTopActor();
                var dragActor = actor as IMouseDragActor;
                var clickActor = actor as IMouseClickActor;
                var scrollActor = actor as IMouseScrollActor;

                if (dragActor != null)
                {
                    // A wheel step becomes a one-shot drag: start, one motion of Delta ×
                    // WheelMotionRate on both axes, then stop. Example: Delta 120 with the default
                    // rate 0.1 moves by (12, 12).
                    var location = eventArgs.GetPosition((IInputElement) viewport.DrawControl);
                    dragActor.StartDragging(viewport, location);
                    var consumed = dragActor.MouseMotion(viewport, location,
                        location + new Vector(eventArgs.Delta * wheelMotionRate, eventArgs.Delta * wheelMotionRate));
                    dragActor.StopDragging();
                    if (consumed) return true;
                }

                else if (clickActor != null)
                {
                    var consumed = clickActor.MouseDown(viewport,
                        eventArgs.GetPosition((IInputElement) viewport.DrawControl));

                    if (consumed) return true;
                }
                else if (scrollActor != null)
                {
                    // Scroll actors receive the position converted by the draw control's
                    // GetPixelPosition and the raw wheel Delta.
                    var currentLoc = eventArgs.GetPosition((IInputElement) viewport.DrawControl);
                    var pixelPositionG = viewport.DrawControl.GetPixelPosition(currentLoc);

                    var mouseLocation = new Point(pixelPositionG.X, pixelPositionG.Y);
                    var consumed = scrollActor.MouseScroll(viewport, mouseLocation, eventArgs.Delta);
                    if (consumed) return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Scales the wheel Delta into the synthetic drag distance used for wheel drag actors.
        /// </summary>
        public float WheelMotionRate
        {
            get { return wheelMotionRate; }
            set { wheelMotionRate = value; }
        }

        /// <summary>
        /// The cursor override set here stays until ExitDraggingState clears it. Actors that ask to
        /// start immediately skip the wait for the first mouse move.
        /// </summary>
        private void EnterDraggingStartState(MouseButton button, IMouseActor actor, IViewport viewport, Point currentLoc)
        {
            state = State.DraggingStart; //this gets set to DraggingActive if the entered base class started dragging behaviors returns true
            draggingMouseButton = button;
            currentDraggingActor = actor;
            System.Windows.Input.Mouse.OverrideCursor = actor.GetCursorForDraggingActor();
            if (actor is IMouseDragActor &&
                ((IMouseDragActor) actor).ShouldStartDraggingImmediately()) EnterDraggingActiveState(viewport, currentLoc);
        }

        private void EnterDraggingActiveState(IViewport viewport, Point currentLoc)
        {
            // If the actor refuses to start, the state returns to Waiting and OnMouseMove forwards
            // no motion. An actor that is not a drag actor becomes active without any start call.
            if (currentDraggingActor is IMouseDragActor)
            {
                var dragActor = (IMouseDragActor) currentDraggingActor;
                var started = dragActor.StartDragging(viewport, currentLoc);
                if (!started)
                {
                    state = State.Waiting;
                    return;
                }
            }

            state = State.DraggingActive;
        }

        private void ExitDraggingState()
        {
            // StopDragging is called only for an active drag, because in DraggingStart the actor's
            // StartDragging was never called.
            if (state == State.DraggingActive && currentDraggingActor is IMouseDragActor)
                ((IMouseDragActor) currentDraggingActor).StopDragging();

            // Null removes the override and restores normal cursor handling.
            System.Windows.Input.Mouse.OverrideCursor = null;
            state = State.Waiting;
            currentDraggingActor = null;
        }

        private Cursor GetCursorForDraggingActor(IMouseActor actor)
        {
            if (!(actor is CameraMouseMotionActor))
                return Cursors.Arrow;

            var cameraActor = (CameraMouseMotionActor) actor;
            return cameraActor.IsCameraLocked() ? CustomCursors.CameraLockedCursor : cameraActor.GetMouseCursorForActor();
        }

        [Obfuscation(Exclude = true)]
        private enum State
        {
            Waiting,
            DraggingStart,
            DraggingActive
        }

        private State state = State.Waiting;

        /// <summary>
        /// Null until the first drag, and left unchanged after a drag ends; every comparison with
        /// it is guarded by a dragging-state check.
        /// </summary>
        private MouseButton? draggingMouseButton;
        private IMouseActor currentDraggingActor;

        /// <summary>
        /// Previous cursor position relative to the draw control, used to compute motion deltas in
        /// OnMouseMove.
        /// </summary>
        private Point lastMousePoint;
        private readonly IManipulateMode manipulateMode;

        private readonly PrioritySet<IMouseActor> leftMouseCurrentActor = new PrioritySet<IMouseActor>();
        private readonly PrioritySet<IMouseActor> middleMouseCurrentActor = new PrioritySet<IMouseActor>();
        private readonly PrioritySet<IMouseActor> rightMouseCurrentActor = new PrioritySet<IMouseActor>();
        private readonly PrioritySet<IMouseActor> wheelMouseCurrentActor = new PrioritySet<IMouseActor>();

        /// <summary>
        /// Holds the same left, middle and right set instances as the fields above, so lookups by
        /// button and the change handlers act on one set per button.
        /// </summary>
        private readonly Dictionary<MouseButton, PrioritySet<IMouseActor>> mouseIndexedActorStacks =
            new Dictionary<MouseButton, PrioritySet<IMouseActor>>();

        private float wheelMotionRate = 0.1f;
    }
}
