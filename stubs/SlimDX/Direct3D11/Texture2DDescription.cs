// Stand-in for SlimDX (not served): the description of a 2D texture.
using SlimDX.DXGI;

namespace SlimDX.Direct3D11
{
    /// <summary>
    /// Plain settings of a 2D texture, held as settable properties.
    /// </summary>
    public struct Texture2DDescription
    {
        public int Width { get; set; }

        public int Height { get; set; }

        public int MipLevels { get; set; }

        public int ArraySize { get; set; }

        public Format Format { get; set; }

        public SampleDescription SampleDescription { get; set; }

        public ResourceUsage Usage { get; set; }

        public BindFlags BindFlags { get; set; }

        public CpuAccessFlags CpuAccessFlags { get; set; }

        public ResourceOptionFlags OptionFlags { get; set; }
    }
}
