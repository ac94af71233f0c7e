/*
 * Maps a generic mesh wrapper to its DirectX counterpart and checks whether that counterpart is
 * valid for a given mesh.
 */
using Daldarix.LorbeTra.Drawing.Low;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.LorbeTra.Drawing.Interfaces
{
    [System.Reflection.Obfuscation(Exclude = true)]
    public interface IMeshAssetStorage
    {
        bool IsDirectXMeshWrapperValid(IMeshWrapper mesh);
        DirectXMeshWrapper AcquireDirectXMeshWrapper(IMeshWrapper mesh);
    }
}
