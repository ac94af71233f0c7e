/*
 * Declares an undoable command: state, Do, Undo, coalescing with a following command, and debug
 * dumping.
 */
namespace Daldarix.Common.DataModel.Manage
{
    public interface IUndoRedoCommand
    {
        IUndoRedoState State { get; }
        void Do();
        void Undo();
        bool CanCoalesce(IUndoRedoCommand nextCommand);
        void DumpDebugData(string prefix);
    }
}
