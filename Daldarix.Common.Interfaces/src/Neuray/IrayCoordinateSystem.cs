/*
 * Coordinate spaces to choose from: Uvw, World or Object. Uvw is the default value.
 */
namespace Daldarix.Common.Interfaces.Neuray
{
    public enum IrayCoordinateSystem
    {
        Uvw,
        World,
        Object
    }
}
