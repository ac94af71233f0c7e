/*
 * Sets the camera's depth-of-field distance from a mouse click by picking the scene position under
 * the cursor inside a progress job. It then writes the eye-to-point distance into the camera data
 * and applies it with DoModify. Listeners of ActorInvoked hear about every click.
 */
using System;
using System.Windows;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.Manipulate.Camera;

public class DepthOfFieldCenterCameraActor : CameraMouseClickActor
{
    public DepthOfFieldCenterCameraActor(IProgressManager progressManager,
        ICameraManipulationManager cameraManipulationManager)
        : base(progressManager, cameraManipulationManager)
    {
    }

    public event EventHandler ActorInvoked;

    public override bool MouseDown(IViewport viewport, Point mouseLocation)
    {
        bool success;

        Float3 pickedPosition;
        // The progress job is disposed as soon as picking ends, before any camera data is changed.
        using (var state = ProgressManager.CreateJob("Picking", ProgressCategories.UI))
        {
            success = CameraManipulationManager.DoPickPosition(viewport, mouseLocation, state, out pickedPosition);
        }

        var workSuccess = false;

        if (success)
        {
            // Attaching and modifying happen only after a successful pick, so a missed click
            // leaves the camera untouched.
            CameraManipulationManager.AttachToCurrentCamera();
            // The distance is the length of the vector from the eye to the picked point, for
            // example eye (0,0,0) and pick (3,4,0) give 5.
            CameraManipulationManager.CameraData.DepthOfFieldDistance =
                (pickedPosition - CameraManipulationManager.CameraData.GetEyePoint()).Magnitude();
            CameraManipulationManager.DoModify();
            workSuccess = true;
        }

        // Raised on every click, whether or not the pick hit anything.
        ActorInvoked?.Invoke(this, EventArgs.Empty);

        return workSuccess;
    }
}
