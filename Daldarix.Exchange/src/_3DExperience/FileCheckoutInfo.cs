using System.Collections.Generic;

namespace Daldarix.Exchange._3DExperience {
	/// <summary>
	/// This is the shared shape of both checkout stages. The expand stage fills the dependent
	/// lists, and the download stage adds the download URL.
	/// </summary>
	public class FileCheckoutInfo {
		/// <summary>
		/// Gets or sets the URL from where all the data of file can be downloaded.
		/// </summary>
		public string FileDownloadedUrl { get; set; }

		/// <summary>
		/// Gets or sets the list of file names paths whose revision was passed for checkout.
		/// </summary>
		public List<string> DependentFilePaths { get; set; }

		/// <summary>
		/// Gets or sets the string, which act as ID of file passed for Checkout.
		/// </summary>
		public string FilePhID { get; set; }

		/// <summary>
		/// Gets or sets the dependent Files IDs.
		/// </summary>
		public List<string> DependentFilesPhIDs { get; set; }
	}
}
