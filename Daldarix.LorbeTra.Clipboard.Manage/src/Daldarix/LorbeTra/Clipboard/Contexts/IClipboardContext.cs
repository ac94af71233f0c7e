using System.Reflection;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.LorbeTra.Clipboard.DragDrop;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.LorbeTra.Clipboard.Contexts
{
    /// <summary>
    /// The clipboard parts of the shell. One drag runs at a time across all views and documents.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IClipboardContext : IHierarchicalContext
    {
        [Implementation(typeof(DragDropCoordinator))]
        IDragDropCoordinator DragDropCoordinator { get; }
    }
}
