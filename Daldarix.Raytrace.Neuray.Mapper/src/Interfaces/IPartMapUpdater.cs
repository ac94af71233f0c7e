/*
 * Declares an updater for a part instance with a single inventory material. Initialize sets it up
 * within a transaction, with instancing allowed unless turned off, and UpdateMaterial swaps the
 * material in a later transaction. Decals are tracked by name.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Keeps the mesh, instance and material of a part instance in line with it.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPartMapUpdater : INodeMapUpdater
    {
        IInventoryMaterialDataModel MaterialDataModel { get; }

        void Initialize(IPartInstanceDataModel partInstance, IInventoryPartDataModel inventoryPart, IModelInstanceDataModel modelInstance, IInventoryMaterialDataModel material,
            float meshNormalOffset, ITransactionApi transaction, bool allowInstancing = true);

        void UpdateMaterial(IInventoryMaterialDataModel material, ITransactionApi transaction);

        void AddDecal(string decalname);

        void RemoveDecal(string decalname);

        void ShowDecal(string decalname);

        void HideDecal(string decalname);
    }
}
