/*
 * Sets the clicked surface point as the camera's manipulation focus while leaving the main Focus
 * as it is; the look-at actors clear this same manipulation focus when they refocus.
 */
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using System.Windows;
using Daldarix.Common.Base.Types;
namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class SetCameraFocusCameraActor : CameraMouseClickActor
    {
        public SetCameraFocusCameraActor(IProgressManager progressManager, ICameraManipulationManager cameraManipulationManager)
            : base(progressManager, cameraManipulationManager)
        {
        }

        public override bool MouseDown(IViewport viewport, Point mouseLocation)
        {
            bool isPick = false;
            Float3 target = Float3.Origin;

            using (IProgressState progress = ProgressManager.CreateJob("Picking", ProgressCategories.UI))
            {
                isPick = CameraManipulationManager.DoPickPosition(viewport, mouseLocation, progress, out target);
            }

            if (isPick)
            {
                // Copy the camera info we see...
                CameraManipulationManager.AttachToCurrentCamera();

                // Both the enable flag and the point are written before DoModify commits the
                // change, and the main Focus is not touched, so the view target stays where it
                // was.
                CameraManipulationManager.CameraData.EnableManipulationFocus = true;
                CameraManipulationManager.CameraData.ManipulationFocus = target;

                CameraManipulationManager.DoModify();
                return true;
            }
            // A missed pick returns false and leaves the camera unchanged.
            return false;
        }
    }
}
