/*
 * Declares a cache contract that maps file paths to WPF ImageSource thumbnails, letting callers
 * store, test for, fetch and remove them.
 */
namespace Daldarix.Common.Interfaces.Iray
{
    /// <summary>
    /// Thumbnails are keyed by file path.
    /// </summary>
    public interface IFileThumbnailCache
    {
        void UpdateThumbnail( string filepath, global::System.Windows.Media.ImageSource thumbnail );

        bool ContainsThumbnail(string filepath);

        global::System.Windows.Media.ImageSource GetThumbnail(string filepath);

        void DeleteThumbnail(string filepath);
    }
}
