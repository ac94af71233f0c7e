/*
 * Keeps scene node data in memory, keyed by scene node id, and serves it through the import data
 * source lookups. One factory adopts a caller's dictionary and info as given. The other factory
 * pulls every node from another source, reporting one progress task per node. It then merges that
 * source's info and records whether any node carries NURBS surface data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Exchange.Scene;
namespace Daldarix.Common.Import.Data {
    public class ImportDataSourceMemory : IImportDataSource, IDisposable {
        private IDictionary<SceneNodeId, SceneNodeData> sceneNodeIdToSceneNodeDataDictionary;
        private IImportDataSourceInfo sourceInfo;
        public IImportDataSourceInfo Info { get { return sourceInfo; } }
        public bool ContainsData(SceneNodeId sceneNodeId) {
            return sceneNodeIdToSceneNodeDataDictionary.ContainsKey(sceneNodeId);
        }
        /// <summary>
        /// No check is made here, so an absent id fails in the dictionary indexer; ContainsData
        /// answers the same question without throwing.
        /// </summary>
        public SceneNodeData GetData(SceneNodeId sceneNodeId) {
            return sceneNodeIdToSceneNodeDataDictionary[sceneNodeId];
        }
        public IEnumerable<SceneNodeData> GetAllData() {
            return sceneNodeIdToSceneNodeDataDictionary.Values;
        }
        public IEnumerable<String> AssemblySubfiles { get; set; }
        public Boolean ContainsNURBS { get; private set; }
        private bool _disposed;
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing) {
            if (_disposed) return;
            _disposed = true;
        }
        private ImportDataSourceMemory() {
            sceneNodeIdToSceneNodeDataDictionary = new Dictionary<SceneNodeId, SceneNodeData>();
        }
        /// <summary>
        /// The caller's dictionary reference replaces the one the private constructor made, and
        /// ContainsNURBS is left false.
        /// </summary>
        public static ImportDataSourceMemory Create(IImportDataSourceInfo sourceInfo, IDictionary<SceneNodeId, SceneNodeData> sceneNodeIdToSceneNodeDataDictionary) {
            return new ImportDataSourceMemory {
                                               sourceInfo = sourceInfo,
                                               sceneNodeIdToSceneNodeDataDictionary = sceneNodeIdToSceneNodeDataDictionary
                                           };
        }
        public static ImportDataSourceMemory Create(IImportDataSource source, IProgressState progressState) {
            var store = new ImportDataSourceMemory();
            var sceneNodeIds = source.Info.GetSceneNodeIds();
            store.sourceInfo = new ImportDataSourceInfo();
            var count = 0;
            foreach (var nodeId in sceneNodeIds)
                using (progressState.CreateTask(++count, sceneNodeIds.Count)) {
                    var sceneNodeData = source.GetData(nodeId);
                    // Dictionary.Add throws on a repeated id, so the source must list each id only
                    // once.
                    store.sceneNodeIdToSceneNodeDataDictionary.Add(nodeId, sceneNodeData);
                }
            store.sourceInfo.Assimilate(source.Info, (SceneNodeId)null);
            store.ContainsNURBS = store.GetAllData().Any((nodeData) => nodeData.NurbsSurfaceData != null);
            return store;
        }
    }
}
