using System;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace Daldarix.Presentation.BasicControls.Win32
{
    /// <summary>
    /// Reads the colour of a pixel on the screen.
    /// </summary>
    public static class Win32ColorPickerHelper
    {
        /// <summary>
        /// The colour at screen pixel (x, y).
        /// </summary>
        public static Color GetPixelColor(int x, int y)
        {
            IntPtr screen = NativeMethods.GetDC(IntPtr.Zero);
            try
            {
                // A COLORREF holds 0x00BBGGRR.
                uint pixel = NativeMethods.GetPixel(screen, x, y);
                return Color.FromRgb((byte)(pixel & 0xFF), (byte)((pixel >> 8) & 0xFF), (byte)((pixel >> 16) & 0xFF));
            }
            finally
            {
                NativeMethods.ReleaseDC(IntPtr.Zero, screen);
            }
        }

        private static class NativeMethods
        {
            [DllImport("user32.dll")]
            internal static extern IntPtr GetDC(IntPtr hwnd);

            [DllImport("user32.dll")]
            internal static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

            [DllImport("gdi32.dll")]
            internal static extern uint GetPixel(IntPtr hdc, int x, int y);
        }
    }
}
