using System.Reflection;

namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    /// <summary>
    /// Document context of the console offline renderer: the offline document services, with the tray
    /// icon and notifications of its bootstrap context.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IOfflineRenderingConsoleDocumentContext : IOfflineRendererDocumentContext
    {
    }
}
