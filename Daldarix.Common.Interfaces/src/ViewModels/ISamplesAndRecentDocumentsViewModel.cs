using System.Windows.Media;

namespace Daldarix.Common.Interfaces.ViewModels
{
    /// <summary>
    /// Sample and recent documents share this model. The Sample properties matter only for samples,
    /// and DocumentType separates platform entries from normal ones.
    /// </summary>
    [global::System.Reflection.Obfuscation(Exclude = true)]
    public interface ISamplesAndRecentDocumentsViewModel
    {
        /// <summary>
        /// Name for the Sample or Recent thumbnail we are in need viewmodel for
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The path to the documents folder this thumbnail represents.
        /// </summary>
        string PathToFolder { get; }

        /// <summary>
        /// Thumbnail image for the sample or the recent document file.
        /// </summary>
        ImageSource Thumbnail { get; }

        /// <summary>
        /// True if the document is open currently.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Pinning is a separate flag from IsSelected, which marks the open document.
        /// </summary>
        bool IsPinned { get; set; }

        /// <summary>
        /// Indicates the location (URL) where this sample came from. This is used 
        /// so that the sample presenter can go back to the server to download the 
        /// document if it has previously been deleted from the disk.
        /// </summary>
        string SampleURL { get; set; }

        /// <summary>
        /// Gets or sets the sample description, which is displayed in the sample
        /// browser window as a tooltip for the sample image.
        /// </summary>
        string SampleDescription { get; set; }

        /// <summary>
        /// Indicates if the corresponding document is fully downloaded or not,
        /// so that this available UI elements can indicate this information to the user.
        /// </summary>
        bool SampleDownloaded { get; set; }

        /// <summary>
        /// Indicates whether the corresponding sample document is currently being
        /// downloaded and that this UI information is available for showing a
        /// (not yet available) working progress bar, or a message that says 
        /// "Downloading...".
        /// </summary>
        bool SampleDownloading { get; set; }

        /// <summary>
        /// Download progress sits beside SampleDownloading and SampleDownloaded, so update all
        /// three together.
        /// </summary>
        double SampleDownloadProgress { get; set; }

        /// <summary>
        /// A (low resolution) sample thumbnail image.
        /// </summary>
        ImageSource SampleThumbnailImageSource { get; set; }

        DocumentType DocumentType { get; set; }
        /// <summary>
        /// This is the position of the entry in its list.
        /// </summary>
        int Index { get; set; }
    }
}
