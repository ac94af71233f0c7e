/*
 * Hosts a scene importer plug-in whose native Spatial InterOp work all runs on one static
 * background task. Load, Unload and Shutdown each queue a delegate with a TaskCompletionSource
 * into a shared blocking collection, then block until the loop completes it. The loop takes items
 * one at a time in arrival order, so native calls from every instance are serialized on the same
 * thread. Library initialization status is static and shared by all instances. The loaded tree
 * belongs to each instance, and FetchTree and FetchData throw until a load has set it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.Types;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Common.Interfaces;
using Daldarix.Exchange.Common.PlugIn;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Exceptions;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Scene.Interfaces;
using Daldarix.Exchange.Scene.Types;
using Daldarix.Exchange.Tessellation.Types;
using Daldarix.LocalizationResources.ImportResources;
using Float3 = Daldarix.Exchange.Common.Types.Float3;
using Float4 = Daldarix.Exchange.Common.Types.Float4;
using Matrix34 = Daldarix.Exchange.Common.Types.Matrix34;

namespace Daldarix.ImportExport.SpatialImporter
{
	/// <exclude/>
	[PlugIn("Spatial Importer", Version = "1.0.0.0")]
	public partial class SpatialImporter : ISceneImporter, IDisposable
	{
		/// <exclude/>
		protected SceneImporterInfo _sceneImporterInfo;

		private unsafe SPAIopProductStructureImporter* _iopPSImporter;

		private unsafe SPAIopInputProductStructure* _iopPS;

		private static ILog _log = LogManager.GetLogger(typeof(SpatialImporter));

		/// <summary>
		/// Holds the last status from SPAIopCGMSystem.Initialize and is shared by all instances; -1
		/// means not initialized, and ShutdownInternal resets it to -1 so a later
		/// InitializeInternal initializes again.
		/// </summary>
		private static int _spatialInitStatus = -1;

		/// <summary>
		/// Each queued item holds the worker delegate, its argument tuple or null, and the
		/// completion source the caller waits on. It is declared before _importBackgroundTask, so
		/// the collection exists when static initialization starts the loop.
		/// </summary>
		private static BlockingCollection<Tuple<Delegate, object, TaskCompletionSource<bool>>> _importBlockingCollection =
			new BlockingCollection<Tuple<Delegate, object, TaskCompletionSource<bool>>>();

		/// <summary>
		/// This task is started by the static field initializers, before the static constructor
		/// body runs.
		/// </summary>
		private static Task _importBackgroundTask = Task.Run((Action)ImportBackgroundTaskLoop);

		private unsafe SPAIopDocument* _iopSourceDoc = null;

		private SceneNode _rootSceneNode = null;

		private Dictionary<int, SceneNode> _partSubtreeCache = new Dictionary<int, SceneNode>();

		private string _filename;

		private bool _polygonOnly;

		private List<ImportWarning> _warningMessages = new List<ImportWarning>();

		private List<string> _assemblyDependentFiles = new List<string>();

		/// <summary>
		/// Compared ignoring case, so paths that differ only in letter case count as one entry.
		/// </summary>
		private HashSet<string> _missingFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		private Dictionary<Float4, MaterialData> _colorToMaterialDict = new Dictionary<Float4, MaterialData>();

		/// <summary>
		/// Names compare ignoring case, as in _materialNames; _colorToMaterialDict instead keys on
		/// Float4 equality.
		/// </summary>
		private Dictionary<string, MaterialData> _materialToMaterialDict = new Dictionary<string, MaterialData>(StringComparer.OrdinalIgnoreCase);

		private Dictionary<string, int> _materialNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// SetErrorMode is called twice: the inner call sets the flag and returns the previous
		/// mode, and the outer call ORs that previous mode with the flag so earlier error-mode
		/// settings are kept.
		/// </summary>
		static SpatialImporter()
		{
			/** Keeps the system from showing critical-error message boxes while files are opened. */
			Native.SetErrorMode(Native.SetErrorMode(Native.ErrorModeOptions.SEM_FAILCRITICALERRORS) |
			                    Native.ErrorModeOptions.SEM_FAILCRITICALERRORS);
		}

		/// <exclude />
		public unsafe SpatialImporter()
		{
			_iopSourceDoc = null;
			_iopPSImporter = null;
			_iopPS = null;

			// These capability flags reach the host through SceneImporterInfo;
			// SpatialImporterNoTess overrides tessellation support and priority after this
			// constructor has run.
			_sceneImporterInfo = new SceneImporterInfo();

			_sceneImporterInfo.ProvidesGeometryData = true;
			_sceneImporterInfo.ProvidesTessellatableGeometryData = true;
			_sceneImporterInfo.ProvidesMaterialData = true;
			_sceneImporterInfo.ProvidesTextureReferenceData = false;
			_sceneImporterInfo.ProvidesCameraData = false;
			_sceneImporterInfo.ProvidesAnimationData = false;
			_sceneImporterInfo.ImporterPriority = 10;
			GC.KeepAlive(this);
		}

		/// <exclude/>
		public virtual Matrix34 CoordinateSystemMatrix
		{
			get
			{
				var coordinateSystemMatrix = default(Matrix34);

				coordinateSystemMatrix.A = Float3.PositiveAxisX;
				coordinateSystemMatrix.B = Float3.PositiveAxisY;
				coordinateSystemMatrix.C = Float3.PositiveAxisZ;
				coordinateSystemMatrix.D = Float3.Origin;

				// Builds the identity axes at the origin, then applies a factor of 0.001 through
				// Matrix34.Scale; with a uniform scale, 1000 file units become 1.
				var result = Matrix34.Scale(coordinateSystemMatrix, 0.001f);
				GC.KeepAlive(this);
				return result;
			}
		}

		#region ISceneImporter implementation

		/// <exclude/>
		public virtual SceneNode FetchTree(string configName)
		{
			// configName is ignored, so every configuration gets the same single tree.
			return FetchTree();
		}

		/// <exclude/>
		public virtual SceneNode FetchTree()
		{
			// Read once into a local so the null check and the return see the same reference.
			var rootNode = _rootSceneNode;
			if (rootNode == null)
			{
				throw new InvalidOperationException("No file is loaded!");
			}

			return rootNode;
		}

		/// <exclude/>
		public virtual IDictionary<string, SceneNode> FetchRootNodeList()
		{
			var rootNodes = new Dictionary<string, SceneNode>();
			// Always holds one entry under the key Default, which is the tree FetchTree returns;
			// it throws like FetchTree when nothing is loaded.
			rootNodes.Add("Default", FetchTree());
			GC.KeepAlive(this);
			return rootNodes;
		}

		/// <exclude/>
		public virtual SceneNodeData FetchData(SceneNode n)
		{
			if (_rootSceneNode == null)
			{
				throw new InvalidOperationException("No file is loaded!");
			}

			// Wraps the node in a one-item list for the list overload, then picks its entry by
			// n.NodeId.
			List<SceneNode> list = new List<SceneNode>();
			list.Add(n);

			var nodeData = FetchData(list)[n.NodeId];
			GC.KeepAlive(this);
			return nodeData;
		}

		/// <exclude/>
		public virtual SceneImporterInfo SceneImporterInfo => _sceneImporterInfo;

		/// <exclude/>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool AcceptsHint(ImporterHint hint)
		{
			// Only the DisplayList and Spatial hints are accepted.
			switch (hint)
			{
				case ImporterHint.DisplayList:
				case ImporterHint.Spatial:
					return true;
				default:
					return false;
			}
		}

		/// <exclude/>
		public virtual List<string> AssemblySubfiles => _assemblyDependentFiles;

		/// <exclude/>
		public virtual List<ImportWarning> GetWarningMessages()
		{
			// Returns the live list rather than a copy, so callers see entries added later.
			return _warningMessages;
		}

		/// <summary>
		///     Called when the plugin is loading a file.
		///     Queues the import on the background import thread and waits for its result.
		/// </summary>
		/// <param name="filename">The name of the file on disk that will be loaded</param>
		/// <param name="tessSettings">The settings object that constains information about icosphere tessellation</param>
		/// <param name="progressReportDelegate">
		///     A delegate (function) that accepts a float (progress) and string (message) that can be
		///     called to update the loading gui
		/// </param>
		/// <returns>True if the spatial interop library could successfully load the file, false otherwise</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool Load(string filename, MeshRefinementData tessSettings, ProgressReportDelegate progressReportDelegate)
		{
			// Packs the arguments into the tuple type that ImportBackgroundTaskLoop casts back to;
			// the worker's bool result or exception comes back through the completion source.
			var importArgs = new Tuple<string, MeshRefinementData, ProgressReportDelegate>(filename, tessSettings, progressReportDelegate);
			var taskCompletionSource = new TaskCompletionSource<bool>();

			var delegateArgs = new Tuple<Delegate, object, TaskCompletionSource<bool>>((ImportBackgroundWorkerDelegate)ImportBackgroundWorker,
				importArgs, taskCompletionSource);

			_importBlockingCollection.Add(delegateArgs);
			try
			{
				// Blocks the caller until the loop has run this item and every item queued before
				// it.
				var retVal = taskCompletionSource.Task.Result;
				GC.KeepAlive(this);
				return retVal;
			}
			catch (AggregateException ex)
			{
				// Task.Result wraps worker exceptions in AggregateException, so the inner
				// exception is rethrown. An AggregateException with no inner exception falls
				// through, and Load returns false.
				if (ex.InnerException != null)
				{
					throw ex.InnerException;
				}
			}
			catch (Exception ex)
			{
				// Any other failure while waiting is wrapped in SpatialImportException.
				throw new SpatialImportException("An error occurred during Spatial InterOp import.", ex);
			}

			GC.KeepAlive(this);
			return false;
		}

		/// <exclude />
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual bool preLoad(string filename)
		{
			return false;
		}

		/// <summary>
		///     Unloads the Spatial Interop backwards from instance creation for the running to continue without memory leaks
		/// </summary>
		public virtual void Unload()
		{
			// Queued like Load so teardown runs on the background thread. The bool result is
			// discarded, but a worker exception still surfaces here inside an AggregateException.
			var taskCompletionSource = new TaskCompletionSource<bool>();
			_importBlockingCollection.Add(new Tuple<Delegate, object, TaskCompletionSource<bool>>(
				(UnloadBackgroundWorkerDelegate)UnloadBackgroundWorker, null, taskCompletionSource));
			_ = taskCompletionSource.Task.Result;

			GC.KeepAlive(this);
		}

		/// <summary>
		/// Shuts down the Spatial InterOp system on the background import thread.
		/// </summary>
		public virtual void Shutdown()
		{
			// Routed through the queue like Unload; shutdown changes the static library state that
			// every instance shares.
			var taskCompletionSource = new TaskCompletionSource<bool>();
			_importBlockingCollection.Add(new Tuple<Delegate, object, TaskCompletionSource<bool>>(
				(ShutdownBackgroundWorkerDelegate)ShutdownBackgroundWorker, null, taskCompletionSource));
			_ = taskCompletionSource.Task.Result;

			GC.KeepAlive(this);
		}
		#endregion ISceneImporter implementation

		#region Private Methods

		/// <summary>
		/// Copies all of the nodes recursively, however the data is not deep copied as this is never done in the importer
		/// </summary>
		/// <param name="parentIn">The root node containing the information that's being copied</param>
		/// <param name="parentOut">The root node of the new copy</param>
		private void CopySceneNodesWithSameDataRecursive(SceneNode parentIn, SceneNode parentOut)
		{
			// Copies depth-first: each child is recreated with the same name under parentOut
			// before its own children are copied beneath it.
			foreach (var node in parentIn.Children)
			{
				var nodeCopy = SceneNode.CreateNode(node.Name, parentOut);

				var dataNode = node.InternalData as SceneNodeData;
				if (dataNode != null)
				{
					// A SceneNodeData gets a shallow clone that carries the new node's id, so both
					// trees share the underlying data; any other InternalData object is shared by
					// reference.
					nodeCopy.InternalData = dataNode.ShallowCloneWithId(nodeCopy.NodeId);
				}
				else
				{
					nodeCopy.InternalData = node.InternalData;
				}

				CopySceneNodesWithSameDataRecursive(node, nodeCopy);
			}
		}

		/// <summary>
		/// Sets the default visibility of nodes recursively.
		/// If a node is not visible, the entire sub tree will not be visible.
		/// </summary>
		/// <param name="currentNode">The node to start setting the values on.</param>
		/// <param name="isParentNodeVisible">
		/// If the parent node isn't visible, the children are made invisible as well.
		/// </param>
		private void SetInheritedVisibilityRecursive(SceneNode currentNode, bool isParentNodeVisible)
		{
			var visibility = isParentNodeVisible;
			var dataNode = currentNode.InternalData as SceneNodeData;

			if (dataNode != null)
			{
				// Only the presence of IsVisible and the parent's visibility decide the result;
				// the existing DefaultValue is never read. A node without an IsVisible value hides
				// its whole subtree, while a node without SceneNodeData passes the parent's value
				// through. Example: under a visible parent, a child with IsVisible set gets true;
				// under a hidden parent, every descendant gets false.
				visibility = dataNode.IsVisible != null && isParentNodeVisible;
				if (dataNode.IsVisible != null)
					dataNode.IsVisible.DefaultValue = visibility;
			}

			foreach (var child in currentNode.Children)
				SetInheritedVisibilityRecursive(child, visibility);
		}

		/// <summary>
		/// Opens the file as a ZIP archive and throws LocalizedImportException if Manifest.xml
		/// declares authoring data or a ReferenceRep in PRODUCT.3dxml has the TESSELLATED format.
		/// Any other failure, such as a non-ZIP file or unreadable XML, is only logged as a
		/// warning, and the check passes.
		/// </summary>
		private static void Check3dxmlForUnsupportedData(string filepath)
		{
			_log.Debug("Checking 3DXML file...");
			System.IO.Stream manifestStream = null;
			System.IO.Stream productStream = null;
			ZipArchive archive = null;

			try
			{
				archive = ZipFile.OpenRead(filepath);

				ZipArchiveEntry manifest = null;
				ZipArchiveEntry product = null;

				// Find which ZIP archive entry is the Manifest.
				foreach (var entry in archive.Entries)
				{
					// Matches on entry.Name, the file name without its folder, ignoring case. The
					// first match for each name wins, and the scan stops once both are found.
					if (manifest == null && entry.Name.Equals("Manifest.xml", StringComparison.OrdinalIgnoreCase))
					{
						manifest = entry;
					}

					if (product == null && entry.Name.Equals("PRODUCT.3dxml", StringComparison.OrdinalIgnoreCase))
					{
						product = entry;
					}

					if (manifest != null && product != null)
					{
						break;
					}
				}

				if (manifest != null)
				{
					manifestStream = manifest.Open();

					var xmlDoc = new System.Xml.XmlDocument();
					xmlDoc.Load(manifestStream);

					var selectedNodes = xmlDoc.SelectNodes("/Manifest/WithAuthoringData");
					if (selectedNodes.Count > 0)
					{
						// Only the first WithAuthoringData element is read, and its text is
						// trimmed, so " TRUE " also rejects the file.
						if (selectedNodes[0].InnerText.Trim().Equals("true", StringComparison.OrdinalIgnoreCase))
						{
							throw new LocalizedImportException(
								"3DXML contains authoring data, cannot import!",
								ImportResource.SpatialImporter_3dxml_contains_authoring_data);
						}
					}
				}

				if (product != null)
				{
					productStream = product.Open();

					var xmlDoc = new System.Xml.XmlDocument();
					var xmlReader = new System.Xml.XmlTextReader(productStream);
					// Namespace processing is turned off so the unprefixed XPath below still
					// matches, and the null resolver stops the reader from fetching external
					// resources.
					xmlReader.Namespaces = false;
					xmlReader.XmlResolver = null;

					xmlDoc.Load(xmlReader);

					var selectedNodes = xmlDoc.SelectNodes("/Model_3dxml/ProductStructure/ReferenceRep");
					// The first ReferenceRep whose format is TESSELLATED ends the check with an
					// exception.
					foreach (System.Xml.XmlNode node in selectedNodes)
					{
						// There should only be reference representation, but we should check all of them.
						var formatAttribute = node.Attributes["format"];
						if (formatAttribute != null)
						{
							if (formatAttribute.Value.Equals("TESSELLATED", StringComparison.OrdinalIgnoreCase))
							{
								throw new LocalizedImportException(
									"3DXML contains \"TESSELLATED\" info, cannot import!",
									ImportResource.SpatialImporter_3dxml_contains_tessellated_data);
							}
						}
					}
				}
			}
			catch (LocalizedImportException lie)
			{
				// Rethrown so the rejection reaches the caller instead of being absorbed by the
				// general catch below.
				throw lie;
			}
			catch (Exception ex)
			{
				_log.Warn($"Couldn't read from 3DXML file: {ex.Message}");
			}
			finally
			{
				// Disposed in reverse order of opening; any of them may still be null if the
				// failure came first.
				productStream?.Dispose();
				manifestStream?.Dispose();
				archive?.Dispose();
			}
		}

		/// <summary>
		/// Runs on the static background task and dispatches only the three worker delegate types.
		/// Each outcome, whether a result or an exception, goes to the item's completion source,
		/// which wakes the waiting caller.
		/// </summary>
		private static void ImportBackgroundTaskLoop()
		{
			foreach (var delArgs in _importBlockingCollection.GetConsumingEnumerable())
			{
				var del = delArgs.Item1;
				var argvs = delArgs.Item2;
				var tcs = delArgs.Item3;

				try
				{
					if (del is ImportBackgroundWorkerDelegate importDelegate)
					{
						// The arguments are cast back with as, so a tuple of another shape reaches
						// the worker as null.
						tcs.SetResult(importDelegate.Invoke(argvs as Tuple<string, MeshRefinementData, ProgressReportDelegate>));
					}
					else if (del is UnloadBackgroundWorkerDelegate unloadDelegate)
					{
						tcs.SetResult(unloadDelegate.Invoke());
					}
					else if (del is ShutdownBackgroundWorkerDelegate shutdownDelegate)
					{
						tcs.SetResult(shutdownDelegate.Invoke());
					}
				}
				catch (Exception ex)
				{
					tcs.SetException(ex);
				}
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool UnloadBackgroundWorker()
		{
			UnloadInternal();
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool ShutdownBackgroundWorker()
		{
			ShutdownInternal();
			return true;
		}

		private unsafe void InitializeInternal()
		{
			// Skipped while the shared status equals IopSuccess, so repeated loads initialize the
			// library only once.
			if (_spatialInitStatus != SPAIopCGMSystem.IopSuccess)
			{
				_log.Debug("Initializing InterOp.");

				var initKey = DLSKey.GeneratedKey;
				// A failing status stays stored, so the next call tries to initialize again.
				_spatialInitStatus = SPAIopCGMSystem.Initialize(initKey, false);

				if (_spatialInitStatus != SPAIopCGMSystem.IopSuccess)
				{
					_log.Error("SPAIopCGMSystem::Initialize returned " + _spatialInitStatus + "; verify the license string.");
					throw new SpatialImportException("Could not initialize Spatial Importer, check Spatial license!");
				}
			}
			GC.KeepAlive(this);
		}

		private unsafe void ShutdownInternal()
		{
			// Finalize runs only after a successful initialization, and resetting the status lets
			// the library start again later.
			if (_spatialInitStatus == SPAIopCGMSystem.IopSuccess)
			{
				SPAIopCGMSystem.Finalize();
				_spatialInitStatus = -1;
			}
			GC.KeepAlive(this);
		}

		#endregion Private Methods

		/// <exclude />
		protected virtual void Dispose(bool disposing)
		{
			// Unloads through the background queue, so disposing blocks until the work queued
			// ahead of it finishes.
			Unload();
		}

		/// <exclude />
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
