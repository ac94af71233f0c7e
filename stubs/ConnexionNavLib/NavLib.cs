// Stand-in for the 3D mouse driver (3Dconnexion's native navigation library, not to be had): no driver runs here, so no 3D mouse is found and no session opens.
using System;

namespace _3Dconnexion
{
    /// <summary>
    /// What the driver calls back while a session is open.
    /// </summary>
    internal interface INavLibClient
    {
        void Motion(int tx, int ty, int tz, int rx, int ry, int rz, int period, bool motionStopped);

        /// <summary>
        /// A view button was pressed; the view's name, e.g. "Fit" or "Top".
        /// </summary>
        void ViewCommand(string view);

        void ActionInvoked(string id);
    }

    internal static class NavLib
    {
        /// <summary>
        /// Opens a session for the application. No driver runs here, so none opens: IntPtr.Zero.
        /// </summary>
        public static IntPtr Open(string applicationName, INavLibClient client)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Offers the application's actions for the device's buttons, each under its parent's id.
        /// </summary>
        public static void ExportActionSet(IntPtr session, ActionSet actionSet)
        {
        }

        public static void ExportCategory(IntPtr session, string parentId, Category category)
        {
        }

        public static void ExportAction(IntPtr session, string parentId, Action action)
        {
        }
    }
}
