using System.Reflection;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// The change events of document edits made through the undo/redo manager.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IUndoRedoChanges : IChanges
    {
    }
}
