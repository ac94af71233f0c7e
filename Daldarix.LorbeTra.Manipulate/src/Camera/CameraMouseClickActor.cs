/*
 * Abstract base for camera actors that respond to a single mouse press rather than a drag. It
 * keeps the progress manager and camera manipulation manager for subclasses and leaves MouseDown
 * to each subclass.
 */
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.LorbeTra.Manipulate.Interfaces;



namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public abstract class CameraMouseClickActor : IMouseClickActor
    {
        #region Instance Constructors & Finalizers


        protected CameraMouseClickActor(IProgressManager progressManager, ICameraManipulationManager cameraManipulationManager)
        {
            this.progressManager = progressManager;
            this.cameraManipulationManager = cameraManipulationManager;
        }

        /// <summary>
        /// Both managers are fixed at construction and exposed read-only to subclasses.
        /// </summary>
        protected ICameraManipulationManager CameraManipulationManager => cameraManipulationManager;
        protected IProgressManager ProgressManager => progressManager;

        #region IMouseClickActor Members
        public abstract bool MouseDown(IViewport viewport, Point mouseLocation);

        #endregion

        #region IMouseActor Members
        /// <summary>
        /// Claims every mouse down, whatever the viewport or position, so any press routed to this
        /// actor is accepted.
        /// </summary>
        public bool TestWouldConsumeMouseDown(IViewport viewport, Point mouseLocation)
        {
            return true;
        }

        /// <summary>
        /// Always returns the arrow cursor. Unlike the motion actors, there is no separate cursor
        /// for a locked camera.
        /// </summary>
        public Cursor GetCursorForDraggingActor()
        {
            return Cursors.Arrow;
        }

        #endregion
        #endregion

        #region Instance Fields


        private readonly IProgressManager progressManager;
        private readonly ICameraManipulationManager cameraManipulationManager;


        #endregion
    }
}
