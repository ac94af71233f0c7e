/*
 * Disposable handle exposing a Guid, an integer Level and a MakeNotUndoable flag.
 */
using System;

namespace Daldarix.Common.Project.Project
{
    public interface ICompositeCommandHelper : IDisposable
    {
        Guid Guid { get; }
        int Level { get; }
		bool MakeNotUndoable { get; set; }
    }
}
