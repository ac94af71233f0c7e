namespace Daldarix.Cloud.Common.Models
{
    /// <summary>
    /// An asset of the cloud library with its content.
    /// </summary>
    public class FileModel : FileMetaDataModel
    {
        public byte[] Source { get; set; }

        public string SourceUrl { get; set; }
    }
}
