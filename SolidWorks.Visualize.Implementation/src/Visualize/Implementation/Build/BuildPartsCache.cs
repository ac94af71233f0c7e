/*
 * Keeps the lookup tables shared across one build of parts and components. These cover material
 * ids per entity, mesh cache containers grouped by appearance or by material and part, decal and
 * face links in both directions, and part grouping nodes. The tables are get-only properties, so
 * callers fill them in place, and Initialize empties them so a new build does not see entries left
 * from the previous one.
 */
using System.Collections.Generic;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Exchange.Scene.Types;
using SolidWorks.Interop.sldworks;
using SolidWorks.Visualize.Implementation.Utils;
using SolidWorks.Visualize.Implementation.Wrappers;

namespace SolidWorks.Visualize.Implementation.Build
{
    /// <summary>
    /// Holds state used when building components and parts.
    /// </summary>
    public class BuildPartsCache
    {
        /// <summary>
        /// Clears all fifteen tables in place. The dictionary instances themselves stay the same,
        /// so any reference to a table taken earlier sees the now empty contents.
        /// </summary>
        public void Initialize()
        {
            AllPartNodes.Clear();
            EntitiesToMaterialId.Clear();
            AppearanceGroupingToMeshCacheContainer.Clear();
            PartGroupingToMeshCacheContainer.Clear();
            MaterialIdToSwRenderMaterial.Clear();
            DecalIdToFaceDecalProperties.Clear();
            MaterialIdToTexture.Clear();
            PartDecalToFaces.Clear();
            CompDecalToFaces.Clear();
            FaceToPartDecals.Clear();
            FaceToCompDecals.Clear();
            DecalFaceToPartInstanceDataModel.Clear();
            PartGroupingDictionary.Clear();
            TreeNodeToPartGroupDictionary.Clear();
            MaterialIdToMaterialDataModel.Clear();
        }

        public Dictionary<string, int> AllPartNodes { get; } = new Dictionary<string, int>();

        /// <summary>
        /// Keyed by plain object, so matching relies on each key's own Equals and GetHashCode.
        /// </summary>
        public Dictionary<object, uint> EntitiesToMaterialId { get; } = new Dictionary<object, uint>();

        public Dictionary<uint, (IInventoryMaterialDataModel inventoryMaterialDataModel, MaterialData materialData)> MaterialIdToMaterialDataModel { get; } = new Dictionary<uint, (IInventoryMaterialDataModel inventoryMaterialDataModel, MaterialData materialData)>();

        public Dictionary<uint, MeshCacheContainer> AppearanceGroupingToMeshCacheContainer { get; } = new Dictionary<uint, MeshCacheContainer>();

        /// <summary>
        /// The key pairs material id with part id, so one material used on two parts gets two
        /// containers. AppearanceGroupingToMeshCacheContainer is keyed by material id alone and
        /// would share one container.
        /// </summary>
        public Dictionary<(uint materialId, string partId), MeshCacheContainer> PartGroupingToMeshCacheContainer { get; } = new Dictionary<(uint, string), MeshCacheContainer>();

        public Dictionary<uint, SwRenderMaterial> MaterialIdToSwRenderMaterial { get; } = new Dictionary<uint, SwRenderMaterial>();

        /// <summary>
        /// Face, name and decal index together form the key, so several decals on the same face
        /// stay separate entries.
        /// </summary>
        public Dictionary<(Face2 face, string name, int decalIndex), FaceDecalProperties> DecalIdToFaceDecalProperties { get; } = new Dictionary<(Face2, string, int), FaceDecalProperties>();

        public Dictionary<uint, Texture> MaterialIdToTexture { get; } = new Dictionary<uint, Texture>();

        public Dictionary<IDecal, HashSet<FaceInstance>> PartDecalToFaces { get; } = new Dictionary<IDecal, HashSet<FaceInstance>>();

        public Dictionary<IDecal, HashSet<FaceInstance>> CompDecalToFaces { get; } = new Dictionary<IDecal, HashSet<FaceInstance>>();

        /// <summary>
        /// Part decals and component decals are kept in separate maps, each with a decal-to-faces
        /// and a face-to-decals direction. FaceInstance value equality lets a new instance with the
        /// same face and name find an existing entry.
        /// </summary>
        public Dictionary<FaceInstance, HashSet<IDecal>> FaceToPartDecals { get; } = new Dictionary<FaceInstance, HashSet<IDecal>>();

        public Dictionary<FaceInstance, HashSet<IDecal>> FaceToCompDecals { get; } = new Dictionary<FaceInstance, HashSet<IDecal>>();

        public Dictionary<FaceInstance, IPartInstanceDataModel> DecalFaceToPartInstanceDataModel { get; } = new Dictionary<FaceInstance, IPartInstanceDataModel>();

        public Dictionary<string, TreeNodeSW> PartGroupingDictionary { get; } = new Dictionary<string, TreeNodeSW>();
        public Dictionary<TreeNodeSW, IPartInstanceDataModel> TreeNodeToPartGroupDictionary { get; } = new Dictionary<TreeNodeSW, IPartInstanceDataModel>();
    }
}
