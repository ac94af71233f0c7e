/*
 * Device state for a target: X, Y, angle, visibility, an MRINumber, three float values and a
 * changed flag.
 */
namespace Daldarix.Common.Interfaces.Input
{
    public interface ITargetDevice : IVirtualDeviceState
    {
        float X { get; }
        float Y { get; }
        float Angle { get; }
        bool Visible { get; }
        int MRINumber { get; }
        float Value1 { get; }
        float Value2 { get; }
        float Value3 { get; }
        bool ValueChanged { get; }
    }
}
