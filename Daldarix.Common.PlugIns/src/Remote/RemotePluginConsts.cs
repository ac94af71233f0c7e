using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Daldarix.Common.PlugIns.Remote {
	public static class RemotePluginConsts {
		public const string PLUGIN_HOST_EXECUTABLE = "SWVisualize.Exchange.PluginHost.exe";
		public const string PLUGIN_HOST_LOGFILE_SEPARATOR = " - ";
		public const string PLUGIN_HOST_LOGFILE_TITLE = "PluginHost";

		/// <summary>
		/// Helper addresses are this prefix directly followed by the helper's PID and a '/'.
		/// RemoteImporterProxy parses the PID back out of it.
		/// </summary>
		public const string ADDRESS_PREFIX = "net.pipe://localhost/BSPluginHost";
		public const string ADDRESS_ADMIN = "AdminService";
		public const string ADDRESS_IMPORTER_DIR = "ImporterServices";

		/// <summary>
		/// The admin binding keeps WCF's default limits and timeouts.
		/// </summary>
		public static readonly Binding BINDING_ADMIN = new NetNamedPipeBinding();

		/// <summary>
		/// OpenTimeout also bounds how long SafeStartupChannelFactory keeps retrying to reach a
		/// helper that is still starting.
		/// </summary>
		public static readonly Binding BINDING_IMPORTER = new NetNamedPipeBinding {
			// bigger values allow processing of big assemblies => we want "unlimited"
			TransferMode = System.ServiceModel.TransferMode.Streamed,
			MaxReceivedMessageSize = long.MaxValue,
			SendTimeout = new TimeSpan(24, 0, 0), // 24 hours for transmitting 
			ReceiveTimeout = new TimeSpan(0,1,0), // 1 minute between messages
			OpenTimeout = new TimeSpan(0,0,30), // 30 seconds timeout until the plugin host socket is open
			CloseTimeout = new TimeSpan(0, 0, 30), // 30 seconds timeout until the plugin host socket is closed
			ReaderQuotas = new XmlDictionaryReaderQuotas {
				MaxStringContentLength = int.MaxValue,
				MaxArrayLength = int.MaxValue,
				MaxBytesPerRead = int.MaxValue,
				MaxDepth = int.MaxValue,
				MaxNameTableCharCount = int.MaxValue
			}
		};
	}
}
