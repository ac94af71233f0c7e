using System.Reflection;
using Daldarix.Rendering.OfflineRenderer.UI.Manage;
using Daldarix.Rendering.OfflineRendererApplication.Manage;

namespace Daldarix.Applications.OfflineRenderer
{
	/// <summary>
	/// Document context of the offline renderer: the offline document services, and the tray's updater,
	/// built with the context from the rendering status, the command store, the communication and the
	/// bootstrap context's tray icon.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public interface IOfflineRenderingDocumentContext : IOfflineRendererDocumentContext, IOfflineRenderingUIDocumentContext
	{
	}
}
