/*
 * Holds two settable startup options: an environment-reset flag and an assembly version.
 */
using System;

namespace Daldarix.Common.PlugIns.Remote {
	internal class RemotePluginStartupInfo {
		public bool ResetEnvironmentVars {
			get; set;
		}

		public Version AssemblyNameVersion {
			get; set;
		}
	}
}
