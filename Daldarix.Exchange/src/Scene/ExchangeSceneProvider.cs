using System.Collections.Generic;
using System.Reflection;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene.Interfaces;

namespace Daldarix.Exchange.Scene
{
    /// <summary>
    /// A scene provider whose tree and node data are built in memory, for handing a scene that was
    /// not read from a file to the scene exporters.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class ExchangeSceneProvider : ISceneProvider
    {
        private readonly Dictionary<SceneNode, SceneNodeData> nodeToData = new Dictionary<SceneNode, SceneNodeData>();
        private readonly Dictionary<SceneNodeId, SceneNode> idToNode = new Dictionary<SceneNodeId, SceneNode>();
        private SceneNode rootSceneNode;

        public ExchangeSceneProvider()
        {
            this.CoordinateSystemMatrix = Matrix34.Identity;
        }

        public Matrix34 CoordinateSystemMatrix { get; set; }

        /// <summary>
        /// Creates the root of the tree; FetchTree returns it from then on.
        /// </summary>
        public SceneNode CreateRootSceneNode()
        {
            this.rootSceneNode = this.CreateSceneNode("Root", null);
            return this.rootSceneNode;
        }

        /// <summary>
        /// Creates a node under the parent. Siblings of the same name get the same id, and
        /// GetSceneNode then finds the first of them.
        /// </summary>
        public SceneNode CreateSceneNode(string name, SceneNode parent)
        {
            SceneNode node = SceneNode.CreateNode(name, parent);
            if (!this.idToNode.ContainsKey(node.NodeId))
            {
                this.idToNode.Add(node.NodeId, node);
            }
            return node;
        }

        /// <summary>
        /// Creates the data of the node, replacing any it had.
        /// </summary>
        public SceneNodeData CreateSceneNodeData(SceneNode node)
        {
            SceneNodeData data = new SceneNodeData(node.NodeId);
            this.nodeToData[node] = data;
            return data;
        }

        public SceneNode GetSceneNode(SceneNodeId sceneNodeId)
        {
            return this.idToNode[sceneNodeId];
        }

        public SceneNode FetchTree()
        {
            return this.rootSceneNode;
        }

        public SceneNode FetchTree(string configName)
        {
            return this.rootSceneNode;
        }

        public IDictionary<string, SceneNode> FetchRootNodeList()
        {
            return new Dictionary<string, SceneNode> { { "Default", this.rootSceneNode } };
        }

        public SceneNodeData FetchData(SceneNode node)
        {
            SceneNodeData data;
            return this.nodeToData.TryGetValue(node, out data) ? data : null;
        }

        public IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes)
        {
            Dictionary<SceneNodeId, SceneNodeData> result = new Dictionary<SceneNodeId, SceneNodeData>();
            foreach (SceneNode node in nodes)
            {
                result[node.NodeId] = this.FetchData(node);
            }
            return result;
        }
    }
}
