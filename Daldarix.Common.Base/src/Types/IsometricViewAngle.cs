/*
 * Four compass corners for an isometric view, listed clockwise starting from NorthEast.
 */
using System.ComponentModel;
using System.Reflection;

namespace Daldarix.Common.Base.Types
{
    [Obfuscation(Exclude = true)]
    [TypeConverter(typeof(EnumConverter))]
    public enum IsometricViewAngle
    {
        NorthEast,
        SouthEast,
        SouthWest,
        NorthWest
    }
}
