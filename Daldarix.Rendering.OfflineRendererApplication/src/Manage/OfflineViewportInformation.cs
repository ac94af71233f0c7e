using System;
using System.ComponentModel;
using Daldarix.Common.Base.General;
using Daldarix.Common.Base.Types;
using Daldarix.Common.Interfaces.RenderOutputSettings;
using Daldarix.Raytrace.RendererApi.Mapper.Interfaces;
using Daldarix.Rendering.RenderExecutors.Manage;

namespace Daldarix.Rendering.OfflineRendererApplication.Manage
{
    /// <summary>
    /// The viewport of the offline renderer: the size of the render definition, its width following
    /// the aspect ratio of the camera being rendered once one is set, as the frame renderer sizes
    /// its target; the tile being rendered bounds the camera window.
    /// </summary>
    public class OfflineViewportInformation : IViewportInformation
    {
        private readonly IRenderDefinitionProv renderDefinitionProv;
        private Float2? cameraAspectRatio;

        public OfflineViewportInformation(IRenderDefinitionProv renderDefinitionProv)
        {
            this.renderDefinitionProv = renderDefinitionProv;
            TileBoundMin = new Int2(0, 0);
            TileBoundMax = new Int2(Int32.MaxValue, Int32.MaxValue);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Int2 CurrentSize => CurrentPixelDimensions;

        public Int2 CurrentPixelDimensions
        {
            get
            {
                var size = renderDefinitionProv.RenderOutputSettings.SizeSettings;
                var height = (int)size.ReferenceHeightPixels;
                return cameraAspectRatio.HasValue
                    ? new Int2((int)(height * cameraAspectRatio.Value.X / cameraAspectRatio.Value.Y), height)
                    : new Int2((int)size.ReferenceWidthPixels, height);
            }
        }

        public Int2 TileBoundMin { get; set; }

        public Int2 TileBoundMax { get; set; }

        public void SetTileBounds(Int2 min, Int2 max)
        {
            TileBoundMin = min;
            TileBoundMax = max;
            PropertyChanged.RaisePropertyChanged(this, "TileBoundMax");
        }

        public void SetCameraAspectRatio(Float2 aspectRatio)
        {
            cameraAspectRatio = aspectRatio;
            PropertyChanged.RaisePropertyChanged(this, "CurrentSize");
        }

        /// <summary>
        /// This viewport is always offline and always reads the current render definition.
        /// </summary>
        public void SetOffline(bool offline, IRenderOutputSettings renderOutputSettings)
        {
        }
    }
}
