/*
 * Declares an updater for a part instance whose material has several layers. It is set up once
 * with Initialize inside a caller's transaction and tracks decals by name.
 */
namespace Daldarix.Raytrace.Neuray.Mapper.Interfaces
{
    using System.Reflection;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.Interfaces.Neuray;

    /// <summary>
    /// Keeps a part instance and each layer of its multi-layer material mapped.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IPartMapMultiLayerUpdater : INodeMapUpdater
    {
        IPartInstanceDataModel PartInstanceDataModel { get; }

        void Initialize(IPartInstanceDataModel partInstance, IInventoryPartDataModel inventoryPart, IModelInstanceDataModel modelInstance, ITransactionApi transaction);

        void AddDecal(string decalname);

        void RemoveDecal(string decalname);

        void ShowDecal(string decalname);

        void HideDecal(string decalname);
    }
}
