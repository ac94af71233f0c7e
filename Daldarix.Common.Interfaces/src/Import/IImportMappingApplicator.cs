namespace Daldarix.Common.Interfaces.Import
{
    using global::System;
    using global::System.Collections.Generic;
    using Daldarix.Exchange.Scene;
    using global::System.Reflection;

    [Obfuscation(Exclude = true)]
    public interface IImportMappingApplicator
    {
        /// <summary>
        /// Makes sure application of mapping has been made at least once to return a valid initialized state
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Gets a list of SceneNodeIds from the given group identifier
        /// </summary>
        /// <param name="groupGuid"></param>
        /// <returns></returns>
        IList<SceneNodeId> GetGroupNodeIds(Guid groupGuid);

        /// <summary>
        /// Returns collection of all nodes on the intersection between these two groups from their nodeids
        /// </summary>
        /// <param name="materialGroupGuid"></param>
        /// <param name="jointGroupGuid"></param>
        /// <returns></returns>
        IList<SceneNodeId> GetIntersectionNodeIds(Guid materialGroupGuid, Guid jointGroupGuid);

        /// <summary>
        /// Applies mapping from the current workspace configuration
        /// </summary>
        /// <param name="materialMapping">mapping configuration for materials</param>
        /// <param name="jointMapping">mapping configuration for joints</param>
        /// <param name="importDataStore">The importDataStore that generated the scenenodes associated with the mapping</param>
        void Rebuild(IImportMapping materialMapping, IImportMapping jointMapping, IImportDataStore importDataStore);
    }
}
