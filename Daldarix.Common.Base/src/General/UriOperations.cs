using System;
using System.IO;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// File names taken from URIs.
    /// </summary>
    public static class UriOperations
    {
        /// <summary>
        /// The last segment of the URI's path, unescaped: "file:///C:/maps/wood.png" gives
        /// "wood.png".
        /// </summary>
        public static string ExtractFilenameWithoutPath(this Uri uri)
        {
            string path = uri.IsAbsoluteUri ? Uri.UnescapeDataString(uri.AbsolutePath) : uri.OriginalString;
            return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// The file name without its extension: "file:///C:/maps/wood.png" gives "wood".
        /// </summary>
        public static string ExtractFilenameWithoutPathOrExtension(this Uri uri)
        {
            return Path.GetFileNameWithoutExtension(ExtractFilenameWithoutPath(uri));
        }
    }
}
