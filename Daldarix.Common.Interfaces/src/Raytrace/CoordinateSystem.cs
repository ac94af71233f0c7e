/*
 * Names the space a value is given in: Uvw, World or Object.
 */
namespace Daldarix.Common.Interfaces.Raytrace
{
    public enum CoordinateSystem { Uvw, World, Object }
}
