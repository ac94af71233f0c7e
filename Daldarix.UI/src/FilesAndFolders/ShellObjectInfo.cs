using System.IO;

namespace Daldarix.UI.FilesAndFolders
{
    /// <summary>
    /// What a thumbnail is made from: the file system entry and its paths.
    /// </summary>
    public class ShellObjectInfo
    {
        public FileSystemInfo ShellObject { get; set; }

        public string FullPath { get; set; }

        public string ParsingName { get; set; }
    }
}
