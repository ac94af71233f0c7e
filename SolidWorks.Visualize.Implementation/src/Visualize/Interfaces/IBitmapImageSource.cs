namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// A preview image: its size and its pixels (32-bit BGRA, row by row).
    /// </summary>
    public interface IBitmapImageSource
    {
        int Width { get; }
        int Height { get; }
        byte[] GetPixels();
    }
}
