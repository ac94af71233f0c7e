using System.Windows;
using System.Windows.Media;
using Daldarix.Common.Base.Types;

namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// Conversions between device-independent units (1/96 inch) and device pixels.
    /// </summary>
    public static class DpiHelper
    {
        /// <summary>
        /// Device pixels per device-independent unit on each axis, e.g. 1.5 at 144 DPI; (1, 1)
        /// before the main window is shown.
        /// </summary>
        public static Double2 GetRelativeDpi()
        {
            var mainWindow = Application.Current?.MainWindow;
            var source = mainWindow != null ? PresentationSource.FromVisual(mainWindow) : null;
            if (source?.CompositionTarget == null)
            {
                return new Double2(1, 1);
            }
            var toDevice = source.CompositionTarget.TransformToDevice;
            return new Double2(toDevice.M11, toDevice.M22);
        }

        /// <summary>
        /// The main window's DPI scale, e.g. 1.5 at 144 DPI; (1, 1) before the main window is
        /// shown.
        /// </summary>
        public static DpiScale GetDpiScale()
        {
            var mainWindow = Application.Current?.MainWindow;
            return mainWindow != null ? VisualTreeHelper.GetDpi(mainWindow) : new DpiScale(1, 1);
        }

        /// <summary>
        /// Scales a point in the device pixels of the visual's display to device-independent
        /// units; the reverse of TransformFromDeviceDPI.
        /// </summary>
        public static Point TransformToDeviceDPI(this Visual visual, Point point)
        {
            return PresentationSource.FromVisual(visual).CompositionTarget.TransformFromDevice.Transform(point);
        }

        /// <summary>
        /// True when the visual is shown, so its device transform is known.
        /// </summary>
        public static bool CanTransform(this Visual visual)
        {
            return PresentationSource.FromVisual(visual)?.CompositionTarget != null;
        }

        /// <summary>
        /// Scales a point in device-independent units to the device pixels of the visual's
        /// display.
        /// </summary>
        public static Point TransformFromDeviceDPI(this Visual visual, Point point)
        {
            return PresentationSource.FromVisual(visual).CompositionTarget.TransformToDevice.Transform(point);
        }

        /// <summary>
        /// Like PointToScreen, but in device-independent units, as Window.Left and Top take them.
        /// </summary>
        public static Point PointToScreenDPI(this Visual visual, Point point)
        {
            var screenPoint = visual.PointToScreen(point);
            var source = PresentationSource.FromVisual(visual);
            return source?.CompositionTarget != null
                ? source.CompositionTarget.TransformFromDevice.Transform(screenPoint)
                : screenPoint;
        }
    }
}
