/*
 * Common base for drag-driven camera actors. When a drag starts it opens an editing session on the
 * camera manipulation manager, and when the drag stops it finishes that session, so the
 * subclasses' MouseMotion calls in between change the camera within that session. It also picks
 * the drag cursor: a locked-camera cursor when the current camera is locked, and the subclass's
 * own cursor otherwise.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.LorbeTra.Manipulate.Mouse;
using Daldarix.UI.Cursors;
using System.Windows;
using System.Windows.Input;



namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public abstract class CameraMouseMotionActor : MouseMotionActor
    {
        #region Instance Constructors & Finalizers


        protected CameraMouseMotionActor(ICameraManipulationManager cameraManipulationManager)
        {
            this.cameraManipulationManager = cameraManipulationManager;
        }

        protected ICameraManipulationManager CameraManipulationManager => cameraManipulationManager;


        #endregion

        private readonly ICameraManipulationManager cameraManipulationManager;

        /// <summary>
        /// Returns false when there is no manager or no current camera, so a missing camera counts
        /// as unlocked. Otherwise it reads IsLocked through a cast, which throws if the camera is
        /// not an IWorldPositionableDataModel.
        /// </summary>
        public bool IsCameraLocked()
        {
            if (CameraManipulationManager?.CurrentCamera == null)
                return false;
            return ((IWorldPositionableDataModel)CameraManipulationManager.CurrentCamera).IsLocked;
        }

        #region Protected Methods
        /// <summary>
        /// With no manager it returns false without starting an edit. Otherwise BeginEditing opens
        /// the session that InternalStopDragging closes with FinishEditing.
        /// </summary>
        protected override bool InternalStartDragging()
        {
            if (CameraManipulationManager == null)
                return false;
            CameraManipulationManager.BeginEditing();

            return true;
        }


        /// <summary>
        /// The null check mirrors InternalStartDragging, so a drag that never began editing also
        /// never finishes it.
        /// </summary>
        protected override void InternalStopDragging()
        {
            if (CameraManipulationManager != null)
                CameraManipulationManager.FinishEditing();
        }

        /// <summary>
        /// The subclass cursor is only used while the camera is unlocked.
        /// </summary>
        public override Cursor GetCursorForDraggingActor()
        {
            if (!IsCameraLocked())
                return GetMouseCursorForActor();
            return CustomCursors.CameraLockedCursor;
        }

        public abstract Cursor GetMouseCursorForActor();

        #endregion
    }
}
