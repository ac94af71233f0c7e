namespace Daldarix.Common.Interfaces.Import
{
    using Base.Types;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using Base.Collections;
    using Daldarix.Exchange.Scene;

    [Obfuscation(Exclude = true)]
    public interface IImportDataSourceInfo
    {
        /// <summary>
        /// These Provides flags declare which kinds of data the source carries, so consumers can
        /// skip kinds that are absent.
        /// </summary>
        bool ProvidesGeometryData { get; set; }
        bool ProvidesTessellatableGeometryData { get; set; }
        bool ProvidesInternalTessellation { get; set; }
        bool ProvidesMaterialData { get; set; }
        bool ProvidesTextureReferenceData { get; set; }
        bool ProvidesAnimationData { get; set; }
        bool ProvidesCameraData { get; set; }
        bool ProvidesLightingData { get; set; }
        bool ProvidesEnvironmentData { get; set; }
        /// <summary>
        /// Does the import source provide decal data?
        /// </summary>
        bool ProvidesDecalData { get; set; }

        /// <summary>
        /// Indicates that the Creator of this import data source is supposed to generate transformation data (a <see cref="SceneNodeData"/> of type <see cref="SceneNodeType.Transform"/>) for each <see cref="SceneNodeData"/> (other than transform nodes) that it creates.
        /// </summary>
        /// <remarks>This is stateful so will be applied to all subsequent parse calls.</remarks>
        bool CreateAllTransformData { get; set; }

        /// <summary>
        /// Transform applied to bring the source coordinates into the scene coordinate system.
        /// </summary>
        Matrix34 CoordinateSystemMatrix { get; set; }
        /// <summary>
        /// Number of scene nodes the source describes.
        /// </summary>
        int NodeCount { get; }

        IList<Uri> GetReferencedUris();

        /// <summary>
        /// Node ids arranged as trees that follow the scene hierarchy. GetSceneNodeIds returns the
        /// same ids as a flat list.
        /// </summary>
        IList<ITreeNode<SceneNodeId>> GetSceneNodeIdTrees();
        IList<SceneNodeId> GetSceneNodeIds();

        /// <summary>
        /// Move that ImportDataSourceInfo into this one
        /// update all guids of the physical nodes to make sure they're unique
        /// </summary>
        /// <param name="that"></param>
        /// <param name="parent"></param>
        void Assimilate(IImportDataSourceInfo that, SceneNodeId parent);
        /// <summary>
        /// Merges raw id lists and trees into this info together with the importer info and
        /// coordinate matrix that go with them.
        /// </summary>
        void Assimilate(IEnumerable<SceneNodeId> sceneNodeIds, IEnumerable<ITreeNode<SceneNodeId>> sceneNodeIdTrees, SceneImporterInfo sceneImporterInfo, Matrix34 coordinateSystemMatrix);
        /// <summary>
        /// Returns the parent id of the given node within the merged hierarchy.
        /// </summary>
        SceneNodeId FindParentSceneNodeIdOf(SceneNodeId nodeId);
    }
}
