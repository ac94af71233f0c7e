/*
 * Focuses the camera on the object picked under a mouse click, running the pick inside a progress
 * job and applying the change with DoModify only when focusing succeeded.
 */
using System.Windows;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.Drawing;

namespace Daldarix.LorbeTra.Manipulate.Camera;

public class LookatAndZoomToPickedCameraActor : CameraMouseClickActor
{
    public LookatAndZoomToPickedCameraActor(IProgressManager progressManager,
        ICameraManipulationManager cameraManipulationManager)
        : base(progressManager, cameraManipulationManager)
    {
    }

    public override bool MouseDown(IViewport viewport, Point mouseLocation)
    {
        // Attaching happens before picking, so it occurs even when the click hits nothing.
        CameraManipulationManager.AttachToCurrentCamera();

        var success = false;
        using (var state = ProgressManager.CreateJob("Picking", ProgressCategories.UI))
        {
            success = CameraManipulationManager.FocusOnPickedObject(viewport, mouseLocation, state);
        }

        // On failure DoModify is skipped and false is returned.
        if (success)
        {
            CameraManipulationManager.DoModify();
            return true;
        }

        return false;
    }
}
