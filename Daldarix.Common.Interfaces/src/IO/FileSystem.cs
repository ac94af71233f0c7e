using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Serialization;
using System.Security.AccessControl;

namespace Daldarix.Common.Interfaces.IO
{
    /// <summary>
    /// File access placed behind interfaces so callers do not depend on System.IO directly.
    /// </summary>
    public interface IFileSystem
    {
        IFileInfo GetFile(string path);

        /// <summary>
        /// Gets all files in a directory.  Ignores direcotories and subdirectories.
        /// </summary>
        /// <param name="directoryPath">Path to the directory to walk</param>
        /// <returns>All the files in the like-named directory, no order implied</returns>
        ICollection<IFileInfo> GetFiles(string directoryPath);
    }

    /// <summary>
    /// Shape of FileSystemWatcher; no events are raised until EnableRaisingEvents is true.
    /// </summary>
    public interface IFileSystemWatcher
    {
        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="P:System.IO.FileSystemWatcher.Path" /> is changed.
        /// </summary>
        event FileSystemEventHandler Changed;

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="P:System.IO.FileSystemWatcher.Path" /> is created.
        /// </summary>
        event FileSystemEventHandler Created;

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="P:System.IO.FileSystemWatcher.Path" /> is deleted.
        /// </summary>
        event FileSystemEventHandler Deleted;

        /// <summary>
        /// Occurs when the instance of <see cref="T:System.IO.FileSystemWatcher" /> is unable to continue monitoring changes.
        /// </summary>
        event ErrorEventHandler Error;

        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="P:System.IO.FileSystemWatcher.Path" /> is renamed.
        /// </summary>
        event RenamedEventHandler Renamed;

        /// <summary>
        /// Gets or sets a value indicating whether the component is enabled.
        /// </summary>
        bool EnableRaisingEvents { get; set; }

        /// <summary>
        /// Gets or sets the path of the directory to watch.
        /// </summary>
        string Path { get; set; }

    }

    /// <summary>
    /// Extra named values attached to an item.
    /// </summary>
    public interface ICustomProperties
    {
        Dictionary<string, object> Properties { get; }
        T GetProperty<T>(string name);
        /// <summary>
        /// Returns defaultValue when the property is not available.
        /// </summary>
        T GetProperty<T>(string name, T defaultValue);
    }

    /// <summary>
    /// Mirrors the members of FileInfo, together with custom properties.
    /// </summary>
    public interface IFileInfo : 
        ICustomProperties
    {
        string Name { get; }

        /// <summary>
        /// Gets the size, in bytes, of the current file.
        /// </summary>
        long Length { get; }

        /// <summary>
        /// Length formatted for display.
        /// </summary>
        string LengthText { get; }

        /// <summary>
        /// Gets a string representing the directory's full path.
        /// </summary>
        string DirectoryName { get; }

        /// <summary>
        /// Gets an instance of the parent directory.
        /// </summary>
        DirectoryInfo Directory { get; }

        /// <summary>
        /// Gets a value that determines if the current file is read only.
        /// </summary>
        bool IsReadOnly { get; }

        /// <summary>
        /// Can be out of date until Refresh is called.
        /// </summary>
        bool Exists { get; }

        string FullName { get; }

        string Extension { get; }

        DateTime CreationTime { get; }

        DateTime CreationTimeUtc { get; }

        DateTime LastAccessTime { get; }

        DateTime LastAccessTimeUtc { get; }

        DateTime LastWriteTime { get; }

        DateTime LastWriteTimeUtc { get; }

        FileAttributes Attributes { get; }

        FileSecurity GetAccessControl();
        
        FileSecurity GetAccessControl(AccessControlSections includeSections);

        void SetAccessControl(FileSecurity fileSecurity);

        StreamReader OpenText();

        StreamWriter CreateText();

        StreamWriter AppendText();

        /// <summary>
        /// Returns a FileInfo for the copy, not an IFileInfo.
        /// </summary>
        FileInfo CopyTo(string destFileName);

        FileInfo CopyTo(string destFileName, bool overwrite);

        FileStream Create();
        
        void Delete();

        void Decrypt();

        void Encrypt();

        FileStream Open(FileMode mode);

        FileStream Open(FileMode mode, FileAccess access);

        FileStream Open(FileMode mode, FileAccess access, FileShare share);

        FileStream OpenRead();

        FileStream OpenWrite();

        void MoveTo(string destFileName);

        /// <summary>
        /// Replaces the destination with this file and keeps a backup under the second name.
        /// </summary>
        FileInfo Replace(string destinationFileName, string destinationBackupFileName);

        FileInfo Replace(string destinationFileName, string destinationBackupFileName, bool ignoreMetadataErrors);
        
        /// <summary>
        /// Declared again so the text form is part of the contract.
        /// </summary>
        string ToString();

        /// <summary>
        /// Reloads the cached state such as Exists, Length and the time stamps.
        /// </summary>
        void Refresh();

        #region MarshalByRefObject methods
        /// <summary>
        /// These mirror the serialization and remoting members of FileInfo.
        /// </summary>
        void GetObjectData(SerializationInfo info, StreamingContext context);

        object GetLifetimeService();

        object InitializeLifetimeService();

        ObjRef CreateObjRef(Type requestedType);
        #endregion
    }
}
