/*
 * Drives a tray icon: tooltip and balloon text, an icon from a local resource, shutdown, and an
 * active flag.
 */
namespace Daldarix.Rendering.RenderExecutors.Manage
{
    [global::System.Reflection.Obfuscation(Exclude=true)]
    public interface ISystemTrayIcon
	{
		void SetTooltipText(string txt);

		void SetBalloon(string txt);

		void SetIconFromLocalResource(string resource);

		void Shutdown();

		bool IsActive { get; }
	}
}
