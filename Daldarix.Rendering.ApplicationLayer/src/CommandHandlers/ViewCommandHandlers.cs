/*
 * Turns the main window's view commands into changes on shared view models and docking controls:
 * switching document tabs, opening library sections, resizing the palette pane, cycling document
 * tabs, focusing the camera, toggling search and requesting a high-quality raster frame. The
 * constructor stores the injected view models, controllers and services, then adds one WPF
 * CommandBinding per command to the commandBindings collection inherited from the base class. The
 * six document-mode commands share one CanExecute check that requires a loaded project. Mode
 * handlers show the document, change the tab and then raise change notifications for the main
 * window's mode flags. Search handlers flip a StartSearch flag on whichever view model the event
 * source or the current tab selects.
 */
namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
	using Daldarix.Common.DataModel.DataModels;
	using Daldarix.Common.DataModel.Manipulate;
	using Daldarix.Common.DataModel.ViewModels;
	using Daldarix.Common.Interfaces.System;
	using Daldarix.Common.Interfaces.ViewModels;
	using Daldarix.Presentation.BasicControls;
	using Daldarix.Rendering.ApplicationLayer.Contexts;
	using Daldarix.Rendering.ApplicationLayer.ViewModels;
	using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
	using Daldarix.Rendering.ApplicationLayer.ViewModels.Multi;
	using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
	using Daldarix.LorbeTra.Drawing.Interfaces;
	using Daldarix.LorbeTra.ProjectDrawing.Controls;
	using Daldarix.UI.Commands;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Input;

	/// <summary>
	/// Holds no state of its own beyond the injected references; every handler reads or writes the
	/// shared view models directly.
	/// </summary>
	internal class ViewCommandHandlers : CommandHandlersBase
	{
		private readonly MainWindowController mainWindowController;

		private readonly MainWindowViewModel mainWindowViewModel;

		private readonly MainLibraryViewModel libraryViewModel;

		private readonly MainDocumentController mainDocumentController;

		private readonly DocumentViewModel documentViewModel;

		private readonly IComposerProductSettings productSettings;

		/// <summary>
		/// May be null; the look-at-selection handlers check it before use and disable the command
		/// when it is missing.
		/// </summary>
		private readonly ICameraFocusManager cameraFocusManager;

		/// <summary>
		/// Used only to fetch the animation timeline view model when search is started from the
		/// timeline.
		/// </summary>
		private readonly IMainDocumentContext _documentContext;

		public ViewCommandHandlers(
			MainWindowViewModel mainWindowViewModel,
			DocumentViewModel documentViewModel,
			MainLibraryViewModel libraryViewModel,
			MainWindowController mainWindowController,
			MainDocumentController mainDocumentController,
			IComposerProductSettings productSettings,
			ICameraFocusManager cameraFocusManager,
			IMainDocumentContext documentContext)
		{
			this.mainWindowViewModel = mainWindowViewModel;
			this.productSettings = productSettings;
			this.mainDocumentController = mainDocumentController;
			this.mainWindowController = mainWindowController;
			this.libraryViewModel = libraryViewModel;
			this.documentViewModel = documentViewModel;
			this.cameraFocusManager = cameraFocusManager;
			_documentContext = documentContext;

			// These six bindings are enabled only while a project is loaded; the bindings below
			// have no CanExecute handler, so WPF treats them as executable whenever they are
			// routed here.
			commandBindings.Add(new CommandBinding(ViewCommands.ModelMode, ExecuteModelMode, CanExecuteDocumentViewCommand));
			commandBindings.Add(new CommandBinding(ViewCommands.MaterialMode, ExecuteMaterialMode, CanExecuteDocumentViewCommand));
			commandBindings.Add(new CommandBinding(ViewCommands.SceneMode, ExecuteSceneMode, CanExecuteDocumentViewCommand));
			commandBindings.Add(new CommandBinding(ViewCommands.CameraMode, ExecuteCameraMode, CanExecuteDocumentViewCommand));
			commandBindings.Add(new CommandBinding(ViewCommands.LibraryMode, ExecuteLibraryMode, CanExecuteDocumentViewCommand));
			commandBindings.Add(new CommandBinding(ViewCommands.ToggleEasyMode, ExecuteEasyMode, CanExecuteDocumentViewCommand));
			commandBindings.Add(new CommandBinding(ViewCommands.ModelLibrary, ExecuteModelLibrary));
			commandBindings.Add(new CommandBinding(ViewCommands.MaterialLibrary, ExecuteMaterialLibrary));
			commandBindings.Add(new CommandBinding(ViewCommands.TextureLibrary, ExecuteTextureLibrary));
			commandBindings.Add(new CommandBinding(ViewCommands.EnvironmentLibrary, ExecuteEnvironmentLibrary));
			commandBindings.Add(new CommandBinding(ViewCommands.PlateLibrary, ExecutePlateLibrary));

			commandBindings.Add(new CommandBinding(ViewCommands.TogglePaletteOrientation, ExecuteTogglePaletteOrientation));

			commandBindings.Add(new CommandBinding(ViewCommands.NextTab, ExecuteNextTab));
			commandBindings.Add(new CommandBinding(ViewCommands.PreviousTab, ExecutePreviousTab));
			commandBindings.Add(new CommandBinding(DeveloperCommands.NextFrameRasterHighQuality, DoNextFrameHighQualityRaster));

			commandBindings.Add(new CommandBinding(ViewCommands.LookAtSelection, ExecuteLookAtSelection, CanExecuteLookAtSelection));
			commandBindings.Add(new CommandBinding(ViewCommands.SearchCommand, ExecuteSearchCommand));
		}

		private void DoNextFrameHighQualityRaster(object sender, ExecutedRoutedEventArgs e)
		{
			// Does nothing unless the product settings allow raster accumulation, and then only if
			// a viewport is active.
			if (!productSettings.FeatureSettings.SupportsAccumulationInRaster)
				return;

			if (mainWindowViewModel.CurrentViewport == null)
				return;

			// Requests the manual accumulation pass before queuing a frame, so the request is
			// already set when the frame is queued.
			var viewportController = mainWindowViewModel.CurrentViewport.Context.Get<IProjectViewDrawingControllerSettings>();
			viewportController.DoManualNextRasterAccum();

			var viewportQueuing = mainWindowViewModel.CurrentViewport.Context.Get<IFrameQueueing>();
			viewportQueuing.QueueFrame();
		}

		private void UpdateMainWindowProperties()
		{
			// The names are passed as strings and must match the view model's property names
			// exactly, or the bindings will not refresh.
			mainWindowViewModel.RaisePropertyChanged("IsCameraMode");
			mainWindowViewModel.RaisePropertyChanged("LibraryVisible");
			mainWindowViewModel.RaisePropertyChanged("IsSceneMode");
			mainWindowViewModel.RaisePropertyChanged("IsModelMode");
			mainWindowViewModel.RaisePropertyChanged("IsAppearanceMode");
		}

		private void ExecuteLookAtSelection(object sender, ExecutedRoutedEventArgs e)
		{
			// The manager is optional, so a missing one turns the command into a no-op.
			if (cameraFocusManager == null)
				return;

			// Since we don't use flat selection vms anymore we need to manually check which type of vm is selected
			if (documentViewModel.SelectionViewModel is ModelViewModel)
			{
				// Each branch tests the selection against one view model type and hands the
				// matching data model or models to the focus manager; a null selection or one of
				// an unlisted type does nothing.
				var viewModel = documentViewModel.SelectionViewModel as ModelViewModel;
				cameraFocusManager.DoFocusAndZoomOn(viewModel.DataModel);
			}

			if (documentViewModel.SelectionViewModel is PatternVm)
			{
				var viewModel = documentViewModel.SelectionViewModel as PatternVm;
				cameraFocusManager.DoFocusAndZoomOn(viewModel.DataModel);
				return;
			}

			if (documentViewModel.SelectionViewModel is PartViewModel)
			{
				var viewModel = documentViewModel.SelectionViewModel as PartViewModel;
				cameraFocusManager.DoFocusAndZoomOn(viewModel.DataModel);
				return;
			}

			if (documentViewModel.SelectionViewModel is BaseMaterialViewModel)
			{
				// A material has no position of its own, so the camera frames every part the
				// material is assigned to.
				var viewModel = documentViewModel.SelectionViewModel as BaseMaterialViewModel;
				cameraFocusManager.DoFocusAndZoomOn(viewModel.GetAllAssignedParts());
				return;
			}

			if (documentViewModel.SelectionViewModel is MultiModelViewModel)
			{
				var viewModel = documentViewModel.SelectionViewModel as MultiModelViewModel;
				// Collects the data model of every selected model into one list, so the camera
				// frames the whole group in one move.
				var list = new List<IModelInstanceDataModel>();
				foreach (var vm in viewModel.ViewModels)
					list.Add(vm.DataModel);
				cameraFocusManager.DoFocusAndZoomOn(list);
				return;
			}

			if (documentViewModel.SelectionViewModel is MultiPartViewModel)
			{
				var viewModel = documentViewModel.SelectionViewModel as MultiPartViewModel;
				var list = new List<IPartInstanceDataModel>();
				foreach (var vm in viewModel.ViewModels)
					list.Add(vm.DataModel);
				cameraFocusManager.DoFocusAndZoomOn(list);
				return;
			}

			if (documentViewModel.SelectionViewModel is MultiMaterialViewModel)
			{
				var viewModel = documentViewModel.SelectionViewModel as MultiMaterialViewModel;
				var list = new List<IPartInstanceDataModel>();
				// Parts assigned to more than one selected material are added once per material,
				// so the list can hold duplicates.
				foreach (var vm in viewModel.ViewModels)
					list.AddRange(vm.GetAllAssignedParts());
				cameraFocusManager.DoFocusAndZoomOn(list);
				return;
			}
		}

		private void CanExecuteLookAtSelection(object sender, CanExecuteRoutedEventArgs e)
		{
			if (cameraFocusManager == null)
			{
				e.CanExecute = false;
				return;
			}

			// Leaves the decision to the focus manager, so the menu item follows its current
			// state.
			e.CanExecute = cameraFocusManager.CanFocusAndZoomCamera;
		}

		private void CanExecuteDocumentViewCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			// Gates every document-mode command on a loaded project.
			e.CanExecute = mainDocumentController.ProjectIsLoaded;
		}

		private void ExecuteModelMode(object sender, ExecutedRoutedEventArgs e)
		{
			// The document is shown first, so the tab change is visible; the tab is set next, and
			// then the mode flags are refreshed.
			if (!mainWindowViewModel.DocumentVisible)
				mainWindowViewModel.DocumentVisible = true;

			documentViewModel.CurrentTab = DocumentViewTabs.ModelTab;
			UpdateMainWindowProperties();
		}

		private void ExecuteMaterialMode(object sender, ExecutedRoutedEventArgs e)
		{
			if (!mainWindowViewModel.DocumentVisible)
				mainWindowViewModel.DocumentVisible = true;

			documentViewModel.CurrentTab = DocumentViewTabs.MaterialTab;
			UpdateMainWindowProperties();
		}

		private void ExecuteSceneMode(object sender, ExecutedRoutedEventArgs e)
		{
			if (!mainWindowViewModel.DocumentVisible)
				mainWindowViewModel.DocumentVisible = true;

			documentViewModel.CurrentTab = DocumentViewTabs.SceneTab;
			UpdateMainWindowProperties();
		}

		private void ExecuteCameraMode(object sender, ExecutedRoutedEventArgs e)
		{
			if (!mainWindowViewModel.DocumentVisible)
				mainWindowViewModel.DocumentVisible = true;

			documentViewModel.CurrentTab = DocumentViewTabs.CameraTab;
			UpdateMainWindowProperties();
		}

		private void ExecuteLibraryMode(object sender, ExecutedRoutedEventArgs e)
		{
			// Unlike the other modes, this handler does not change CurrentTab; it only makes the
			// document and the library visible.
			if (!mainWindowViewModel.DocumentVisible)
				mainWindowViewModel.DocumentVisible = true;

			if (!mainWindowViewModel.LibraryVisible)
				mainWindowViewModel.LibraryVisible = true;

			UpdateMainWindowProperties();
		}

		private void ExecuteModelLibrary(object sender, ExecutedRoutedEventArgs e)
		{
			if (!mainWindowViewModel.LibraryVisible)
				mainWindowViewModel.LibraryVisible = true;

			// Libraries must contain an entry of this type; First throws InvalidOperationException
			// if none matches.
			libraryViewModel.CurrentLibrary = libraryViewModel.Libraries.First(x => x.LibraryType == LibraryType.Models);
		}

		private void ExecuteMaterialLibrary(object sender, ExecutedRoutedEventArgs e)
		{
			if (!mainWindowViewModel.LibraryVisible)
				mainWindowViewModel.LibraryVisible = true;

			libraryViewModel.CurrentLibrary = libraryViewModel.Libraries.First(x => x.LibraryType == LibraryType.Appearances);
		}

		private void ExecuteTextureLibrary(object sender, ExecutedRoutedEventArgs e)
		{
			if (!mainWindowViewModel.LibraryVisible)
				mainWindowViewModel.LibraryVisible = true;

			libraryViewModel.CurrentLibrary = libraryViewModel.Libraries.First(x => x.LibraryType == LibraryType.Textures);
		}

		private void ExecuteEnvironmentLibrary(object sender, ExecutedRoutedEventArgs e)
		{
			if (!mainWindowViewModel.LibraryVisible)
				mainWindowViewModel.LibraryVisible = true;

			libraryViewModel.CurrentLibrary = libraryViewModel.Libraries.First(x => x.LibraryType == LibraryType.Environments);
		}

		private void ExecutePlateLibrary(object sender, ExecutedRoutedEventArgs e)
		{
			if (!mainWindowViewModel.LibraryVisible)
				mainWindowViewModel.LibraryVisible = true;

			libraryViewModel.CurrentLibrary = libraryViewModel.Libraries.First(x => x.LibraryType == LibraryType.Plates);
		}

		private void ExecuteTogglePaletteOrientation(object sender, ExecutedRoutedEventArgs e)
		{
			// This ancestor is the dockable pane that contains the tabs for each palette
			var dockablePane = mainWindowController.Window.PaletteControl.GetVisualAncestor<AvalonDock.DockablePane>();

			// Toggles between two widths: a pane that is wide for its height, or wider than 502
			// pixels, gets 406, and any other pane gets 510. For example, 600 by 400 gives a ratio
			// of 1.5 and takes 406, while 300 by 800 gives 0.375 and takes 510.
			var ws = dockablePane.ActualWidth / dockablePane.ActualHeight > 0.85 || dockablePane.ActualWidth > 502 ? 406 : 510;
			var gridLength = new GridLength(ws, GridUnitType.Pixel);
			// Sets the width through the docking panel's attached property, so the resizing panel
			// lays out the pane at the new size.
			dockablePane.SetValue(AvalonDock.ResizingPanel.ResizeWidthProperty, gridLength);

			var floatingWindow = dockablePane.Parent as AvalonDock.DockableFloatingWindow;
			if (floatingWindow != null)
				floatingWindow.Width = ws + 9;
		}

		private void ExecuteNextTab(object sender, ExecutedRoutedEventArgs e)
		{
			// Select next tab
			var documentPane = mainWindowController.Window.DockingManager.MainDocumentPane;

			// If there are less than 2 items in the document pane, bail out
			if (documentPane.Items.Count < 2)
				return;

			// Toggle back to front
			var index = documentPane.Items.IndexOf(documentPane.SelectedItem);
			// Wraps around: with three tabs and the last one selected, the index goes from 2 to 3
			// and back to 0. If the selected item is not found, IndexOf gives -1 and the first tab
			// is selected.
			index++;

			if (index >= documentPane.Items.Count)
				index = 0;

			documentPane.SelectedItem = documentPane.Items[index];
		}

		private void ExecutePreviousTab(object sender, ExecutedRoutedEventArgs e)
		{
			// Select previous tab
			var documentPane = mainWindowController.Window.DockingManager.MainDocumentPane;

			// If there are less than 2 items in the document pane, bail out
			if (documentPane.Items.Count < 2)
				return;

			// Toggle back to front
			var index = documentPane.Items.IndexOf(documentPane.SelectedItem);
			// Wraps around the other way: from the first tab, the index becomes -1 and is reset to
			// the last tab. A selection that is not found also goes from -1 to -2 and lands on the
			// last tab.
			index--;

			if (index < 0)
				index = documentPane.Items.Count - 1;

			documentPane.SelectedItem = documentPane.Items[index];
		}

		private void ExecuteEasyMode(object sender, ExecutedRoutedEventArgs e)
		{
			// Easy mode cannot be toggled while presentation mode is on.
			if (mainWindowViewModel.PresentationMode) return;

			// Records whether the library was visible at the moment of the toggle, before the
			// easy-mode flag is flipped.
			mainWindowViewModel.EasyModeLibraryMode = mainWindowViewModel.LibraryVisible;
			mainWindowViewModel.IsEasyModeActive = !mainWindowViewModel.IsEasyModeActive;
		}

		private void ExecuteSearchCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// If the source is the timeline, use this first
			if (e.Source is Common.Animation.AnimationUi.Timeline.TimelineView)
			{
				// The timeline's search flag is flipped here, and the tab-based search below is
				// skipped.
				var timelineVM = _documentContext.Get<IAnimationTimelineViewModel>();
				timelineVM.StartSearch = !timelineVM.StartSearch;
				return;
			}

			// Each call flips the search flag of the palette for the current tab, so a second call
			// turns search off again; tabs not listed here are ignored.
			switch (documentViewModel.CurrentTab)
			{
				case DocumentViewTabs.ModelTab:
					documentViewModel.ModelsTreeViewModel.StartSearch = !documentViewModel.ModelsTreeViewModel.StartSearch;
					break;
				case DocumentViewTabs.CameraTab:
					documentViewModel.CamerasPaletteViewModel.StartSearch = !documentViewModel.CamerasPaletteViewModel.StartSearch;
					break;
				case DocumentViewTabs.MaterialTab:
					documentViewModel.MaterialsPaletteViewModel.StartSearch = !documentViewModel.MaterialsPaletteViewModel.StartSearch;
					break;
				case DocumentViewTabs.SceneTab:
					documentViewModel.ScenePaletteViewModel.StartSearch = !documentViewModel.ScenePaletteViewModel.StartSearch;
					break;
				case DocumentViewTabs.LibraryTab:
					// The library tab keeps its search flag on the library view model rather than
					// on the document view model.
					libraryViewModel.StartSearch = !libraryViewModel.StartSearch;
					break;
			}
		}
	}
}
