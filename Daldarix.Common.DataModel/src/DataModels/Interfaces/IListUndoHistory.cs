/*
 * Exposes a stack of ListUndoHistoryData entries, read last-in, first-out.
 */
namespace Daldarix.Common.DataModel.DataModels.Interfaces
{
    using System.Collections.Generic;

    public interface IListUndoHistory
    {
        Stack<ListUndoHistoryData> UndoPositionStack { get; }
    }
}
