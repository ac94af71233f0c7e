namespace Daldarix.Exchange._3DExperience {
	/// <summary>
	/// Represents the info of a file regarding lock
	/// </summary>
	public class FileLockInfo {
		/// <summary>
		/// Gets or sets the user id by which file is locked
		/// </summary>
		public string LockedBy { get; set; }

		/// <summary>
		/// Gets or sets the full name of user by which file is locked
		/// </summary>
		public string LockedByFullName { get; set; }
	}
}
