/*
 * Contract for supplying a scene: a node tree, optionally per configuration name, named root
 * nodes, a coordinate system matrix, and node data fetched singly or batched by node id.
 */
using System.Collections.Generic;
using System.Reflection;
using Daldarix.Exchange.Common.Types;

namespace Daldarix.Exchange.Scene.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface ISceneProvider
    {
        Matrix34 CoordinateSystemMatrix { get; }
        SceneNode FetchTree();
        SceneNode FetchTree(string configName);
        IDictionary<string, SceneNode> FetchRootNodeList();
        SceneNodeData FetchData(SceneNode node);
        IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes);
    }
}
