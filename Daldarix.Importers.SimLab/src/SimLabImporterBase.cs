/*
 * Adapts the SimLab document import to ISceneImporter: Load replaces the held document with the
 * result of CSimLabDocument.Import, and logs the returned error when that result is null.
 * FetchRootNodeList and FetchData(IList) always throw, and FetchTree and FetchData(node) reach
 * them. Only loading, unloading and the fixed answers of the other members succeed. Subclasses
 * give the importer info and the coordinate matrix.
 */
using System;
using System.Collections.Generic;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Tessellation.Types;
using SimLab;
using ImporterHint = Daldarix.Common.Base.Types.ImporterHint;

namespace Daldarix.Importers.SimLab
{
    /// <summary>
    /// Reads a file into a SimLab document; the plug-in classes state what they provide and which
    /// files they read.
    /// </summary>
    public abstract class SimLabImporterBase : ISceneImporter
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SimLabImporterBase));

        private CSimLabDocument document;

        #region properties

        public abstract SceneImporterInfo SceneImporterInfo { get; }

        public abstract Matrix34 CoordinateSystemMatrix { get; }

        public List<string> AssemblySubfiles
        {
            // A new empty list on every get, so adding to it changes nothing held here.
            get { return new List<string>(); }
        }

        #endregion

        #region ISceneImporter

        public bool AcceptsHint(ImporterHint hint)
        {
            return hint == ImporterHint.Priority;
        }

        public bool preLoad(string filename)
        {
            return false;
        }

        public bool Load(string filename, MeshRefinementData tessSettings, ProgressReportDelegate progressReportDelegate)
        {
            // Unloading first means a failed import leaves no document from an earlier load.
            Unload();

            string error;
            document = CSimLabDocument.Import(filename, out error);
            if (document == null)
            {
                Log.Error(error);
                return false;
            }

            return true;
        }

        public void Unload()
        {
            document = null;
        }

        public void Shutdown()
        {
            Unload();
        }

        public List<ImportWarning> GetWarningMessages()
        {
            return new List<ImportWarning>();
        }

        #endregion

        #region ISceneProvider

        public SceneNode FetchTree()
        {
            // Looks up the Default entry, so it throws whatever FetchRootNodeList throws.
            return FetchRootNodeList()["Default"];
        }

        public SceneNode FetchTree(string configName)
        {
            return FetchTree();
        }

        public IDictionary<string, SceneNode> FetchRootNodeList()
        {
            throw SceneNotRead();
        }

        public SceneNodeData FetchData(SceneNode node)
        {
            // Wraps the node in a one-item list and reads its entry back from the returned
            // dictionary.
            return FetchData(new List<SceneNode> { node })[node.NodeId];
        }

        public IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes)
        {
            throw SceneNotRead();
        }

        #endregion

        /// <summary>
        /// The scene is read from a loaded document's nodes through the SDK's scene API, which
        /// cannot be had.
        /// </summary>
        private Exception SceneNotRead()
        {
            // The type of the returned exception tells the caller whether nothing is loaded or the
            // loaded scene cannot be read.
            if (document == null)
            {
                return new InvalidOperationException("No file is loaded!");
            }

            return new NotSupportedException("The scene of a SimLab document cannot be read without the SimLab SDK.");
        }
    }
}
