/*
 * Exposes one discovered plugin type and its assembly by forwarding name, type, path and
 * loadability from the two info objects. CreateInstance returns a proxy when the assembly has
 * remote startup info, and otherwise an instance loaded from the assembly path.
 */
using System;

namespace Daldarix.Common.PlugIns {
	public class PlugInToken {
		private readonly PlugInAssemblyInfo assInfo;
		private readonly PlugInTypeInfo typeInfo;

		internal PlugInToken(PlugInAssemblyInfo assInfo, PlugInTypeInfo typeInfo) {
			this.assInfo = assInfo;
			this.typeInfo = typeInfo;
		}

		public bool CanBeLoaded { get { return assInfo.CouldBeLoaded; } }
		public string FriendlyName { get { return typeInfo.FriendlyName; } }
		public Type Type { get { return typeInfo.Type; } }
		public string Path { get { return assInfo.Path; } }

		public TInterface CreateInstance<TInterface>() {
			if (assInfo.RemoteStartupInfo != null) { // Out-of-process Plugin
				return PlugInStore.CreateProxyInstance<TInterface>(typeInfo);
			}
			return PlugInStore.CreateInstanceFromAssembly<TInterface>(Path, Type);
		}
	}
}
