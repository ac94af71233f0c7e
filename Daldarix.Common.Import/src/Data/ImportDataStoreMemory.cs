/*
 * Keeps imported scene data in memory, one stored source per URI, and exposes the combined set
 * through the same data-source interface it collects. AddDataSource converts any source that is
 * not already an ImportDataSourceMemory, stores it under its URI and records the reference pair.
 * RemoveDataSource drops the URI and all of its pairs. Both then rebuild the aggregate info and
 * the NURBS flag, so these follow the current contents. Node lookups go through the node's URI to
 * the matching stored source, and Dispose clears all state once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Daldarix.Common.Asset.Import;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Scene;

namespace Daldarix.Common.Import.Data
{
    public class ImportDataStoreMemory : IImportDataStore, IImportDataSource, IDisposable
    {
        /// <summary>
        /// Holds at most one in-memory copy per URI; later adds for the same URI never replace it.
        /// </summary>
        private readonly Dictionary<Uri, ImportDataSourceMemory> uriToImportDataSourceMemoryDictionary =
            new Dictionary<Uri, ImportDataSourceMemory>();

        /// <summary>
        /// May hold several pairs for one URI, for example the same file referenced from two nodes;
        /// each pair is counted in the rebuilt info.
        /// </summary>
        private List<ReferencePair> includedRefs = new List<ReferencePair>();
        private ImportDataSourceInfo sourceInfo = new ImportDataSourceInfo();

        private void Reset()
        {
            uriToImportDataSourceMemoryDictionary.Clear();
            includedRefs.Clear();
            sourceInfo = new ImportDataSourceInfo();
        }

        #region IImportDataSource

        public IEnumerable<string> AssemblySubfiles { get; private set; }

        public IImportDataSourceInfo Info
        {
            get { return sourceInfo; }
        }

        public void AddDataSource(ReferencePair refUri, IImportDataSource dataSource, IProgressState progressState)
        {
            using (new FunctionTimer("AddDataSource (" + refUri.Uri.ToString() + ")", 0f))
            {
                // For a URI that is already stored, the new dataSource is neither converted nor
                // stored, but its reference pair is still recorded below.
                if (!uriToImportDataSourceMemoryDictionary.ContainsKey(refUri.Uri))
                {
                    // store as in memory if it's not already
                    ImportDataSourceMemory dataSourceMemory = dataSource as ImportDataSourceMemory;
                    if (dataSourceMemory == null)
                    {
                        // The conversion runs inside a progress task that closes when the using
                        // block ends.
                        using (progressState.CreateTask(1))
                        {
                            dataSourceMemory = ImportDataSourceMemory.Create(dataSource, progressState);
                        }
                    }

                    uriToImportDataSourceMemoryDictionary.Add(refUri.Uri, dataSourceMemory);
                }

                includedRefs.Add(refUri);

                // Overwritten on every add, so it reflects the most recently added source, even
                // when that source's URI was already stored.
                AssemblySubfiles = dataSource.AssemblySubfiles;

                RebuildImportDataSourceInfo();
            }
        }

        public void RemoveDataSource(Uri uri)
        {
            using (new FunctionTimer("RemoveDataSource (" + uri.ToString() + ")", 0f))
            {
                if (!uriToImportDataSourceMemoryDictionary.ContainsKey(uri))
                {
                    // Unlike AddDataSource, which tolerates repeats, an unknown URI here is an
                    // error.
                    throw new ApplicationException("Attempted to remove Uri that is not present.");
                }

                uriToImportDataSourceMemoryDictionary.Remove(uri);

                // Removes every pair for this URI, not just one, matching the single dictionary
                // entry just removed.
                includedRefs.RemoveAll(r => r.Uri.Equals(uri));

                RebuildImportDataSourceInfo();
            }
        }

        public bool ContainsDataSource(Uri uri)
        {
            return uriToImportDataSourceMemoryDictionary.ContainsKey(uri);
        }

        public IImportDataSource GetDataSource(Uri uri)
        {
            if (!uriToImportDataSourceMemoryDictionary.ContainsKey(uri))
            {
                throw new ApplicationException("Attempted to obtain Uri that is not present.");
            }

            return uriToImportDataSourceMemoryDictionary[uri];
        }

        public bool ContainsData(SceneNodeId sceneNodeId)
        {
            // The short-circuit keeps GetDataSource from throwing for an unknown URI.
            return ContainsDataSource(sceneNodeId.Uri) &&
                   GetDataSource(sceneNodeId.Uri).ContainsData(sceneNodeId);
        }

        public SceneNodeData GetData(SceneNodeId sceneNodeId)
        {
            // Throws ApplicationException through GetDataSource when the node's URI has no stored
            // source.
            return GetDataSource(sceneNodeId.Uri).GetData(sceneNodeId);
        }

        public IEnumerable<SceneNodeData> GetAllData()
        {
            // Each stored source's data appears once, however many reference pairs point at its
            // URI.
            return from ds in uriToImportDataSourceMemoryDictionary.Values
                   from nodeData in ds.GetAllData()
                   select nodeData;
        }

        public IList<Uri> GetReferencedUris()
        {
            List<Uri> uris = new List<Uri>();
            uris.AddRange(uriToImportDataSourceMemoryDictionary.Keys);

            return uris;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Protected Functions

        /// <summary>
        /// A second call returns early; with disposing false, the managed state is not cleared.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
            {
                Reset();
            }

            _disposed = true;
        }

        #endregion

        public bool ContainsNURBS { get; private set; }

        #region Private Functions

        private void RebuildImportDataSourceInfo()
        {
            using (new FunctionTimer("RebuildImportDataSourceInfo"))
            {
                // Starts from a fresh info, so data from removed sources does not carry over.
                sourceInfo = new ImportDataSourceInfo();
                
                foreach (ReferencePair reference in includedRefs)
                {
                    if (uriToImportDataSourceMemoryDictionary.ContainsKey(reference.Uri))
                    {
                        ImportDataSourceMemory dataSource = uriToImportDataSourceMemoryDictionary[reference.Uri];

                        // With two pairs for one URI, that source's info is assimilated twice,
                        // once per referring node.
                        sourceInfo.Assimilate(dataSource.Info, reference.ReferringNode);
                    }
                }

                // Scans all node data on every add or remove.
                ContainsNURBS = GetAllData().Any(nodeData => nodeData.NurbsSurfaceData != null);
            }
        }

        #endregion

        #region IDisposable Members

        private bool _disposed;

        #endregion      
    }
}
