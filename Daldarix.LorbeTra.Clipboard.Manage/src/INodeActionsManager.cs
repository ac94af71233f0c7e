/*
 * Declares the registry over INodeActions handlers. It selects the handler for a given data model
 * and exposes drag and drop queries per node.
 */
namespace Daldarix.LorbeTra.Clipboard.Manage
{
	using System.Collections.Generic;
	using System.Reflection;

	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.ObjectPanarchy.Panarchy;

	[Obfuscation( Exclude = true )]
	public interface INodeActionsManager
	{
		IEnumerable<INodeActions> NodeActions { get; }

		INodeActions GetActionForNode(IBaseDataModel baseDataModel);

		/// <summary>
		/// Unlike INodeActions.CanDrag, this takes the data model, so the answer can depend on
		/// which node is dragged.
		/// </summary>
		bool CanDrag(IBaseDataModel baseDataModel);
		bool CanDrop( IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext );
		IBaseDataModel Drop( IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext );
	}
}
