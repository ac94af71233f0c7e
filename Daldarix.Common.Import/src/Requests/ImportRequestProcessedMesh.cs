using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

using Daldarix.Exchange.Scene;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Asset.Import;

namespace Daldarix.Common.Import.Requests
{
	/// <summary>
	/// Marked serializable, so every member type assigned here must also be serializable or
	/// serialization of the request will fail.
	/// </summary>
	[Serializable]
	public class ImportRequestProcessedMesh : ImportRequest
	{
        // items the caller needs to specify or the call will fail
        public ICollection<SceneNodeId> SceneNodeIds { get; set; }
        public ImportDataProcessorSettings ImportDataProcessorSettings { get; set; }
		/// <summary>
		/// Fully qualified to name the PortionType from the MeshOperator namespace explicitly.
		/// </summary>
		public Daldarix.Common.Graphics.Geometry.MeshOperator.PortionType Portion { get; set; }
        public string MaterialGroupName { get; set; }
        public bool UseCachedNURBS { get; set; }
		/// <summary>
		/// Plain flag carried with the request; nothing in this class acts on it.
		/// </summary>
		public bool IsRunningInParallel { get; set; }

		/// <summary>
		/// Human Readable description, like, "Importing translation" / DESIGN NOTE: This could also include an ID that can link to language specific text
		/// </summary>
		public override string OperationDescription
		{
			get
			{
				return "Processing geometry";
			}
		}
    }
}
