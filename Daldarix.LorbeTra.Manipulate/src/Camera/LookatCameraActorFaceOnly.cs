/*
 * Turns the camera in place to face a clicked scene point. After a successful pick inside a UI
 * progress job, the eye position is kept and the view direction is rebuilt toward the hit point,
 * so the camera turns rather than moving its eye position.
 */
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Common.Interfaces.Progress;
using System.Windows;
using Daldarix.Common.Base.Types;

namespace Daldarix.LorbeTra.Manipulate.Camera
{
    public class LookatCameraActorFaceOnly : CameraMouseClickActor
    {
        public LookatCameraActorFaceOnly(IProgressManager progressManager, ICameraManipulationManager cameraManipulationManager)
            : base(progressManager, cameraManipulationManager)
        {
        }

        public override bool MouseDown(IViewport viewport, Point mouseLocation)
        {
            Float3 target;

            bool isPick = false;
            using (IProgressState progress = ProgressManager.CreateJob("Picking", ProgressCategories.UI))
            {
                isPick = CameraManipulationManager.DoPickPosition(viewport, mouseLocation, progress, out target);
            }

            if (isPick)
            {
                // Copy the camera info we see...
                CameraManipulationManager.AttachToCurrentCamera();
                // Eye point and twist are read before LookAt because LookAt rebuilds the
                // orientation from a fixed Y-axis up vector; writing the saved twist back
                // afterwards keeps the roll the camera had.
                Float3 eyePoint = CameraManipulationManager.CameraData.GetEyePoint();
                float twist = CameraManipulationManager.CameraData.Twist;
                CameraManipulationManager.CameraData.LookAt(eyePoint, target, Float3.YAxis);
                CameraManipulationManager.CameraData.Twist = twist;

                // Clear manipulation in case it was active.
                CameraManipulationManager.CameraData.ClearManipulationFocus();

                CameraManipulationManager.DoModify();
                return true;
            }
            return false;
        }
    }
}
