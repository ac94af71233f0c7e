/*
 * Declares a hierarchical context that binds data-model thumbnail queueing and building, plus
 * material and IES profile thumbnail renderers, to their implementing classes.
 */
#region Using

using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.ObjectPanarchy.Panarchy.Attributes;

#endregion

namespace Daldarix.Raytrace.Neuray.Viewer.Thumbnail
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public interface INeurayThumbnailContext : IHierarchicalContext
	{
		#region Public Properties

		[Implementation(typeof(Thumbnail.NodeThumbnailQueue))]
		IThumbnailQueue<IBaseDataModel> NodeThumbnailQueue { get; }
		[Implementation(typeof(DataModelThumbnailBuilder))]
		IThumbnailBuilder<IBaseDataModel> NodeThumbnailBuilder { get; }

		/// <summary>
		/// Both renderer members are typed as concrete classes, so their Implementation attribute
		/// names the same type as the property.
		/// </summary>
		[Implementation(typeof(MaterialThumbnailRenderer))]
		MaterialThumbnailRenderer MaterialThumbnailRenderer { get; }
		[Implementation(typeof(IesProfileThumbnailRenderer))]
		IesProfileThumbnailRenderer IesThumbnailRenderer { get; }

		#endregion
	}
}
