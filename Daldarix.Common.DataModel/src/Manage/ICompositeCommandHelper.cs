/*
 * Declares a disposable composite-command handle that raises Disposing, reports a Level, and holds
 * its command and an undoable flag.
 */
using System;

namespace Daldarix.Common.DataModel.Manage
{
    public interface ICompositeCommandHelper : IDisposable
    {
        event EventHandler<EventArgs> Disposing;

        int Level { get; }
        bool MakeNotUndoable { get; set; }

        IUndoRedoCommand TheCommand { get; set; }
    }
}
