/*
 * Translates viewport and main-window routed commands into changes on the toolbar, viewport and
 * main-window view models, and into snapshot and render requests. The constructor stores the
 * injected services and then registers every command binding in the inherited commandBindings
 * collection. Most enable checks require the current document to allow editing, and the
 * sub-viewport commands also depend on the product's viewport feature flags. The one piece of
 * state shared between handlers is the copied sub-viewport currents. A copy command fills it and
 * the two paste commands read it, so copy must run before either paste can be enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.UI.Commands;
using Daldarix.Common.Interfaces.Raytrace;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Common.DataModel.Currents;
using System.Windows.Controls;
using Daldarix.Common.Interfaces.System;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
	[System.Reflection.Obfuscation(Exclude = true)]
	public class ViewportCommandHandlers : CommandHandlersBase
	{


		private readonly IComposerProductSettings productSettings;
		private readonly IDocumentManager documentManager;
		private readonly ViewportViewModel viewportViewModel;
		private readonly MainWindowViewModel mainWindowViewModel;
		private readonly ToolbarViewModel toolbarViewModel;
		private readonly ISelectingMode selectingMode;
		private readonly ISnapshotManager snapshotManager;
		private readonly IGlobalDrawingSettings globalDrawingSettings;
		private readonly IProjectCurrents projectCurrents;
		private readonly MainSubViewportController mainSubViewportController;
		/// <summary>
		/// Holds the currents taken by the last copy command. It stays null until the first copy,
		/// which keeps both paste commands disabled. Each new copy replaces it, and nothing here
		/// clears it.
		/// </summary>
		private SimpleCurrents copiedSubViewportCurrents;

		/// <summary>
		/// The order of this list defines the cycle used by ExecuteNextCameraMode, so reordering or
		/// adding entries changes what "next" means. For example, ZoomCamera at index 4 wraps
		/// around to ShiftCamera at index 0.
		/// </summary>
		private readonly List<ManipulateModes> cameraModes = new List<ManipulateModes>
		{
			ManipulateModes.ShiftCamera,
			ManipulateModes.TwistCamera,
			ManipulateModes.PolarCamera,
			ManipulateModes.LookAtCamera,
			ManipulateModes.ZoomCamera
		};

		/// <summary>
		/// All fields are assigned before any binding is added. Bindings registered without a third
		/// argument have no CanExecute handler in this class.
		/// </summary>
		public ViewportCommandHandlers(ViewportViewModel viewportViewModel, MainWindowViewModel mainWindowViewModel, ISelectingMode selectingMode, ISnapshotManager snapshotManager, IDocumentManager documentManager, ToolbarViewModel toolbarViewModel, IGlobalDrawingSettings globalDrawingSettings, IProjectCurrents projectCurrents, MainSubViewportController mainSubViewportController, IComposerProductSettings productSettings)
		{
			this.viewportViewModel = viewportViewModel;
			this.mainWindowViewModel = mainWindowViewModel;
			this.projectCurrents = projectCurrents;
			this.mainSubViewportController = mainSubViewportController;
			this.globalDrawingSettings = globalDrawingSettings;
			this.toolbarViewModel = toolbarViewModel;
			this.documentManager = documentManager;
			this.snapshotManager = snapshotManager;
			this.selectingMode = selectingMode;
			this.productSettings = productSettings;
			// The raytracer, pause and HUD toggles share one enable check that only looks at
			// whether the document allows editing.
			commandBindings.Add(new CommandBinding(ViewportCommands.ToggleRaytracer, ExecuteToggleRaytracer, CanExecuteDocumentCommand));
			commandBindings.Add(new CommandBinding(ViewportCommands.ToggleRenderingPaused, ExecuteToggleRenderingPause, CanExecuteDocumentCommand));
			// The denoiser toggle uses its own check because it also depends on the toolbar
			// allowing the denoiser to be switched.
			commandBindings.Add(new CommandBinding(ViewportCommands.ToggleDenoiser, ExecuteToggleDenoiser, CanExecuteToggleDenoiser));
			commandBindings.Add(new CommandBinding(ViewportCommands.ToggleShowHUD, ExecuteToggleShowHUD, CanExecuteDocumentCommand));
			commandBindings.Add(new CommandBinding(ViewportCommands.ToggleDithering, ExecuteToggleDithering));
			commandBindings.Add(new CommandBinding(ViewportCommands.TransformMode, ExecuteTransformMode));
			commandBindings.Add(new CommandBinding(ViewportCommands.CameraMode, ExecuteCameraMode));
			commandBindings.Add(new CommandBinding(ViewportCommands.NextSelectionMode, ExecuteNextSelectionMode));
			commandBindings.Add(new CommandBinding(ViewportCommands.PreviousSelectionMode, ExecutePreviousSelectionMode));
			commandBindings.Add(new CommandBinding(ViewportCommands.NextTransformMode, ExecuteNextTransformMode));
			commandBindings.Add(new CommandBinding(ViewportCommands.PreviousTransformMode, ExecutePreviousTransformMode));
			commandBindings.Add(new CommandBinding(ViewportCommands.SelectSelectionMode, ExecuteSelectSelectionMode));
			commandBindings.Add(new CommandBinding(ViewportCommands.SelectTransformMode, ExecuteSelectTransformMode));
			commandBindings.Add(new CommandBinding(ViewportCommands.NextCameraMode, ExecuteNextCameraMode));
			commandBindings.Add(new CommandBinding(ViewportCommands.NextRenderMode, ExecuteNextRenderMode));
			commandBindings.Add(new CommandBinding(ViewportCommands.HideSelection, ExecuteHideSelection, CanExecuteHideSelection));
			commandBindings.Add(new CommandBinding(ViewportCommands.SelectMultiViewportViewType, ExecuteSelectMultiViewportViewType, CanExecuteSelectMultiViewportViewType));
			commandBindings.Add(new CommandBinding(ViewportCommands.CopySubViewportCurrents, ExecuteCopySubViewportCurrents, CanExecuteCopySubViewportCurrents));
			commandBindings.Add(new CommandBinding(ViewportCommands.PasteSubViewportCurrents, ExecutePasteSubViewportCurrents, CanExecutePasteSubViewportCurrents));
			commandBindings.Add(new CommandBinding(ViewportCommands.PasteSubViewportCurrentsToAll, ExecutePasteSubViewportCurrentsToAll, CanExecutePasteSubViewportCurrentsToAll));

			// Screenshot and render are main-window commands, but they are handled here because
			// they read viewport display state and project currents.
			commandBindings.Add(new CommandBinding(MainCommands.Screenshot, ExecuteScreenshot, CanExecuteScreenshot));

			commandBindings.Add(new CommandBinding(MainCommands.Render, ExecuteCapture, CanExecuteCapture));
			commandBindings.Add(new CommandBinding(MainCommands.RenderUsingCurrentSettings, ExecuteCaptureUsingCurrentSettings, CanExecuteCaptureUsingCurrentSettings));
			// These four render-mode commands only forward to the matching toolbar commands.
			commandBindings.Add(new CommandBinding(MainCommands.FastRenderModeCommand, ExecuteFastRenderModeCommand));
			commandBindings.Add(new CommandBinding(MainCommands.PreviewRenderModeCommand, ExecutePreviewRenderModeCommand));
			commandBindings.Add(new CommandBinding(MainCommands.AccurateRenderModeCommand, ExecuteAccurateRenderModeCommand));
			commandBindings.Add(new CommandBinding(MainCommands.ClusterRenderModeCommand, ExecuteClusterRenderModeCommand));
		}

		private void ExecuteClusterRenderModeCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// If the toolbar exposes no command, the null-conditional call does nothing. The
			// routed-event sender is passed as the command parameter.
			toolbarViewModel.ClusterRenderModeCommand?.Execute(sender);
		}

		private void ExecuteAccurateRenderModeCommand(object sender, ExecutedRoutedEventArgs e)
		{
			toolbarViewModel.AccurateRenderModeCommand?.Execute(sender);
		}

		private void ExecutePreviewRenderModeCommand(object sender, ExecutedRoutedEventArgs e)
		{
			toolbarViewModel.PreviewRenderModeCommand?.Execute(sender);
		}

		private void ExecuteFastRenderModeCommand(object sender, ExecutedRoutedEventArgs e)
		{
			toolbarViewModel.FastRenderModeCommand?.Execute(sender);
		}

		private void CanExecuteDocumentCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			// Shared by several bindings, so changing this condition affects every command that
			// points to it.
			e.CanExecute = viewportViewModel.Document.EditingEnabled;
		}

		private void ExecuteToggleDithering(object sender, ExecutedRoutedEventArgs e)
		{
			// Flips a global drawing setting, so the change is not limited to one document, and
			// this binding has no enable check.
			globalDrawingSettings.EnableBandingRemovalNoise = !globalDrawingSettings.EnableBandingRemovalNoise;
		}

		/// <summary>
		/// Cycles the rendering method and always updates the toolbar mode and, where set, the
		/// viewport render method together so they stay in step. From Raster it goes to Accurate on
		/// the GPU or to Fast otherwise. Fast goes to Accurate, and Accurate goes back to Raster.
		/// Any other enum value leaves everything unchanged.
		/// </summary>
		private void ExecuteToggleRaytracer(object sender, ExecutedRoutedEventArgs e)
		{
			var renderingMethodMode = toolbarViewModel.RenderingMethodViewModel.RenderingMethodMode;
			var enableRasterBlending = toolbarViewModel.EnableRasterBlending;
			var isUsingGpu = this.viewportViewModel.CurrentRenderDeviceMode == RenderDeviceMode.GPU;
			switch (renderingMethodMode)
			{
				case RenderingMethodEnum.Raster:
					// EnableRaytracer is nullable. When raster blending is on it is set to null
					// rather than true, and in every other case it is set to true.
					viewportViewModel.EnableRaytracer = enableRasterBlending ? default(bool?) : true;
					if (isUsingGpu)
					{
						toolbarViewModel.RenderingMethodViewModel.RenderingMethodMode = RenderingMethodEnum.Accurate;
						viewportViewModel.RenderMethod = RenderingMethodEnum.Accurate;
					}
					else
					{
						toolbarViewModel.RenderingMethodViewModel.RenderingMethodMode = RenderingMethodEnum.Fast;
						viewportViewModel.RenderMethod = RenderingMethodEnum.Fast;
					}
					break;
				case RenderingMethodEnum.Fast:
					toolbarViewModel.RenderingMethodViewModel.RenderingMethodMode = RenderingMethodEnum.Accurate;
					viewportViewModel.RenderMethod = RenderingMethodEnum.Accurate;
					break;
				case RenderingMethodEnum.Accurate:
					toolbarViewModel.RenderingMethodViewModel.RenderingMethodMode = RenderingMethodEnum.Raster;
					// Going back to Raster sets only the toolbar mode and switches the raytracer
					// off. The viewport render method keeps its last value.
					viewportViewModel.EnableRaytracer = false;
					break;
			}
		}

		private void ExecuteToggleRenderingPause(object sender, ExecutedRoutedEventArgs e)
		{
			mainWindowViewModel.UserPausedRendering = !mainWindowViewModel.UserPausedRendering;
		}

		private void ExecuteToggleDenoiser(object sender, ExecutedRoutedEventArgs e)
		{
			toolbarViewModel.IsDenoiserEnabled = !toolbarViewModel.IsDenoiserEnabled;
		}

		private void CanExecuteToggleDenoiser(object sender, CanExecuteRoutedEventArgs e)
		{
			// Both conditions must hold: the document must allow editing and the toolbar must
			// permit the denoiser toggle.
			e.CanExecute = viewportViewModel.Document.EditingEnabled && toolbarViewModel.DenoiserToggleEnabled;
		}

		
		private void ExecuteToggleShowHUD(object sender, ExecutedRoutedEventArgs e)
		{
			viewportViewModel.ShowHUD = !viewportViewModel.ShowHUD;
		}

		private void ExecuteTransformMode(object sender, ExecutedRoutedEventArgs e)
		{
			// Restores the transform mode the toolbar remembers, switching manipulation back from
			// a camera mode.
			toolbarViewModel.ManipulationMode = toolbarViewModel.CurrentTransformMode;
		}

		private void ExecuteCameraMode(object sender, ExecutedRoutedEventArgs e)
		{
			toolbarViewModel.ManipulationMode = toolbarViewModel.CurrentCameraMode;
		}

		/// <summary>
		/// Forward cycle is Part to Model to PartGroup to Material and back to Part. Any other
		/// current mode is left unchanged.
		/// </summary>
		private void ExecuteNextSelectionMode(object sender, ExecutedRoutedEventArgs e)
		{
			if (selectingMode.CurrentMode == SelectingModes.Part)
			{
				toolbarViewModel.ChangeSelectionModeTo(SelectingModes.Model);
			}
			else if (selectingMode.CurrentMode == SelectingModes.Model)
			{
				toolbarViewModel.ChangeSelectionModeTo(SelectingModes.PartGroup);
			}
			else if (selectingMode.CurrentMode == SelectingModes.PartGroup)
			{
				toolbarViewModel.ChangeSelectionModeTo(SelectingModes.Material);
			}
			else if (selectingMode.CurrentMode == SelectingModes.Material)
			{
				toolbarViewModel.ChangeSelectionModeTo(SelectingModes.Part);
			}
		}

		/// <summary>
		/// Reverse of ExecuteNextSelectionMode: Part to Material to PartGroup to Model and back to
		/// Part.
		/// </summary>
		private void ExecutePreviousSelectionMode(object sender, ExecutedRoutedEventArgs e)
		{
			if (selectingMode.CurrentMode == SelectingModes.Part)
			{
				toolbarViewModel.ChangeSelectionModeTo(SelectingModes.Material);
			}
			else if (selectingMode.CurrentMode == SelectingModes.Material)
			{
				toolbarViewModel.ChangeSelectionModeTo(SelectingModes.PartGroup);
			}
			else if (selectingMode.CurrentMode == SelectingModes.PartGroup)
			{
				toolbarViewModel.ChangeSelectionModeTo(SelectingModes.Model);
			}
			else if (selectingMode.CurrentMode == SelectingModes.Model)
			{
				toolbarViewModel.ChangeSelectionModeTo(SelectingModes.Part);
			}
		}

		/// <summary>
		/// The parameter is converted to text and parsed by enum name with case-sensitive matching,
		/// so the command source must supply a SelectingModes name or value. A null parameter is
		/// ignored.
		/// </summary>
		private void ExecuteSelectSelectionMode(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter == null)
			{
				return;
			}
			toolbarViewModel.ChangeSelectionModeTo((SelectingModes)Enum.Parse(typeof(SelectingModes), e.Parameter.ToString()));
		}

		private void ExecuteSelectTransformMode(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter == null)
			{
				return;
			}
			// Parses the parameter the same way as the selection mode handler and sets it directly
			// as the manipulation mode, so any ManipulateModes value, camera modes included, can
			// be chosen.
			toolbarViewModel.ManipulationMode = (ManipulateModes)Enum.Parse(typeof(ManipulateModes), e.Parameter.ToString());
		}

		/// <summary>
		/// Advances from the remembered transform mode rather than the active manipulation mode, so
		/// while a camera mode is active this still steps the transform cycle Move, Scale, Pivot.
		/// Any unlisted value resets to Move.
		/// </summary>
		private void ExecuteNextTransformMode(object sender, ExecutedRoutedEventArgs e)
		{
			if (toolbarViewModel.CurrentTransformMode == ManipulateModes.Move)
			{
				toolbarViewModel.ManipulationMode = ManipulateModes.Scale;
			}
			else if (toolbarViewModel.CurrentTransformMode == ManipulateModes.Scale)
			{
				toolbarViewModel.ManipulationMode = ManipulateModes.Pivot;
			}
			else if (toolbarViewModel.CurrentTransformMode == ManipulateModes.Pivot)
			{
				toolbarViewModel.ManipulationMode = ManipulateModes.Move;
			}
			else
			{
				toolbarViewModel.ManipulationMode = ManipulateModes.Move;
			}
		}

		/// <summary>
		/// Reverse cycle Pivot, Scale, Move, wrapping to Pivot. Any unlisted value also lands on
		/// Pivot.
		/// </summary>
		private void ExecutePreviousTransformMode(object sender, ExecutedRoutedEventArgs e)
		{
			if (toolbarViewModel.CurrentTransformMode == ManipulateModes.Pivot)
			{
				toolbarViewModel.ManipulationMode = ManipulateModes.Scale;
			}
			else if (toolbarViewModel.CurrentTransformMode == ManipulateModes.Scale)
			{
				toolbarViewModel.ManipulationMode = ManipulateModes.Move;
			}
			else if (toolbarViewModel.CurrentTransformMode == ManipulateModes.Move)
			{
				toolbarViewModel.ManipulationMode = ManipulateModes.Pivot;
			}
			else
			{
				toolbarViewModel.ManipulationMode = ManipulateModes.Pivot;
			}
		}

		/// <summary>
		/// The remembered camera mode only advances when a camera mode is already active. Otherwise
		/// the same camera mode is re-selected, so the first press just returns to it. For example,
		/// with CurrentCameraMode ZoomCamera and ManipulationMode PolarCamera, the index goes from
		/// 4 to 5, and 5 % 5 gives ShiftCamera.
		/// </summary>
		private void ExecuteNextCameraMode(object sender, ExecutedRoutedEventArgs e)
		{
			var index = cameraModes.IndexOf(toolbarViewModel.CurrentCameraMode);
			if (cameraModes.Contains(toolbarViewModel.ManipulationMode))
			{
				index++;
			}
			toolbarViewModel.CurrentCameraMode = cameraModes[index % cameraModes.Count];
		}

		/// <summary>
		/// Steps through three states: Raster, then Accurate with raster blending, then Accurate
		/// without blending, then back to Raster. Any non-Raster method with blending off, Fast
		/// included, goes straight to Raster, and the blending flag stays false there.
		/// </summary>
		private void ExecuteNextRenderMode(object sender, ExecutedRoutedEventArgs e)
		{
			if (toolbarViewModel.RenderingMethodViewModel.RenderingMethodMode == RenderingMethodEnum.Raster)
			{
				toolbarViewModel.RenderingMethodViewModel.RenderingMethodMode = RenderingMethodEnum.Accurate;
				toolbarViewModel.EnableRasterBlending = true;
			}
			else if (toolbarViewModel.EnableRasterBlending)
			{
				toolbarViewModel.EnableRasterBlending = false;
			}
			else
			{
				toolbarViewModel.RenderingMethodViewModel.RenderingMethodMode = RenderingMethodEnum.Raster;
			}
		}

		private void CanExecuteHideSelection(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = viewportViewModel.Document.EditingEnabled;
		}

		/// <summary>
		/// Acts on whatever the document's current selection is. Models, parts and their
		/// multi-selections are made invisible, while material selections hide their selected
		/// parts. A null selection or any other type does nothing.
		/// </summary>
		private void ExecuteHideSelection(object sender, ExecutedRoutedEventArgs e)
		{
			var selectionViewModel = viewportViewModel.Document.SelectionViewModel;

			if (selectionViewModel is ModelViewModel modelViewModel)
			{
				modelViewModel.IsVisible = false;
			}
			else if (selectionViewModel is PartViewModel partViewModel)
			{
				partViewModel.IsVisible = false;
			}
			else if (selectionViewModel is ViewModels.Multi.MultiModelViewModel multiModelViewModel)
			{
				multiModelViewModel.IsVisible = false;
			}
			else if (selectionViewModel is ViewModels.Multi.MultiPartViewModel multiPartViewModel)
			{
				multiPartViewModel.IsVisible = false;
			}
			else if (selectionViewModel is ViewModels.Materials.MaterialViewModel materialViewModel)
			{
				materialViewModel.HideSelectedParts();
			}
			else if (selectionViewModel is ViewModels.Multi.MultiMaterialViewModel multiMaterialViewModel)
			{
				multiMaterialViewModel.HideSelectedParts();
			}
		}

		private void CanExecuteSelectMultiViewportViewType(object sender, CanExecuteRoutedEventArgs e)
		{
			// Disabled unless editing is allowed and the parameter is a ViewportViewType, so the
			// execute handler's type check only guards direct invocation.
			e.CanExecute = viewportViewModel.Document.EditingEnabled &&
						   e.Parameter != null &&
						   e.Parameter is Common.Interfaces.ViewModels.ViewportViewType;
		}

		private void ExecuteSelectMultiViewportViewType(object sender, ExecutedRoutedEventArgs e)
		{
			if (!(e.Parameter is Common.Interfaces.ViewModels.ViewportViewType viewType))
			{
				return;
			}
			// The layout is changed on the current viewport first, and only a layout other than
			// Single asks the controller to set up the sub-viewports.
			mainWindowViewModel.CurrentViewport.ViewportViewType = viewType;

			if (viewType != Common.Interfaces.ViewModels.ViewportViewType.Single)
			{
				mainSubViewportController.InitializeMultiViewports();
			}
		}

		// Copy Selected SubViewport stuff

		private void CanExecuteCopySubViewportCurrents(object sender, CanExecuteRoutedEventArgs e)
		{
			var parameterSubViewport = e.Parameter as SubViewportViewModel;
			// Sub-viewport copy and paste are offered only when the product supports either dual
			// horizontal viewports or multiple viewports.
			var proSettings = productSettings.FeatureSettings.SupportsDualHorizontalViewports || productSettings.FeatureSettings.SupportsMultiViewports;
			e.CanExecute = proSettings && parameterSubViewport != null;
		}

		private void ExecuteCopySubViewportCurrents(object sender, ExecutedRoutedEventArgs e)
		{
			var parameterSubViewport = e.Parameter as SubViewportViewModel;
			if (parameterSubViewport == null)
			{
				return;
			}

			// Builds a new SimpleCurrents from the chosen sub-viewport's currents and keeps it for
			// later paste commands.
			copiedSubViewportCurrents = new SimpleCurrents(parameterSubViewport.SubViewportCurrents);
		}


		private void CanExecutePasteSubViewportCurrents(object sender, CanExecuteRoutedEventArgs e)
		{
			var parameterSubViewport = e.Parameter as SubViewportViewModel;
			var proSettings = productSettings.FeatureSettings.SupportsDualHorizontalViewports || productSettings.FeatureSettings.SupportsMultiViewports;
			// Paste needs an earlier copy as well as a target sub-viewport in the parameter.
			e.CanExecute = proSettings && copiedSubViewportCurrents != null && parameterSubViewport != null;
		}

		private void ExecutePasteSubViewportCurrents(object sender, ExecutedRoutedEventArgs e)
		{
			var parameterSubViewport = e.Parameter as SubViewportViewModel;
			if (parameterSubViewport == null || copiedSubViewportCurrents == null)
			{
				return;
			}

			// The target receives the stored currents with false as the second argument, the same
			// argument the paste-to-all handler passes to the controller.
			parameterSubViewport.UpdateSubViewportCurrents(copiedSubViewportCurrents, false);
		}

		private void CanExecutePasteSubViewportCurrentsToAll(object sender, CanExecuteRoutedEventArgs e)
		{
			var proSettings = productSettings.FeatureSettings.SupportsDualHorizontalViewports || productSettings.FeatureSettings.SupportsMultiViewports;
			// Paste-to-all takes no parameter, so only the feature flags and an earlier copy
			// decide whether it is enabled.
			e.CanExecute = proSettings && copiedSubViewportCurrents != null;
		}

		private void ExecutePasteSubViewportCurrentsToAll(object sender, ExecutedRoutedEventArgs e)
		{
			if(copiedSubViewportCurrents == null)
			{
				return;
			}

			// The controller applies the stored currents to every sub-viewport it manages.
			mainSubViewportController.UpdateAllSubViewportCurrents(copiedSubViewportCurrents, false);
		}

		private void CanExecuteScreenshot(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = viewportViewModel.Document.EditingEnabled;
		}

		private void ExecuteScreenshot(object sender, ExecutedRoutedEventArgs e)
		{
			// The output folder comes from the rendering options and is used for both kinds of
			// snapshot.
			var defaultOutputFolder = documentManager.GetOutputFolderFromRenderingOptions();
			// Render and Hybrid display methods produce a render snapshot, and every other display
			// method produces a drawing snapshot.
			if(viewportViewModel.DisplayMethod == DisplayMethodEnum.Render || viewportViewModel.DisplayMethod == DisplayMethodEnum.Hybrid)
			{
				snapshotManager.TakeRenderSnapshot(defaultOutputFolder);
			}
			else
			{
				snapshotManager.TakeDrawingSnapshot(defaultOutputFolder);
			}
		}


		private void CanExecuteCapture(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = viewportViewModel.Document.EditingEnabled;
		}

		private void ExecuteCapture(object sender, ExecutedRoutedEventArgs e)
		{
			// Preview settings are used unless Alt is held. Any combination that includes Alt,
			// such as Ctrl+Alt, makes the masked value Alt, so the result is false and the current
			// settings are used.
			var usePreviewRenderingSettings = (Keyboard.Modifiers & ModifierKeys.Alt) == ModifierKeys.None;

			documentManager.Render(usePreviewRenderingSettings, false, projectCurrents);
		}

		private void CanExecuteCaptureUsingCurrentSettings(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = viewportViewModel.Document.EditingEnabled;
		}

		/// <summary>
		/// Unlike ExecuteCapture, ignores the keyboard modifiers entirely and renders with the same
		/// remaining arguments.
		/// </summary>
		private void ExecuteCaptureUsingCurrentSettings(object sender, ExecutedRoutedEventArgs e)
		{
			// Explicitly false. Use the current rendering settings
			documentManager.Render(false, false, projectCurrents);
		}
	}
}
