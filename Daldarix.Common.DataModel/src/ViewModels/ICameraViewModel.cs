namespace Daldarix.Common.DataModel.ViewModels {
    using System.Reflection;

    /// <summary>
    /// Kept out of renaming so the UI can bind to it by name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface ICameraViewModel {
        /// Width part of the camera's aspect ratio.
        double AspectRatioWidth { get; set; }

        /// Height part of the camera's aspect ratio.
        double AspectRatioHeight { get; set; }

        /// Whether an aspect ratio typed in the UI waits to be applied.
        bool AspectRatioChanged { get; set; }
    }
}
