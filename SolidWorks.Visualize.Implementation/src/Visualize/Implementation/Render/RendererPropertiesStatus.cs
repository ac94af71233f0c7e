/*
 * Holds render-job progress values together with an optional preview image. The bitmap constructor
 * starts the job as Idle, while the status constructor sets no image, so both preview properties
 * then return null. The older preview property exposes the wrapped BitmapSource and the newer one
 * the wrapper itself.
 */
using System;
using System.Windows.Media.Imaging;
using SolidWorks.Visualize.Interfaces;

namespace SolidWorks.Visualize.Implementation.Render
{
    public class RendererPropertiesStatus : IRendererPropertiesStatus2
    {
        private readonly BitmapImageSource _bitmapImageSource;

        public RendererPropertiesStatus(BitmapImageSource bitmapImageSource)
        {
            _bitmapImageSource = bitmapImageSource;
            RenderJobStatus = RenderJobStatus_e.Idle;
        }

        public RendererPropertiesStatus(RenderJobStatus_e renderJobStatus)
        {
            _bitmapImageSource = null;
            RenderJobStatus = renderJobStatus;
        }

        public float CurrentProgress { get; set; }

        public int FramesRendered { get; set; }

        public TimeSpan ElapsedTime { get; set; }

        public RenderJobStatus_e RenderJobStatus { get; }

        [Obsolete(CSDocResources.Strings.DeprecatedBitmapPreviewImageSource)]
        public BitmapSource BitmapPreviewImageSource => _bitmapImageSource?.BitmapSourceField;

        public IBitmapImageSource BitmapPreviewImageSource2 => _bitmapImageSource;
    }
}
