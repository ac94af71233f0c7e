/*
 * Each method passes its path through LongFile.ExtendPathIfNeeded and then calls the
 * System.IO.Directory method of the same name with the result and the other arguments unchanged,
 * so return values and exceptions are those of Directory.
 */
using System.IO;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// Directory operations that also work on paths longer than MAX_PATH, see
    /// <see cref="LongFile"/>.
    /// </summary>
    public static class LongDirectory
    {
        public static bool Exists(string path)
        {
            return Directory.Exists(LongFile.ExtendPathIfNeeded(path));
        }

        public static DirectoryInfo CreateDirectory(string path)
        {
            return Directory.CreateDirectory(LongFile.ExtendPathIfNeeded(path));
        }

        public static DirectoryInfo GetParent(string path)
        {
            return Directory.GetParent(LongFile.ExtendPathIfNeeded(path));
        }

        public static string[] GetFiles(string path, string searchPattern)
        {
            return Directory.GetFiles(LongFile.ExtendPathIfNeeded(path), searchPattern);
        }

        public static string[] GetFiles(string path, string searchPattern, SearchOption searchOption)
        {
            return Directory.GetFiles(LongFile.ExtendPathIfNeeded(path), searchPattern, searchOption);
        }

        /// <summary>
        /// Deletes an empty directory.
        /// </summary>
        public static void Delete(string path)
        {
            // Directory.Delete throws IOException if the directory still holds files or
            // subdirectories.
            Directory.Delete(LongFile.ExtendPathIfNeeded(path));
        }

        public static void Delete(string path, bool recursive)
        {
            // With recursive true the whole tree is removed; with false it acts like the overload
            // above.
            Directory.Delete(LongFile.ExtendPathIfNeeded(path), recursive);
        }
    }
}
