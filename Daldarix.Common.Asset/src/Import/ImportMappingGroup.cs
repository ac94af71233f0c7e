using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Exchange.Scene;

namespace Daldarix.Common.Asset.Import
{
  /// <summary>
  /// A group of an ImportMapping. Root node ids take their descendants along; assigned node ids
  /// stand for themselves only.
  /// </summary>
  [Serializable]
  public class ImportMappingGroup : IImportMappingGroup
  {
    internal readonly List<ImportMappingGroup> Children = new List<ImportMappingGroup>();
    private readonly List<SceneNodeId> rootNodeIds = new List<SceneNodeId>();
    private readonly HashSet<SceneNodeId> assignedNodeIds = new HashSet<SceneNodeId>();

    public ImportMappingGroup(string name, Guid guid)
    {
      Name = name;
      Guid = guid;
    }

    public Guid Guid { get; set; }

    public string Name { get; set; }

    public IImportMappingGroup Parent { get; private set; }

    public int RootSceneNodeIdCount
    {
      get { return rootNodeIds.Count; }
    }

    public int ChildGroupCount
    {
      get { return Children.Count; }
    }

    internal IEnumerable<SceneNodeId> AssignedNodeIds
    {
      get { return assignedNodeIds; }
    }

    public void AddChildMappingGroup(IImportMappingGroup childGroup)
    {
      var child = (ImportMappingGroup)childGroup;
      child.Parent = this;
      Children.Add(child);
    }

    public void AddRootNodeId(SceneNodeId nodeId)
    {
      if (!rootNodeIds.Contains(nodeId))
        rootNodeIds.Add(nodeId);
    }

    /// <summary>
    /// Takes the id out of the group, whether it was added as a root or assigned.
    /// </summary>
    public void RemoveRootNodeId(SceneNodeId nodeId)
    {
      rootNodeIds.Remove(nodeId);
      assignedNodeIds.Remove(nodeId);
    }

    /// <summary>
    /// The files of every node id the group holds, roots and assigned ones.
    /// </summary>
    public IList<Uri> GetReferencedUris()
    {
      return rootNodeIds.Concat(assignedNodeIds).Select(id => id.Uri).Where(uri => uri != null).Distinct().ToList();
    }

    public SceneNodeId GetRootSceneNodeId(int index)
    {
      return rootNodeIds[index];
    }

    public IList<SceneNodeId> GetRootSceneNodeIds()
    {
      return new List<SceneNodeId>(rootNodeIds);
    }

    public bool IncludesNodeId(SceneNodeId nodeId)
    {
      return GetIncludingDepth(nodeId) >= 0;
    }

    /// <summary>
    /// The depth of the node when the group holds it, else of the nearest root above it; -1 when
    /// the group does not include it.
    /// </summary>
    internal int GetIncludingDepth(SceneNodeId nodeId)
    {
      if (assignedNodeIds.Contains(nodeId))
        return nodeId.Name.Depth;
      return rootNodeIds.Where(root => IsSelfOrDescendant(nodeId, root)).Select(root => root.Name.Depth).DefaultIfEmpty(-1).Max();
    }

    public bool IsRootNodeId(SceneNodeId nodeId)
    {
      return rootNodeIds.Contains(nodeId);
    }

    public IEnumerable<IImportMappingGroup> GetChildMappingGroups()
    {
      return Children;
    }

    public void AssignNodeId(SceneNodeId nodeId)
    {
      assignedNodeIds.Add(nodeId);
    }

    public void AssignNodeIds(IEnumerable<SceneNodeId> nodeIds)
    {
      foreach (SceneNodeId nodeId in nodeIds)
        assignedNodeIds.Add(nodeId);
    }

    /// <summary>
    /// Drops root ids that lie below another root of the group, and assigned ids a root covers.
    /// </summary>
    internal void RemoveRedundantNodeIds()
    {
      rootNodeIds.RemoveAll(id => rootNodeIds.Any(root => !root.Equals(id) && IsSelfOrDescendant(id, root)));
      assignedNodeIds.RemoveWhere(id => rootNodeIds.Any(root => IsSelfOrDescendant(id, root)));
    }

    /// <summary>
    /// Same file, and the root's name elements begin the node's name.
    /// </summary>
    private static bool IsSelfOrDescendant(SceneNodeId nodeId, SceneNodeId root)
    {
      if (!Equals(nodeId.Uri, root.Uri) || nodeId.Name.Depth < root.Name.Depth)
        return false;
      for (int i = 0; i < root.Name.Depth; i++)
      {
        if (!string.Equals(nodeId.Name.NameAtElement(i), root.Name.NameAtElement(i), StringComparison.Ordinal))
          return false;
      }
      return true;
    }
  }
}
