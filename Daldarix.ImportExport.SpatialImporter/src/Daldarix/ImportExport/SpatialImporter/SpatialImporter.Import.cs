/*
 * Loads a file into a Spatial InterOp source document on the background import thread and hands
 * out the internal data of scene nodes. ImportBackgroundWorker first tears down any earlier load
 * through UnloadInternal, then initializes and runs the .3dxml check. It then loads with the
 * caller's progress delegate installed only for that one call. FetchData needs a loaded scene.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Daldarix.Exchange.Common.Delegates;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Tessellation.Types;

namespace Daldarix.ImportExport.SpatialImporter
{
	public partial class SpatialImporter
	{
		/// <exclude/>
		public virtual IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes)
		{
			// UnloadInternal clears the root scene node, so after an unload this throws until the
			// node is set again.
			if (_rootSceneNode == null)
			{
				throw new InvalidOperationException("No file is loaded!");
			}

			var result = new Dictionary<SceneNodeId, SceneNodeData>();
			foreach (var node in nodes)
			{
				// Add throws when two nodes share a NodeId, and a node whose InternalData is not a
				// SceneNodeData maps to null.
				result.Add(node.NodeId, node.InternalData as SceneNodeData);
			}

			return result;
		}

		/// <summary>
		/// Runs on the background import thread: initializes Spatial InterOp, rejects 3DXML files
		/// it cannot import and reads the file into the source document.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool ImportBackgroundWorker(Tuple<string, MeshRefinementData, ProgressReportDelegate> importArgs)
		{
			UnloadInternal();
			InitializeInternal();

			_filename = importArgs.Item1;
			if (string.Equals(Path.GetExtension(_filename), ".3dxml", StringComparison.OrdinalIgnoreCase))
			{
				Check3dxmlForUnsupportedData(_filename);
			}

			ProgressReporter.SetDelegate(importArgs.Item3);
			try
			{
				SPAIopDocument* document;
				var status = SPAIopDocument.Load(_filename, ProgressReporter.ProgressCallback, &document);
				// On failure the method returns false and _iopSourceDoc stays null from the unload
				// above.
				if (status != SPAIopCGMSystem.IopSuccess)
				{
					_log.Error("Spatial InterOp could not read " + _filename + " (status " + status + ").");
					return false;
				}

				_iopSourceDoc = document;
				return true;
			}
			finally
			{
				ProgressReporter.SetDelegate(null);
			}
		}

		/// <summary>
		/// Releases the source document and forgets the loaded scene.
		/// </summary>
		private unsafe void UnloadInternal()
		{
			_iopPS = null;
			_iopPSImporter = null;
			if (_iopSourceDoc != null)
			{
				SPAIopDocument.Delete(_iopSourceDoc);
				_iopSourceDoc = null;
			}

			_rootSceneNode = null;
			_partSubtreeCache.Clear();
			_warningMessages.Clear();
			_assemblyDependentFiles.Clear();
			_missingFiles.Clear();
			_colorToMaterialDict.Clear();
			_materialToMaterialDict.Clear();
			_materialNames.Clear();
		}
	}
}
