/*
 * Builds a data model set for a request. It first updates the data store with the request's import
 * settings, then passes the store, settings, mapping applicator and settings view model to the
 * data model set builder.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Import.Builders;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.Import.Processors
{
    public class SubtreeSetRequestProcessor :
        ImportDataStoreDependentProcessor<ImportRequestDataModelCollection, DataModelSet>
    {

        #region Class Implementation

        /// <summary>
        /// Injected through the constructor and shared by every request this processor handles.
        /// </summary>
        private readonly DataModelSetBuilder dataModelSetBuilder;

        public SubtreeSetRequestProcessor(IImportDataSourceManager importDataSourceManager,
                                          DataModelSetBuilder dataModelSetBuilder)
            : base(importDataSourceManager)
        {
            this.dataModelSetBuilder = dataModelSetBuilder;
        }


        #endregion

        #region ImportDataStoreDependentProcessor Implementation

        public override DataModelSet ProcessRequest(ImportRequestDataModelCollection request,
                                                    IImportDataStore dataStore,
                                                    IImportMappingApplicator importMappingApplicator,
                                                    IProgressState progressState)
        {
            // The update runs in a subtask weighted 0.9, and the subtask is disposed before
            // building starts.
            using (ProgressTask progressTask = progressState.CreateTask(0.9f))
            {
                UpdateImportDataStore(dataStore, request.ImportSettings, importMappingApplicator, progressState);
            }

            // Building reads the same store and mapping applicator that the update used, so it
            // sees the freshly updated data.
            return dataModelSetBuilder.BuildDataModelSet(dataStore, request.ImportSettings, importMappingApplicator, request.ImportSettingsViewModel);
        }

        #endregion
    }
}
