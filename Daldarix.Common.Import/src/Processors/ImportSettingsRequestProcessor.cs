using System;
using System.Collections.Generic;

using Daldarix.Common.Asset.Import;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Import.Processors;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Base.Mesh;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Common.Types.Animatable;


namespace Daldarix.Common.Import.Processors
{
    /// <summary>
    /// Runs the data processors once without settings, builds default settings from what they
    /// loaded, then runs them again with those settings.
    /// </summary>
    public class ImportSettingsRequestProcessor : ImportDataStoreDependentProcessor<ImportRequestImportSettings, ImportSettings>
    {
        public ImportSettingsRequestProcessor(IImportDataSourceManager importDataSourceManager)
            : base(importDataSourceManager)
        {
        }

        public override ImportSettings ProcessRequest(ImportRequestImportSettings request, IImportDataStore dataStore, IImportMappingApplicator importMappingApplicator, IProgressState progressState)
		{
			// extract our file list and tessellation settings
			IList<Uri> uriList = request.GetFileUriList();
			IMeshRefinementData tessSettings = request.MeshRefinementSettings;

			// allow the data processors to process the files without ImportSettings in place
            using (progressState.CreateTask(0.9f))
            {
                // 90% of the progress goes to this first pass. The second pass below is not
                // wrapped in a progress task.
                UpdateImportDataStore(dataStore, uriList, null, ImportDataProcessorSettings.Create(tessSettings, request.ImporterHint, request.GetRootNodeName), importMappingApplicator, progressState);
            }
			// An empty store yields null here, before the generator's own node-count check.
			if (((IImportDataSource)dataStore).Info.NodeCount == 0)
			{
				return null;
			}

			// create the initial import settings
            ImportSettings initialSettings = ImportSettingsGenerator.GenerateDefaultImportSettings(dataStore, request.MaterialGroupingType, tessSettings, request.ImporterHint, request.ImportDecals);

			// allow the data processors to reprocess the data with the new ImportSettings
			UpdateImportDataStore(dataStore, initialSettings, importMappingApplicator, progressState);

			// return
			return initialSettings;
		}
    }
}
