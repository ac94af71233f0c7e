/*
 * Keeps one document-wide selection in step across the model tree, materials, scene and camera
 * palettes, and derives the object shown as the current selection. SetSelectedItems stores the
 * list through the SelectedItems setter, which raises change notification and calls
 * UpdateSelectionViewModel. It then sends the same list to the palette that owns the first item's
 * data model kind, with internalPaletteSelection set while it does so. UpdateSelectionViewModel
 * picks the single item, a multi-item view model taken from a context, or the raw list, and
 * switches the current tab to match. The same file sums polygon counts, decides whether saving is
 * allowed, and mirrors source collections into the combined decal/material and scene lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.DataModel;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Interfaces.Contexts;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Rendering.ApplicationLayer.Contexts;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Multi;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.MetadataInjector.ExtensionMethods;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
	public partial class DocumentViewModel : BaseViewModel
	{
		/// <summary>
		/// Reads through to the current configuration's data model, or null when none is current;
		/// the setter maps a data model back to its ConfigurationViewModel.
		/// </summary>
		public IConfigurationDataModel CurrentConfigurationDataModel
		{
			get
			{
				if (currentConfiguration != null)
				{
					return currentConfiguration.DataModel;
				}
				return null;
			}
			set
			{
				if (CurrentConfigurationDataModel != value)
				{
					// When value matches no configuration's DataModel, FirstOrDefault yields null,
					// so the current configuration is cleared rather than left as it was.
					CurrentConfiguration = ((value == null) ? null : Configurations.FirstOrDefault((ConfigurationViewModel c) => c.DataModel == value));
				}
			}
		}

		public IList SelectedItems
		{
			get
			{
				return selectedItems;
			}
			set
			{
				if (selectedItems != value)
				{
					selectedItems = value;
				}
				// Notification and the selection view model rebuild run even when the same list
				// instance is assigned again, so reassigning a list after changing it refreshes
				// the derived selection.
				RaiseThisPropertyChanged("SelectedItems");
				UpdateSelectionViewModel();
			}
		}

		/// <summary>
		/// items must not be null, since Count is read right after storing it. Routing looks only
		/// at the first item's data model, so a mixed selection goes to whichever palette owns that
		/// first item.
		/// </summary>
		public void SetSelectedItems(IList items)
		{
			SelectedItems = items;
			if (selectedItems.Count > 0)
			{
				// A first item that is not a wrapper stops here, after SelectedItems has been
				// updated but before any palette is touched or the flag is set.
				if (!(selectedItems[0] is IBaseDataModelWrapper iBaseDataModelWrapper))
				{
					return;
				}
				// The flag stays true only while palette selections are pushed from this method,
				// and both exits below lower it again.
				internalPaletteSelection = true;
				if (iBaseDataModelWrapper.BaseDataModel is IModelInstanceDataModel || iBaseDataModelWrapper.BaseDataModel is IPatternInstanceDm)
				{
					// Models and pattern instances go to the models tree, and the materials
					// palette is emptied so only one palette shows a selection.
					ModelsTreeViewModel.SelectedItems = SelectedItems;
					materialsPaletteViewModel.SelectedItems = new ArrayList();
				}
				else if (iBaseDataModelWrapper.BaseDataModel is IPartInstanceDataModel)
				{
					// Each selected part has all its ancestors expanded and is marked selected, so
					// it is visible in the tree before the tree receives the list.
					foreach (object selectedItem in SelectedItems)
					{
						if (selectedItem is PartViewModel partViewModel)
						{
							for (IPartParentViewModel parent = partViewModel.Parent; parent != null; parent = parent.Parent)
							{
								parent.IsExpanded = true;
							}
							partViewModel.IsSelected = true;
						}
					}
					ModelsTreeViewModel.SelectedItems = SelectedItems;
					materialsPaletteViewModel.SelectedItems = new ArrayList();
				}
				else if (iBaseDataModelWrapper.BaseDataModel is IInventoryMaterialDataModel)
				{
					ModelsTreeViewModel.SelectedItems = new ArrayList();
					materialsPaletteViewModel.SelectedItems = SelectedItems;
				}
				else if (iBaseDataModelWrapper.BaseDataModel is IDecalDataModel)
				{
					ModelsTreeViewModel.SelectedItems = new ArrayList();
					materialsPaletteViewModel.SelectedItems = SelectedItems;
				}
				else if (iBaseDataModelWrapper.BaseDataModel is ICutPlaneDataModel)
				{
					modelsTreeViewModel.SelectedItems = SelectedItems;
					materialsPaletteViewModel.SelectedItems = new ArrayList();
				}
				else if (iBaseDataModelWrapper.BaseDataModel is ILightDataModel)
				{
					// Lights, backgrounds and background plates go to the scene palette and
					// cameras to the cameras palette; the other palettes keep their current
					// selection in these cases.
					ScenePaletteViewModel.SelectedItems = SelectedItems;
				}
				else if (iBaseDataModelWrapper.BaseDataModel is ICameraDataModel)
				{
					CamerasPaletteViewModel.SelectedItems = SelectedItems;
				}
				else if (iBaseDataModelWrapper.BaseDataModel is IBackgroundDataModel)
				{
					ScenePaletteViewModel.SelectedItems = SelectedItems;
				}
				else if (iBaseDataModelWrapper.BaseDataModel is IBackgroundPlateDataModel)
				{
					ScenePaletteViewModel.SelectedItems = SelectedItems;
				}
				internalPaletteSelection = false;
				return;
			}
			// An empty selection clears only the palette of the current tab; a tab other than
			// model or material clears nothing.
			internalPaletteSelection = true;
			if (currentTab == DocumentViewTabs.ModelTab)
			{
				modelsTreeViewModel.SelectedItems = new ArrayList();
			}
			else if (currentTab == DocumentViewTabs.MaterialTab)
			{
				materialsPaletteViewModel.SelectedItems = new ArrayList();
			}
			internalPaletteSelection = false;
		}

		/// <summary>
		/// The getter keeps only items that wrap a data model, skipping anything else. The setter
		/// maps each data model to its view model with FindViewModelFor and drops those with none.
		/// For example, three data models where one has no view model end up selecting two items
		/// through SetSelectedItems.
		/// </summary>
		public IList<IBaseDataModel> SelectedDataModels
		{
			get
			{
				return (from x in SelectedItems.OfType<IBaseDataModelWrapper>()
					select x.BaseDataModel).ToList();
			}
			set
			{
				IList viewModels = new ArrayList();
				foreach (IBaseDataModel dataModel in value)
				{
					IBaseDataModelViewModel viewModel = FindViewModelFor(dataModel);
					if (viewModel != null)
					{
						viewModels.Add(viewModel);
					}
				}
				SetSelectedItems(viewModels);
			}
		}

		/// <summary>
		/// Needs selectedItems to be non-null. Tab switches pass updateSelectionMode false.
		/// </summary>
		private void UpdateSelectionViewModel()
		{
			if (selectedItems.Count == 0)
			{
				SelectionViewModel = null;
				return;
			}
			if (selectedItems.Count == 1)
			{
				SelectionViewModel = selectedItems[0];
				// Only models, parts and cut planes or materials and decals switch the tab for a
				// single item; any other single item leaves the tab unchanged.
				if (SelectionViewModel is ModelViewModel || SelectionViewModel is PartViewModel || SelectionViewModel is CutPlaneViewModel)
				{
					SetCurrentTab(DocumentViewTabs.ModelTab, updateSelectionMode: false);
				}
				else if (SelectionViewModel is BaseMaterialViewModel || SelectionViewModel is DecalViewModel)
				{
					SetCurrentTab(DocumentViewTabs.MaterialTab, updateSelectionMode: false);
				}
			}
			else
			{
				// Distinct runtime types are collected by exact type, so two items of different
				// BaseMaterialViewModel subclasses count as two types and fall through to the raw
				// list.
				List<Type> selectedTypes = new List<Type>();
				foreach (object selectedItem in selectedItems)
				{
					Type type = selectedItem.GetType();
					if (!selectedTypes.Contains(type))
					{
						selectedTypes.Add(type);
					}
				}
				if (selectedTypes.Count == 1)
				{
					Type selectedType = selectedTypes[0];
					if (selectedType == typeof(ModelViewModel))
					{
						List<ModelViewModel> models = selectedItems.OfType<ModelViewModel>().ToList();
						// With no main view context found, the method returns and
						// SelectionViewModel keeps whatever value it had before this update.
						IMainViewContext mainViewContext = documentContext.FindAllDescendentsInclusive<IMainViewContext>().FirstOrDefault();
						if (mainViewContext == null)
						{
							return;
						}
						MultiModelViewModel multiModelViewModel = mainViewContext.Get<MultiModelViewModel>();
						// The multi view model's ViewModels list is replaced with the current
						// selection before it becomes the selection.
						multiModelViewModel.ViewModels = models;
						SelectionViewModel = multiModelViewModel;
						SetCurrentTab(DocumentViewTabs.ModelTab, updateSelectionMode: false);
					}
					else if (selectedType == typeof(PartViewModel))
					{
						List<PartViewModel>   selectedParts = selectedItems.OfType<PartViewModel>().ToList();
						// Parts take their multi view model straight from documentContext, with no
						// lookup of the main view context.
						MultiPartViewModel   multiPartViewModel = documentContext.Get<MultiPartViewModel>();
						multiPartViewModel.ViewModels = selectedParts;
						SelectionViewModel = multiPartViewModel;
						SetCurrentTab(DocumentViewTabs.ModelTab, updateSelectionMode: false);
					}
					else if (selectedType == typeof(BaseMaterialViewModel) || selectedType.IsSubclassOf(typeof(BaseMaterialViewModel)))
					{
						IMainViewContext mainViewContext = documentContext.FindAllDescendentsInclusive<IMainViewContext>().FirstOrDefault();
						if (mainViewContext == null)
						{
							return;
						}
						// Cast cannot throw here, because every item shares one type that is
						// BaseMaterialViewModel or derives from it.
						List<BaseMaterialViewModel> selectedMaterials = selectedItems.Cast<BaseMaterialViewModel>().ToList();
						MultiMaterialViewModel multiMaterialViewModel = mainViewContext.Get<MultiMaterialViewModel>();
						multiMaterialViewModel.ViewModels = selectedMaterials;
						SelectionViewModel = multiMaterialViewModel;
						SetCurrentTab(DocumentViewTabs.MaterialTab, updateSelectionMode: false);
					}
					else if (selectedType == typeof(DecalViewModel))
					{
						IMainViewContext mainViewContext = documentContext.FindAllDescendentsInclusive<IMainViewContext>().FirstOrDefault();
						if (mainViewContext == null)
						{
							return;
						}
						List<DecalViewModel> selectedDecals = selectedItems.Cast<DecalViewModel>().ToList();
						MultiDecalViewModel multiDecalViewModel = mainViewContext.Get<MultiDecalViewModel>();
						multiDecalViewModel.ViewModels = selectedDecals;
						SelectionViewModel = multiDecalViewModel;
						SetCurrentTab(DocumentViewTabs.MaterialTab, updateSelectionMode: false);
					}
					else if (selectedType == typeof(BackgroundPlateViewModel))
					{
						IMainViewContext mainViewContext = documentContext.FindAllDescendentsInclusive<IMainViewContext>().FirstOrDefault();
						if (mainViewContext == null)
						{
							return;
						}
						List<BackgroundPlateViewModel> selectedBackgroundPlates = selectedItems.Cast<BackgroundPlateViewModel>().ToList();
						MultiBackgroundPlateViewModel multiBackgroundPlateViewModel = mainViewContext.Get<MultiBackgroundPlateViewModel>();
						multiBackgroundPlateViewModel.ViewModels = selectedBackgroundPlates;
						SelectionViewModel = multiBackgroundPlateViewModel;
						SetCurrentTab(DocumentViewTabs.SceneTab, updateSelectionMode: false);
					}
					else if (selectedType == typeof(BackgroundViewModel))
					{
						IMainViewContext mainViewContext = documentContext.FindAllDescendentsInclusive<IMainViewContext>().FirstOrDefault();
						if (mainViewContext == null)
						{
							return;
						}
						List<BackgroundViewModel> selectedBackgrounds = selectedItems.Cast<BackgroundViewModel>().ToList();
						MultiBackgroundViewModel multiBackgroundViewModel = mainViewContext.Get<MultiBackgroundViewModel>();
						multiBackgroundViewModel.ViewModels = selectedBackgrounds;
						SelectionViewModel = multiBackgroundViewModel;
						SetCurrentTab(DocumentViewTabs.SceneTab, updateSelectionMode: false);
					}
					else if (selectedType == typeof(CameraViewModel))
					{
						IMainViewContext mainViewContext = documentContext.FindAllDescendentsInclusive<IMainViewContext>().FirstOrDefault();
						if (mainViewContext == null)
						{
							return;
						}
						List<CameraViewModel> selectedCameras = selectedItems.Cast<CameraViewModel>().ToList();
						MultiCameraViewModel multiCameraViewModel = mainViewContext.Get<MultiCameraViewModel>();
						multiCameraViewModel.ViewModels = selectedCameras;
						SelectionViewModel = multiCameraViewModel;
						SetCurrentTab(DocumentViewTabs.CameraTab, updateSelectionMode: false);
					}
					else
					{
						// A uniform selection of any other type, such as several cut planes or
						// lights, is exposed as the raw list.
						SelectionViewModel = selectedItems;
					}
				}
				else
				{
					SelectionViewModel = selectedItems;
				}
			}
		}

		/// <summary>
		/// Always raises notification, even for an unchanged value. A model or material also
		/// overwrites the matching easy-mode field directly, skipping that property's Guid check;
		/// any other value leaves both easy-mode fields at their last value.
		/// </summary>
		public object SelectionViewModel
		{
			get
			{
				return selectionViewModel;
			}
			set
			{
				selectionViewModel = value;
				RaiseThisPropertyChanged("SelectionViewModel");
				if (selectionViewModel is ModelViewModel)
				{
					easyModeSelectionModelViewModel = (ModelViewModel)selectionViewModel;
					RaisePropertyChanged("EasyModeSelectionModelViewModel");
				}
				else if (selectionViewModel is BaseMaterialViewModel)
				{
					easyModeSelectionMaterialViewModel = (BaseMaterialViewModel)selectionViewModel;
					RaisePropertyChanged("EasyModeSelectionMaterialViewModel");
				}
			}
		}

		/// <summary>
		/// Setting a model whose DataModel has the same Guid as the current one does nothing.
		/// Otherwise the backing selectionViewModel field is written directly, so the
		/// SelectionViewModel setter's logic does not run and SelectedItems is not changed.
		/// </summary>
		public ModelViewModel EasyModeSelectionModelViewModel
		{
			get
			{
				return easyModeSelectionModelViewModel;
			}
			set
			{
				if (easyModeSelectionModelViewModel != null && easyModeSelectionModelViewModel.DataModel != null && value != null && value.DataModel != null && easyModeSelectionModelViewModel.DataModel.Guid == value.DataModel.Guid)
				{
					return;
				}
				easyModeSelectionModelViewModel = value;
				selectionViewModel = value;
				RaiseThisPropertyChanged("EasyModeSelectionModelViewModel");
				RaisePropertyChanged("SelectionViewModel");
			}
		}

		public BaseMaterialViewModel EasyModeSelectionMaterialViewModel
		{
			get
			{
				return easyModeSelectionMaterialViewModel;
			}
			set
			{
				if (easyModeSelectionMaterialViewModel != null && easyModeSelectionMaterialViewModel.DataModel != null && value != null && value.DataModel != null && easyModeSelectionMaterialViewModel.DataModel.Guid == value.DataModel.Guid)
				{
					return;
				}
				easyModeSelectionMaterialViewModel = value;
				// This goes through the SelectionViewModel setter, which stores this material in
				// the easy-mode field again and raises its notifications, so SelectionViewModel
				// change is announced twice.
				SelectionViewModel = value;
				RaiseThisPropertyChanged("EasyModeSelectionMaterialViewModel");
				RaisePropertyChanged("SelectionViewModel");
			}
		}

		public int PolygonCount => polygonCount;

		/// <summary>
		/// Recomputes the total from zero over allModels. With refreshChildren each model first
		/// recounts its own tree. For example, models reporting 100 and 250 give a PolygonCount of
		/// 350.
		/// </summary>
		public void UpdatePolygonCount(bool refreshChildren)
		{
			polygonCount = 0;
			foreach (ModelViewModel allModel in allModels)
			{
				if (refreshChildren)
				{
					allModel.UpdatePolygonCount(recurseChildren: true);
				}
				polygonCount += allModel.PolygonCount;
			}
			RaisePropertyChanged("PolygonCount");
		}

		public bool EditingEnabled
		{
			get
			{
				return editingEnabled;
			}
			set
			{
				editingEnabled = value;
				RaiseThisPropertyChanged("EditingEnabled");
				// Makes WPF re-query CanExecute on commands, so commands that depend on editing
				// become enabled or disabled right away.
				CommandManager.InvalidateRequerySuggested();
			}
		}

		public bool IsLoaded
		{
			get
			{
				return isLoaded;
			}
			set
			{
				if (isLoaded != value)
				{
					// Unloading turns off source file watching before the flag changes; loading
					// does not turn it back on.
					if (!value)
					{
						WatchSourceFiles = false;
					}
					isLoaded = value;
					RaiseThisPropertyChanged("IsLoaded");
				}
			}
		}

		public bool IsInlineRendering
		{
			get
			{
				return _isInlineRendering;
			}
			set
			{
				// Raises no change notification, unlike the neighbouring editing flags.
				_isInlineRendering = value;
			}
		}

		public bool ShowSaveWarningDialog
		{
			get
			{
				return showSaveWarningDialog;
			}
			set
			{
				showSaveWarningDialog = value;
			}
		}

		public bool DocumentEditingEnabled
		{
			get
			{
				return documentEditingEnabled;
			}
			set
			{
				if (documentEditingEnabled != value)
				{
					documentEditingEnabled = value;
					RaiseThisPropertyChanged("DocumentEditingEnabled");
					CommandManager.InvalidateRequerySuggested();
				}
			}
		}

		public bool PauseLiveThumbnailUpdate { get; set; }

		/// <summary>
		/// Checks run in order and the first failure supplies the reason. An inline render in
		/// progress is reported before any environment whose HDR was touched by unlicensed HDRLS.
		/// When saving is allowed the reason is an empty string.
		/// </summary>
		public bool GetIsSavingAllowed(out string reasonIfNotAllowed)
		{
			if (IsInlineRendering)
			{
				reasonIfNotAllowed = ApplicationLayerResource.DM_Rendering_in_progress_Notification;
				return false;
			}
			if (Environments.Any((BackgroundViewModel env) => env.HdrTouchedByUnlicensedHdrls))
			{
				reasonIfNotAllowed = ApplicationLayerResource.DVM_Cannot_Save_Unlicensed_HDRLS;
				return false;
			}
			reasonIfNotAllowed = "";
			return true;
		}

		public void ClearSearch()
		{
			// mainLibraryViewModel is cast to MainLibraryViewModel, so it must hold that type or
			// the cast throws.
			ModelsTreeViewModel.StartSearch = false;
			CamerasPaletteViewModel.StartSearch = false;
			MaterialsPaletteViewModel.StartSearch = false;
			ScenePaletteViewModel.StartSearch = false;
			((MainLibraryViewModel)mainLibraryViewModel).StartSearch = false;
		}

		/// <summary>
		/// Mirrors Add and Remove into decalsAndMaterials, skipping items that are not
		/// IBaseDataModelViewModel. Reset rebuilds the list as all decals followed by all
		/// materials. Replace and Move are ignored. Added items are appended at the end, so after
		/// adds the order can differ from the rebuilt order.
		/// </summary>
		private void HandleMaterialsDecalsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (IBaseDataModelViewModel addedItem in e.NewItems.OfType<IBaseDataModelViewModel>())
				{
					decalsAndMaterials.Add(addedItem);
				}
				return;
			}
			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (IBaseDataModelViewModel removedItem in e.OldItems.OfType<IBaseDataModelViewModel>())
				{
					decalsAndMaterials.Remove(removedItem);
				}
				return;
			}
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				decalsAndMaterials.Clear();
				decalsAndMaterials.AddRange(decals);
				decalsAndMaterials.AddRange(materials);
			}
		}

		/// <summary>
		/// Works the same way for scenes: Add and Remove are mirrored item by item, and Reset
		/// rebuilds the list from environments followed by backgroundPlates.
		/// </summary>
		private void HandleEnvironmentsBackgroundPlatesLightsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.Action == NotifyCollectionChangedAction.Add)
			{
				foreach (IBaseDataModelViewModel addedItem in e.NewItems.OfType<IBaseDataModelViewModel>())
				{
					scenes.Add(addedItem);
				}
				return;
			}
			if (e.Action == NotifyCollectionChangedAction.Remove)
			{
				foreach (IBaseDataModelViewModel removedItem in e.OldItems.OfType<IBaseDataModelViewModel>())
				{
					scenes.Remove(removedItem);
				}
				return;
			}
			if (e.Action == NotifyCollectionChangedAction.Reset)
			{
				scenes.Clear();
				scenes.AddRange(environments);
				scenes.AddRange(backgroundPlates);
			}
		}
	}
}
