using System;

namespace Daldarix.Cloud.Common.Server
{
    /// <summary>
    /// Interface for file system operations
    /// </summary>
    public interface IFileSystemProvider
    {
        /// <summary>
        /// Deletes a file.
        /// </summary>
        /// <param name="filePath">File path.</param>
        void DeleteFile(string filePath);

        /// <summary>
        /// Deletes a directory.
        /// </summary>
        /// <param name="directoryPath">Directory path.</param>
        void DeleteDirectory(string directoryPath);

        /// <summary>
        /// Whether a directory is empty.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns>True, if the directory is empty; otherwise false.</returns>
        bool DirectoryIsEmpty(string directory);

        /// <summary>
        /// Returns the last write time of the input file.
        /// </summary>
        /// <param name="file">The file path.</param>
        /// <returns>Last write time in UTC.</returns>
        DateTime GetFileLastWriteTimeUtc(string file);

        /// <summary>
        /// Returns the last write time of the input directory.
        /// </summary>
        /// <param name="directory">The directory path.</param>
        /// <returns>Last write time in UTC.</returns>
        DateTime GetDirectoryLastWriteTimeUtc(string directory);

        /// <summary>
        /// Returns the length of a file (if being called on a directory, it returns the size of all the files in the directory, including the sub-directories).
        /// </summary>
        /// <param name="fileName">Name of the file or directory.</param>
        /// <returns></returns>
        double GetFileLength(string fileName);

        /// <summary>
        /// Gets the root drive letter of a file
        /// </summary>
        /// <param name="fileName">Name of the file or directory.</param>
        /// <returns></returns>
        string GetRootDriveLetter(string fileName);

        /// <summary>
        /// Returns the available free space for the input drive letter
        /// </summary>
        /// <param name="driveLetter">The drive letter.</param>
        /// <returns>Available free space in bytes.</returns>
        double GetAvailableFreeSpace(string driveLetter);

        /// <summary>
        /// Returns the Total Size for the input drive letter
        /// </summary>
        /// <param name="driveLetter">The drive letter.</param>
        /// <returns>Total size in bytes.</returns>
        double GetTotalSize(string driveLetter);
    }

}
