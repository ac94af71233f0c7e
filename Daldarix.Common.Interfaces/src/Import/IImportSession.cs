/*
 * A disposable session that exposes an import data store, its start time and a Disposed event.
 * ProcessRequest takes an IImportRequest and returns an untyped object.
 */
namespace Daldarix.Common.Interfaces.Import
{
    using Progress;
    using global::System;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IImportSession : IDisposable
    {
        event EventHandler<EventArgs> Disposed;

        DateTime StartTime { get; }

        IImportDataStore ImportDataStore { get; }

        object ProcessRequest(IImportRequest request, IProgressState progressState);
    }
}
