/*
 * Names the mouse drag modes, one at a time: either no drag, one of five camera drags, or an
 * object tumble.
 */
namespace Daldarix.Cloud.Common.Viewer
{
    /// <summary>
    /// The drag in progress.
    /// </summary>
    public enum MouseButtonStates
    {
        NotDragging,
        DraggingCameraAzimuthIncline,
        DraggingCameraFocus,
        DraggingCameraDistance,
        DraggingCameraPerspective,
        DraggingCameraTwist,
        DraggingObjectTumble
    }
}
