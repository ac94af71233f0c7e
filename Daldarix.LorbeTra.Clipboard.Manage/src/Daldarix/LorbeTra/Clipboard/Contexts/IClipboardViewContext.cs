using System.Reflection;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.Manage;
using Daldarix.LorbeTra.Clipboard.Manage;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

namespace Daldarix.LorbeTra.Clipboard.Contexts
{
    /// <summary>
    /// The clipboard parts of a view: both act on the view's selection and currents.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IClipboardViewContext : IHierarchicalContext
    {
        [Implementation(typeof(DeletionManager))]
        IDeletionManager DeletionManager { get; }

        [Implementation(typeof(CopyPasteManager))]
        ICopyPasteManager CopyPasteManager { get; }
    }
}
