namespace Daldarix.Common.Project.Nodes
{
    using System;
    using System.IO;
    using System.Reflection;

    /// <summary>
    /// Serializable description of a file, optionally backed by a <see cref="FileInfo"/>.
    /// </summary>
    [Serializable, Obfuscation(Exclude = true)]
    public class FileInfoSerializable
    {
        #region Private Member(s)

        /// <summary>
        /// When a FileInfo is supplied, most getters read live from it and ignore the stored
        /// values. Setters still write only the stored fields.
        /// </summary>
        private readonly FileInfo _fileInfo;
        private string _name;
        private string _fullName;
        private long _length;
        private string _extension;
        private DateTime _lastWriteTime;
        private string _directoryName;

        #endregion Private Member(s)

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="FileInfoSerializable" /> class.
        /// </summary>
        public FileInfoSerializable()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FileInfoSerializable" /> class.
        /// </summary>
        /// <param name="fileInfo">The file information.</param>
        public FileInfoSerializable(FileInfo fileInfo)
        {
            // A null fileInfo behaves like the parameterless constructor: every getter falls back
            // to the stored values.
            this._fileInfo = fileInfo;
        }

        #endregion Constructor(s)

        #region Public Properties

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string Name
        {
            get
            {
                if (this._fileInfo != null)
                {
                    return this._fileInfo.Name;
                }

                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        /// <summary>
        /// Gets or sets the full name.
        /// </summary>
        public string FullName
        {
            get
            {
                if (this._fileInfo != null)
                {
                    return this._fileInfo.FullName;
                }

                return this._fullName;
            }
            set
            {
                this._fullName = value;
            }
        }

        /// <summary>
        /// Gets or sets the length.
        /// </summary>
        public long Length
        {
            get
            {
                // Falls back to the stored length when the file no longer exists, so reading
                // Length does not throw for a missing file.
                if (this._fileInfo == null || !this._fileInfo.Exists)
                {
                    return this._length;
                }

                return this._fileInfo.Length;
            }
            set
            {
                this._length = value;
            }
        }

        /// <summary>
        /// Gets or sets the extension.
        /// </summary>
        public string Extension
        {
            get
            {
                if (this._fileInfo != null)
                {
                    return this._fileInfo.Extension;
                }

                return this._extension;
            }
            set
            {
                this._extension = value;
            }
        }

        /// <summary>
        /// Gets or sets the last write time.
        /// </summary>
        public DateTime LastWriteTime
        {
            get
            {
                // Prefers the live file time whenever a FileInfo is held. A missing file yields
                // whatever FileInfo reports for it, not the stored value.
                return this._fileInfo?.LastWriteTime ?? this._lastWriteTime;
            }
            set
            {
                this._lastWriteTime = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the directory.
        /// </summary>
        public string DirectoryName
        {
            get
            {
                if (this._fileInfo != null)
                {
                    return this._fileInfo.DirectoryName;
                }

                return this._directoryName;
            }
            set
            {
                this._directoryName = value;
            }
        }

        /// <summary>
        /// Gets or sets the checksum.
        /// </summary>
        public string Checksum { get; set; }

        #endregion Public Properties
    }
}
