using System.Collections.Generic;

namespace Daldarix.Exchange._3DExperience {
	public interface IPowerByConnectorPlugin {
		/// <summary>
		/// Call this method to initialize the 3Dexperience plugin. This should be the first method to call.
		/// </summary>
		/// <param name="port">The port at which the plugin should run. For eg. 5050.</param>
		/// <param name="logTargetDir">The directory where the log files should be saved. For eg. "G:\\SDK Init\\".</param>
		/// <param name="serverURL">The 3Dexperience server URL.</param>
		/// <returns>Returns null if login plugin is not successfull, object (attributes SpaceURL,URLWithTransientTicket,SelectedCollabSpace,UserName,Tenant, DashboardURL, SwymURL, PassportURL) containing details after successful login anf plugin initilization.</returns>
		LoginResponseInfo Init(int port, string logTargetDir, string serverURL, string platformID);

		/// <summary>
		/// Call this method to reserve/lock a file.
		/// </summary>
		/// <param name="fileName">Name of the File to be locked.</param>
		/// <param name="dirName">Directory in which the file is located in your local machine.</param>
		/// <returns>True if call is successful else false.</returns>
		bool Reserve(string fileName, string dirName);

		/// <summary>
		/// Call this method to Unreserve/unlock a file.
		/// </summary>
		/// <param name="fileName">Name of the File to be unlocked.</param>
		/// <param name="dirName">Directory in which the file is located in your local machine.</param>
		/// <returns>True if call is successful else false.</returns>
		bool UnReserve(string fileName, string dirName);

		/// <summary>
		/// Call this method to checkin/update the file to 3Dexperience petal.
		/// </summary>
		/// <param name="fileName">Name of the File to be checkedin.</param>
		/// <param name="dirName">Directory in which the file is located in your local machine.</param>
		/// <param name="dependentPhIDs">Array of dependent physical IDs.</param>
		/// <param name="newRevision">Boolean flag to tell whether to save checkedin file as new revision file.</param>
		/// <param name="revisionComment">Any comment related to revision that you want to accompany with checkedin file.</param>
		/// <returns>Returns true or false fo each method call as it requests the dispacther to process the request and gets the acknowledgement.</returns>
		bool BeginCheckin(string fileName, string dirName, string[] dependentPhIDs, bool newRevision, string revisionComment);

		/// <summary>
		/// Request the plugin to process a previously submitted checkin request.
		/// </summary>
		/// <returns>True if the request has been processed else false.</returns>
		bool RequestCheckinStatus();

		/// <summary>
		/// Call this method to download the 3Dexperience file to local machine.
		/// </summary>
		/// <param name="phIDToDownload">Physical ID of the file to be downloaded.</param>
		/// <param name="fileCheckoutDir">Directory to where the file should be downloaded to.</param>
		/// <param name="dependentFileCheckoutDir">Directory to where the dependent files should be downloaded to.</param>
		/// <returns>Returns an object containing list of dependent file paths and list of dependent file IDs.</returns>
		ExpandCheckoutInfo CheckoutExpand(string phIDToDownload, string fileCheckoutDir, string dependentFileCheckoutDir);

		/// <summary>
		/// Call this method after expand checkout to initiate the actual downloading of files.
		/// </summary>
		/// <param name="expandCheckoutInfo">The object returned by CheckoutExpand method.</param>
		/// <returns>A URL form where all the content can be downloaded.</returns>
		DownloadCheckoutInfo CheckoutDownload(ExpandCheckoutInfo expandCheckoutInfo);

		/// <summary>
		/// Call this method to check if connection between plugin and 3Dexperience is intact.
		/// </summary>
		/// <returns>True of connection is established else false.</returns>
		bool IsConnected();

		/// <summary>
		/// Call this method to logout from 3Dexperience and close the plugin.
		/// </summary>
		/// <returns>True if request is acknowledged by the 3Dexperience dispatcher else false or any exception occurs.</returns>
		bool Logout();

		/// <summary>
		/// Call this method to change user/tenantname for plugin.
		/// </summary>
		/// <param name="securityContextName">Security Context of the tenant in form of Role/Tenant.</param>
		/// <param name="locale">Locale in String form</param>
		/// <returns>True if request is acknowledged by the 3Dexperience dispatcher else false or any exception occurs.</returns>
		bool ChangeSettings(string securityContextName, string locale);

