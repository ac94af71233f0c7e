/*
 * Bridges the non-generic request interface to typed processors. Subclasses implement only the
 * typed ProcessRequest, and the object overload casts the request to TRequest and forwards it
 * there.
 */
namespace Daldarix.Common.Import.Processors
{
    using Daldarix.Common.Import.Interfaces;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Interfaces.Progress;

    public abstract class ImportRequestProcessor<TRequest, TResult> : IImportRequestProcessor<TRequest, TResult>
        where TRequest : class, IImportRequest
    {
        public abstract TResult ProcessRequest(TRequest request, IImportDataStore dataStore, IImportMappingApplicator importMappingApplicator, IProgressState progressState);

        public object ProcessRequest(IImportRequest request, IImportDataStore dataStore, IImportMappingApplicator importMappingApplicator, IProgressState progressState)
        {
            // A request of another type throws InvalidCastException, while a null request passes
            // through as null because TRequest is a reference type.
            return this.ProcessRequest((TRequest)request, dataStore, importMappingApplicator, progressState);
        }
    }
}
