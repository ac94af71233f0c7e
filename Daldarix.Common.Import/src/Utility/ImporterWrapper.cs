/*
 * Turns a scene importer's output into a queryable data source keyed by scene node id. The
 * constructor does all the work: it picks a root name, fetches the node tree, stamps each node id
 * with the source Uri, and records the ids as a flat list and as a tree in an info object. It then
 * fetches per-node data for every node in the tree, copies the warnings and subfiles, and unloads
 * the importer. After that, lookups read only the resulting dictionary, which Dispose clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using Daldarix.Common.Asset.Import;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Base.Collections;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Exchange.Scene;
using Microsoft.Practices.ObjectBuilder;

namespace Daldarix.Common.Import.Utility
{
    public class ImporterWrapper : IImportDataSource, IDisposable
    {
        private readonly Uri uri;
        private readonly SceneNode rootNode;
        private readonly IDictionary<SceneNodeId, SceneNodeData> sceneNodeIdToSceneNodeDataDictionary;
        private readonly IImportDataSourceInfo sourceInfo;
        private readonly List<ImportWarning> warningMessages;
        private readonly List<String> assemblySubfiles;
        private bool _disposed;

        internal ImporterWrapper(Exchange.Scene.Interfaces.ISceneImporter importer, Uri uri, string rootNodeName, IProgressState progressState)
        {
            if (importer == null)
            {
                throw new ApplicationException("Cannot assign null as argument to ImporterWrapper constructor.");
            }
            this.uri = uri;

            // For importers that list a "SOLIDWORKS Part" file type, a requested root name that
            // matches nothing falls back to the only root when there is exactly one. For example,
            // roots {"A"} and a request for "B" resolve to "A"; with two roots the name is kept
            // unchanged.
            if (importer.SceneImporterInfo.FileTypeDescriptionToFilePatternListDictionary.ContainsKey("SOLIDWORKS Part"))
            {
                var sceneNodeDisplay = new Dictionary<string, SceneNode>(importer.FetchRootNodeList());
                if (!sceneNodeDisplay.ContainsKey(rootNodeName) && sceneNodeDisplay.Count == 1)
                {
                    rootNodeName = sceneNodeDisplay.FirstOrDefault().Key;
                }
            }
            // rootNodeName must not be null, since its Length is read here; an empty name fetches
            // the importer's default tree.
            if (rootNodeName.Length == 0)
                rootNode = importer.FetchTree();
            else
            {
                rootNode = importer.FetchTree(rootNodeName); // This is mostly used for SolidWorks rendition.
            }
            // If no tree comes back, sourceInfo stays null and FetchData is given an empty node
            // list.
            if (rootNode != null)
            {
                var sceneNodeList = new List<SceneNodeId>();
                var sceneNodeTree = BuildSceneNodeIdTree(rootNode);
                // Sets each node's Uri and collects its id, parent before children.
                SetupRecursively(rootNode, sceneNodeList);

                sourceInfo = new ImportDataSourceInfo();
                // The info object gets the flat id list, a single-root id tree and the importer's
                // coordinate system converted to the common matrix type.
                sourceInfo.Assimilate(sceneNodeList, new[] { sceneNodeTree }, importer.SceneImporterInfo, ExchangeBasicTypesConverter.Convert(importer.CoordinateSystemMatrix));
            }

            var sceneNodes = new List<SceneNode>();
            if (rootNode != null)
            {
                GatherSceneNodesRecursively(sceneNodes, rootNode);
            }

            // FetchData receives every node gathered from the tree in depth-first order.
            sceneNodeIdToSceneNodeDataDictionary = importer.FetchData(sceneNodes); 
            // True when at least one node has NURBS surface data; false when the dictionary is
            // empty.
            ContainsNURBS = sceneNodeIdToSceneNodeDataDictionary.Values.Any(nodeData => nodeData.NurbsSurfaceData != null);

            warningMessages = new List<ImportWarning>(importer.GetWarningMessages());
            assemblySubfiles = new List<string>(importer.AssemblySubfiles);
            // The importer is unloaded only after warnings, subfiles and node data have been
            // copied into this object.
            importer.Unload();
        }

        public List<ImportWarning> WarningMessages
        {
            get { return warningMessages; }
        }

        public IEnumerable<String> AssemblySubfiles
        {
            get { return assemblySubfiles; }
        }

        public Uri Uri
        {
            get
            {
                return uri;
            }
        }

        public bool IsDisposed
        {
            get { return _disposed; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call returns at once. The dictionary is cleared only on the Dispose() path, and
        /// after that ContainsData returns false and GetData throws for every id.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;

            if (disposing)
            {
                sceneNodeIdToSceneNodeDataDictionary.Clear();
            }

            _disposed = true;
        }

        /// <summary>
        /// Pre-order walk: a node's id is stamped and added before any of its descendants.
        /// </summary>
        private void SetupRecursively(SceneNode node, ICollection<SceneNodeId> nodeIds)
        {
            node.NodeId.Uri = uri;
            nodeIds.Add(node.NodeId);

            foreach (var childNode in node.Children)
            {
                SetupRecursively(childNode, nodeIds);
            }
        }

        /// <summary>
        /// Builds a tree of ids that mirrors the SceneNode hierarchy, one tree node per scene node.
        /// </summary>
        private static ITreeNode<SceneNodeId> BuildSceneNodeIdTree(SceneNode node)
        {
            var returnSceneNodeId = new TreeNode<SceneNodeId> { Data = node.NodeId};
            foreach (var sceneNode in node.Children)
            {
                returnSceneNodeId.AddChild(BuildSceneNodeIdTree(sceneNode));
            }

            return returnSceneNodeId;
        }


        public IImportDataSourceInfo Info
        {
            get { return sourceInfo; }
        }

        public bool ContainsData(SceneNodeId sceneNodeId)
        {
            return sceneNodeIdToSceneNodeDataDictionary.ContainsKey(sceneNodeId);
        }

        /// <summary>
        /// An id with no data raises ApplicationException instead of the dictionary's own
        /// missing-key error.
        /// </summary>
        public SceneNodeData GetData(SceneNodeId sceneNodeId)
        {
            if (!sceneNodeIdToSceneNodeDataDictionary.ContainsKey(sceneNodeId))
            {
                throw new ApplicationException("Invalid SceneNodeId");
            }
            return sceneNodeIdToSceneNodeDataDictionary[sceneNodeId];
        }


        public IEnumerable<SceneNodeData> GetAllData()
        {
            return sceneNodeIdToSceneNodeDataDictionary.Values;
        }


        public bool ContainsNURBS
        {
            get;
            private set;
        }

        /// <summary>
        /// Uses the same pre-order as SetupRecursively, so the node list and the id list follow the
        /// same order.
        /// </summary>
        private static void GatherSceneNodesRecursively(ICollection<SceneNode> sceneNodes, SceneNode currentSceneNode)
        {
            sceneNodes.Add(currentSceneNode);
            foreach (var childSceneNode in currentSceneNode.Children)
            {
                GatherSceneNodesRecursively(sceneNodes, childSceneNode);
            }
        }
    }
}
