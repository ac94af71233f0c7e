/*
 * Knob device state given as two Float3 vectors, translation and rotation.
 */
namespace Daldarix.Common.Interfaces.Input
{
    using Daldarix.Common.Base.Types;

    public interface IKnobDeviceState : IVirtualDeviceState
    {
        Float3 Translation { get; }
        Float3 Rotation { get; }
    }
}
