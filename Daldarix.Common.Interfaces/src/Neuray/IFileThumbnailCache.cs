/*
 * Thumbnail store keyed by file path and holding WPF ImageSource values, with update, check, fetch
 * and delete calls per path.
 */
using System.Windows.Media;

namespace Daldarix.Common.Interfaces.Neuray
{
    public interface IFileThumbnailCache
    {
        void UpdateThumbnail(string filepath, ImageSource thumbnail);
        bool ContainsThumbnail(string filepath);
        ImageSource GetThumbnail(string filepath);
        void DeleteThumbnail(string filepath);
    }
}
