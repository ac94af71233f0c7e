using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Graphics.Material;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.LorbeTra.Manipulate.Manipulator.Handles;
using System.Collections.Generic;
using System.Linq;
using Daldarix.LorbeTra.Drawing.Interfaces;
using Daldarix.Common.AppFramework.Modes;
using System;
using System.Windows.Input;
namespace Daldarix.LorbeTra.Manipulate.Manipulator
{
    /// <summary>
    /// A Manipulator that has a Focal Point. 
    /// </summary>
    public abstract class FocalObjectManipulator : ObjectManipulator
    {
        #region "Properties"

        /// <summary>
        /// List of the objects focal points.
        /// </summary>
        public List<FocalPointHandle> FocalPointHandles { get; } = new List<FocalPointHandle>();

        /// <summary>
        /// The Current Focal Point Handle.
        /// </summary>
        public FocalPointHandle CurrentFocalPointHandle { get; private set; }

        #endregion properties

        #region "Constructors"

        /// <summary>
        /// FocalObjectManipulator constructor.
        /// </summary>
        /// <param name="context">Hierarchical Context.</param>
        /// <param name="manipulateMode">ManipulateMode object.</param>
        protected FocalObjectManipulator(IHierarchicalContext context, IManipulateMode manipulateMode) : base(context, manipulateMode)
        {
            
        }

        #endregion constructor

        #region "Methods"

        /// <summary>
        /// Clears the FocalPointHandles List
        /// </summary>
        private void ClearFocalPointHandles()
        {
            // Cleared before the list so no stale handle stays current once the list is emptied.
            CurrentFocalPointHandle = null;
            FocalPointHandles.Clear();
        }

        /// <summary>
        /// Adds a focal point handle to the list of focal point handles.
        /// </summary>
        /// <param name="focalPoint">Focal Point Handle</param>
        /// <param name="selected">If 'true', we are forcing the focal point selection.</param>
        protected void AddFocalPointHandle(FocalPointHandle focalPoint, bool selected)
        {
            // we want to force the selection.
            if (selected || focalPoint.Selected)
            {
                // At most one focal point stays selected: the previous current handle is
                // unselected before the new one is taken.
                if (CurrentFocalPointHandle != null)
                {
                    // unselect the current one.
                    CurrentFocalPointHandle.Selected = false;
                }
                // select the new current.
                focalPoint.Selected = true;
                CurrentFocalPointHandle = focalPoint;
            }
            // add it to the list of handles.
            FocalPointHandles.Add(focalPoint);
        }

        /// <summary>
        /// Initializes the handles.
        /// </summary>
        public override void InitializeHandles()
        {
            // and clear the current manipulator handles.
            ClearFocalPointHandles();
            // Handles built as already selected become current through AddFocalPointHandle.
            BuildFocalPointHandles();
            // set the current focal point handle (if it still exists after having rebuild all the focal point handles).
            foreach (var current in FocalPointHandles)
            {
                // If several handles report Selected, the last one in the list wins.
                if (current.Selected)
                {
                    CurrentFocalPointHandle = current;
                }
            }
            // Current still may be null .
            if (CurrentFocalPointHandle == null && FocalPointHandles.Count > 0)
            {
                // When nothing is selected, the first handle becomes current, so any non-empty
                // list always ends up with a current focal point. An empty list leaves it null.
                CurrentFocalPointHandle = FocalPointHandles[0];
                CurrentFocalPointHandle.Selected = true;
            }
            // initialize the non-focal point manipulator handles of our object.
            ClearManipulatorHandles();
            // Manipulator handles are built after the focal point is settled, because they are
            // rebuilt to reflect the selected focal point.
            BuildManipulatorHandles();
            base.InitializeHandles();
        }

        /// <summary>
        /// Resets the ManipulatorHandles.
        /// </summary>
        protected override void ResetHandles()
        {
            // Only the manipulator handles are rebuilt; FocalPointHandles and the current focal
            // point are left as they are.
            Handles.Clear();
            // call BuildManipulatorHandles instead of InitializeHandles to preserve
            //    focal point handle selection.
            BuildManipulatorHandles();
            // A selected handle from before the rebuild is unselected and dropped, so nothing
            // points at a handle that is no longer in Handles.
            if (selectedHandle != null)
            {
                selectedHandle.Selected = false;
                selectedHandle = null;
            }
        }

