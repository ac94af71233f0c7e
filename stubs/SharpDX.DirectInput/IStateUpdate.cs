// Stand-in for SharpDX.DirectInput (not served): one buffered change of a device's data.
namespace SharpDX.DirectInput
{
    public interface IStateUpdate
    {
        int RawOffset { get; set; }
        int Value { get; set; }
        int Timestamp { get; set; }
        int Sequence { get; set; }
    }
}
