namespace Daldarix.Cloud.Common.Models
{
    /// <summary>
    /// A file or folder of the cloud library.
    /// </summary>
    public class PathModel
    {
        public string Path { get; set; }

        public string DisplayName { get; set; }

        public bool IsFolder { get; set; }

        public string RootFolder { get; set; }

        public string ThumbnailUrl { get; set; }

        public long FileSize { get; set; }
    }
}
