/*
 * Re-centres the camera focus on the centre of the clicked object rather than on the surface point
 * hit. The pick runs under a UI progress job, and the camera is only attached, refocused and
 * committed when an object was found.
 */
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using System.Windows;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class LookatCenterCameraActor : CameraMouseClickActor
    {
        public LookatCenterCameraActor(IProgressManager progressManager, ICameraManipulationManager cameraManipulationManager)
            : base(progressManager, cameraManipulationManager)
        {
        }

        public override bool MouseDown(IViewport viewport, Point mouseLocation)
        {
            bool isPick = false;
            Float3 target = Float3.Origin;

            using (IProgressState progress = ProgressManager.CreateJob("Picking", ProgressCategories.UI))
            {
                // The Origin default set above is replaced by this out value, and the target is
                // only used when this call returns true.
                isPick = CameraManipulationManager.DoGetCenterOfPickedObject(viewport, mouseLocation, progress, out target);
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
