/*
 * WCF contract for administering a plugin host: shut it down, load a plugin by path, list plugins
 * keyed by URI, and ping it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Daldarix.Common.PlugIns.Remote {
	[ServiceContract]
	public interface IAdminService : IPingableService {
		[OperationContract]
		void ShutdownHost();

		[OperationContract]
		bool LoadPlugin(string pluginPath);

		[OperationContract]
		Dictionary<Uri, string> GetAvailablePlugins();
	}
}
