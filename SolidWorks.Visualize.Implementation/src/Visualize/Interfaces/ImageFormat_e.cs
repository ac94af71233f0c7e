namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// The image format of a render's output.
    /// </summary>
    public enum ImageFormat_e
    {
        eImageFormat_PNG,
        eImageFormat_JPG,
        eImageFormat_TIF,
        eImageFormat_EXR
    }
}
