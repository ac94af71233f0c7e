using System;
using System.IO;

namespace Daldarix.Common.Base.General
{
    /// <summary>
    /// File operations that also work on paths longer than MAX_PATH: on Windows such paths are
    /// given the extended-length prefix before they reach System.IO.
    /// </summary>
    public static class LongFile
    {
        /// <summary>
        /// MAX_PATH, the terminating null included.
        /// </summary>
        public const int MaxPath = 260;

        private const string ExtendedPrefix = @"\\?\";
        private const string ExtendedUncPrefix = @"\\?\UNC\";

        private static bool IsWindows => Path.DirectorySeparatorChar == '\\';

        public static bool ExceedsMaxPath(string path)
        {
            return path != null && path.Length >= MaxPath;
        }

        /// <summary>
        /// Returns the path in its extended-length form; a path that already has it, and any
        /// path off Windows, is returned unchanged.
        /// </summary>
        public static string ExtendPath(string path)
        {
            if (string.IsNullOrEmpty(path) || !IsWindows || path.StartsWith(ExtendedPrefix, StringComparison.Ordinal))
            {
                return path;
            }

            if (path.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return ExtendedUncPrefix + path.Substring(2);
            }

            return ExtendedPrefix + Path.GetFullPath(path);
        }

        public static string ExtendPathIfNeeded(this string path)
        {
            return ExceedsMaxPath(path) ? ExtendPath(path) : path;
        }

        public static bool Exists(string path)
        {
            return File.Exists(ExtendPathIfNeeded(path));
        }

        public static void Copy(string sourceFileName, string destFileName)
        {
            Copy(sourceFileName, destFileName, false);
        }

        public static void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            File.Copy(ExtendPathIfNeeded(sourceFileName), ExtendPathIfNeeded(destFileName), overwrite);
        }

        public static void Move(string sourceFileName, string destFileName)
        {
            File.Move(ExtendPathIfNeeded(sourceFileName), ExtendPathIfNeeded(destFileName));
        }

        public static void Delete(string path)
        {
            File.Delete(ExtendPathIfNeeded(path));
        }

        public static byte[] ReadAllBytes(string path)
        {
            return File.ReadAllBytes(ExtendPathIfNeeded(path));
        }

        public static void WriteAllBytes(string path, byte[] bytes)
        {
            File.WriteAllBytes(ExtendPathIfNeeded(path), bytes);
        }
    }
}
