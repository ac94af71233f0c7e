/*
 * Invalidates cached shadow maps when project data changes. The constructor subscribes to
 * document-context changes. Each change subscribes to the new project's Initialized event, which
 * flushes every map, and to the animation changes' reference and property events, and it stores
 * the animation data provider for project lookups. Every changed node passes through
 * HandleNodeChanged, which uses LightIDMapping to invalidate the maps of a changed light, or of
 * the lights tied to a changed model instance's model set. For example, a property change on a
 * part instance resolves to its model, then to that model's parent model set, then to every light
 * ID entry listing that set.
 */
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.LorbeTra.ProjectDrawing.DrawingStrategy.StrategyComponents;
using Daldarix.LorbeTra.ProjectDrawing.Interfaces;
using Daldarix.LorbeTra.Drawing.Interfaces;
using System;

namespace Daldarix.LorbeTra.ProjectDrawing.MapInvalidation
{
	public class ShadowMapInvalidator : IShadowMapInvalidator
	{
		IShadowMapStorage shadowMapStorage;
		IProjectDocumentContextProvider documentContextProvider;
		IGlobalDrawingSettings globalDrawingSettings;
		/// <summary>
		/// Supplies the light ID entries, each pairing a light and a model set with an ID in shadow
		/// map storage.
		/// </summary>
		LightIDMapping lightMapping;
		IDataProvider currentDataProvider;


		public ShadowMapInvalidator(IShadowMapStorage shadowMapStorage, IProjectDocumentContextProvider documentContextProvider, IGlobalDrawingSettings globalDrawingSettings, LightIDMapping lightMapping)
		{
			this.shadowMapStorage = shadowMapStorage;
			this.lightMapping = lightMapping;
			this.globalDrawingSettings = globalDrawingSettings;
			this.documentContextProvider = documentContextProvider;
			// Until the first context change fires, no project events are observed and no maps are
			// invalidated.
			documentContextProvider.DocumentContextChanged += documentContextProvider_DocumentContextChanged;
        }

		 void documentContextProvider_DocumentContextChanged(object sender, EventArgs eventArgs)
		{
			 var doc = documentContextProvider.DocumentContext.Get<IProjectDocument>();
		     doc.Initialized += projectDocument_Initialized;
			 var dataProvider = documentContextProvider.DocumentContext.Get<IAnimationDataProvider>();
			 // HandleNodeChanged needs this provider's project to find a model instance's parent
			 // model set.
			 currentDataProvider = dataProvider;

			var changes = documentContextProvider.DocumentContext.Get<IAnimationChanges>();
			changes.ReferenceAdded += changes_ReferenceAdded;
			changes.ReferenceRemoved += changes_ReferenceRemoved;
			changes.PropertyChanged += changes_PropertyChanged;
        }

		void changes_ReferenceAdded(object sender, ReferenceAddedEventArgs e)
		{
			// Both ends of the reference are handled, since either may affect a shadow.
			HandleNodeChanged(e.Referrer);
			HandleNodeChanged(e.Referent);
		}

		void changes_ReferenceRemoved(object sender, ReferenceRemovedEventArgs e)
		{
			HandleNodeChanged(e.Referrer);
			HandleNodeChanged(e.Referent);

			// Removing a model or part instance clears every map, on top of the per-node
			// invalidation above.
			if (e.Referent is IModelInstanceDataModel || e.Referent is IPartInstanceDataModel)
				shadowMapStorage.InvalidateAll();
		}

		void changes_PropertyChanged(object sender, DataModelPropertyChangedEventArgs e)
		{
			HandleNodeChanged(e.DataModel);
		}

		void projectDocument_Initialized(object sender, EventArgs e)
		{
			shadowMapStorage.FlushAll();
		}

		void HandleNodeChanged(IBaseDataModel modifiedDataModel)
		{
			// A part instance is replaced by its Model, so the checks below treat a part change as
			// a change to that model.
			if (modifiedDataModel is IPartInstanceDataModel)
				modifiedDataModel = (modifiedDataModel as IPartInstanceDataModel).Model;

			if (modifiedDataModel is ILightDataModel)
			{
				// Every matching entry is invalidated, so a light listed under several IDs loses
				// all of its maps.
				foreach (var entry in lightMapping.AllLightIDs)
				{
					if (entry.Light == modifiedDataModel)
						shadowMapStorage.InvalidateMap(entry.LightID);
				}
			}
			else if (modifiedDataModel is IModelInstanceDataModel)
			{
				var modelSet = currentDataProvider.Project.FindParentOf<IModelSetDataModel>(modifiedDataModel);
				// A model instance with no enclosing model set invalidates nothing.
				if (modelSet == null)
					return;
				foreach (var entry in lightMapping.AllLightIDs)
				{
					if (entry.ModelSet == modelSet)
						shadowMapStorage.InvalidateMap(entry.LightID);
				}
			}
			else if (globalDrawingSettings.EnableColoredShadows && (modifiedDataModel is IPartInstanceDataModel || modifiedDataModel is IInventoryMaterialDataModel))
			{
				shadowMapStorage.InvalidateAll();
			}
		}
	}
}
