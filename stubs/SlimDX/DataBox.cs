// Stand-in for SlimDX (not served): mapped resource memory; its stream is SharpDX's, which the mapping comes from.
namespace SlimDX
{
    public class DataBox
    {
        public DataBox(int rowPitch, int slicePitch, SharpDX.DataStream data)
        {
            RowPitch = rowPitch;
            SlicePitch = slicePitch;
            Data = data;
        }

        public int RowPitch { get; }

        public int SlicePitch { get; }

        public SharpDX.DataStream Data { get; }
    }
}
