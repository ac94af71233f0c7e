/*
 * Declares viewport state that a renderer mapper can read and change. Current size and pixel
 * dimensions are read-only. Tile bounds can be set one property at a time or together through
 * SetTileBounds. Change notification comes through INotifyPropertyChanged.
 */
using System.ComponentModel;
using System.Reflection;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.RenderOutputSettings;

namespace Daldarix.Raytrace.RendererApi.Mapper.Interfaces
{
    [Obfuscation(Exclude = true)]
    public interface IViewportInformation : INotifyPropertyChanged
    {
        Int2 CurrentSize { get; }
        Int2 CurrentPixelDimensions { get; }

        Int2 TileBoundMin { get; set; }
        Int2 TileBoundMax { get; set; }

        void SetTileBounds(Int2 min, Int2 max);
        void SetCameraAspectRatio(Float2 aspectRatio);
        void SetOffline(bool offline, IRenderOutputSettings renderOutputSettings);
    }
}
