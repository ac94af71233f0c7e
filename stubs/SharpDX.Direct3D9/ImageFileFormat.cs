// Stand-in for SharpDX.Direct3D9 (not served): D3DXIMAGE_FILEFORMAT.
namespace SharpDX.Direct3D9
{
    public enum ImageFileFormat
    {
        Dds = 4
    }
}
