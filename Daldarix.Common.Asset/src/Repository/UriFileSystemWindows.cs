using System;
using System.Collections.Generic;
using System.Linq;
using Daldarix.Common.Interfaces.Asset;
using System.IO;

namespace Daldarix.Common.Asset.Repository
{
    /// <summary>
    /// Provides the most basic local file operations using the .NET Framework
    /// File and Directory classes.
    /// These operations involve reporting if a given Uri is a directory or file,
    /// providing a list of files and directories at a given directory, creating
    /// a directory, and basic creation, modification and deletion time from the 
    /// OS. These types of operations treat the Uri very simply, as a local path,
    /// and are not expected to understand any other complextities of the file
    /// system.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude=true)]
    public class UriFileSystemWindows : IUriFileSystem, IUriFileSource
    {
        #region Fields

        /// <summary>
        /// 'file' file scheme.
        /// </summary>
        private const string fileScheme = "file";

        /// <summary>
        /// Uri for root directory of local file system.
        /// </summary>
        private readonly Uri rootUri;

        #endregion
        
        #region IUriFilesystem Methods

        /// <summary>
        /// Gets a list of URI schemes supported by this file system.
        /// </summary>
        /// <returns>List of URI schemes supported by this file system.</returns>
        public IList<string> GetSupportedSchemes()
        {
            // Only "file" URIs are handled. Uri lowercases schemes, which the ordinal comparisons
            // in IsDirectory and IsFile rely on.
            return new List<string> { fileScheme };
        }

