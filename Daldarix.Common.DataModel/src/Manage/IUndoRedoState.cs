namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// What a command keeps after Do so that Undo can reverse it.
    /// </summary>
    public interface IUndoRedoState
    {
    }
}
