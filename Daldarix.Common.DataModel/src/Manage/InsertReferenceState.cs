/*
 * Empty marker state that InsertReferenceCommand exposes while its insert is applied.
 */
namespace Daldarix.Common.DataModel.Manage
{
    public class InsertReferenceState : IUndoRedoState
    {
    }
}
