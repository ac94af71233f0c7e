/*
 * Keeps the document's decal, cut-plane, configuration, camera and light collections in step with
 * the combined lists and palettes that mirror them, and tracks which model set, camera,
 * environment, backplate and configuration is current. Each collection setter calls NodeDeleted on
 * the outgoing items and unhooks their change handler. It then hooks the incoming collection and
 * copies its items into any shared list such as decalsAndMaterials or scenes. Each current-item
 * setter moves the IsCurrent flag from the old item to the new one, and its DataModel twin finds
 * the matching view model and routes through that setter. FindViewModelFor maps a data model back
 * to its view model by interface type, and tab switching stores one palette size per tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Daldarix.Cloud.Common.Server;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interaction;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Project;
using Daldarix.LocalizationResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using System.ComponentModel.Design;
using System.Windows.Media.Media3D;
using Daldarix.Common.Interfaces.Drawing;
using Daldarix.Queue.Client;
using Daldarix.Presentation.BasicControls;
using LANLETRA.ProRender.Visualize;
using Daldarix.Cloud.Common;
using Daldarix.Common.Graphics;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	public partial class DocumentViewModel : BaseViewModel
	{
		public ObservableCollection<DecalViewModel> Decals
		{
			get
			{
				return decals;
			}
			set
			{
				// The handler is detached before the swap so later edits to the replaced
				// collection no longer reach it, and its items are removed from decalsAndMaterials
				// so the combined list holds only live decals.
				if (decals != null)
				{
					decals.CollectionChanged -= HandleMaterialsDecalsCollectionChanged;
					foreach (DecalViewModel item in decals)
					{
						item.NodeDeleted();
						decalsAndMaterials.Remove(item);
					}
				}
				decals = value;
				// The change notification fires before the new decals are copied into
				// decalsAndMaterials, so a listener reacting to it sees the combined list without
				// them yet.
				RaiseThisPropertyChanged("Decals");
				if (decals != null)
				{
					decals.CollectionChanged += HandleMaterialsDecalsCollectionChanged;
					foreach (DecalViewModel decal in decals)
					{
						decalsAndMaterials.Add(decal);
					}
				}
			}
		}

		public ObservableCollection<CutPlaneViewModel> CutPlanes
		{
			get
			{
				return cutPlanes;
			}
			set
			{
				// Cut planes are not mirrored into a shared list; when a non-null collection
				// arrives, the models tree is rebuilt instead.
				if (cutPlanes != null)
				{
					cutPlanes.CollectionChanged -= HandleCutPlanesCollectionChanged;
					foreach (CutPlaneViewModel cutPlane in cutPlanes)
					{
						cutPlane.NodeDeleted();
					}
				}
				cutPlanes = value;
				RaiseThisPropertyChanged("CutPlanes");
				if (cutPlanes != null)
				{
					cutPlanes.CollectionChanged += HandleCutPlanesCollectionChanged;
					SetCurrentModelsTreeViewModelItems();
				}
			}
		}

		public ObservableCollection<ConfigurationViewModel> Configurations
		{
			get
			{
				return configurations;
			}
			set
			{
				// No CollectionChanged handler is attached here, so items added to or removed from
				// the collection later get no extra processing from this class.
				if (configurations != null)
				{
					foreach (ConfigurationViewModel configuration in configurations)
					{
						configuration.NodeDeleted();
					}
				}
				configurations = value;
				RaiseThisPropertyChanged("Configurations");
			}
		}

		public ObservableCollection<CameraViewModel> Cameras
		{
			get
			{
				return cameras;
			}
			set
			{
				// Unlike Decals and Lights, the palette is updated before the notification, and
				// SetItems receives the new collection even when it is null.
				if (cameras != null)
				{
					cameras.CollectionChanged -= HandleCamerasCollectionChanged;
					foreach (CameraViewModel camera in cameras)
					{
						camera.NodeDeleted();
					}
				}
				cameras = value;
				if (cameras != null)
				{
					cameras.CollectionChanged += HandleCamerasCollectionChanged;
				}
				CamerasPaletteViewModel.SetItems(cameras);
				RaiseThisPropertyChanged("Cameras");
			}
		}

		public ObservableCollection<LightViewModel> Lights
		{
			get
			{
				return lights;
			}
			set
			{
				// Each outgoing light is removed from scenes and each incoming one added, so
				// scenes tracks the current Lights collection.
				if (lights != null)
				{
					lights.CollectionChanged -= HandleLightsCollectionChanged;
					foreach (LightViewModel light in lights)
					{
						light.NodeDeleted();
						scenes.Remove(light);
					}
				}
				lights = value;
				RaiseThisPropertyChanged("Lights");
				if (lights != null)
				{
					lights.CollectionChanged += HandleLightsCollectionChanged;
					foreach (LightViewModel light in lights)
					{
						scenes.Add(light);
					}
				}
			}
		}

		/// <summary>
		/// Checks the interface types in a fixed order, so a data model implementing several of
		/// them is resolved by the first matching branch; null comes back when no branch matches or
		/// no view model is found.
		/// </summary>
		public IBaseDataModelViewModel FindViewModelFor(IBaseDataModel dataModel)
		{
			if (dataModel is IPartInstanceDataModel)
			{
				IPartInstanceDataModel partToFind = (IPartInstanceDataModel)dataModel;
				// Once a top-level model owns the part's model, that model's search result is
				// returned even if it is null, and patterns are not searched.
				foreach (ModelViewModel topLevelModel in allModels)
				{
					if (partToFind.Model == topLevelModel.DataModel)
					{
						return topLevelModel.SearchViewModelForPartViewModel(partToFind);
					}
				}
				// Flattens every pattern's ModelViewModel children, keeps those wrapping the
				// part's model, and returns the first search result, which may itself be null.
				return AllPatterns.SelectMany((PatternVm pattern) => from model in pattern.Children.OfType<ModelViewModel>()
					select new
					{
						pattern,
						model
					}).Where(a => a.model.DataModel == partToFind.Model).Select(a => a.model.SearchViewModelForPartViewModel(partToFind)).FirstOrDefault();
			}
			if (dataModel is IModelInstanceDataModel)
			{
				IBaseDataModelViewModel topLevelModel = allModels.FirstOrDefault((ModelViewModel m) => m.BaseDataModel == dataModel);
				// Pattern children are expected to implement IBaseDataModelWrapper here; the cast
				// throws InvalidCastException for any child that does not.
				return topLevelModel ?? AllPatterns.SelectMany((PatternVm pattern) => from child in pattern.Children
					select new
					{
						pattern,
						child
					}).Where(a => ((IBaseDataModelWrapper)a.child).BaseDataModel == dataModel).Select(a => a.child)
					.FirstOrDefault();
			}
			if (dataModel is IPatternInstanceDm patternInstance)
			{
				return AllPatterns.FirstOrDefault((PatternVm p) => p.DataModel == patternInstance);
			}
			if (dataModel is IInventoryMaterialDataModel)
			{
				return materials.FirstOrDefault((BaseMaterialViewModel m) => m.BaseDataModel == dataModel);
			}
			if (dataModel is ICameraDataModel)
			{
				return cameras.FirstOrDefault((CameraViewModel c) => c.BaseDataModel == dataModel);
			}
			if (dataModel is ILightDataModel)
			{
				return lights.FirstOrDefault((LightViewModel l) => l.BaseDataModel == dataModel);
			}
			if (dataModel is IBackgroundDataModel)
			{
				return environments.FirstOrDefault((BackgroundViewModel e) => e.BaseDataModel == dataModel);
			}
			if (dataModel is IBackgroundPlateDataModel)
			{
				return backgroundPlates.FirstOrDefault((BackgroundPlateViewModel b) => b.BaseDataModel == dataModel);
			}
			if (dataModel is IDecalDataModel)
			{
				return decals.FirstOrDefault((DecalViewModel d) => d.BaseDataModel == dataModel);
			}
			if (dataModel is ICutPlaneDataModel)
			{
				return cutPlanes.FirstOrDefault((CutPlaneViewModel cp) => cp.BaseDataModel == dataModel);
			}
			if (dataModel is IConfigurationDataModel)
			{
				return configurations.FirstOrDefault((ConfigurationViewModel d) => d.BaseDataModel == dataModel);
			}
			if (dataModel is IModelSetDataModel)
			{
				return modelSets.FirstOrDefault((ModelSetNodeViewModel im) => im.BaseDataModel == dataModel);
			}
			return null;
		}

		/// <summary>
		/// All models, lights and cameras are gathered before any resolution starts, so each item
		/// can pick any of them as its transform parent, including items later in the order. Cut
		/// planes are resolved but are never offered as parents.
		/// </summary>
		public void ResolveAllReferences()
		{
			List<IBaseDataModelViewModel> parentCandidates = new List<IBaseDataModelViewModel>();
			parentCandidates.AddRange(allModels);
			parentCandidates.AddRange(lights);
			parentCandidates.AddRange(cameras);
			foreach (ModelViewModel model in allModels)
			{
				model.ResolveParentTransform(parentCandidates);
			}
			foreach (CutPlaneViewModel cutPlane in cutPlanes)
			{
				cutPlane.ResolveParentTransform(parentCandidates);
			}
			foreach (LightViewModel light in lights)
			{
				light.ResolveParentTransform(parentCandidates);
			}
			foreach (CameraViewModel camera in cameras)
			{
				camera.ResolveParentTransform(parentCandidates);
			}
		}

		private void SetCurrentTab(DocumentViewTabs newTab, bool updateSelectionMode)
		{
			// Re-selecting the same tab returns early, so the palette size is not saved and the
			// selection mode is left alone.
			if (currentTab == newTab)
			{
				return;
			}
			// Removing before adding replaces any size already stored for the outgoing tab with
			// the current PaletteSize.
			paletteSizes.Remove(currentTab);
			paletteSizes.Add(currentTab, PaletteSize);
			currentTab = newTab;
			RaisePropertyChanged("CurrentTab");
			if (updateSelectionMode)
			{
				// On the image tab only Material mode is switched to Part, and any other mode is
				// kept. The material tab always forces Material, and other tabs leave the mode
				// unchanged.
				if (currentTab == DocumentViewTabs.ImageTab)
				{
					if (selectingMode.CurrentMode == SelectingModes.Material)
					{
						selectingMode.CurrentMode = SelectingModes.Part;
					}
				}
				else if (currentTab == DocumentViewTabs.MaterialTab)
				{
					selectingMode.CurrentMode = SelectingModes.Material;
				}
			}
		}

		public DocumentViewTabs CurrentTab
		{
			get
			{
				return currentTab;
			}
			set
			{
				// Setting the tab through this property always adjusts the selection mode; the
				// private method with false serves callers that switch tabs without touching it.
				SetCurrentTab(value, updateSelectionMode: true);
			}
		}

		public GridLength PaletteSize
		{
			get
			{
				return paletteSize;
			}
			set
			{
				paletteSize = value;
				IUserSettings iUserSettings = context.Get<IUserSettings>();
				if (iUserSettings != null)
				{
					// Only the numeric part of the GridLength is saved, so the unit type is not
					// persisted; nothing is saved when no IUserSettings service is registered.
					iUserSettings.PaletteSize = value.Value;
				}
				RaiseThisPropertyChanged("PaletteSize");
			}
		}

		public ModelSetNodeViewModel CurrentModelSet
		{
			get
			{
				return currentModelSet;
			}
			set
			{
				// Null is ignored, so this property cannot be cleared, and
				// CurrentModelSetDataModel = null leaves the current set unchanged.
				if (value == null || currentModelSet == value)
				{
					return;
				}
				if (ModelsTreeViewModel.StartSearch)
				{
					ModelsTreeViewModel.StartSearch = false;
				}
				currentModelSet = value;
				SetCurrentModelsTreeViewModelItems();
				// Without configuration support, the viewport's currents are not updated and no
				// change notification is raised on this path.
				if (!productSettings.FeatureSettings.SupportsConfigurations)
				{
					return;
				}
				value.StopPhysics();
				// With no visible viewport, the change is announced but no animation currents are
				// written.
				IContext viewportContext = currentViewportContextProvider.FindVisibleViewportViewContext();
				if (viewportContext == null)
				{
					RaiseThisPropertyChanged("CurrentModelSet");
					return;
				}
				// The model set is written first because the animation set is read back from it,
				// so the two assignments cannot be swapped.
				IAnimationCurrents animationCurrents = viewportContext.Get<IAnimationCurrents>();
				((IWriteableCurrents)animationCurrents).CurrentModelSet = value.DataModel;
				((IWriteableCurrents)animationCurrents).CurrentAnimationSet = ((IWriteableCurrents)animationCurrents).CurrentModelSet.GetCurrentAnimationSet();
				RaiseThisPropertyChanged("CurrentModelSet");
			}
		}

		public IModelSetDataModel CurrentModelSetDataModel
		{
			get
			{
				if (currentModelSet != null)
				{
					return currentModelSet.DataModel;
				}
				return null;
			}
			set
			{
				if (CurrentModelSetDataModel == value)
				{
					return;
				}
				if (value == null)
				{
					CurrentModelSet = null;
					return;
				}
				// Searches ModelSets by data-model reference; if none matches, the current set
				// stays as it was.
				foreach (ModelSetNodeViewModel modelSet in ModelSets)
				{
					if (modelSet.DataModel == value)
					{
						CurrentModelSet = modelSet;
						break;
					}
				}
			}
		}

		public CameraViewModel CurrentCamera
		{
			get
			{
				return currentCamera;
			}
			set
			{
				if (currentCamera == value)
				{
					return;
				}
				// Clearing the old camera's flag before setting the new one leaves at most one
				// camera marked current through this property.
				if (currentCamera != null)
				{
					currentCamera.IsCurrent = false;
				}
				currentCamera = value;
				if (currentCamera != null)
				{
					currentCamera.IsCurrent = true;
				}
				RaiseThisPropertyChanged("CurrentCamera");
				// The active-camera filter button is refreshed after listeners have seen the new
				// camera.
				ToggleActiveCameraFilterButton(null);
			}
		}

		public ICameraDataModel CurrentCameraDataModel
		{
			get
			{
				if (currentCamera != null)
				{
					return currentCamera.DataModel;
				}
				return null;
			}
			set
			{
				if (CurrentCameraDataModel == value)
				{
					return;
				}
				if (value == null)
				{
					CurrentCamera = null;
					return;
				}
				foreach (CameraViewModel camera in Cameras)
				{
					if (camera.DataModel == value)
					{
						CurrentCamera = camera;
						break;
					}
				}
			}
		}

		public BackgroundViewModel CurrentEnvironment
		{
			get
			{
				return currentEnvironment;
			}
			set
			{
				if (currentEnvironment == value)
				{
					return;
				}
				if (currentEnvironment != null)
				{
					currentEnvironment.IsCurrent = false;
				}
				currentEnvironment = value;
				if (currentEnvironment != null)
				{
					currentEnvironment.IsCurrent = true;
				}
				RaiseThisPropertyChanged("CurrentEnvironment");
			}
		}

		public IBackgroundDataModel CurrentEnvironmentDataModel
		{
			get
			{
				if (currentEnvironment != null)
				{
					return currentEnvironment.DataModel;
				}
				return null;
			}
			set
			{
				if (CurrentEnvironmentDataModel == value)
				{
					return;
				}
				if (value == null)
				{
					CurrentEnvironment = null;
					return;
				}
				// Matches by Guid rather than reference, so a different BackgroundDataModel
				// instance with the same Guid still selects the environment; no match leaves the
				// current one unchanged.
				BackgroundViewModel backgroundViewModel = Environments.FirstOrDefault((BackgroundViewModel x) => x.DataModel.Guid == value.Guid);
				if (backgroundViewModel != null)
				{
					CurrentEnvironment = backgroundViewModel;
				}
			}
		}

		public BackgroundPlateViewModel CurrentBackplate
		{
			get
			{
				return currentBackplate;
			}
			set
			{
				if (currentBackplate == value)
				{
					return;
				}
				if (currentBackplate != null)
				{
					currentBackplate.IsCurrent = false;
				}
				currentBackplate = value;
				if (currentBackplate != null)
				{
					currentBackplate.IsCurrent = true;
				}
				RaiseThisPropertyChanged("CurrentBackplate");
			}
		}

		public IBackgroundPlateDataModel CurrentBackplateDataModel
		{
			get
			{
				if (currentBackplate != null)
				{
					return currentBackplate.DataModel;
				}
				return null;
			}
			set
			{
				if (CurrentBackplateDataModel == value)
				{
					return;
				}
				if (value == null)
				{
					CurrentBackplate = null;
					return;
				}
				foreach (BackgroundPlateViewModel backgroundPlate in BackgroundPlates)
				{
					// Like the environment lookup, backplates are matched by Guid, and the first
					// match wins.
					if (backgroundPlate.DataModel.Guid.Equals(value.Guid))
					{
						CurrentBackplate = backgroundPlate;
						break;
					}
				}
			}
		}

		/// <summary>
		/// False both when nothing is selected and when the base configuration was chosen, since
		/// that case resets the field.
		/// </summary>
		public bool HasCurrentConfiguration => currentConfiguration != null;

		public ConfigurationViewModel CurrentConfiguration
		{
			get
			{
				return currentConfiguration;
			}
			set
			{
				if (currentConfiguration == value)
				{
					return;
				}
				if (currentConfiguration != null)
				{
					currentConfiguration.IsCurrent = false;
				}
				currentConfiguration = value;
				// The part-splitting hint is only ever switched off here: when it is showing and a
				// non-null configuration is set, it becomes false, and it is never turned back on.
				ViewportViewModel viewportViewModel = currentViewportContextProvider.FindVisibleViewportViewContext()?.Get<ViewportViewModel>();
				if (viewportViewModel != null && viewportViewModel.ShowPartSplittingHint)
				{
					viewportViewModel.ShowPartSplittingHint = currentConfiguration == null;
				}
				if (currentConfiguration != null)
				{
					currentConfiguration.IsCurrent = true;
				}
				// Choosing the configuration whose name equals the localized base-configuration
				// text marks it IsCurrent and turns off the hint, then resets the field.
				// CurrentConfiguration then reads null and HasCurrentConfiguration reads false.
				// The check depends on the UI language's text.
				if (value?.DataModel.Name == LocalizationResources.ToolbarResources.ToolbarResource.PT_Base_Configuration_TextBlock)
				{
					currentConfiguration = null;
				}
				RaiseThisPropertyChanged("CurrentConfiguration");
				// HasCurrentConfiguration is computed from the field, so it needs its own
				// notification whenever CurrentConfiguration changes.
				RaisePropertyChanged("HasCurrentConfiguration");
			}
		}
	}
}
