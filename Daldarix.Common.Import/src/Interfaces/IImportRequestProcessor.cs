/*
 * Declares how one import request is handled against a data store, a mapping applicator and a
 * progress state. The generic form fixes the request and result types and hides the untyped
 * method, which returns object.
 */
using System.Reflection;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.Import.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IImportRequestProcessor
    {
        object ProcessRequest(IImportRequest request, IImportDataStore dataStore, IImportMappingApplicator importMappingApplicator, IProgressState progressState);
    }

    [Obfuscation(Exclude = true)]
    public interface IImportRequestProcessor<TRequest, TResult> : IImportRequestProcessor where TRequest : class, IImportRequest
    {
        new TResult ProcessRequest(TRequest request, IImportDataStore dataStore, IImportMappingApplicator importMappingApplicator, IProgressState progressState);
    }
}
