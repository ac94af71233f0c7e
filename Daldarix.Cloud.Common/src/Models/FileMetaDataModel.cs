/*
 * Carries one asset's details as plain settable properties, with no checks between them.
 */
using System;

namespace Daldarix.Cloud.Common.Models
{
    /// <summary>
    /// What the cloud library tells about an asset.
    /// </summary>
    public class FileMetaDataModel
    {
        public string FullName { get; set; }

        public string Name { get; set; }

        public string Extension { get; set; }

        public long Length { get; set; }

        public DateTime CreateDate { get; set; }

        public DateTime ModifiedDate { get; set; }

        public string ToolTip { get; set; }

        public string ContentType { get; set; }

        /// <summary>
        /// IsFile and IsFolder are set separately, and nothing here keeps them exclusive.
        /// </summary>
        public bool IsFile { get; set; }

        public bool IsFolder { get; set; }

        public byte[] Thumbnail { get; set; }

        public string ThumbnailUrl { get; set; }
    }
}
