/*
 * Sets up the Direct3D 9 side of a D3DImageEntry at a given size and format, and shuts that setup
 * down.
 */
using Daldarix.LorbeTra.Drawing.Base;
using Daldarix.Common.Base.Types;
using SharpDX.Direct3D9;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    public interface IWPFInteropImageManager
    {
        void SetupD3DImageDX9Side(D3DImageEntry d3dImage, Int2 size, Format format);
        void Shutdown();
    }
}
