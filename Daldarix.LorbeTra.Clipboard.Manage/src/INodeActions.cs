/*
 * Declares the contract for a handler of clipboard and drag-and-drop operations on data models. A
 * handler states which model types it handles, then pastes, duplicates, drops or makes current
 * models of those types.
 */
namespace Daldarix.LorbeTra.Clipboard.Manage
{
	using System;
	using System.Collections.Generic;

	using Daldarix.Common.Base.Collections;
	using Daldarix.Common.DataModel.Currents;
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.Interfaces.Manipulate;
	using Daldarix.ObjectPanarchy.Panarchy;

	public interface INodeActions
	{
		IEnumerable<Type> SupportedTypes { get; }
		bool Supports(Type type);

		/// <summary>
		/// The mapping is passed by ref, so an implementation can replace the caller's dictionary
		/// object, not only add entries to it.
		/// </summary>
		IBaseDataModel Paste( IBaseDataModel dataModel, IContext targetViewContext, IObjectNameManager objectNameManager, ref DoubleDictionary<IBaseDataModel,IBaseDataModel> mapping );

		IBaseDataModel Duplicate( IBaseDataModel dataModel, IContext targetViewContext );

		/// <summary>
		/// No data model is passed, so the answer cannot vary between nodes of a supported type.
		/// </summary>
		bool CanDrag();
		bool CanDrop( IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext );
		IBaseDataModel Drop( IBaseDataModel baseDataModel, IContext sourceViewContext, IContext targetViewContext );

		void MakeCurrent(IBaseDataModel baseDataModel, IProjectCurrents projectCurrents);
	}
}
