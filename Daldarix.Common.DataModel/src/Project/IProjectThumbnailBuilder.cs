using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Daldarix.Common.Interfaces.Progress;

namespace Daldarix.Common.DataModel.Project
{
    /// <summary>
    /// Builds the thumbnail of the open project, as its view shows it, for the project file.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public interface IProjectThumbnailBuilder
    {
        /// <summary>
        /// Returns a picture that fits the resolution, or null when none can be had.
        /// </summary>
        BitmapSource BuildProjectFileThumbnail(Size resolution, IProgressState progressState);
    }
}
