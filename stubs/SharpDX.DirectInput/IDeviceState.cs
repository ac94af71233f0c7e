// Stand-in for SharpDX.DirectInput (not served): a state filled from a device's raw data or buffered updates.
namespace SharpDX.DirectInput
{
    public interface IDeviceState<TRaw, TUpdate>
        where TRaw : struct
        where TUpdate : struct, IStateUpdate
    {
        void MarshalFrom(ref TRaw value);

        void Update(TUpdate update);
    }
}
