namespace Daldarix.Exchange._3DExperience {
	/// <summary>
	/// This version adds an Init overload without a platform ID and a BeginCheckin that takes
	/// CheckinData. CheckinData bundles the older parameters plus the folder and thumbnail fields.
	/// The new overload is also asynchronous, so its true result means acknowledged, not completed.
	/// </summary>
	public interface IPowerByConnectorPluginV2 : IPowerByConnectorPlugin {
		/// <summary>
		/// Call this method to initialize the 3Dexperience plugin. This should be the first method to call.
		/// </summary>
		/// <param name="port">The port at which the plugin should run. For eg. 5050.</param>
		/// <param name="logTargetDir">The directory where the log files should be saved. For eg. "G:\\SDK Init\\".</param>
		/// <param name="serverURL">The 3Dexperience server URL.</param>
		/// <returns>Returns null if login plugin is not successfull, object (attributes SpaceURL,URLWithTransientTicket,SelectedCollabSpace,UserName,Tenant, DashboardURL, SwymURL, PassportURL) containing details after successful login anf plugin initilization.</returns>
		LoginResponseInfo Init(int port, string logTargetDir, string serverURL);

		/// <summary>
		/// Gets the url with transient ticket for iframes
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		string GetUrlWithTransientTicket(string url, string platformID);

		/// <summary>
		/// Call this method to checkin/update the file to 3Dexperience petal.
		/// </summary>
		/// <param name="checkinData">Encapsulates relevant parameters to be passed to the earlier version of this method</param>
		/// <returns>Returns true or false fo each method call as it requests the dispacther to process the request and gets the acknowledgement.</returns>
		bool BeginCheckin(CheckinData checkinData);
	}
}