        /// <summary>
        /// Gets a list of Uris to available files at a given directory Uri.
        /// </summary>
        /// <param name="directoryUri">Directory from which to obtain file Uri's.</param>
        /// <returns>List of available file Uri's.</returns>
        public IList<Uri> GetFiles(Uri directoryUri)
        {
            List<Uri> files = new List<Uri>();

            // Convert the given Uri to a local path.
            // We don't need full file system abstraction here since we're working locally.

            try
            {
                // LocalPath throws InvalidOperationException for a relative Uri. That and every
                // other failure is rethrown wrapped in ApplicationException. A directory that does
                // not exist gives an empty list, not an error.
                string local_directory_path = directoryUri.LocalPath;

                if (Directory.Exists(local_directory_path))
                {
                    // Top level only. Entries come back as full paths, which become file URIs.
                    string[] file_uris = Directory.GetFiles(local_directory_path);

                    foreach (string file_uri in file_uris)
                    {
                        files.Add(new Uri(file_uri));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Need more specific error", ex);
            }

            return files;
        }

        /// <summary>
        /// Gets a list of available sub-directory Uris at a given directory Uri.
        /// </summary>
        /// <param name="directoryUri">Directory from which to obtain directory Uri's.</param>
        /// <returns>List of available sub-directory Uri's.</returns>
        /// <remarks>
        /// Specialized cases handled after general case for directories that exist
        /// on the file system:
        /// Root URI == /, which we interpret as the natural list of drives.
        /// Root URI + one character == e.g. //, which we interpret as a UNC share.
        /// </remarks>
        public IList<Uri> GetDirectories(Uri directoryUri)
        {
            List<Uri> directories = new List<Uri>();

            // Convert the given Uri to a local path.
            // We don't need full file system abstraction here since we're working locally.
            
            try
            {
                // Existing directories are listed first. The root and host-only cases below apply
                // only when the path is not an existing directory. Unlike GetFiles, failures other
                // than access denial are not wrapped.
                string local_directory_path = directoryUri.LocalPath;

                if (Directory.Exists(local_directory_path))
                {
                    string[] directory_uris = Directory.GetDirectories(local_directory_path);
                    directories.AddRange(directory_uris.Select((directory) => new Uri(directory)));
                }
                else
                {
                    if (directoryUri.Equals(RootUri)) // Drives
                    {
                        // Drives that are not ready are skipped, since reading their root would
                        // throw.
                        directories.AddRange(from DriveInfo drive in DriveInfo.GetDrives().Where((drive) => drive.IsReady)
                                             select new Uri(drive.RootDirectory.FullName));
                    }
                    else if (directoryUri.PathAndQuery.Length < 2) // Connected to a host; provide a share list.
                    {
                        foreach (NetworkShare share in NetworkShareCollection.GetShares(directoryUri.Host))
                        {
                            // Shares whose IsFileSystem is false are left out.
                            if (share.IsFileSystem)
                            {
                                UriBuilder file_uri_builder = new UriBuilder(directoryUri.Scheme, directoryUri.Host);
                                file_uri_builder.Path = share.NetName;

                                directories.Add(file_uri_builder.Uri);
                            }
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException) 
            {
            }


            // On access denial the list gathered so far is returned. For shares it may be partial;
            // for a plain directory it is empty.
            return directories;
        }

        /// <summary>
        /// Reports if the given Uri is to a directory.
        /// </summary>
        /// <param name="uri">Uri for which to report directory status.</param>
        /// <returns><code>true</code> if the given Uri is to a directory.</returns>
        /// <remarks>
        /// Specialized cases handled after general case for directories that exist
        /// on the file system:
        /// Root URI == /, which we interpret as the natural list of drives.
        /// Root URI + one character == e.g. //, which we interpret as a UNC share.
        /// </remarks>
        public bool IsDirectory(Uri uri)
        {
            // Scheme throws for a relative Uri, so unlike IsFile this expects an absolute one.
            if ( ! uri.Scheme.Equals(fileScheme))
            {
                return false;
            }

            if (Directory.Exists(uri.LocalPath))
            {
                return true;
            }

            // The root counts as a directory even though no path on disk matches it.
            if (uri.Equals(RootUri)) // A synthesized directory.
            {
                return true;
            }

            // Here any share makes a host count, whereas GetDirectories lists only file-system
            // shares. This queries the network host.
            if (uri.PathAndQuery.Length < 2 // Host only
                && NetworkShareCollection.GetShares(uri.Host).Count > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reports if the given Uri is to a file.
        /// </summary>
        /// <param name="uri">Uri for which to report file status.</param>
        /// <returns><code>true</code> if the given Uri is to a file.</returns>
        public bool IsFile(Uri uri)
        {
            // Checked first because Scheme and LocalPath throw on a relative Uri.
            if ( ! uri.IsAbsoluteUri)
            {
                return false;
            }

            if ( ! uri.Scheme.Equals(fileScheme))
            {
                return false;
            }

            if ( ! uri.IsFile)
            {
                return false;
            }

            string file_path = uri.LocalPath;
            // Windows file names cannot contain '?', so cutting at the first one keeps the whole
            // path: "C:\data\a.xml?v=2" becomes "C:\data\a.xml".
            if (file_path.Contains("?"))
            {
                // Strip off the query part since it isn't part of the
                // path to an actual file.
                file_path = file_path.Substring(0, file_path.IndexOf('?'));
            }

            return File.Exists(file_path);
        }

        /// <summary>
        /// Creates a directory at the given path.
        /// </summary>
        /// <param name="uri">Uri for the desired directory.</param>
        public void CreateDirectory(Uri uri)
        {
            // Intermediate directories are created too, and an existing directory is not an error.
            string local_path = uri.LocalPath;

            // GetPathRoot is empty for a relative path such as "a\b", so only rooted paths like
            // "C:\x" or a UNC path are created.
            if (Path.GetPathRoot(local_path).Length > 0)
            {
                Directory.CreateDirectory(local_path);
                return;
            }

            throw new ApplicationException("Cannot create a directory outside of a selected disk drive.");
        }

        /// <summary>
        /// Reports if this file system can provide a Stream for the given Uri.
        /// </summary>
        /// <param name="uri">Uri for which to report availability of a Stream.</param>
        /// <returns><code>true</code> if a stream can be provided.</returns>
        public bool CanProvideStream(Uri uri)
        {
            // Same test as IsFile: only an existing file qualifies, never a directory or the root.
            return IsFile(uri);
        }

        /// <summary>
        /// Gets a stream provider for the given Uri and access parameters.
        /// </summary>
        /// <param name="uri">Uri for which to get a stream provider.</param>
        /// <param name="fileMode">File system mode for opening the file.</param>
        /// <param name="fileAccess">File system access for file stream.</param>
        /// <returns>An IStreamProvider that can be used to obtain a Stream.</returns>
        public IStreamProvider GetStreamProvider(Uri uri, System.IO.FileMode fileMode, System.IO.FileAccess fileAccess)
        {
            // There is no existence check, so with a creating FileMode the file need not exist
            // yet. LocalPath is used as is, without the '?' trimming that GetFilePath does.
            return new Streams.FileStreamProvider(uri.LocalPath, fileMode, fileAccess);
        }

        /// <summary>
        /// Reports if this file system can provide a local or UNC path for the
        /// given Uri to a file. This is needed in some situations where legacy
        /// components - such as XSLT - that only support file paths must have
        /// access to files.
        /// </summary>
        /// <param name="uri">Uri for which to report availability of a file path.</param>
        /// <returns><code>true</code>if the file can provided a local or UNC path.</returns>
        public bool CanProvideFilePath(Uri uri)
        {
            return IsFile(uri);
        }

        /// <summary>
        /// Gets a file path for the given Uri to a file.
        /// </summary>
        /// <param name="uri">Uri for which to get a file path.</param>
        /// <returns>A file path for the given Uri.</returns>
        public string GetFilePath(Uri uri)
        {
            // Only existing files get a path.
            if ( ! IsFile(uri) )
            {
                throw new ApplicationException(String.Format("Cannot provide file path for given Uri '{0}'.", uri));
            }

            string file_path = uri.LocalPath;
            if (file_path.Contains("?"))
            {
                // Strip off the query part since it isn't part of the
                // path to an actual file.
                file_path = file_path.Substring(0, file_path.IndexOf('?'));
            }
            return file_path;
        }

        /// <summary>
        /// Reports if a file or directory exists at the given Uri.
        /// </summary>
        /// <param name="uri">Uri for which to report file system existence.</param>
        /// <returns><code>true</code> if a file or directory exists at the given Uri.</returns>
        public bool Exists(Uri uri)
        {
            // Also true for existing directories and for the synthesized root or host URIs.
            return IsFile(uri) || IsDirectory(uri);
        }

        /// <summary>
        /// Gets the creation date and time of the file at the given Uri.
        /// </summary>
        /// <param name="uri">Uri for which to obtain the file creation date and time.</param>
        /// <returns>The file creation date and time.</returns>
        public DateTime GetCreationDateTime(Uri uri)
        {
            if ( ! Exists(uri) )
            {
                throw new ApplicationException( "Attempt to obtain information about non-existant file at Uri " + uri.ToString() );
            }
            
            // Exists also lets directories through. The time returned is local, not UTC.
            return File.GetCreationTime(uri.LocalPath);
        }

        /// <summary>
        /// Gets the last modification date and time of the file at the given Uri.
        /// </summary>
        /// <param name="uri">Uri for which to obtain the file last modification date and time.</param>
        /// <returns>The file last modification date and time.</returns>
        public DateTime GetLastModificationDateTime(Uri uri)
        {
            if ( ! Exists(uri) )
            {
                throw new ApplicationException( "Attempt to obtain information about non-existant file at Uri " + uri.ToString() );
            }
            
            // Local time, not UTC.
            return File.GetLastWriteTime(uri.LocalPath);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Root Uri for the local file system.
        /// </summary>
        /// <value>Root Uri for the local file system.</value>
        public Uri RootUri
        {
            get { return rootUri; }
        }

        /// <summary>
        /// Description of this file system.
        /// </summary>
        /// <value>Description of this file system.</value>
        public string Description
        {
            get { return "Local Drives"; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public UriFileSystemWindows()
        {
            this.rootUri = new UriBuilder(fileScheme, string.Empty).Uri;
        }

        #endregion
    }
}
