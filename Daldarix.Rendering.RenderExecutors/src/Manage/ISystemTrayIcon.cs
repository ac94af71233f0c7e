/*
 * Declares a tray icon with an active state, tooltip and balloon text, an icon set from a local
 * resource, and shutdown.
 */
using System.Reflection;

namespace Daldarix.Rendering.RenderExecutors.Manage
{
    [Obfuscation(Exclude = true)]
    public interface ISystemTrayIcon
    {
        bool IsActive { get; }
        void SetTooltipText( string txt );
        void SetBalloon( string txt );
        void SetIconFromLocalResource( string resource );
        void Shutdown();
    }
}
