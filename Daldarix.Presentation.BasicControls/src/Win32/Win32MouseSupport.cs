/*
 * Exposes the user32 GetCursorPos call, which writes the cursor's screen position into a POINT
 * passed by reference.
 */
using System.Runtime.InteropServices;

namespace Daldarix.Presentation.BasicControls.Win32
{
    /// <summary>
    /// The mouse position in screen pixels, read from user32.
    /// </summary>
    public static class Win32MouseSupport
    {
        /// <summary>
        /// Sequential layout keeps X before Y, the order the native call fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        public static class NativeMethods
        {
            /// <summary>
            /// The return marshals the native four-byte BOOL to bool.
            /// </summary>
            [DllImport("user32.dll")]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GetCursorPos(ref POINT point);
        }
    }
}
