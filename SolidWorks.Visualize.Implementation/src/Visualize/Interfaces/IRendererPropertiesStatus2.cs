namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// The values of a render, with the preview image as plain pixels.
    /// </summary>
    public interface IRendererPropertiesStatus2 : IRendererPropertiesStatus
    {
        IBitmapImageSource BitmapPreviewImageSource2 { get; }
    }
}
