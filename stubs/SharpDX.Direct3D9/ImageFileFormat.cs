// Stand-in for SharpDX.Direct3D9 (not served): D3DXIMAGE_FILEFORMAT.
namespace SharpDX.Direct3D9
{
    public enum ImageFileFormat
    {
        Bmp = 0,
        Png = 3,
        Dds = 4
    }
}
