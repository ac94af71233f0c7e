using System;

namespace Daldarix.Common.PlugIns {
	/// <summary>
	/// Set once in the constructor and read-only afterwards; PlugInToken reads Type and
	/// FriendlyName from it and passes it to the proxy factory.
	/// </summary>
	internal class PlugInTypeInfo {
		public PlugInTypeInfo(Type type, string friendlyName, string version, Uri remoteServiceUri) {
			Type = type;
			FriendlyName = friendlyName;
			Version = version;
			RemoteServiceUri = remoteServiceUri;
		}

		/// <summary>
		/// The concrete type of the PlugIn
		/// </summary>
		public Type Type { get; private set; }

		/// <summary>
		/// The friendly/display-name of the PlugIn
		/// </summary>
		public string FriendlyName { get; private set; }

		/// <summary>
		/// The PlugIn's version
		/// </summary>
		public string Version { get; private set; }
		
		/// <summary>
		/// The service's remote URI if this PlugIn was marked Out-of-Process, <c>null</c> otherwise.
		/// </summary>
		public Uri RemoteServiceUri { get; private set; }
	}
}
