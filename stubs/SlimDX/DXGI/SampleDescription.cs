// Stand-in for SlimDX (not served): multisampling of a resource.
namespace SlimDX.DXGI
{
    public struct SampleDescription
    {
        public SampleDescription(int count, int quality)
        {
            Count = count;
            Quality = quality;
        }

        public int Count { get; set; }

        public int Quality { get; set; }
    }
}
