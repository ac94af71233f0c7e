using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;

namespace Daldarix.Common.DataModel.Project
{
    public static partial class ConvertMaterialDataModelToDsPbr
    {
        /// <summary>
        /// Gives the parameter its value unless the value is null. A texture, when there is one,
        /// joins the material model's textures and is referenced by the parameter, with a copy of
        /// its operations named after the parameter.
        /// </summary>
        static void AssignTextureToDsPbrParam<T>(string paramName, IInventoryTextureDataModel texture, TextureOperations textureOperations, T value, InventoryMaterialDataModel materialDM, DsPbrMaterial converted)
        {
            if (value != null)
            {
                converted.SetValue(paramName, value);
            }

            if (texture == null)
            {
                return;
            }

            if (!materialDM.Textures.Contains(texture))
            {
                materialDM.Textures.Add(texture);
            }

            converted.SetTextureRefId(paramName, texture.Guid);

            var operations = (TextureOperations)(textureOperations?.Clone() ?? new TextureOperations());
            operations.ParameterName = paramName;
            materialDM.TextureOperationsList.Add(operations);
        }
    }
}