        /// <summary>
        /// Drawing.
        /// </summary>
        /// <param name="drawingPass">DrawingPass object.</param>
        /// <param name="deviceAdapterContext">DeviceAdapterBaseContext object</param>
        public override void OnDraw(IDrawingPass drawingPass, IDeviceAdapterBaseContext deviceAdapterContext)
        {
            // ask the focalpoints to draw.
            foreach (var currentFocalPoint in FocalPointHandles)
            {
                // Focal points are drawn before the base class draws.
                currentFocalPoint.OnDraw(drawingPass);
            }
            base.OnDraw(drawingPass, deviceAdapterContext);
        }

        /// <summary>
        /// Event handler for when something has been picked.
        /// </summary>
        /// <param name="picked">IPickable object.</param>
        /// <param name="drawControl">IDrawDrawControl object.</param>
        /// <param name="eventArgs">MouseButtonEventArgs object.</param>
        /// <returns></returns>
        public override bool OnPicked(IPickable picked, IDrawControl drawControl, MouseButtonEventArgs eventArgs)
        {
            // check to see if the picked object is one of the focal points.
            foreach (var currentFocalHandle in FocalPointHandles)
            {
                // The match is by reference, so only the handle instances in this list count as
                // focal points.
                if (currentFocalHandle == picked)
                {
                    // its a focal point. If it was already selected, we
                    //  just return as select is already true.
                    if (currentFocalHandle.Selected)
                    {
                        // Picking the focal point that is already selected does nothing and
                        // reports the pick as handled.
                        return true;
                    }
                    // unselect the current focal point.
                    if (CurrentFocalPointHandle != null)
                    {
                        CurrentFocalPointHandle.Selected = false;
                    }
                    // now set the new focal point.
                    CurrentFocalPointHandle = currentFocalHandle;
                    CurrentFocalPointHandle.Selected = true;
                    // here we have to re-init the manipulator handles so they reflect the newly
                    //  selected focal point.
                    ClearManipulatorHandles();
                    BuildManipulatorHandles();
                    // Key states are reset along with the rebuilt handles.
                    InitializeKeyStates();
                    // select the rotation handle (its the last manipulator handle in the list).
                    if (Handles.Count > 0)
                    {
                        // This forwards a pick of the last handle to the base class, so a new
                        // focal point starts with that handle active.
                        base.OnPicked(Handles[Handles.Count - 1], drawControl, eventArgs);
                    }
                    // A focal point pick is reported as handled even when there are no manipulator
                    // handles.
                    return true;
                }
            }
            // Anything that is not a focal point goes to the base class.
            return base.OnPicked(picked, drawControl, eventArgs);
        }

        /// <summary>
        /// Event Handler onMouseOver.
        /// </summary>
        /// <param name="pickableUnderMouse">IPickable object.</param>
        public override void OnMouseOver(IPickable pickableUnderMouse)
        {
            // for any focal point handles that were hoverOver, we force a redraw to remove the hover.
            var hoverOver = FocalPointHandles.Select(h => h.MouseOver).ToList();
            // Only the handle under the mouse gets hover; all others are cleared, including when
            // nothing is under the mouse.
            foreach (var currentFocalPointHandle in FocalPointHandles)
            {
                currentFocalPointHandle.MouseOver = currentFocalPointHandle == pickableUnderMouse;
            }
            // A frame is queued only when some hover flag actually changed, which avoids a redraw
            // on every mouse move.
            if (!FocalPointHandles.Select(h => h.MouseOver).SequenceEqual(hoverOver))
            {
                // Forces a redraw so the hover highlight is added or removed right away.
                CurrentViewContext.Get<IFrameQueueing>().QueueFrame(QueueFrameType.FullRedraw);
            }
            // The base class still handles the hover for its own handles.
            base.OnMouseOver(pickableUnderMouse);
        }

        /// <summary>
        /// Build the Manipulator Handles
        /// </summary>
        protected abstract void BuildManipulatorHandles();

        /// <summary>
        /// Build the Focal Point Handles
        /// </summary>
        protected abstract void BuildFocalPointHandles();
        #endregion methods
    }
}
