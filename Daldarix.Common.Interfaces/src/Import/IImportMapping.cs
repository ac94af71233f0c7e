namespace Daldarix.Common.Interfaces.Import
{
    using global::System;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using Daldarix.Exchange.Scene;
    using Progress;

    /// <summary>
    /// Holds a tree of named groups that map scene nodes to materials or joints. Every change
    /// raises MappingModified.
    /// </summary>
    public interface IImportMapping
    {
        /// <summary>
        /// Fires when mapping data is changed.
        /// </summary>
        event EventHandler<ImportMappingEventArgs> MappingModified;

        /// <summary>
        /// Total count of groups, including child groups
        /// </summary>
        int GroupCount { get; }

        /// <summary>
        /// Counts top-level groups only, while GroupCount also includes child groups.
        /// </summary>
        int RootGroupCount { get; }

        /// <summary>
        /// Retrieves group from the list of mappings, NOTE: this function is not safe to use when
        /// an application allows delete of mapping groups, use with caution
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        IImportMappingGroup GetRootGroup(int index);

        /// <summary>
        /// Get all root mapping groups
        /// </summary>
        /// <returns></returns>
        IList<IImportMappingGroup> GetRootGroups();

        /// <summary>
        /// Get all mapping groups including child groups
        /// </summary>
        /// <returns></returns>
        IList<IImportMappingGroup> GetAllGroups();

        /// <summary>
        /// Gets all mapping groups associated with a sceneNodeId
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        IList<IImportMappingGroup> GetGroups(SceneNodeId nodeId);

        /// <summary>
        /// Retrieves group from the list of mappings, NOTE: this function is not safe to use when
        /// an application allows delete of mapping groups, use with caution
        /// </summary>
        /// <param name="groupGuid"></param>
        /// <returns></returns>
        IImportMappingGroup GetGroup(Guid groupGuid);

        /// <summary>
        /// Retrieves group from the list of mappings, NOTE: this function is not safe to use when
        /// an application allows delete of mapping groups, use with caution
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        IImportMappingGroup GetGroup(int index);

        /// <summary>
        /// Retrieves group from the list of mappings. Returns null if the group is not found.
        /// </summary>
        /// <param name="groupName"></param>
        /// <returns></returns>
        IImportMappingGroup GetGroup(string groupName);

        /// <summary>
        /// Returns the index of the group in the list of mappings
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        int GetGroupIndex(IImportMappingGroup group);

        /// <summary>
        /// Tells you if this group map contains a group with this name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool ContainsGroup(string name);

        /// <summary>
        /// Tells you if this group map contains a group with this guid
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        bool ContainsGroup(Guid guid);

        /// <summary>
        /// Create and add a mapping group
        /// </summary>
        /// <returns></returns>
        IImportMappingGroup CreateGroup(string name);

        /// <summary>
        /// Creates a mapping group as a child of parentGroup
        /// </summary>
        /// <param name="parentGroup"></param>
        /// <returns></returns>
        IImportMappingGroup CreateGroup(string name, IImportMappingGroup parentGroup);

        /// <summary>
        /// Create a mapping group using specified parent group and guid
        /// </summary>
        /// <param name="parentGroup"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        IImportMappingGroup CreateGroup(string name, IImportMappingGroup parentGroup, Guid guid);

        /// <summary>
        /// Removes the group from the list of import mappings
        /// </summary>
        /// <param name="group"></param>
        void DeleteGroup(IImportMappingGroup group);

        /// <summary>
        /// Renames the group
        /// </summary>
        /// <param name="group"></param>
        /// <param name="newName"></param>
        void RenameGroup(IImportMappingGroup group, string newName);

        /// <summary>
        /// Adds a sceneNodeId to the given group
        /// </summary>
        /// <param name="group"></param>
        /// <param name="nodeId"></param>
        void AssignSceneNodeIdToGroup(IImportMappingGroup group, SceneNodeId nodeId);

        /// <summary>
        /// Removes a sceneNodeId from the given group
        /// </summary>
        /// <param name="group"></param>
        /// <param name="nodeId"></param>
        void RemoveSceneNodeIdFromGroup(IImportMappingGroup group, SceneNodeId nodeId);

        /// <summary>
        /// Aggregates a list of all root scenenodeids for all groups
        /// It's a list, not a set because we currently allow duplicates with mutual group
        /// </summary>
        /// <returns></returns>
        IList<SceneNodeId> GetAllRegisteredRootSceneNodeIds();

        /// <summary>
        /// Sometimes, mappings end up being duplicating or redundant, remove the redundant ones
        /// </summary>
        void RemoveRedundantItems();
    }
}
