/*
 * Maps each camera move in the viewport to a stock WPF cursor through static read-only properties,
 * so callers choose a cursor by move and not by shape. Several moves share one shape: rotate and
 * VR rotate both give ScrollAll, shift and VR pan SizeAll, zoom and VR zoom SizeNS.
 */
using System.Reflection;
using System.Windows.Input;

namespace Daldarix.UI.Cursors
{
    /// <summary>
    /// The viewport's camera cursors, each the system cursor closest to its camera move.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public static class CustomCursors
    {
        public static Cursor CameraRotateCursor => System.Windows.Input.Cursors.ScrollAll;

        public static Cursor CameraShiftCursor => System.Windows.Input.Cursors.SizeAll;

        public static Cursor CameraZoomCursor => System.Windows.Input.Cursors.SizeNS;

        public static Cursor CameraTwistCursor => System.Windows.Input.Cursors.SizeWE;

        /// <summary>
        /// Shown when the camera cannot be moved.
        /// </summary>
        public static Cursor CameraLockedCursor => System.Windows.Input.Cursors.No;

        public static Cursor CameraVrRotateCursor => System.Windows.Input.Cursors.ScrollAll;

        public static Cursor CameraVrPanCursor => System.Windows.Input.Cursors.SizeAll;

        public static Cursor CameraVrZoomCursor => System.Windows.Input.Cursors.SizeNS;
    }
}
