/*
 * Answers a scene importer request with the importer that the data source manager returns for the
 * request's first file URI, without updating the data store first.
 */
using System;
using System.Collections.Generic;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Scene.Interfaces;

namespace Daldarix.Common.Import.Processors
{
    public class SceneImporterRequestProcessor :
        ImportDataStoreDependentProcessor<ImportRequestSceneImporter, ISceneImporter>
    {
        #region IImportDataStoreProvider Implementation

        /// <summary>
        /// Kept here so ProcessRequest can ask it for the importer.
        /// </summary>
        private IImportDataSourceManager importDataSourceManager;

        public SceneImporterRequestProcessor(IImportDataSourceManager importDataSourceManager)
            : base(importDataSourceManager)
        {
            this.importDataSourceManager = importDataSourceManager;
        }

        #endregion

        #region ImportDataStoreDependentProcessor Implementation

        public override ISceneImporter ProcessRequest(ImportRequestSceneImporter request,
                                                      IImportDataStore dataStore,
                                                      IImportMappingApplicator importMappingApplicator,
                                                      IProgressState progressState)
        {
            IList<Uri> filenames = request.GetFileUriList();
            // Only the first URI decides which importer is returned; an empty list fails at the
            // index access.
            return importDataSourceManager.GetSceneImporter(filenames[0]);
        }

        #endregion
    }
}
