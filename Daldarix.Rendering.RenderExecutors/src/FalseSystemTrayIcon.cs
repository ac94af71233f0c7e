/*
 * A no-op ISystemTrayIcon: all its methods return at once and IsActive reports false, so code that
 * needs a tray icon can run without one.
 */
namespace Daldarix.Rendering.RenderExecutors
{
    using System.Reflection;

    using Daldarix.Rendering.RenderExecutors.Manage;

    [Obfuscation(Exclude = true)]
    public class FalseSystemTrayIcon : ISystemTrayIcon
    {
        public void SetTooltipText(string txt)
        { }

        public void SetBalloon(string txt)
        { }

        public void SetIconFromLocalResource(string resource)
        { }

        public void Shutdown()
        { }

        public bool IsActive => false;
    }
}
