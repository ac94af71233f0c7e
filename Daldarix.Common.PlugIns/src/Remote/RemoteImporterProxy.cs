/*
 * Implements ISceneImporter and ISceneProvider on the client side by forwarding each call to an
 * IImporterService hosted at importerServiceAddr. Every call builds its own
 * SafeStartupChannelFactory, which waits until the endpoint answers a ping, then makes one remote
 * call and disposes the factory. Most calls first run FetchInfoLazyInit, which caches the importer
 * info and the coordinate matrix after the first successful fetch. Failures go through
 * HandleError, which always throws and may replace importerServiceAddr with an address from
 * PlugInStore.RecoverRemotePlugin. Load and preLoad first check that the host process named in the
 * address still exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Tessellation.Types;
using System.ServiceModel;
using WarningMessage = Daldarix.Exchange.Scene.ImportWarning;
using Daldarix.Exchange.Common.Types;
using Matrix34 = Daldarix.Exchange.Common.Types.Matrix34;

namespace Daldarix.Common.PlugIns.Remote {
	public class RemoteImporterProxy : ISceneImporter, ISceneProvider {
		private static readonly ILog Log = LogManager.GetLogger();

		/// <summary>
		/// Not readonly, because recovery in Load, preLoad and HandleError replaces it with the
		/// address returned by PlugInStore.RecoverRemotePlugin.
		/// </summary>
		private Uri importerServiceAddr;
		/// <summary>
		/// Cached importer info that doubles as the cache flag: while it is null, FetchInfoLazyInit
		/// asks the service again.
		/// </summary>
		private SceneImporterInfo sceneImporterInfo;

		/// <summary>
		/// Stays Identity until FetchInfoLazyInit fetches it together with the info.
		/// </summary>
		private Matrix34 coordinateSystemMatrix;

		/// <summary>
		/// Logs each progress report as a percentage (0.25 is logged as 25%) and passes it to the
		/// delegate when one was given. UseSynchronizationContext = false makes WCF run callbacks
		/// on its own threads instead of posting them to the caller's context, which may be blocked
		/// inside the call.
		/// </summary>
		[CallbackBehavior(UseSynchronizationContext = false)]
		class ImporterCallback : IImporterServiceCallback {
			private readonly ProgressReportDelegate progress;

			internal ImporterCallback() {
				progress = null;
			}

			internal ImporterCallback(ProgressReportDelegate progress) {
				this.progress = progress;
			}

			public void ReportProgress(float currentProgress, string message) {
				Log.Debug("Received progress callback (" + (currentProgress * 100.0f) + "%): " + message);
				progress?.Invoke(currentProgress, message);
			}
		}

		public RemoteImporterProxy(Uri importerServiceAddr) {
			this.importerServiceAddr = importerServiceAddr;
			this.sceneImporterInfo = null;

			this.coordinateSystemMatrix = Matrix34.Identity;
		}

		public Matrix34 CoordinateSystemMatrix {
			get {
				// The first read makes one remote round trip for both the info and the matrix;
				// later reads use the cache.
				FetchInfoLazyInit();

				return coordinateSystemMatrix;
			}
		}

		public SceneImporterInfo SceneImporterInfo {
			get {
				FetchInfoLazyInit();

				return sceneImporterInfo;
			}
		}

		/// <summary>
		/// Priority is accepted for every address. Spatial and DisplayList are accepted only when
		/// the service path contains the matching marker text; for example, a path containing
		/// "Spatial" accepts Spatial. Any other hint returns false.
		/// </summary>
		public bool AcceptsHint(ImporterHint hint) {
			if (hint == ImporterHint.Priority) {
				return true;
			}

			if (hint == ImporterHint.Spatial && importerServiceAddr.AbsolutePath.Contains("Spatial")) {
				return true;
			}

			if (hint == ImporterHint.DisplayList && importerServiceAddr.AbsolutePath.Contains("SolidWorksDL")) {
				return true;
			}

			return hint == ImporterHint.Priority;
		}

		public List<string> AssemblySubfiles {
			get {
				FetchInfoLazyInit();

				// Stays null only if the service returns null: on failure HandleError throws, so
				// the "Done." log and the return are skipped.
				List<string> subfiles = null;

				Log.Debug("Calling AssemblySubfiles...");

				try {
					// A fresh factory per call: CreateChannel waits up to the binding's
					// OpenTimeout for the host to answer, and leaving the using block closes the
					// factory.
					using (var channelFactory =
						new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
																		new EndpointAddress(importerServiceAddr))) {
						var importerService = channelFactory.CreateChannel();
						subfiles = importerService.GetAssemblySubfiles();
					}
				}
				catch (Exception e) {
					HandleError(e);
				}

				Log.Debug("Done.");

				return subfiles;
			}
		}

		public List<WarningMessage> GetWarningMessages() {
			FetchInfoLazyInit();

			List<WarningMessage> warningMessages = null;

			Log.Debug("Calling GetWarningMessages...");

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
																	new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					warningMessages = importerService.GetWarningMessages();
				}
			}
			catch (Exception e) {
				HandleError(e);
			}

			Log.Debug("Done.");

			return warningMessages;
		}

		public SceneNode FetchTree() {
			FetchInfoLazyInit();

			SceneNode rootNode = null;

			Log.Debug("Calling FetchTree...");

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
																	new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					rootNode = importerService.FetchTree();
				}
			}
			catch (Exception e) {
				HandleError(e);
			}

			Log.Debug("Done.");

			return rootNode;
		}

		/// <summary>
		/// Same pattern as FetchTree, but asks for the tree of the named configuration through
		/// FetchTreeFromConfig.
		/// </summary>
		public SceneNode FetchTree(string configName) {
			FetchInfoLazyInit();

			SceneNode rootNode = null;

			Log.Debug("Calling FetchTree(string)...");

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
																	new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					rootNode = importerService.FetchTreeFromConfig(configName);
				}
			}
			catch (Exception e) {
				HandleError(e);
			}

			Log.Debug("Done.");

			return rootNode;
		}

		/// <summary>
		/// Returns the service's root nodes keyed by string, through the operation named
		/// FetchDataRootNodeList.
		/// </summary>
		public IDictionary<string, SceneNode> FetchRootNodeList() {
			FetchInfoLazyInit();

			IDictionary<string, SceneNode> rootNodeList = null;

			Log.Debug("Calling FetchRootNodeList...");

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
																	new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					rootNodeList = importerService.FetchRootNodeList();
				}
			}
			catch (Exception e) {
				HandleError(e);
			}

			Log.Debug("Done.");

			return rootNodeList;
		}

		public SceneNodeData FetchData(SceneNode node) {
			FetchInfoLazyInit();

			SceneNodeData data = null;

			Log.Debug("Calling FetchData (single node)...");

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
																	new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					data = importerService.FetchData(node);
				}
			}
			catch (Exception e) {
				HandleError(e);
			}

			Log.Debug("Done.");

			return data;
		}

		/// <summary>
		/// One round trip for the whole list; the result is keyed by SceneNodeId.
		/// </summary>
		public IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes) {
			FetchInfoLazyInit();

			IDictionary<SceneNodeId, SceneNodeData> data = null;


			Log.Debug("Calling FetchData (multi nodes)...");

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
																	new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					data = importerService.FetchData(nodes);
				}
			}
			catch (Exception e) {
				HandleError(e);
			}

			Log.Debug("Done.");

			return data;
		}

		public bool Load(string filename,
								MeshRefinementData tessSettings,
								ProgressReportDelegate progressReportDelegate) {
			// pre-step 1: check if the process is actually running...
			string pid_str = importerServiceAddr.AbsoluteUri.Substring(RemotePluginConsts.ADDRESS_PREFIX.Length,
				importerServiceAddr.AbsoluteUri.IndexOf('/', RemotePluginConsts.ADDRESS_PREFIX.Length) - RemotePluginConsts.ADDRESS_PREFIX.Length);

			try {
				Process.GetProcessById(Convert.ToInt32(pid_str, CultureInfo.InvariantCulture));
			}
			catch (Exception) {
				Log.Warn("The PluginHost with PID=" + pid_str + " doesn't seem to be running!");

				importerServiceAddr = PlugInStore.RecoverRemotePlugin(importerServiceAddr);
			}

			Log.Debug("Calling Load...");

			bool ret = false;

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
							new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					ret = importerService.Load(filename, tessSettings);
				}
			}
			catch (Exception e) {
				HandleError(e);
			}

			Log.Debug("Done.");

			// Runs after the load, so if the cache was still empty it is filled from the address
			// in use after any recovery.
			FetchInfoLazyInit();

			return ret;
		}
		/// <summary>
		/// Same process check and recovery as Load, then calls the service's preLoad with only the
		/// file name.
		/// </summary>
		public bool preLoad(string filename) {
			// pre-step 1: check if the process is actually running...
			string pid_str = importerServiceAddr.AbsoluteUri.Substring(RemotePluginConsts.ADDRESS_PREFIX.Length,
				importerServiceAddr.AbsoluteUri.IndexOf('/', RemotePluginConsts.ADDRESS_PREFIX.Length) - RemotePluginConsts.ADDRESS_PREFIX.Length);

			try {
				Process.GetProcessById(Convert.ToInt32(pid_str, CultureInfo.InvariantCulture));
			}
			catch (Exception) {
				Log.Warn("The PluginHost with PID=" + pid_str + " doesn't seem to be running!");

				importerServiceAddr = PlugInStore.RecoverRemotePlugin(importerServiceAddr);
			}

			Log.Debug("Calling preLoad...");

			bool ret = false;

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
							new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					ret = importerService.preLoad(filename);
				}
			}
			catch (Exception e) {
				HandleError(e);
			}

			Log.Debug("Done.");

			FetchInfoLazyInit();

			return ret;
		}


		/// <summary>
		/// Runs FetchInfoLazyInit first like the other scene calls, so a first Unload can also make
		/// an info request.
		/// </summary>
		public void Unload() {
			FetchInfoLazyInit();

			Log.Debug("Calling Unload...");

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
																	new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					importerService.Unload();
				}
			}
			catch (Exception e) {
				HandleError(e);
			}


			Log.Debug("Done.");
		}

		/// <summary>
		/// Unlike most calls, it skips FetchInfoLazyInit, so no info request is made before the
		/// shutdown.
		/// </summary>
		public void Shutdown() {
			Log.Debug("Calling Shutdown...");

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
																	new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					importerService.Shutdown();
				}
			}
			catch (Exception e) {
				HandleError(e);
			}


			Log.Debug("Done.");
		}

		/// <summary>
		/// Both values come over one channel from the same host. If GetSceneImporterInfo returns
		/// null, the cache stays empty and the next call fetches again. A failure rethrows through
		/// HandleError, so callers never proceed without the info.
		/// </summary>
		private void FetchInfoLazyInit() {
			if (sceneImporterInfo != null) {
				return;
			}

			Log.Debug("Fetching Importer Info...");

			try {
				using (var channelFactory =
					new SafeStartupChannelFactory<IImporterService>(RemotePluginConsts.BINDING_IMPORTER,
						new EndpointAddress(importerServiceAddr))) {
					var importerService = channelFactory.CreateChannel();
					sceneImporterInfo = importerService.GetSceneImporterInfo();
					this.coordinateSystemMatrix = importerService.GetCoordinateSystemMatrix();
				}

				Log.Debug("Done.");
			}
			catch (Exception e) {
				HandleError(e);
			}
		}

		/// <summary>
		/// Every path ends in a throw. FaultException is tested first because it derives from
		/// CommunicationException, so a fault sent by the service is rethrown without triggering
		/// recovery.
		/// </summary>
		private void HandleError(Exception ex) {
			Log.Error("Error during Remote Import: " + ex.Message);
			Log.Debug("Stack trace: ", ex);

			if (ex is FaultException) {
				var exType = ex.GetType();
				// Detail is read by reflection because the fault's type argument isn't known here;
				// it is rethrown only when it is an Exception.
				if (exType.IsGenericType && exType.GetGenericTypeDefinition() == typeof(FaultException<>)) {
					var detail = exType.GetProperty("Detail").GetValue(ex, null) as Exception;
					if (detail != null) {
						throw detail;
					}
				}

				throw ex;
			}

			// Connection and timeout failures fetch a new address from RecoverRemotePlugin and
			// tell the caller to retry; the failed call itself is not repeated.
			if (ex is CommunicationException || ex is TimeoutException) {
				importerServiceAddr = PlugInStore.RecoverRemotePlugin(importerServiceAddr);

				throw new Exception("Successfully recovered: Please try again.");
			}

			// A thread abort also recovers the address, then rethrows the original exception.
			if (ex is ThreadAbortException) {
				importerServiceAddr = PlugInStore.RecoverRemotePlugin(importerServiceAddr);
			}

			throw ex;
		}
	}
}
