/*
 * Public-field record of a file's check-in access, lock, local change, revision, server, folder
 * and collaboration space state.
 */
namespace Daldarix.Exchange._3DExperience {
	public class FileInfo {
		public bool HasCheckinAccess;
		public bool IsLocked;
		public bool IsModifiedLocally;
		public string Revision;
		public bool ExistsOnServer;
		public bool IsObsoleteFromServer;
		public string Oid;
		public bool RevisionAccess;
		public string State;
		public string ConnectedFolders;
		public string ConnectedFolderIDs;
		public string CollabSpace;
	}
}
