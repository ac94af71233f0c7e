/*
 * WCF contract for an importer that runs in a plugin host. It reports importer info, the
 * coordinate matrix, subfiles and warnings; loads or preloads a file; unloads; serves the scene
 * tree and node data; and shuts down. It extends IPingableService so a connection can be probed
 * before it is used.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Daldarix.Exchange.Common.Types;
using Daldarix.Exchange.Exceptions;
using Daldarix.Exchange.Scene;
using Daldarix.Exchange.Tessellation.Types;
using WarningMessage = Daldarix.Exchange.Scene.ImportWarning;

namespace Daldarix.Common.PlugIns.Remote {
	[ServiceContract]
	public interface IImporterService : IPingableService {
		[OperationContract]
		string GetImporterTypeName();

		[OperationContract]
		SceneImporterInfo GetSceneImporterInfo();


		[OperationContract]
		Matrix34 GetCoordinateSystemMatrix();

		[OperationContract]
		List<string> GetAssemblySubfiles();

		[OperationContract]
		List<WarningMessage> GetWarningMessages();

		/// <summary>
		/// A LocalizedImportException may come back as a typed fault, and RemoteImporterProxy
		/// rethrows its Detail.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(LocalizedImportException))]
		bool Load(string filename, MeshRefinementData meshRefinementData);

		[OperationContract]
		[FaultContract(typeof(LocalizedImportException))]
		bool preLoad(string filename);

		[OperationContract]
		void Unload();


		#region SceneProvider Methods

		[OperationContract]
		SceneNode FetchTree();

		[OperationContract]
		SceneNode FetchTreeFromConfig(string configName);

		[OperationContract(Name = "FetchDataRootNodeList")]
		IDictionary<string, SceneNode> FetchRootNodeList();

		/// <summary>
		/// WCF needs unique operation names, so the two FetchData overloads are exposed as
		/// FetchDataSingle and FetchDataMulti.
		/// </summary>
		[OperationContract(Name = "FetchDataSingle")]
		SceneNodeData FetchData(SceneNode node);

		[OperationContract(Name = "FetchDataMulti")]
		IDictionary<SceneNodeId, SceneNodeData> FetchData(IList<SceneNode> nodes);

		#endregion

		[OperationContract]
		void Shutdown();
	}
}
