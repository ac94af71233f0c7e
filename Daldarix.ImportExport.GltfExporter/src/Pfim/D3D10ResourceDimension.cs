/*
 * Numbers resource dimensions as uint values, from unknown (0) through buffer and 1D, 2D and 3D
 * texture (4).
 */
namespace Pfim
{
    public enum D3D10ResourceDimension : uint
    {
        D3D10_RESOURCE_DIMENSION_UNKNOWN = 0U,
        D3D10_RESOURCE_DIMENSION_BUFFER = 1U,
        D3D10_RESOURCE_DIMENSION_TEXTURE1D = 2U,
        D3D10_RESOURCE_DIMENSION_TEXTURE2D = 3U,
        D3D10_RESOURCE_DIMENSION_TEXTURE3D = 4U,
    }
}
