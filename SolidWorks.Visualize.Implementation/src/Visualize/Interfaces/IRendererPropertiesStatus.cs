using System;
using System.Windows.Media.Imaging;

namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// The values of a render at one notification.
    /// </summary>
    public interface IRendererPropertiesStatus
    {
        float CurrentProgress { get; }
        int FramesRendered { get; }
        TimeSpan ElapsedTime { get; }
        RenderJobStatus_e RenderJobStatus { get; }
        [Obsolete(CSDocResources.Strings.DeprecatedBitmapPreviewImageSource)]
        BitmapSource BitmapPreviewImageSource { get; }
    }
}
