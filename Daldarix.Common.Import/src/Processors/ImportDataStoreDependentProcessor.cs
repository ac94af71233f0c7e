/*
 * Base for processors that need an import data store synced to a set of source URIs before they
 * can answer. Every UpdateImportDataStore overload ends in the URI-list overload. Two overloads
 * take the URIs from import settings, and one reduces scene node ids to their distinct source
 * URIs. The URI-list overload removes stored sources not in the list, loads the missing ones
 * through the import data source manager, and in a finally block rebuilds the mapping applicator
 * when sources changed and settings are given. It returns true only when at least one URI was
 * missing from the store.
 */
namespace Daldarix.Common.Import.Processors
{
    using System;
    using System.Collections.Generic;

    using Daldarix.Common.Asset.Import;
    using Daldarix.Common.Base.Diagnostics;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.Import.Requests;
    using Daldarix.Common.Interfaces.Import;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Exchange.Scene;

    public abstract class ImportDataStoreDependentProcessor<TRequest, TResult> : ImportRequestProcessor<TRequest, TResult>
        where TRequest : class, IImportRequest
    {
        /// <summary>
        /// Used only to open sources for URIs that the data store does not yet contain.
        /// </summary>
        private readonly IImportDataSourceManager importDataSourceManager;

        protected ImportDataStoreDependentProcessor(IImportDataSourceManager importDataSourceManager)
        {
            this.importDataSourceManager = importDataSourceManager;
        }

        protected bool UpdateImportDataStore(IImportDataStore importDataStore, ImportSettings importSettings, IImportMappingApplicator importMappingApplicator, IProgressState progressState)
        {
            // Takes both the URIs and the processor settings from importSettings, so this path can
            // lead to a mapping applicator rebuild.
            return UpdateImportDataStore(importDataStore, importSettings.GetReferencedUris(), importSettings, importSettings.ImportDataProcessorSettings, importMappingApplicator, progressState);
        }

        protected bool UpdateImportDataStore(IImportDataStore importDataStore, ImportSettings importSettings, ImportDataProcessorSettings importDataProcessorSettings, IImportMappingApplicator importMappingApplicator, IProgressState progressState)
        {
            // Same as above, but the caller supplies the processor settings separately.
            return UpdateImportDataStore(importDataStore, importSettings.GetReferencedUris(), importSettings, importDataProcessorSettings, importMappingApplicator, progressState);
        }

        protected bool UpdateImportDataStore(IImportDataStore importDataStore, ICollection<SceneNodeId> sceneNodeIds, ImportDataProcessorSettings importDataProcessorSettings, IImportMappingApplicator importMappingApplicator, IProgressState progressState)
        {
            // A null collection returns false with nothing removed or loaded. An empty one still
            // runs the URI overload, which removes every stored source.
            if (sceneNodeIds == null)
            {
                return false;
            }

            var filteredUris = new List<Uri>();
            // Deduplicates while keeping first-seen order: ids from a.fbx, a.fbx and b.fbx give
            // [a.fbx, b.fbx].
            foreach (var sceneNodeId in sceneNodeIds)
            {
                if (!filteredUris.Contains(sceneNodeId.Uri))
                {
                    filteredUris.Add(sceneNodeId.Uri);
                }
            }

            // No ImportSettings is passed, so the rebuild in the finally block never runs on this
            // path.
            return UpdateImportDataStore(importDataStore, filteredUris, null, importDataProcessorSettings, importMappingApplicator, progressState);
        }

        protected bool UpdateImportDataStore(IImportDataStore importDataStore, ICollection<Uri> uris, ImportSettings importSettings, ImportDataProcessorSettings importDataProcessorSettings, IImportMappingApplicator importMappingApplicator, IProgressState progressState)
        {
            using (new FunctionTimer("UpdateImportDataStore"))
            {
                // An applicator that is not yet initialized forces a rebuild even when no source
                // changes.
                var needsUpdateMappingApplicator = importMappingApplicator != null && !importMappingApplicator.Initialized;
                try
                {
                    // Remove any sources that are not in the list.
                    foreach (var referencedUri in importDataStore.GetReferencedUris())
                    {
                        // A non-empty RootNodeName removes every stored source, so all of them are
                        // reopened with that root node. With null processor settings the lifted
                        // comparison is false.
                        if (!uris.Contains(referencedUri) || (importDataProcessorSettings?.RootNodeName.Length > 0))
                        {
                            importDataStore.RemoveDataSource(referencedUri);
                            needsUpdateMappingApplicator = true;
                        }
                    }

                    // Add any sources that are missing from the dataStore but present in the settings.
                    var referencePairs = new List<ReferencePair>();
                    foreach (var settingsUri in uris)
                    {
                        if (!importDataStore.ContainsDataSource(settingsUri))
                        {
                            referencePairs.Add(new ReferencePair() { Uri = settingsUri, ReferringNode = null });
                        }
                    }

                    // Returning here still runs the finally block, so removals alone can trigger a
                    // rebuild.
                    if (referencePairs.Count == 0)
                    {
                        return false;
                    }

                    var decayingMultiplier = 0f;
                    foreach (var referencePair in referencePairs)
                    {
                        // Each task weight closes half the remaining gap to 1, giving 0.5, 0.75
                        // and 0.875 for three sources.
                        decayingMultiplier = 1.0f - ((1.0f - decayingMultiplier) * 0.5f);

                        using (progressState.CreateTask(decayingMultiplier, "Loading..."))
                        {
                            // Checked again at load time; a URI already present is committed again
                            // with its existing source instead of being reopened.
                            if (!importDataStore.ContainsDataSource(referencePair.Uri))
                            {
                                // First test to see if the file can be loaded.
                                using (
                                    var importDataSource = this.importDataSourceManager.GetImportDataSource(
                                        referencePair.Uri,
                                        importDataProcessorSettings?.ImporterHint ?? ImporterHint.Priority,
                                        importDataProcessorSettings?.MeshRefinementSettings,
                                        importDataProcessorSettings?.RootNodeName ?? String.Empty,
                                        progressState))
                                {
                                    // A source whose Info is null is not added, yet the method
                                    // still returns true.
                                    if (importDataSource.Info != null)
                                    {
                                        // Commit it to the datastore.
                                        // This will add it to the imported cache so future import settings can use it regardless of what was originally in the import settings.
                                        importDataStore.AddDataSource(referencePair, importDataSource, progressState);
                                        needsUpdateMappingApplicator = true;
                                    }
                                }
                            }
                            else
                            {
                                // Commit it to the datastore.
                                // This will do things like:
                                //    - Resolve new asset path names
                                //    - Resolve any new structure settings.
                                var dataSource = importDataStore.GetDataSource(referencePair.Uri);
                                importDataStore.AddDataSource(referencePair, dataSource, progressState);
                            }
                        }
                    }
                }
                finally
                {
                    // Runs even when loading throws. The rebuild also requires settings and at
                    // least one scene node in the store.
                    if (needsUpdateMappingApplicator && importSettings != null && importDataStore.Info.GetSceneNodeIds().Count > 0)
                    {
                        importMappingApplicator?.Rebuild(importSettings.MaterialMapping, importSettings.JointMapping, importDataStore);
                    }
                }
            }

            return true;
        }
    }
}
