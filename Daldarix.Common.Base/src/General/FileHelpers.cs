using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.PathSettings;

namespace Daldarix.Common.Base.General
{
    public static class FileHelpers
    {
        private static readonly ILog Log = LogManager.GetLogger();

        /// <summary>
        /// Creates the directory when it is missing. Returns false, after logging why, when it
        /// cannot be created.
        /// </summary>
        public static bool CreateDirectorySafe(string path)
        {
            try
            {
                if (!LongDirectory.Exists(path))
                {
                    LongDirectory.CreateDirectory(path);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Warn("Could not create directory " + path, ex);
                return false;
            }
        }

        /// <summary>
        /// True when the file exists and cannot be opened exclusively.
        /// </summary>
        public static bool IsFileLocked(string filePath)
        {
            try
            {
                using (new FileStream(LongFile.ExtendPathIfNeeded(filePath), FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (FileNotFoundException)
            {
                return false;
            }
            catch (DirectoryNotFoundException)
            {
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        /// <summary>
        /// Checks the file up to maxTries times, sleeping delayMilliseconds between checks, and
        /// returns whether it became unlocked.
        /// </summary>
        public static bool WaitUntilUnlocked(string filePath, int maxTries, int delayMilliseconds)
        {
            for (var i = 0; i < maxTries; i++)
            {
                if (!IsFileLocked(filePath))
                {
                    return true;
                }

                Thread.Sleep(delayMilliseconds);
            }

            return !IsFileLocked(filePath);
        }

        /// <summary>
        /// Deletes everything inside the directory, read-only files included, and keeps the
        /// directory itself. A missing directory is left missing.
        /// </summary>
        public static void CleanDirectory(string path)
        {
            var directory = new DirectoryInfo(LongFile.ExtendPathIfNeeded(path));
            if (!directory.Exists)
            {
                return;
            }

            foreach (var file in directory.GetFiles())
            {
                file.Attributes = FileAttributes.Normal;
                file.Delete();
            }

            foreach (var subDirectory in directory.GetDirectories())
            {
                CleanDirectory(subDirectory.FullName);
                subDirectory.Delete();
            }
        }

        /// <summary>
        /// Copies the directory's files and subdirectories into destination, overwriting files
        /// of the same name.
        /// </summary>
        public static void CopyDirectory(string source, string destination)
        {
            LongDirectory.CreateDirectory(destination);
            foreach (var file in Directory.GetFiles(LongFile.ExtendPathIfNeeded(source)))
            {
                LongFile.Copy(file, Path.Combine(destination, Path.GetFileName(file)), true);
            }

            foreach (var subDirectory in Directory.GetDirectories(LongFile.ExtendPathIfNeeded(source)))
            {
                CopyDirectory(subDirectory, Path.Combine(destination, Path.GetFileName(subDirectory)));
            }
        }

        /// <summary>
        /// Creates a new, empty folder below the product's temporary folder and returns its path.
        /// </summary>
        public static string CreateTempFolder()
        {
            var path = Path.Combine(FolderPaths.TempViz, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Extracts a zip archive into the folder of the given name below the product's temporary
        /// folder, replacing what was there, and returns the folder; null when it fails.
        /// </summary>
        public static string UnzipResource(string name, Stream zip)
        {
            if (zip == null)
            {
                Log.Error("Resource " + name + " was not found.");
                return null;
            }

            var path = Path.Combine(FolderPaths.TempViz, name);
            try
            {
                if (Directory.Exists(path))
                {
                    CleanDirectory(path);
                }

                Directory.CreateDirectory(path);
                using (var archive = new ZipArchive(zip, ZipArchiveMode.Read))
                {
                    foreach (var entry in archive.Entries)
                    {
                        var target = Path.Combine(path, entry.FullName);
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            Directory.CreateDirectory(target);
                            continue;
                        }

                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (var input = entry.Open())
                        using (var output = new FileStream(target, FileMode.Create, FileAccess.Write))
                        {
                            input.CopyTo(output);
                        }
                    }
                }

                return path;
            }
            catch (Exception ex)
            {
                Log.Error("Could not extract resource " + name + " to " + path, ex);
                return null;
            }
        }

        public static string UnzipResource(string name, byte[] zip)
        {
            return UnzipResource(name, zip == null ? null : new MemoryStream(zip));
        }
    }
}
