namespace Daldarix.Common.Interfaces.Image
{
    using global::System;
    using Daldarix.Common.Base.Types;
    using Drawing = global::System.Drawing;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Exchange.Imaging.Types;
    using global::System.Collections.Generic;
    using global::System.Reflection;
    using global::System.Windows;
    using global::System.Windows.Media.Imaging;

    [Obfuscation(Exclude = true)]
    public interface IImageManager
    {
        /// <summary>
        /// Describes the file types that LoadImage can read.
        /// </summary>
        FileSupportInfo FileLoadSupportInfo { get; }
        /// <summary>
        /// Describes the file types that SaveImage can write.
        /// </summary>
        FileSupportInfo FileSaveSupportInfo { get; }

        /// <summary>
        /// Load the image from given filename
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="progressState"></param>
        /// <returns></returns>
        Image LoadImage(string filename, IProgressState progressState);

        /// <summary>
        /// Create an in-memory image of x,y res all set to the given color
        /// </summary>
        /// <param name="color">Color to set the entire image to</param>
        /// <returns></returns>
        Image CreateImageFromColor(Color4F color);

        /// <summary>
        /// Load the image from given filename and return an WPF BitmapSource
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        BitmapSource LoadBitmapSource(string filename, IProgressState progressState);

        /// <summary>
        /// Loads a reduced image scaled to the target width and reports the original size through
        /// originalSize.
        /// </summary>
        BitmapSource LoadBitmapSourceThumbnail(string filename, IProgressState progressState, int targetResolutionWidth, out Size originalSize);

        /// <summary>
        /// Build a resizeable image from a given filename
        /// </summary>
        /// <param name="image"></param>
        /// <param name="progressState"></param>
        /// <param name="targetResolutionWidth"></param>
        /// <param name="originalSize"></param>
        /// <returns></returns>
        BitmapSource DoResize(Image image, IProgressState progressState, int targetResolutionWidth, out Size originalSize);

        /// <summary>
        /// Save the image to given filename
        /// </summary>
        /// <param name="image"></param>
        /// <param name="filename"></param>
        /// <param name="progressState"></param>
        /// <param name="printDPI">DPI for big image export and printing</param>
        /// <param name="metadata">Set the color profile to SRGB</param>
        void SaveImage(Image image, string filename, float compressionQuality, IProgressState progressState, int printDPI = 96, BitmapMetadata metadata = null);

        /// <summary>
        /// Save the image to given filename
        /// </summary>
        /// <param name="bitmapSource"></param>
        /// <param name="filename"></param>
        /// <param name="progressState"></param>
        void SaveBitmapSource(BitmapSource bitmapSource, string filename, float compressionQuality, IProgressState progressState);

        /// <summary>
        /// Save the bitmaps as an openexr with layers
        /// </summary>
        /// <param name="outputFilename">Output filename</param>
        /// <param name="bitmapLayers">List of bitmaps to serialize</param>
        /// <param name="progressState">Progress handler</param>
        void SaveLayers(string outputFilename, List<Drawing.Bitmap> bitmapLayers, IProgressState progressState);
    }
}
