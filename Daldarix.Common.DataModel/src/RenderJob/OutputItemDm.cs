namespace Daldarix.Common.DataModel.RenderJob;

using System;
using System.IO;
using System.Reflection;
using Daldarix.Common.DataModel.DataModels;

/// <summary>
/// A data model containing information about an output item.
/// </summary>
[Serializable]
[Obfuscation(Exclude = true)]
public class OutputItemDm : BaseDataModel, IOutputItemDm
{
    /// <summary>
    /// Sets this object to a FileInfo representation of this OutputItemDm.
    /// </summary>
    private FileInfo _fileInfo;

    /// <summary>
    /// The name of the file. Only used if <store>FileInfo</store> is null.
    /// </summary>
    private string _name;

    /// <summary>
    /// The full name of the file. Only used if <store>FileInfo</store> is null.
    /// </summary>
    private string _fullName;

    /// <summary>
    /// The length of the file. Only used if <store>FileInfo</store> is null.
    /// </summary>
    private long _length;

    /// <summary>
    /// The extension of the file. Only used if <store>FileInfo</store> is null.
    /// </summary>
    private string _extension;

    /// <summary>
    /// The last time the file was written. Only used if <store>FileInfo</store> is null.
    /// </summary>
    private DateTime _lastWriteTime;

    /// <summary>
    /// The name of the directory. Only used if <store>FileInfo</store> is null.
    /// </summary>
    private string _directoryName;

    /// <summary>
    /// Marked NonSerialized, so a saved or copied item comes back with this flag false until it is
    /// set again.
    /// </summary>
    [NonSerialized]
    private bool _isChecksumValid;
    #region Properties

    /// <summary>
    /// Initializes a new instance of the <see cref="OutputItemDm"/> class.
    /// </summary>
    public OutputItemDm()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OutputItemDm"/> class.
    /// </summary>
    /// <param name="filename">
    /// filename
    /// </param>
    public OutputItemDm(string filename) : this()
    {
        // The FileInfo is only built here, so the fallback fields stay unused for items made from
        // a filename; it does not require the file to exist yet.
        this.FileInfo = new FileInfo(filename);
    }

    /// <inheritdoc />
    public FileInfo FileInfo
    {
        get => _fileInfo;
        // Private so that only the constructor and RelocateFile can switch the item between the
        // FileInfo and the stored fields.
        private set
        {
            _fileInfo = value;
            this.RaiseThisPropertyChanged("FileInfo");
        }
    }

    /// <inheritdoc />
    public string Name
    {
        // When a FileInfo is present it wins over the stored value, so setting Name then has no
        // visible effect.
        get => this.FileInfo != null ? this.FileInfo.Name : _name;
        set => _name = value;
    }

    /// <inheritdoc />
    public string FullName
    {
        get => this.FileInfo != null ? this.FileInfo.FullName : _fullName;
        set => _fullName = value;
    }

    /// <inheritdoc />
    public long Length
    {
        // Reading Length through the FileInfo throws if the file does not exist; only a null
        // FileInfo falls back to the stored length.
        get => this.FileInfo?.Length ?? _length;
        set => _length = value;
    }

    /// <inheritdoc />
    public string Extension
    {
        get => this.FileInfo != null ? this.FileInfo.Extension : _extension;
        set => _extension = value;
    }

    /// <inheritdoc />
    public DateTime LastWriteTime
    {
        get => this.FileInfo?.LastWriteTime ?? _lastWriteTime;
        set => _lastWriteTime = value;
    }

    /// <inheritdoc />
    public string DirectoryName
    {
        get => this.FileInfo != null ? this.FileInfo.DirectoryName : _directoryName;
        set => _directoryName = value;
    }

    /// <inheritdoc />
    public string Path => this.FileInfo?.FullName;

    /// <summary>
    /// Get or set the checksum of the output file.
    /// </summary>
    public string Checksum { get; set; }

    /// <summary>
    /// Get or set whether the checksum of the output file is valid.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public bool IsChecksumValid
    {
        get => _isChecksumValid;
        set
        {
            // Skipping equal values keeps repeated checks from raising change events.
            if (_isChecksumValid == value)
            {
                return;
            }
            _isChecksumValid = value;
            this.RaiseThisPropertyChanged("IsChecksumValid");
        }
    }
    #endregion

    /// <inheritdoc />
    public void RelocateFile(string newPath)
    {
        // The stored fallback fields are left as they were but become hidden behind the new
        // FileInfo.
        this.FileInfo = new FileInfo(newPath);
        // The checksum string itself is not recomputed here.
        this.IsChecksumValid = true;
    }
}
