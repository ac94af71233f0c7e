using System.Reflection;
using Daldarix.LorbeTra.Clipboard.Manage;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.LorbeTra.Clipboard.Contexts
{
    /// <summary>
    /// The clipboard parts of an open document: the node actions its views paste, drop and
    /// duplicate through.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IClipboardDocumentContext : IHierarchicalContext
    {
        [Implementation(typeof(NodeActionsManager))]
        INodeActionsManager NodeActionsManager { get; }
    }
}
