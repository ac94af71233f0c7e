/*
 * Moves the camera's focus to the scene point under a mouse click. A pick runs inside a UI
 * progress job, and only when it hits does the actor copy the current camera, set its focus to the
 * hit point, drop any manipulation focus and commit the change with DoModify.
 */
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using System.Windows;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class LookatCameraActor : CameraMouseClickActor
    {
        public LookatCameraActor(IProgressManager progressManager, ICameraManipulationManager cameraManipulationManager)
            : base(progressManager, cameraManipulationManager)
        {
        }

        public override bool MouseDown(IViewport viewport, Point mouseLocation)
        {
            Float3 target;

            bool isPick = false;
            // The progress job is disposed as soon as picking ends, before any camera change is
            // made.
            using (IProgressState progress = ProgressManager.CreateJob("Picking", ProgressCategories.UI))
            {
                isPick = CameraManipulationManager.DoPickPosition(viewport, mouseLocation, progress, out target);
            }

            if (isPick)
            {
                // Copy the camera info we see...
                CameraManipulationManager.AttachToCurrentCamera();

                CameraManipulationManager.CameraData.Focus = target;

                // Clear manipulation in case it was active.
                CameraManipulationManager.CameraData.ClearManipulationFocus();

                CameraManipulationManager.DoModify();
                return true;
            }
            return false;
        }
    }
}
