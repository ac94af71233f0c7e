using System.IO;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Brings file paths to one form, so that two spellings of a path compare equal as text.
    /// </summary>
    public static class FilePathNormalizer
    {
        /// <summary>
        /// The full path with the platform's directory separator throughout and no trailing
        /// separator.
        /// </summary>
        public static string NormalizePathStringFast(string path)
        {
            string full = Path.GetFullPath(path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar));
            return full.Length > Path.GetPathRoot(full).Length ? full.TrimEnd(Path.DirectorySeparatorChar) : full;
        }
    }
}
