/*
 * Decides material support by type: a material whose Material is a multi-layer user or runtime
 * material is refused, and anything else is accepted.
 */
namespace Daldarix.Common.DataModel.DataModels
{
    using Daldarix.Common.Graphics.Material;

    public static class DecalUtility
    {
        public static bool IsMaterialSupported(InventoryMaterialDataModel material)
        {
            bool supported;
            if (material != null)
            {
                UserMaterial c = material.Material;
                supported = !(c is MultiLayerUserMaterial) && !(c is MultiLayerRuntimeMaterial);
            }
            else
            {
                // A null material counts as supported, not as an error.
                supported = true;
            }
            return supported;
        }
    }
}
