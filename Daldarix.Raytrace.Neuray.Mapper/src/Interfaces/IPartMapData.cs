/*
 * Declares what is kept for one part instance: the inventory part it came from and the declared
 * mesh name. Its operations create, rebuild or re-material that mesh and instance inside a
 * transaction the caller supplies, and it tracks decals by name.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// The mesh and instance declared for a part instance.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPartMapData : INodeMapData
    {
        IInventoryPartDataModel PartDataModel { get; set; }

        /// <summary>
        /// Gets the name of the declared mesh.
        /// </summary>
        string ObjectName { get; }

        /// <summary>
        /// allowInstancing is optional and true when omitted; all native declarations go into the
        /// given transaction.
        /// </summary>
        void CreateData(IPartInstanceDataModel partInstance, IInventoryPartDataModel inventoryPart, IModelInstanceDataModel modelInstance, IMaterialMapData assignedMaterialMapData,
            float meshNormalOffset, string groupToJoin, ITransactionApi transaction, bool allowInstancing = true);

        void AssignMaterial(IMaterialMapData materialData, ITransactionApi transaction);

        void RebuildMesh(ITransactionApi transaction);

        void RebuildMeshOffset(ITransactionApi neuray);

        void RebuildInstanceMaterial(ITransactionApi transaction);

        void SetDisplacability(bool displacable, ITransactionApi trans);

        void UpdateVisibility(ITransactionApi neuray);

        void AddDecal(string decalname);

        void RemoveDecal(string decalname);

        void ShowDecal(string decalname);

        void HideDecal(string decalname);
    }
}
