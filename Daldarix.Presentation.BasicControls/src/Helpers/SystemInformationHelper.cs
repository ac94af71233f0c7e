using System.Runtime.InteropServices;

namespace Daldarix.Presentation.BasicControls.Helpers
{
    /// <summary>
    /// System settings that WPF does not expose.
    /// </summary>
    public static class SystemInformationHelper
    {
        public static class NativeMethods
        {
            /// <summary>
            /// The longest time in milliseconds between the clicks of a double click.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern uint GetDoubleClickTime();
        }
    }
}