		/// <summary>
		/// Call this method to find information about the file.
		/// </summary>
		/// <param name="fileName">The Name of the file for which information is supposed to provided/returned.</param>
		/// <param name="directory">The directory in which the file has been checked out.</param>
		/// <param name="isParentFile">True or false depending on whether file is a parent file.</param>
		/// <param name="updateFromServer">True or false depending whether to update(download) the file information from server.</param>
		/// <returns>Returns an object containing information about file.</returns>
		FileInfo GetFileInfo(string fileName, string directory, bool isParentFile, bool updateFromServer);

		/// <summary>
		/// Call this method to find information on who has locked the parent file.
		/// </summary>
		/// <param name="fileName">The Name of the file for which information is supposed to provided/returned.</param>
		/// <param name="directory">The directory in which the file has been checked out.</param>
		/// <param name="updateFromServer">True or false depending whether to update(download) the file information from server.</param>
		/// <returns>Returns an object containing information about user who has locked the file.</returns>
		FileLockInfo GetParentFileLockedBy(string fileName, string directory, bool updateFromServer);

		/// <summary>
		/// Call this method to download the dtel of all parts and assemblies.
		/// </summary>
		/// <param name="fileName">The Name of the file for which dtel file is supposed to be provided/returned.</param>
		/// <param name="directory">Directory where file will be placed.</param>
		void GetPolledIEFFileData(string fileName, string directory);

		//New Web 3D: 
		/// <summary>
		/// Call this method to navigate to playblast view for files on the petal.
		/// </summary>
		/// <param name="message">The query url passed.</param>
		/// <returns>JSON Object with status code as OK or Error.</returns>
		string MessageFromCEF(string message);

		/// <summary>
		/// Call this method to get the phID from all visualize files passed.
		/// </summary>
		/// <param name="arg">The list of urls passed.</param>
		/// <returns>JSON Object containing the array of file ids.</returns>
		string GetPhidFrom_open_SetObjectJSONObj(string arg);

		/// <summary>
		/// Call this method to init my session.
		/// </summary>
		/// <returns>JSON Object containing the array of file ids.</returns>
		string GetInitMySessionScript();

		/// <summary>
		/// Call this method to flush session objects.
		/// </summary>
		/// <returns>JSON Object containing the array of file ids.</returns>
		string GetFlushSessionObjectsScript(bool clearDictionary);

		/// <summary>
		/// Call this method to get Send content to session javascript list.
		/// </summary>
		/// <param name="filePath">The list of urls passed.</param>
		/// <returns>JSON Object containing the array of file ids.</returns>
		string GetSendContentToMySessionScript(string filePath, List<string> SWDependentFiles, out bool blowModifications);

		/// <summary>
		/// Call this method to get Send content to session javascript list.
		/// </summary>
		/// <param name="filePath">The list of urls passed.</param>
		/// <returns>JSON Object containing the array of file ids.</returns>
		bool GetUpdateMySessionScript(string filePath, List<string> dependentFilePaths, bool updateFromServer, bool updateChildren, out List<string> scripts);

		/// <summary>
		/// Call this method to visualize file.
		/// </summary>
		/// <returns>Selected Js.</returns>
		string SelectedObjectPath();

		/// <summary>
		/// Call this method to visualize file.
		/// </summary>
		/// <returns>Selected File Name.</returns>
		string SetSelection(string arg);

		/// <summary>
		/// Call this method to set thumbnails for a particular iden.
		/// </summary>
		/// <param name="arg">The object id.</param>
		/// <returns>JSON Object containing.</returns>
		string GetObjectIdForTryOpenFile(string arg);
		/// <summary>
		/// Call this method when export geometry fails.
		/// </summary>
		/// <param name="isModified"> </param>
		void UpdateSessionStatus(bool? isModified);

		/// <summary>
		/// Base Cache Directory
		/// </summary>
		string BaseCacheDirectory { get; set; }

		/// <summary>
		/// Directory name when files are visualized using CEF
		/// </summary>
		string VisualizeFilesCacheDirectory { get; }

		/// <summary>
		/// Initialize cache directory.
		/// </summary>
		void InitCache();

		/// <summary>
		/// Cache a file
		/// </summary>
		/// <param name="path"></param>
		/// <param name="phID"></param>
		void AddFileToCache(string path, string phID);

		/// <summary>
		/// Returns the path of a cached file or null if file is not in cache
		/// </summary>
		/// <param name="phID"></param>
		/// <returns></returns>
		string GetFilePathFromCache(string phID);
	}
}
