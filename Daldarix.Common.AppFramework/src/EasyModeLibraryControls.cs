/*
 * Two process-wide, untyped slots for sharing control objects; any code may set or read them, and
 * both start null.
 */
#region Using Directives
using System.Windows.Controls;
#endregion Using Directives

namespace Daldarix.Common.AppFramework
{
    public static class EasyModeLibraryControls
    {
        public static object MaterialControl
        {
            get;
            set;
        }

        public static object ScenesControl
        {
            get;
            set;
        }
    }
}
