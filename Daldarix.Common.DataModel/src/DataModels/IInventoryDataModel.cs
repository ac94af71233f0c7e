/*
 * Declares an inventory contract with observable collections of materials, textures and parts,
 * each paired with its own add method.
 */
using Daldarix.Common.DataModel.Base;
using System.Reflection;

namespace Daldarix.Common.DataModel.DataModels
{
    [Obfuscation(Exclude = true)]
    public interface IInventoryDataModel : IBaseDataModel
    {
        IObservableEnumerable<IInventoryMaterialDataModel> Materials { get; }
        IObservableEnumerable<IInventoryTextureDataModel> Textures { get; }
        IObservableEnumerable<IInventoryPartDataModel> Parts { get; }
        /// <summary>
        /// Each add method accepts only its own item type, so a texture or part cannot be added as
        /// a material.
        /// </summary>
        void AddMaterial(IInventoryMaterialDataModel material);
        void AddTexture(IInventoryTextureDataModel texture);
        void AddPart(IInventoryPartDataModel part);
    }
}
