namespace Daldarix.Common.Interfaces.Import
{
    using global::System.Collections.Generic;
    using Base.Collections;
    using Daldarix.Exchange.Scene;

    /// <summary>
    /// Owners must dispose the source. GetImportDataSource returns instances that must be disposed
    /// when no longer in use.
    /// </summary>
    public interface IImportDataSource : global::System.IDisposable
    {
        /// <summary>
        /// Describes what kinds of data this source provides and holds its node-id trees.
        /// </summary>
        IImportDataSourceInfo Info { get; }

        /// <summary>
        /// Returns true if the data source contains the given sceneNodeId.
        /// </summary>
        /// <param name="sceneNodeId">Non-<c>null</c> unique identifier for sceneNode.</param>
        /// <returns>true if the internal mapping contains the sceneNodeId, false otherwise.</returns>
        /// <remarks>
        /// Invalid on an ImportDataSource that has not been fully read. Use results to query file reader for certain children scromfnode data.
        /// </remarks>
        bool ContainsData(SceneNodeId sceneNodeId);

        /// <summary>
        /// Provides a <see cref="SceneNodeData"/> instance based on the given sceneNodeId.
        /// </summary>
        /// <param name="sceneNodeId">Non-<c>null</c> unique identifier for sceneNode.</param>
        /// <returns>A <c>null</c> reference if SceneNodeData not found, non-<c>null</c> otherwise.</returns>
        /// <remarks>
        /// Invalid on an ImportDataSource that has not been fully read. Use results to query file reader for certain children scromfnode data.
        /// </remarks>
        SceneNodeData GetData(SceneNodeId sceneNodeId);
        /// <summary>
        /// Like GetData, this is only valid once the source has been fully read.
        /// </summary>
        IEnumerable<SceneNodeData> GetAllData();

        /// <summary>
        /// Paths of the subfiles that make up an assembly, and empty for a single-part source.
        /// </summary>
        IEnumerable<string> AssemblySubfiles { get; }

        /// <summary>
        /// Does this import data source contain any NURBS surface data on it?
        /// </summary>
        bool ContainsNURBS { get; }
    }
}
