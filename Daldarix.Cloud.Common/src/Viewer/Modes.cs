namespace Daldarix.Cloud.Common.Viewer
{
    /// <summary>
    /// What a left-button drag does.
    /// </summary>
    public enum Modes
    {
        CameraAzimuthIncline,
        MoveCameraFocus,
        CameraDistance,
        CameraPerspective,
        CameraTwist,
        ObjectTumble
    }
}
