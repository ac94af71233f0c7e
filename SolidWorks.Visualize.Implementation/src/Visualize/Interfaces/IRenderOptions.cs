/*
 * Groups the mutable settings of the next render: job name and output folder, image format and
 * alpha, frame count and a millisecond count, denoising, termination mode and pixel size.
 */
namespace SolidWorks.Visualize.Interfaces
{
    /// <summary>
    /// The settings of the next render.
    /// </summary>
    public interface IRenderOptions
    {
        string JobName { get; set; }
        string OutputFolder { get; set; }
        ImageFormat_e ImageFormat { get; set; }
        bool IncludeAlpha { get; set; }
        int FrameCount { get; set; }
        long Milliseconds { get; set; }
        bool DenoiserEnabled { get; set; }
        TerminationMode_e TerminationMode { get; set; }
        int Width { get; set; }
        int Height { get; set; }
    }
}
