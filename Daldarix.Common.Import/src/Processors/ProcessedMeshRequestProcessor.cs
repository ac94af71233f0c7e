/*
 * Produces mesh instance info for a set of scene nodes. It picks a data source, preferring a
 * cached NURBS source when the request allows it, and reimports into the data store any nodes that
 * source lacks. It then stores the store's NURBS data in a shared cache and hands mesh generation
 * to a geometry processor. That processor is created only in OnBuiltUp, so the builder must call
 * it before any request is processed. Any exception along the way is logged and rethrown wrapped
 * in an ApplicationException.
 */
using System;
using System.Linq;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Import.Data;
using Daldarix.Common.Import.Requests;
using Daldarix.Common.Interfaces.Forms;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Graphics.Geometry;
using Daldarix.Common.Interfaces.Progress;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Common.Import.Processors
{
    public class ProcessedMeshRequestProcessor :
        ImportDataStoreDependentProcessor<ImportRequestProcessedMesh, MeshInstanceInfo>, IBuilderAware
    {
        private static readonly ILog Log = LogManager.GetLogger();

        private readonly INurbsSurfaceDataTessellatorManager tessellatorManager;
        private readonly IUserWarnings userWarnings;
        /// <summary>
        /// Shared by all requests on this instance; every access is wrapped in a lock on it, since
        /// requests can be flagged as running in parallel.
        /// </summary>
        private readonly ImportDataCache importDataCache;

        /// <summary>
        /// Null until OnBuiltUp runs.
        /// </summary>
        private GeometryImportDataProcessor geometryProcessor;

        public ProcessedMeshRequestProcessor(IImportDataSourceManager importDataSourceManager, INurbsSurfaceDataTessellatorManager tessellatorManager,
                                             IUserWarnings userWarnings)
            : base(importDataSourceManager)
        {
            this.tessellatorManager = tessellatorManager;
            this.userWarnings = userWarnings;
            importDataCache = new ImportDataCache();
        }

        public override MeshInstanceInfo ProcessRequest(ImportRequestProcessedMesh request,
                                                        IImportDataStore dataStore,
                                                        IImportMappingApplicator importMappingApplicator,
                                                        IProgressState progressState)
        {
            try
            {
                IImportDataSource dataSource = dataStore;

                // On a cache hit the cached source replaces the store for the node check and mesh
                // generation below; on a miss the store stays the source.
                if (request.UseCachedNURBS)
                {
                    IImportDataSource cachedDataSource;
                    lock (importDataCache)
                    {
                        cachedDataSource = importDataCache.RetrieveData(request.SceneNodeIds);
                    }

                    if (cachedDataSource != null)
                    {
                        Log.Debug("Using previously imported data from cache.");
                        dataSource = cachedDataSource;
                    }
                    else
                    {
                        Log.Info("Geometry is not cached, reimport needed!");
                    }
                }

                // If we unexpectedly don't have complete import results, regenerate to support building of the mesh.
                if (!request.SceneNodeIds.All(dataSource.ContainsData))
                {
                    // Reimporting is refused when the request runs in parallel; the exception
                    // thrown here is caught below and rethrown as an ApplicationException.
                    if (request.IsRunningInParallel)
                    {
                        Log.Error("Cannot reimport during parallel geometry processing!");
                        throw new InvalidOperationException("Cannot reimport during parallel geometry processing!");
                    }
                    // Reimport gets a subtask weighted 0.4; afterwards the store itself becomes
                    // the source, even if a cached source was chosen above.
                    using (ProgressTask subTaskProgress = progressState.CreateTask(0.4f))
                    {
                        UpdateImportDataStore(dataStore, request.SceneNodeIds, request.ImportDataProcessorSettings, importMappingApplicator, progressState);
                        dataSource = dataStore;
                    }
                }

                // Caching now happens here in case we need to re-import it because it was dumped.
                if (((IImportDataSource)dataStore).ContainsNURBS)
                {
                    lock (importDataCache)
                    {
                        // Caches the data source of the store's first referenced URI, even after a
                        // cache hit; First throws on an empty list, which ends in the wrapped
                        // ApplicationException.
                        importDataCache.StoreData(dataStore.GetDataSource(dataStore.GetReferencedUris().First()));
                    }
                }

                // Create subtask for mesh generation.
                using (ProgressTask subTaskProgress = progressState.CreateTask(1f))
                {
                    // Generation runs in a subtask of weight 1 and reads whichever source was
                    // chosen above, cached or store.
                    return geometryProcessor.GenerateMeshInstanceInfo(dataSource,
                                                                      request.SceneNodeIds,
                                                                      request.ImportDataProcessorSettings,
                                                                      request.MaterialGroupName,
                                                                      request.Portion,
                                                                      progressState);
                }
            }
            catch (Exception ex)
            {
                Log.Debug("Internal error while trying to process Meshes.", ex);
                // The new message includes the inner message, and the original exception is kept
                // as InnerException.
                throw new ApplicationException("An internal error occurred during Mesh processing: " + ex.Message, ex);
            }
        }

        #region IBuilderAware Member

        /// <summary>
        /// Builds the geometry processor from the tessellator manager and user warnings given to
        /// the constructor; ProcessRequest depends on this having run.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            geometryProcessor = new GeometryImportDataProcessor(tessellatorManager, userWarnings);
        }

        public void OnTearingDown()
        {
            // Nothing to do here.
        }

        #endregion
    }
}
