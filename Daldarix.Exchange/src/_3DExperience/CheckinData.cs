namespace Daldarix.Exchange._3DExperience {
	/// <summary>
	/// Provide parameters to 3Dexperience BeginCheckin method.
	/// </summary>
	public class CheckinData {
		/// <summary>
		/// The name of the file to be checked-in (MANDATORY)
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// The directory from to be checked-in file. (MANDATORY)
		/// </summary>
		public string Dir { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether the file should be checked-in as a new revision or not.
		/// </summary>
		public bool IsNewRevision { get; set; }
		
		/// <summary>
		/// A list of dependent PhysicalIDs, that will be checked-in along with the parts. (OPTIONAL)
		/// </summary>
		public string[] DependentPhIDs { get; set; }

		/// <summary>
		/// Revision comment to be added. (OPTIONAL)
		/// </summary>
		public string RevisionComment { get; set; }

		/// <summary>
		/// Gets or sets the destination folder path, to which checked-in file to be added. (OPTIONAL)
		/// </summary>
		public string FolderAssign { get; set; }

		/// <summary>
		/// The name of the thumbnail file to be checked-in.
		/// </summary>
		public string ThumbnailFileName { get; set; }

		/// <summary>
		/// The directory from where the thumbnail will be checked-in.
		/// </summary>
		public string ThumbnailDir { get; set; }
	}
}
