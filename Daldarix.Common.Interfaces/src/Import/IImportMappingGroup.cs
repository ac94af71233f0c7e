namespace Daldarix.Common.Interfaces.Import
{
    using global::System;
    using global::System.Collections.Generic;
    using Daldarix.Exchange.Scene;

    /// <summary>
    /// A node in the mapping tree. Parent is null for root groups.
    /// </summary>
    public interface IImportMappingGroup
    {
        /// <summary>
        /// Identifier for the group, used internally only.
        /// </summary>
        Guid Guid { get; set; }

        /// <summary>
        /// Name for the group, used externally mostly for users.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Returns the parent object for this group, which can be null.
        /// </summary>
        IImportMappingGroup Parent { get; }

        /// <summary>
        /// Return the number of root sceneNodeIds in this group
        /// </summary>
        int RootSceneNodeIdCount { get; }

        /// <summary>
        /// Generally for tree, but for flat users just call once.
        /// </summary>
        int ChildGroupCount { get; }

        /// <summary>
        /// Pas childMappingGroup List objects that you want to link hierarchically
        /// </summary>
        /// <param name="childGroup"></param>
        void AddChildMappingGroup(IImportMappingGroup childGroup);

        /// <summary>
        /// Adds a SceneNodeId mapping to a root sceneNodeId in the HOOPS Exchange hiearchy
        /// </summary>
        /// <param name="nodeId"></param>
        void AddRootNodeId(SceneNodeId nodeId);

        /// <summary>
        /// Removes a root nodeId from the list of SceneNodeIds that are being used as mapping identifiers
        /// </summary>
        /// <param name="nodeId"></param>
        void RemoveRootNodeId(SceneNodeId nodeId);

        /// <summary>
        /// Uris of the files that the root nodes of this group come from.
        /// </summary>
        IList<Uri> GetReferencedUris();

        /// <summary>
        /// Index into the same ordering that GetRootSceneNodeIds returns.
        /// </summary>
        SceneNodeId GetRootSceneNodeId(int index);
        IList<SceneNodeId> GetRootSceneNodeIds();

        /// <summary>
        /// For material groups, this determines if that root sceneNodeId should be mapped to the given material
        /// For joint groups, this determines if that root sceneNodeId is a dependent node (as well as its children)
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        bool IncludesNodeId(SceneNodeId nodeId);

        /// <summary>
        /// True only for ids added as roots, while IncludesNodeId also covers their descendants.
        /// </summary>
        bool IsRootNodeId(SceneNodeId nodeId);

        /// <summary>
        /// Returns the direct child groups only.
        /// </summary>
        IEnumerable<IImportMappingGroup> GetChildMappingGroups();

        /// <summary>
        /// Assigns a node to this group without making it a root id.
        /// </summary>
        void AssignNodeId(SceneNodeId nodeId);
        void AssignNodeIds(IEnumerable<SceneNodeId> nodeIds);
    }
}
