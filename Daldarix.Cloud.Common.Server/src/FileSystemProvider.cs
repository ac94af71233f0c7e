/*
 * Wraps System.IO calls for files, directories and drives behind IFileSystemProvider. The two
 * delete methods swallow every exception, so a failed delete is silent to the caller. The other
 * methods let System.IO exceptions propagate.
 */
namespace Daldarix.Cloud.Common.Server
{
    using System;
    using System.IO;
    using System.Linq;

    public class FileSystemProvider : IFileSystemProvider
    {
        public void DeleteFile(string filePath)
        {
            // Any exception from File.Delete, such as a locked file or a denied permission, is
            // caught and discarded.
            try
            {
                File.Delete(filePath);
            }
            catch
            {
            }
        }

        public void DeleteDirectory(string directoryPath)
        {
            try
            {
                // Without the recursive flag, Directory.Delete only removes an empty directory. A
                // non-empty one throws IOException, which the catch discards, leaving the
                // directory in place.
                Directory.Delete(directoryPath);
            }
            catch
            {
            }
        }

        public DateTime GetFileLastWriteTimeUtc(string file)
        {
            var fileInfo = new FileInfo(file);
            fileInfo.Refresh();

            return fileInfo.LastWriteTimeUtc;
        }

        public DateTime GetDirectoryLastWriteTimeUtc(string directory)
        {
            var info = new DirectoryInfo(directory);
            info.Refresh();

            return info.LastWriteTimeUtc;
        }

        public double GetFileLength(string fileName)
        {
            // For a directory, the result is the total size of all files in all its
            // subdirectories, summed as double. For example, files of 100 and 250 bytes give 350.
            if (Directory.Exists(fileName))
            {
                return new DirectoryInfo(fileName).GetFiles("*", SearchOption.AllDirectories).Sum(f => (double)f.Length);
            }

            var file = new FileInfo(fileName);

            return file.Length;
        }

        public string GetRootDriveLetter(string fileName)
        {
            var file = new FileInfo(fileName);

            // Gives the root of the file's directory, for example "C:\" for a file on drive C.
            return file.Directory.Root.FullName;
        }

        public double GetAvailableFreeSpace(string driveLetter)
        {
            var driveInfo = new DriveInfo(driveLetter);

            return driveInfo.AvailableFreeSpace;
        }

        public double GetTotalSize(string driveLetter)
        {
            var driveInfo = new DriveInfo(driveLetter);

            return driveInfo.TotalSize;
        }

        public bool DirectoryIsEmpty(string directory)
        {
            var info = new DirectoryInfo(directory);

            // True only when the directory holds neither files nor subdirectories.
            return info.GetFiles().Count() == 0 && info.GetDirectories().Count() == 0;
        }
    }
}
