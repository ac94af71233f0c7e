using Daldarix.Common.Asset.Direct3DWrapper;
using Daldarix.Common.DataModel.DataModels;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// Helpers shared between the view and the data models.
    /// </summary>
    public interface IProjectHelpers
    {
        TextureSet GetTexturesFromMaterial(IInventoryMaterialDataModel inventoryMaterial);
    }
}
