/*
 * Exposes a SystemTrayUpdater for an offline rendering UI document, and marks it for creation
 * under the CreationRules.Create build rule.
 */
using System.Reflection;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;
using Daldarix.Rendering.OfflineRenderer.UI.SystemTray;

namespace Daldarix.Rendering.OfflineRenderer.UI.Manage
{
    [Obfuscation(Exclude = true)]
    public interface IOfflineRenderingUIDocumentContext
    {
        [Build(Daldarix.ObjectPanarchy.Panarchy.Attributes.CreationRules.Create)]
        SystemTrayUpdater SystemTrayUpdater { get; }
    }
}
