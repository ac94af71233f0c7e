/*
 * Brings a window to the front by setting Topmost for about ten milliseconds; the calling thread
 * blocks meanwhile.
 */
using System.Threading;
using System.Windows;

namespace Daldarix.Common.Base.ExtensionMethods
{
    public static class WindowExtensions
    {
        public static void EnsureTopmostDisplay(this Window window)
        {
            window.Topmost = true;
            Thread.Sleep(10);
            window.Topmost = false;
        }
    }
}
