/*
 * Keeps the group tree in rootGroups and answers every lookup by flattening it afresh with
 * GetAllGroups, so counts and indexes always match the current tree and each call costs a full
 * walk. Each change made through these methods raises MappingModified after the tree is updated.
 * ReadXml rebuilds the tree through CreateGroup, and WriteXml writes it back per group as root
 * nodes, then assigned nodes, then child groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Daldarix.Common.Interfaces.Import;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Scene;

namespace Daldarix.Common.Asset.Import
{
  /// <summary>
  /// A tree of named groups mapping imported scene nodes to materials or joints; stored in the
  /// project file as nested Group elements holding RootNode and Node elements.
  /// </summary>
  [Serializable]
  public class ImportMapping : IImportMapping, IXmlSerializable
  {
    /// <summary>
    /// Top-level groups only; deeper groups are reached through each group's Children, so a group
    /// stays in the tree only while its parent chain does.
    /// </summary>
    private readonly List<ImportMappingGroup> rootGroups = new List<ImportMappingGroup>();

    /// <summary>
    /// The field: target puts NonSerialized on the event's backing field, so subscribers are not
    /// carried along when the object is serialized by the runtime formatter.
    /// </summary>
    [field: NonSerialized]
    public event EventHandler<ImportMappingEventArgs> MappingModified;

    public ImportMaterialMappingGroupingTypes GroupingMode { get; set; }

    public int GroupCount
    {
      get { return GetAllGroups().Count; }
    }

    public int RootGroupCount
    {
      get { return rootGroups.Count; }
    }

    public IImportMappingGroup GetRootGroup(int index)
    {
      return rootGroups[index];
    }

    public IList<IImportMappingGroup> GetRootGroups()
    {
      // A copy, so adding to or removing from the returned list leaves the tree unchanged.
      return new List<IImportMappingGroup>(rootGroups);
    }

    /// <summary>
    /// Depth first, each group before its children.
    /// </summary>
    public IList<IImportMappingGroup> GetAllGroups()
    {
      var groups = new List<IImportMappingGroup>();
      AddWithChildren(groups, rootGroups);
      return groups;
    }

    /// <summary>
    /// The groups that map the node most closely, as a HierarchicalNameTable looks up names: those
    /// holding the node itself, else those whose root is its nearest ancestor. An empty list when
    /// no group includes the node.
    /// </summary>
    public IList<IImportMappingGroup> GetGroups(SceneNodeId nodeId)
    {
      // Every group gets the depth GetIncludingDepth reports for the node; the cast throws for a
      // group of any other IImportMappingGroup type.
      var depths = GetAllGroups().ToDictionary(g => g, g => ((ImportMappingGroup)g).GetIncludingDepth(nodeId));
      // DefaultIfEmpty keeps Max from throwing when there are no groups at all.
      int nearest = depths.Values.DefaultIfEmpty(-1).Max();
      // Example: depths A=-1, B=2, C=3 give nearest 3 and the list [C]; two groups tied at 3 are
      // both returned, and if every depth is -1 the >= 0 test leaves the list empty.
      return depths.Where(d => d.Value >= 0 && d.Value == nearest).Select(d => d.Key).ToList();
    }

    public IImportMappingGroup GetGroup(Guid groupGuid)
    {
      return GetAllGroups().FirstOrDefault(g => g.Guid == groupGuid);
    }

    public IImportMappingGroup GetGroup(int index)
    {
      // Indexes the depth-first order, so a group's index shifts when groups are added or removed
      // ahead of it; an index out of range throws ArgumentOutOfRangeException.
      return GetAllGroups()[index];
    }

    public IImportMappingGroup GetGroup(string groupName)
    {
      // Names are not kept unique, so with duplicates the first group in depth-first order wins;
      // no match gives null.
      return GetAllGroups().FirstOrDefault(g => g.Name == groupName);
    }

    public int GetGroupIndex(IImportMappingGroup group)
    {
      return GetAllGroups().IndexOf(group);
    }

    public bool ContainsGroup(string name)
    {
      return GetGroup(name) != null;
    }

    public bool ContainsGroup(Guid guid)
    {
      return GetGroup(guid) != null;
    }

    public IImportMappingGroup CreateGroup(string name)
    {
      return CreateGroup(name, null);
    }

    public IImportMappingGroup CreateGroup(string name, IImportMappingGroup parentGroup)
    {
      return CreateGroup(name, parentGroup, Guid.NewGuid());
    }

    public IImportMappingGroup CreateGroup(string name, IImportMappingGroup parentGroup, Guid guid)
    {
      var group = new ImportMappingGroup(name, guid);
      // A null parent makes a top-level group; the event is raised only after the group is
      // attached, so handlers can already find it in the tree.
      if (parentGroup == null)
        rootGroups.Add(group);
      else
        parentGroup.AddChildMappingGroup(group);
      OnMappingModified(group, ImportMappingEventArgs.ActionType.Added);
      return group;
    }

    public void DeleteGroup(IImportMappingGroup group)
    {
      // Throws InvalidCastException for a group of another type. Detaching it from its parent's
      // Children also drops its whole subtree, since descendants are reached only through it.
      var mappingGroup = (ImportMappingGroup)group;
      if (group.Parent == null)
        rootGroups.Remove(mappingGroup);
      else
        ((ImportMappingGroup)group.Parent).Children.Remove(mappingGroup);
      OnMappingModified(group, ImportMappingEventArgs.ActionType.Removed);
    }

    public void RenameGroup(IImportMappingGroup group, string newName)
    {
      group.Name = newName;
      OnMappingModified(group, ImportMappingEventArgs.ActionType.Renamed);
    }

    public void AssignSceneNodeIdToGroup(IImportMappingGroup group, SceneNodeId nodeId)
    {
      // Adds the node to the group's root node ids, the list WriteXml stores as RootNode elements,
      // not to its assigned nodes.
      group.AddRootNodeId(nodeId);
      OnMappingModified(group, ImportMappingEventArgs.ActionType.Modified);
    }

    public void RemoveSceneNodeIdFromGroup(IImportMappingGroup group, SceneNodeId nodeId)
    {
      group.RemoveRootNodeId(nodeId);
      OnMappingModified(group, ImportMappingEventArgs.ActionType.Modified);
    }

    public IList<SceneNodeId> GetAllRegisteredRootSceneNodeIds()
    {
      return GetAllGroups().SelectMany(g => g.GetRootSceneNodeIds()).ToList();
    }

    public void RemoveRedundantItems()
    {
      foreach (ImportMappingGroup group in GetAllGroups())
        group.RemoveRedundantNodeIds();
    }

    /// <summary>
    /// Gives every group with the old Guid the new one.
    /// </summary>
    public void ChangeGuidReference(Guid oldGuid, Guid newGuid)
    {
      // GetAllGroups returns a finished list, so changing Guids inside the loop does not disturb
      // the lazy Where filter; one NewGuid event is raised per changed group.
      foreach (IImportMappingGroup group in GetAllGroups().Where(g => g.Guid == oldGuid))
      {
        group.Guid = newGuid;
        OnMappingModified(group, ImportMappingEventArgs.ActionType.NewGuid);
      }
    }

    private void OnMappingModified(IImportMappingGroup group, ImportMappingEventArgs.ActionType action)
    {
      MappingModified?.Invoke(this, new ImportMappingEventArgs(group, action));
    }

    private static void AddWithChildren(List<IImportMappingGroup> groups, IEnumerable<ImportMappingGroup> level)
    {
      foreach (ImportMappingGroup group in level)
      {
        groups.Add(group);
        AddWithChildren(groups, group.Children);
      }
    }

    #region XML Serialization

    public XmlSchema GetSchema()
    {
      return null;
    }

    public void ReadXml(XmlReader reader)
    {
      // A missing GroupingMode attribute makes Enum.Parse throw ArgumentNullException, an unknown
      // name ArgumentException.
      GroupingMode = (ImportMaterialMappingGroupingTypes)Enum.Parse(typeof(ImportMaterialMappingGroupingTypes), reader.GetAttribute("GroupingMode"));
      // IsEmptyElement must be read before ReadStartElement moves on; a self-closing element has
      // no end tag, so ReadEndElement would fail on it.
      bool isEmpty = reader.IsEmptyElement;
      reader.ReadStartElement();
      if (isEmpty)
        return;
      // Existing groups are not cleared, so reading into a filled mapping appends, and each group
      // read raises an Added event through CreateGroup.
      ReadGroups(reader, null);
      reader.ReadEndElement();
    }

    private void ReadGroups(XmlReader reader, IImportMappingGroup parent)
    {
      while (reader.IsStartElement("Group"))
      {
        // The group is created before its contents are read so nodes and child groups can attach
        // to it; a missing Guid attribute makes the Guid constructor throw.
        IImportMappingGroup group = CreateGroup(reader.GetAttribute("Name"), parent, new Guid(reader.GetAttribute("Guid")));
        bool isEmpty = reader.IsEmptyElement;
        reader.ReadStartElement("Group");
        if (isEmpty)
          continue;
        // RootNode and Node elements may interleave but must all precede child Group elements, the
        // order WriteGroups emits; the loop stops at the first other element.
        while (reader.IsStartElement("RootNode") || reader.IsStartElement("Node"))
        {
          string uri = reader.GetAttribute("Uri");
          // An empty or absent Uri becomes null, matching the empty string WriteNode writes for a
          // null Uri; names are split on '|'.
          var nodeId = new SceneNodeId(string.IsNullOrEmpty(uri) ? null : new Uri(uri), new HierarchicalName(reader.GetAttribute("Name"), '|'));
          if (reader.LocalName == "RootNode")
            group.AddRootNodeId(nodeId);
          else
            group.AssignNodeId(nodeId);
          reader.Skip();
        }
        // Nested groups come last; the recursion stops at the enclosing Group's end tag, which
        // ReadEndElement then consumes.
        ReadGroups(reader, group);
        reader.ReadEndElement();
      }
    }

    public void WriteXml(XmlWriter writer)
    {
      writer.WriteAttributeString("GroupingMode", GroupingMode.ToString());
      WriteGroups(writer, rootGroups);
    }

    private static void WriteGroups(XmlWriter writer, IEnumerable<ImportMappingGroup> groups)
    {
      foreach (ImportMappingGroup group in groups)
      {
        writer.WriteStartElement("Group");
        writer.WriteAttributeString("Guid", group.Guid.ToString());
        writer.WriteAttributeString("Name", group.Name);
        foreach (SceneNodeId nodeId in group.GetRootSceneNodeIds())
          WriteNode(writer, "RootNode", nodeId);
        foreach (SceneNodeId nodeId in group.AssignedNodeIds)
          WriteNode(writer, "Node", nodeId);
        WriteGroups(writer, group.Children);
        writer.WriteEndElement();
      }
    }

    private static void WriteNode(XmlWriter writer, string elementName, SceneNodeId nodeId)
    {
      writer.WriteStartElement(elementName);
      writer.WriteAttributeString("Name", nodeId.Name.ToString());
      writer.WriteAttributeString("Uri", nodeId.Uri == null ? "" : nodeId.Uri.AbsoluteUri);
      writer.WriteEndElement();
    }

    #endregion
  }
}
