/*
 * Answers a source info request by first updating the data store with the request's import
 * settings. It then collects the Info of each data source the store references, one entry per
 * referenced URI.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.Import.Processors
{
    [Obfuscation(Exclude = true)]
    public class SourceInfoRequestProcessor :
        ImportDataStoreDependentProcessor<ImportRequestSourceInfo, IList<IImportDataSourceInfo>>
    {
        #region Class Implementation

        public SourceInfoRequestProcessor(IImportDataSourceManager importDataSourceManager)
            : base(importDataSourceManager)
        {
        }

        public override IList<IImportDataSourceInfo> ProcessRequest(ImportRequestSourceInfo request,
                                                                    IImportDataStore dataStore,
                                                                    IImportMappingApplicator importMappingApplicator,
                                                                    IProgressState progressState)
        {
            // A missing store or missing import settings returns null rather than an empty list,
            // so callers must check for null.
            if (dataStore == null)
            {
                return null;
            }

            if (request.ImportSettings == null)
            {
                return null;
            }

            // The update takes a subtask weighted 0.9 and finishes before the info is gathered, so
            // the list reflects the updated store.
            using (ProgressTask progressTask = progressState.CreateTask(0.9f))
            {
                UpdateImportDataStore(dataStore, request.ImportSettings, importMappingApplicator, progressState);
            }

            List<IImportDataSourceInfo> result = new List<IImportDataSourceInfo>();
            // The result follows the order of GetReferencedUris.
            foreach (Uri uri in dataStore.GetReferencedUris())
            {
                result.Add(dataStore.GetDataSource(uri).Info);
            }
            return result;
        }

        #endregion
    }
}
