using System.Reflection;

namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    /// <summary>
    /// Document context of the offline renderer with a tray icon: the offline document services.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IOfflineRenderingDocumentContext : IOfflineRendererDocumentContext
    {
    }
}
