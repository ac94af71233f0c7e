/*
 * Maps environment and backplate routed commands to handlers that act on the open document's view
 * model. The constructor pairs each command with an execute and a can-execute handler in the
 * inherited commandBindings list. The can-execute handlers gate each action on an open document,
 * editing being enabled, a current item and product feature flags. Load and create handlers pass a
 * string parameter to the environment manager as a path, and open a dialog when there is none. Two
 * fields hold the last copied environment and sky settings between a Copy and a later Apply on any
 * node.
 */
using System;
using System.IO;
using System.Linq;
using Daldarix.Common.Asset;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.System;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Multi;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.UI.Commands;
using System.Windows.Input;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.Interfaces.Asset;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    using System.Reflection;
    using System.Windows.Controls;
    using Daldarix.Common.Base.ExtensionMethods;
    using Asset = Daldarix.Common.Asset.Asset;
    [Obfuscation(Exclude = true)]
    public class EnvironmentCommandHandlers : CommandHandlersBase
    {
        /// <summary>
        /// Source of DocumentViewModel for most null checks; handlers read through it and through
        /// the injected documentViewModel below, which are held as separate references.
        /// </summary>
        private readonly IMainDocumentController documentController;
        /// <summary>
        /// Does all loading, creating, refreshing and dialog work; this class only picks the target
        /// data model and the arguments.
        /// </summary>
        private readonly IEnvironmentManager environmentManager;
        /// <summary>
        /// View model used for the editing flag, selection, current tab and environment and
        /// backplate lists.
        /// </summary>
        private readonly DocumentViewModel documentViewModel;
        /// <summary>
        /// Feature flags that gate the sky and HDR Light Studio commands.
        /// </summary>
        private readonly IComposerProductSettings productSettings;
        /// <summary>
        /// Gives the project inventory that the reload-from-disk handlers search for the matching
        /// texture.
        /// </summary>
        private readonly IDataProvider documentProvider;
        /// <summary>
        /// Snapshot filled by ExecuteCopyEnvironmentSettings. It stays null until the first copy,
        /// which keeps CanApplyEnvironmentSettings false. Each later copy replaces it, and it can
        /// be applied to any number of nodes.
        /// </summary>
        private SimpleEnvironmentSettings copiedEnvironmentSettings;
        /// <summary>
        /// Sky counterpart of copiedEnvironmentSettings, filled by ExecuteCopySkySettings and read
        /// by ExecuteApplySkySettings; it is null until the first sky copy.
        /// </summary>
        private SimpleSkySettings copiedSkySettings;
        /// <summary>
        /// Stores the collaborators, then registers every binding. The commands reach these
        /// handlers only through the bindings added here, so a command left out of this list stays
        /// inert.
        /// </summary>
        public EnvironmentCommandHandlers(IMainDocumentController documentController, IEnvironmentManager environmentManager, DocumentViewModel documentViewModel, IComposerProductSettings productSettings, IDataProvider documentProvider)
        {
            this.documentController = documentController;
            this.environmentManager = environmentManager;
            this.documentViewModel = documentViewModel;
            this.productSettings = productSettings;
            this.documentProvider = documentProvider;
            // Environment
            commandBindings.Add(new CommandBinding(EnvironmentCommands.Load, ExecuteLoadEnvironmentImage, CanExecuteLoadEnvironmentImage));
            // New needs only an open, editable document; unlike Load it does not require an
            // existing environment.
            commandBindings.Add(new CommandBinding(EnvironmentCommands.New, ExecuteNewEnvironmentImage, CanExecuteNewEnvironmentImage));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.SaveSelected, ExecuteSaveSelectedEnvironment, CanExecuteSaveSelectedEnvironment));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.NewHdrLightStudio, ExecuteNewHdrLightStudio, CanExecuteNewHdrLightStudio));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.NewSky, ExecuteNewEnvironmentSky, CanExecuteNewEnvironmentSky));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.Next, ExecuteNextEnvironmentImage, CanExecuteNextEnvironmentImage));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.Previous, ExecutePreviousEnvironmentImage, CanExecutePreviousEnvironmentImage));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.DecreaseBrightnessFine, ExecuteDecreaseBrightnessFine, CanExecuteDecreaseBrightnessFine));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.IncreaseBrightnessFine, ExecuteIncreaseBrightnessFine, CanExecuteIncreaseBrightnessFine));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.DecreaseBrightnessCoarse, ExecuteDecreaseBrightnessCoarse, CanExecuteDecreaseBrightnessCoarse));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.IncreaseBrightnessCoarse, ExecuteIncreaseBrightnessCoarse, CanExecuteIncreaseBrightnessCoarse));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.DecreaseGammaFine, ExecuteDecreaseGammaFine, CanExecuteDecreaseGammaFine));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.IncreaseGammaFine, ExecuteIncreaseGammaFine, CanExecuteIncreaseGammaFine));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.DecreaseGammaCoarse, ExecuteDecreaseGammaCoarse, CanExecuteDecreaseGammaCoarse));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.IncreaseGammaCoarse, ExecuteIncreaseGammaCoarse, CanExecuteIncreaseGammaCoarse));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.ToggleVisible, ExecuteToggleEnvironmentVisible, CanExecuteToggleEnvironmentVisible));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.ToggleFlattenGround, ExecuteToggleFlattenGround, CanExecuteToggleFlattenGround));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.ToggleGroundReflections, ExecuteToggleGroundReflections, CanExecuteToggleGroundReflections));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.ToggleGroundGrid, ExecuteToggleGroundGrid, CanExecuteToggleGroundGrid));
            // Reload, copy and apply bindings take the target BackgroundViewModel from the command
            // parameter, not from the current environment.
            commandBindings.Add(new CommandBinding(EnvironmentCommands.ReloadEnvironmentFromDisk, ExecuteReloadEnvironmentFromDisk,CanExecuteReloadEnvironmentFromDisk));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.CopyEnvironmentSettings, ExecuteCopyEnvironmentSettings, CanExecuteCopyEnvironmentSettings));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.ApplyEnvironmentSettings, ExecuteApplyEnvironmentSettings, CanApplyEnvironmentSettings));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.CopySkySettings, ExecuteCopySkySettings, CanExecuteCopySkySettings));
            commandBindings.Add(new CommandBinding(EnvironmentCommands.ApplySkySettings, ExecuteApplySkySettings, CanApplySkySettings));
            // Backplate
            commandBindings.Add(new CommandBinding(BackplateCommands.Load, ExecuteLoadBackplate, CanExecuteLoadBackplate));
            // LoadSelected can target a plate from the selection or from the ContentControl that
            // raised the command.
            commandBindings.Add(new CommandBinding(BackplateCommands.LoadSelected, ExecuteLoadSelectedBackplate, CanExecuteLoadSelectedBackplate));
            commandBindings.Add(new CommandBinding(BackplateCommands.New, ExecuteNewBackplate, CanExecuteNewBackplate));
            commandBindings.Add(new CommandBinding(BackplateCommands.SaveSelected, ExecuteSaveSelectedBackplate, CanExecuteSaveSelectedBackplate));
            commandBindings.Add(new CommandBinding(BackplateCommands.Next, ExecuteNextBackplate, CanExecuteNextBackplate));
            commandBindings.Add(new CommandBinding(BackplateCommands.Previous, ExecutePreviousBackplate, CanExecutePreviousBackplate));
            commandBindings.Add(new CommandBinding(BackplateCommands.ToggleVisible, ExecuteToggleBackplateVisible, CanExecuteToggleBackplateVisible));
            commandBindings.Add(new CommandBinding(BackplateCommands.ShowBackplate, ExecuteShowBackplate, CanExecuteShowBackplate));
            commandBindings.Add(new CommandBinding(BackplateCommands.HideBackplate, ExecuteHideBackplate, CanExecuteHideBackplate));
            commandBindings.Add(new CommandBinding(BackplateCommands.ReloadBackplateFromDisk, ExecuteReloadBackplateFromDisk, CanExecuteReloadBackplateFromDisk));
            // generic
            commandBindings.Add(new CommandBinding(EnvironmentAndBackplateCommands.LoadAsEitherEnvironmentOrBackplate, ExecuteLoadAsEitherEnvironmentOrBackplate, CanExecuteLoadAsEitherEnvironmentOrBackplate));
        }
        /// <summary>
        /// Always allows the command.
        /// </summary>
        private void CanCreateNewExteriorView(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void CanCreateNewInteriorView(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs an open document and the sky feature flag, like the NewSky command.
            e.CanExecute = documentController.DocumentViewModel != null && productSettings.FeatureSettings.SupportsSkyFeatures;
        }
        private void CanExecuteLoadEnvironmentImage(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs at least one environment, because loading writes into the current
            // environment's data model instead of creating one.
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentViewModel.EditingEnabled && documentViewModel.Environments.Count > 0;
        }
        private void ExecuteLoadEnvironmentImage(object sender, ExecutedRoutedEventArgs e)
        {
            // Repeats the Count guard from the can-execute handler, since a command can be
            // executed without that check.
            if (documentController.DocumentViewModel.Environments.Count == 0) return;
            // A string parameter is a file path that is loaded without prompting; any other
            // parameter, null included, opens a file dialog.
            if (e.Parameter is string)
            {
                var model = documentController.DocumentViewModel.CurrentEnvironmentDataModel;
                environmentManager.LoadEnvironment((string)e.Parameter, model);
            }
            else
            {
                var dataModel = documentController.DocumentViewModel.CurrentEnvironmentDataModel;
                environmentManager.LoadEnvironmentWithDialog(dataModel);
            }
        }
        private void CanExecuteNewEnvironmentImage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteNewEnvironmentImage(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is string)
            {
                // The second argument is true only while the scene tab is the current tab;
                // NewEnvironmentWithDialog receives the same flag.
                environmentManager.NewEnvironment((string)e.Parameter, documentViewModel.CurrentTab == DocumentViewTabs.SceneTab);
            }
            else
            {
                environmentManager.NewEnvironmentWithDialog(documentViewModel.CurrentTab == DocumentViewTabs.SceneTab);
            }
        }
        private void ExecuteNewHdrLightStudio(object sender, ExecutedRoutedEventArgs e)
        {
            // Calls NewEnvironment with a null path and the same scene-tab flag as the other
            // create handlers.
            environmentManager.NewEnvironment(null, documentViewModel.CurrentTab == DocumentViewTabs.SceneTab);
        }
        private void CanExecuteNewHdrLightStudio(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs four things together: an open document, editing enabled, the product flag for
            // the HDR Light Studio integration, and the plug-in loader reporting that it can
            // create an HDR editor.
            e.CanExecute = documentController.DocumentViewModel != null && documentViewModel.EditingEnabled && productSettings.FeatureSettings.SupportsHdrLightStudioIntegration && Daldarix.Common.PlugIns.HDREditorPluginLoader.CanCreateHdrEditor;
        }
        private void CanExecuteNewEnvironmentSky(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentViewModel.EditingEnabled && productSettings.FeatureSettings.SupportsSkyFeatures;
        }
        private void ExecuteNewEnvironmentSky(object sender, ExecutedRoutedEventArgs e)
        {
            environmentManager.NewEnvironmentSky(documentViewModel.CurrentTab == DocumentViewTabs.SceneTab);
        }
        private void CanExecuteNextEnvironmentImage(object sender, CanExecuteRoutedEventArgs e)
        {
            // Cycling needs at least two environments and a current one; with one environment
            // there is nothing to step to.
            e.CanExecute = documentController.DocumentViewModel != null && documentViewModel.CurrentEnvironment != null &&
                           documentViewModel.Environments.Count > 1 && documentViewModel.EditingEnabled;
        }
        private void ExecuteNextEnvironmentImage(object sender, ExecutedRoutedEventArgs e)
        {
            // Steps forward and wraps around. With three environments and the current one at index
            // 2, pos is 3, which is not less than Count, so it wraps to 0. If the current item is
            // not in the list, IndexOf returns -1 and pos becomes 0.
            var pos = documentViewModel.Environments.IndexOf(documentViewModel.CurrentEnvironment) + 1;
            if (pos >= documentViewModel.Environments.Count)
            {
                pos = 0;
            }
            documentViewModel.CurrentEnvironment = documentViewModel.Environments[pos];
        }
        private void CanExecutePreviousEnvironmentImage(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null && documentViewModel.CurrentEnvironment != null &&
                           documentViewModel.Environments.Count > 1 && documentViewModel.EditingEnabled;
        }
        private void ExecutePreviousEnvironmentImage(object sender, ExecutedRoutedEventArgs e)
        {
            // Steps back and wraps. With three environments and the current one at index 0, pos is
            // -1, which becomes index 2. If the current item is not found, pos is -2 and also
            // wraps to the last item.
            var pos = documentViewModel.Environments.IndexOf(documentViewModel.CurrentEnvironment) - 1;
            if (pos < 0)
            {
                pos = documentViewModel.Environments.Count - 1;
            }
            documentViewModel.CurrentEnvironment = documentViewModel.Environments[pos];
        }
        private void CanExecuteDecreaseBrightnessFine(object sender, CanExecuteRoutedEventArgs e)
        {
            // The brightness, gamma and toggle handlers all share this gate: an open document, a
            // current environment and editing enabled.
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteDecreaseBrightnessFine(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            // Subtracts only when a full step is available, so brightness never goes below zero.
            // For example, 0.12 goes to 0.07 and then to about 0.02, and after that the command
            // does nothing.
            if (env.Brightness >= 0.05f)
            {
                env.Brightness -= 0.05f;
            }
        }
        private void CanExecuteIncreaseBrightnessFine(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteIncreaseBrightnessFine(object sender, ExecutedRoutedEventArgs e)
        {
            // There is no upper limit on brightness; each call adds 0.05.
            documentController.DocumentViewModel.CurrentEnvironment.Brightness += 0.05f;
        }
        private void CanExecuteDecreaseBrightnessCoarse(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteDecreaseBrightnessCoarse(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            // Same floor rule as the fine step, using 0.25. For example, 0.6 goes to 0.35 and then
            // to 0.1, and stops there.
            if (env.Brightness >= 0.25f)
            {
                env.Brightness -= 0.25f;
            }
        }
        private void CanExecuteIncreaseBrightnessCoarse(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteIncreaseBrightnessCoarse(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            env.Brightness += 0.25f;
        }
        private void CanExecuteDecreaseGammaFine(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteDecreaseGammaFine(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            // Checks the result, not the current value, so gamma stays at or above 0.24. For
            // example, 0.30 goes to about 0.25, and the next step to 0.20 is refused.
            if (env.Gamma - 0.05f >= 0.24f)
            {
                env.Gamma -= 0.05f;
            }
        }
        private void CanExecuteIncreaseGammaFine(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteIncreaseGammaFine(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            // Caps gamma at about 4.0. For example, 3.95 becomes 4.0 and 4.0 is then refused. A
            // value of 3.97 would still be allowed and would reach 4.02.
            if (env.Gamma <= 3.95f)
            {
                env.Gamma += 0.05f;
            }
        }
        private void CanExecuteDecreaseGammaCoarse(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteDecreaseGammaCoarse(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            // Uses the same 0.24 floor as the fine step. For example, 0.5 goes to 0.25, and the
            // next step to 0.0 is refused.
            if (env.Gamma - 0.25f >= 0.24f)
            {
                env.Gamma -= 0.25f;
            }
        }
        private void CanExecuteIncreaseGammaCoarse(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteIncreaseGammaCoarse(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            // A coarse step is allowed only from 3.75 or less, so it ends at or below 4.0. For
            // example, 3.8 is refused here, but the fine step can still take it to 3.85.
            if (env.Gamma <= 3.75f)
            {
                env.Gamma += 0.25f;
            }
        }
        private void CanExecuteToggleEnvironmentVisible(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteToggleEnvironmentVisible(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            // The toggle handlers below each flip one boolean on the current environment and rely
            // on the view model to push the change further.
            env.IsVisible = !env.IsVisible;
        }
        private void CanExecuteToggleFlattenGround(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteToggleFlattenGround(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            env.FlattenGround = !env.FlattenGround;
        }
        private void CanExecuteToggleGroundReflections(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteToggleGroundReflections(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            env.EnableReflection = !env.EnableReflection;
        }
        private void CanExecuteToggleGroundGrid(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentEnvironment != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteToggleGroundGrid(object sender, ExecutedRoutedEventArgs e)
        {
            var env = documentController.DocumentViewModel.CurrentEnvironment;
            env.ShowGrid = !env.ShowGrid;
        }
        private void CanExecuteLoadBackplate(object sender, CanExecuteRoutedEventArgs e)
        {
            // Needs no existing backplate, because LoadBackplate is called without a target data
            // model.
            e.CanExecute = documentController.DocumentViewModel != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteLoadBackplate(object sender, ExecutedRoutedEventArgs e)
        {
            // As with environments, a string parameter is a path that is loaded directly; any
            // other parameter opens a dialog.
            if (e.Parameter is string)
            {
                var path = (string)e.Parameter;
                environmentManager.LoadBackplate(path);
            }
            else
            {
                environmentManager.LoadBackplateWithDialog();
            }
        }
        /// <summary>
        /// Returns the Content of a ContentControl as T. It returns null when the source is not a
        /// ContentControl or its content is not a T, so callers can fall back on a single null
        /// check.
        /// </summary>
        private T GetContentOfContentControl<T>(object source) where T : class
        {
            var control = source as ContentControl;
            if (control == null)
            {
                return null;
            }
            var result = control.Content as T;
            return result;
        }
        private void CanExecuteLoadSelectedBackplate(object sender, CanExecuteRoutedEventArgs e)
        {
            // Enabled when exactly one BackgroundPlateViewModel is among the selected items. With
            // two or more it is false, unless the next check applies.
            e.CanExecute = documentViewModel.SelectedItems != null && documentViewModel.SelectedItems.OfType<BackgroundPlateViewModel>().Count() == 1;
            // When a plate's own ContentControl raises the command, that plate is the target
            // whatever the selection holds.
            if (GetContentOfContentControl<BackgroundPlateViewModel>(e.Source) != null)
            {
                e.CanExecute = true;
            }
        }
        private void ExecuteLoadSelectedBackplate(object sender, ExecutedRoutedEventArgs e)
        {
            // The selection comes first and the control's content is the fallback. This is the
            // reverse of the can-execute order, so when both exist the selected plate is loaded.
            var environment = documentViewModel.SelectionViewModel as BackgroundPlateViewModel;
            if (environment == null)
            {
                environment = GetContentOfContentControl<BackgroundPlateViewModel>(e.Source);
            }
            if (environment == null)
            {
                return;
            }
            if (e.Parameter is string)
            {
                var path = (string)e.Parameter;
                // Loads into the chosen plate's existing data model rather than creating a new
                // plate.
                environmentManager.LoadBackplate(path, environment.DataModel);
            }
            else
            {
                environmentManager.LoadBackplateWithDialog(environment.DataModel);
            }
            //This command can be invoke from a view delete then from it  
            //when asset was has load in contorl isVisible become false.
            //this handler fix this by setting isVisiable after asset loaded.
            environment.IsVisible = true;

        }
        private void CanExecuteNewBackplate(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteNewBackplate(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is string)
            {
                // A string parameter is a path that creates the plate without prompting; the
                // scene-tab flag is passed the same way as for environments.
                environmentManager.NewBackplate((string)e.Parameter, documentViewModel.CurrentTab == DocumentViewTabs.SceneTab);
            }
            else // UI CLICK
            {
                environmentManager.NewBackplateWithDialog(documentViewModel.CurrentTab == DocumentViewTabs.SceneTab);
            }
        }
        private void CanExecuteNextBackplate(object sender, CanExecuteRoutedEventArgs e)
        {
            // The same two-item rule as environment cycling, applied to BackgroundPlates and
            // CurrentBackplate.
            e.CanExecute = documentController.DocumentViewModel != null && documentViewModel.CurrentBackplate != null &&
                           documentViewModel.BackgroundPlates.Count > 1 && documentViewModel.EditingEnabled;
        }
        private void ExecuteSaveSelectedBackplate(object sender, ExecutedRoutedEventArgs e)
        {
            // A single plate saves itself. When the selection view model is the multi-plate model,
            // that model's save command runs instead. Any other selection does nothing.
            var model = documentViewModel.SelectionViewModel as BackgroundPlateViewModel;
            if (model != null)
            {
                model.SaveToFileCommand.Execute(model);
            }
            else
            {
                var multiPlateModel = documentViewModel.SelectionViewModel as MultiBackgroundPlateViewModel;
                multiPlateModel?.SaveToFileCommand.Execute(multiPlateModel);
            }
        }
        private void CanExecuteSaveSelectedBackplate(object sender, CanExecuteRoutedEventArgs e)
        {
            // True if any plate is selected, whereas LoadSelected requires exactly one.
            e.CanExecute = documentViewModel.SelectedItems != null && documentViewModel.SelectedItems.
                                                                        OfType<BackgroundPlateViewModel>().Any();
        }

        private void ExecuteSaveSelectedEnvironment(object sender, ExecutedRoutedEventArgs e)
        {
            // Same single-or-multi dispatch as the backplate save, using BackgroundViewModel and
            // MultiBackgroundViewModel.
            var model = documentViewModel.SelectionViewModel as BackgroundViewModel;
            if (model != null)
            {
                model.SaveToFileCommand.Execute(model);
            }
            else
            {
                var multiBackgroundViewModel = documentViewModel.SelectionViewModel as MultiBackgroundViewModel;
                multiBackgroundViewModel?.SaveToFileCommand.Execute(multiBackgroundViewModel);
            }
        }
        private void CanExecuteSaveSelectedEnvironment(object sender, CanExecuteRoutedEventArgs e)
        {
            if(documentViewModel == null)
            {
                e.CanExecute = false;
                return;
            }

            // Returns on the first selected background whose EnablePhysicalSky is false. If every
            // selected background is physical, or none is selected, CanExecute is never assigned
            // here and keeps its default of false.
            foreach (var selectedBackground in documentViewModel.SelectedItems.OfType<BackgroundViewModel>())
            {
                //As we are not allowing to physical environment to change
                //we need to omit physical backgrounds from being saved
                if (selectedBackground.EnablePhysicalSky == false)
                {
                    e.CanExecute = true;
                    return;
                }
            }
        }

        private void ExecuteNextBackplate(object sender, ExecutedRoutedEventArgs e)
        {
            // Same forward wrap as ExecuteNextEnvironmentImage: moving past the last plate returns
            // to index 0.
            var pos = documentViewModel.BackgroundPlates.IndexOf(documentViewModel.CurrentBackplate) + 1;
            if (pos >= documentViewModel.BackgroundPlates.Count)
            {
                pos = 0;
            }
            documentViewModel.CurrentBackplate = documentViewModel.BackgroundPlates[pos];
        }
        private void CanExecutePreviousBackplate(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null && documentViewModel.CurrentBackplate != null &&
                           documentViewModel.BackgroundPlates.Count > 1 && documentViewModel.EditingEnabled;
        }
        private void ExecutePreviousBackplate(object sender, ExecutedRoutedEventArgs e)
        {
            // Same backward wrap as ExecutePreviousEnvironmentImage: moving back from index 0
            // selects the last plate.
            var pos = documentViewModel.BackgroundPlates.IndexOf(documentViewModel.CurrentBackplate) - 1;
            if (pos < 0)
            {
                pos = documentViewModel.BackgroundPlates.Count - 1;
            }
            documentViewModel.CurrentBackplate = documentViewModel.BackgroundPlates[pos];
        }
        private void CanExecuteToggleBackplateVisible(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentBackplate != null && documentViewModel.EditingEnabled;
        }
        private void ExecuteToggleBackplateVisible(object sender, ExecutedRoutedEventArgs e)
        {
            var plate = documentController.DocumentViewModel.CurrentBackplate;
            plate.IsVisible = !plate.IsVisible;
        }
        private void CanExecuteShowBackplate(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null-conditional read keeps this line from throwing when no document is open;
            // the checks below then make the result false.
            var plate = documentController.DocumentViewModel?.CurrentBackplate;
            // Enabled only while the plate is hidden. The Hide handler checks the opposite, so at
            // most one of Show and Hide is available at a time.
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentBackplate != null && documentViewModel.EditingEnabled &&
                           plate != null && !plate.IsVisible;
        }
        private void ExecuteShowBackplate(object sender, ExecutedRoutedEventArgs e)
        {
            documentController.DocumentViewModel.CurrentBackplate.IsVisible = true;
        }
        private void CanExecuteHideBackplate(object sender, CanExecuteRoutedEventArgs e)
        {
            var plate = documentController.DocumentViewModel?.CurrentBackplate;
            // The mirror of the Show check: enabled only while the current plate is visible.
            e.CanExecute = documentController.DocumentViewModel != null &&
                           documentController.DocumentViewModel.CurrentBackplate != null && documentViewModel.EditingEnabled &&
                           plate != null && plate.IsVisible;
        }
        private void ExecuteHideBackplate(object sender, ExecutedRoutedEventArgs e)
        {
            documentController.DocumentViewModel.CurrentBackplate.IsVisible = false;
        }
        private void CanExecuteReloadEnvironmentFromDisk(object sender, CanExecuteRoutedEventArgs e)
        {
            // The environment to reload comes from the command parameter, so a non-background
            // parameter or one without a texture disables the command.
            var node = e.Parameter as BackgroundViewModel;
            if (node == null || node.DataModel == null || node.DataModel.Texture == null)
            {
                e.CanExecute = false;
                return;
            }
            var uriHandle = node.DataModel.Texture.AssetHandle as Asset.UriImageHandle;
            // Reload needs a texture held by a UriImageHandle whose local path is non-empty and
            // names a file that exists now; any other handle type disables the command.
            e.CanExecute = uriHandle != null && uriHandle.Uri != null && !string.IsNullOrEmpty(uriHandle.Uri.LocalPath) && File.Exists(uriHandle.Uri.LocalPath);
        }
        private void ExecuteReloadEnvironmentFromDisk(object sender, ExecutedRoutedEventArgs e)
        {
            var bgModel = e.Parameter as BackgroundViewModel;
            if (bgModel == null || bgModel.DataModel == null || bgModel.DataModel.Texture == null)
            {
                return;
            }
            // Looks up the project inventory texture with the same asset handle and refreshes that
            // entry. Only the first match is used, and if none matches, nothing is refreshed or
            // rebuilt.
            foreach (var inventoryTexture in documentProvider.Project.Inventory.Textures)
            {
                var assetHandle = inventoryTexture.AssetHandle;
                if (bgModel.DataModel.Texture.AssetHandle == assetHandle)
                {
                    environmentManager.RefreshBackgroundFromDisk(inventoryTexture);
                    // The thumbnail is queued for a rebuild after the refresh so that it shows the
                    // reloaded image.
                    bgModel.QueueRebuildThumbnail(true);
                    break;
                }
            }
        }
        private void CanExecuteReloadBackplateFromDisk(object sender, CanExecuteRoutedEventArgs e)
        {
            var node = e.Parameter as BackgroundPlateViewModel;
            if (node == null || node.DataModel == null || node.DataModel.Texture == null)
            {
                e.CanExecute = false;
                return;
            }
            var uriHandle = node.DataModel.Texture.AssetHandle as Asset.UriImageHandle;
            // Same file-existence rule as CanExecuteReloadEnvironmentFromDisk, applied to a
            // backplate's texture.
            e.CanExecute = uriHandle != null && uriHandle.Uri != null && !string.IsNullOrEmpty(uriHandle.Uri.LocalPath) && File.Exists(uriHandle.Uri.LocalPath);
        }
        private void ExecuteReloadBackplateFromDisk(object sender, ExecutedRoutedEventArgs e)
        {
            var bgPlateModel = e.Parameter as BackgroundPlateViewModel;
            if (bgPlateModel == null || bgPlateModel.DataModel == null || bgPlateModel.DataModel.Texture == null)
            {
                return;
            }
            // Uses the same inventory match as the environment reload, then calls
            // RefreshBackgroundFromDisk and rebuilds this plate's thumbnail.
            foreach (var inventoryTexture in documentProvider.Project.Inventory.Textures)
            {
                var assetHandle = inventoryTexture.AssetHandle;
                if (bgPlateModel.DataModel.Texture.AssetHandle == assetHandle)
                {
                    environmentManager.RefreshBackgroundFromDisk(inventoryTexture);
                    bgPlateModel.QueueRebuildThumbnail(true);
                    break;
                }
            }
        }
        private void CanApplyEnvironmentSettings(object sender, CanExecuteRoutedEventArgs e)
        {
            var node = e.Parameter as BackgroundViewModel;
            // Needs a non-physical target and an earlier environment copy. Environment snapshots
            // are never offered to physical-sky nodes.
            e.CanExecute = node != null && node.EnablePhysicalSky == false && copiedEnvironmentSettings != null;
        }
        private void ExecuteApplyEnvironmentSettings(object sender, ExecutedRoutedEventArgs e)
        {
            var node = e.Parameter as BackgroundViewModel;
            // Checks the parameter and the snapshot again but not EnablePhysicalSky, so this
            // handler relies on the can-execute check for that rule.
            if (node == null || copiedEnvironmentSettings == null)
            {
                return;
            }
            // Several fields are stored under other names: ShadowIntensity goes to
            // ShadowCatcherIntensity, Reflectivity to ShadowCatcherReflection, and
            // GroundReflectionRoughness to ShadowCatcherRoughness. Copy uses the same pairs in
            // reverse.
            node.IsVisible = copiedEnvironmentSettings.IsVisible;
            node.BackgroundType = copiedEnvironmentSettings.BackgroundType;
            node.FlipHorizontal = copiedEnvironmentSettings.FlipHorizontal;
            node.FlattenGround = copiedEnvironmentSettings.FlattenGround;
            node.Brightness = copiedEnvironmentSettings.Brightness;
            node.Gamma = copiedEnvironmentSettings.Gamma;
            node.Rotation = copiedEnvironmentSettings.Rotation;
            node.Height = copiedEnvironmentSettings.Height;
            node.Radius = copiedEnvironmentSettings.Radius;
            node.ShadowCatcherIntensity = copiedEnvironmentSettings.ShadowIntensity;
            node.EnableReflection = copiedEnvironmentSettings.EnableReflection;
            node.ShadowCatcherReflection = copiedEnvironmentSettings.Reflectivity;
            node.ShadowCatcherRoughness = copiedEnvironmentSettings.GroundReflectionRoughness;
        }
        private void CanExecuteCopyEnvironmentSettings(object sender, CanExecuteRoutedEventArgs e)
        {
            var node = e.Parameter as BackgroundViewModel;
            // Copying is allowed only from non-physical nodes, which matches the rule for
            // applying.
            e.CanExecute =  node != null && node.EnablePhysicalSky == false;
        }
        private void ExecuteCopyEnvironmentSettings(object sender, ExecutedRoutedEventArgs e)
        {
            var node = e.Parameter as BackgroundViewModel;
            if (node == null)
            {
                return;
            }
            // A new snapshot replaces the previous one. The values are read now, so later edits to
            // the source node do not change what Apply writes.
            copiedEnvironmentSettings = new SimpleEnvironmentSettings
            {
                IsVisible = node.IsVisible,
                BackgroundType = node.BackgroundType,
                FlipHorizontal = node.FlipHorizontal,
                FlattenGround = node.FlattenGround,
                Brightness = node.Brightness,
                Gamma = node.Gamma,
                Rotation = node.Rotation,
                Height = node.Height,
                Radius = node.Radius,
                ShadowIntensity = node.ShadowCatcherIntensity,
                EnableReflection = node.EnableReflection,
                Reflectivity = node.ShadowCatcherReflection,
                GroundReflectionRoughness = node.ShadowCatcherRoughness,
            };
        }
        private void CanExecuteCopySkySettings(object sender, CanExecuteRoutedEventArgs e)
        {
            var node = e.Parameter as BackgroundViewModel;
            // Sky copy is the opposite case: it is allowed only from physical-sky nodes.
            e.CanExecute = node != null && node.EnablePhysicalSky;
        }
        private void ExecuteCopySkySettings(object sender, ExecutedRoutedEventArgs e)
        {
            var node = e.Parameter as BackgroundViewModel;
            if (node == null)
            {
                return;
            }
            // The snapshot names differ from the node properties, for example HorizonBlur is
            // stored as HorizontialBlur, SunIntensity as SunBrightness, SunSize as SunDiameter and
            // IsShadowCatcher as EnableGroundShadow. ExecuteApplySkySettings maps them back.
            copiedSkySettings = new SimpleSkySettings()
            {
                Haze = node.Haze,
                RedBlueShift = node.RedBlueShift,
                Saturation = node.Saturation,
                HorizontialBlur = node.HorizonBlur,
                SunBrightness = node.SunIntensity,
                SunDiameter = node.SunSize,
                SunGlow = node.SunGlow,
                FloorColor = node.GroundColor,
                NightColor = node.NightColor,
                FlattenFloor = node.FlattenGround,
                BackgroundColor = node.BackgroundColor,
                Brightness = node.Brightness,
                Radius = node.Radius,
                Rotation = node.Rotation,
                Reflectivity = node.ShadowCatcherReflection,
                GroundReflectionRoughness = node.ShadowCatcherRoughness,
                EnableCaustics = node.EnableCausticSampling,
                EnableRefractBackplate = node.EnableRefractBackplate,
                FloorCausticsLevel = node.FloorCausticsLevel,
                EnableGroundShadow = node.IsShadowCatcher,
                ShowGrid = node.ShowGrid,
                CullBelowGround = node.CullBelowGround,
            };
        }
        private void CanApplySkySettings(object sender, CanExecuteRoutedEventArgs e)
        {
            var node = e.Parameter as BackgroundViewModel;
            // Applying needs a physical-sky target and an earlier sky copy, so a sky snapshot
            // never reaches a non-physical node.
            e.CanExecute = node != null && node.EnablePhysicalSky && copiedSkySettings != null;
        }
        private void ExecuteApplySkySettings(object sender, ExecutedRoutedEventArgs e)
        {
            var node = e.Parameter as BackgroundViewModel;
            if (node == null || copiedSkySettings == null)
            {
                return;
            }
            // Writes back every field that the sky copy captured, using the reverse of the name
            // pairs from ExecuteCopySkySettings.
            node.Radius = copiedSkySettings.Radius;
            node.Haze = copiedSkySettings.Haze;
            node.RedBlueShift = copiedSkySettings.RedBlueShift;
            node.Saturation = copiedSkySettings.Saturation;
            node.HorizonBlur = copiedSkySettings.HorizontialBlur;
            node.SunIntensity = copiedSkySettings.SunBrightness;
            node.SunSize = copiedSkySettings.SunDiameter;
            node.SunGlow = copiedSkySettings.SunGlow;
            node.GroundColor = copiedSkySettings.FloorColor;
            node.NightColor = copiedSkySettings.NightColor;
            node.FlattenGround = copiedSkySettings.FlattenFloor;
            node.BackgroundColor = copiedSkySettings.BackgroundColor;
            node.Brightness = copiedSkySettings.Brightness;
            node.Rotation = copiedSkySettings.Rotation;
            node.ShadowCatcherReflection = copiedSkySettings.Reflectivity;
            node.ShadowCatcherRoughness = copiedSkySettings.GroundReflectionRoughness;
            node.FloorCausticsLevel = copiedSkySettings.FloorCausticsLevel;
            node.IsShadowCatcher = copiedSkySettings.EnableGroundShadow;
            node.ShowGrid = copiedSkySettings.ShowGrid;
            node.CullBelowGround = copiedSkySettings.CullBelowGround;
            node.EnableCausticSampling = copiedSkySettings.EnableCaustics;
            node.EnableRefractBackplate = copiedSkySettings.EnableRefractBackplate;

        }

        private void CanExecuteLoadAsEitherEnvironmentOrBackplate(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Always enabled; the handler itself decides what to do with the parameter.
            e.CanExecute = true;
        }

        private void ExecuteLoadAsEitherEnvironmentOrBackplate(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Non-string parameters are ignored, so unlike the other load commands this one never
            // opens a dialog.
            if (e.Parameter is string)
            {
                var filename = (string)e.Parameter;
                // The extension is lower-cased before the format lookup, so "Studio.HDR" and
                // "studio.hdr" map to the same format.
                var outputFormat = Daldarix.Common.Base.ExtensionMethods.ImageOutputFormatsExtensions.GetOutputFormat(Path.GetExtension(filename).ToLowerInvariant());
                // HDR formats load into the current environment's data model; any other format
                // goes to LoadBackplate without a target plate.
                if (outputFormat.IsHDR())
                {
                    // The open-document check applies only on the HDR branch, because it is the
                    // only branch that reads DocumentViewModel.
                    if (documentController.DocumentViewModel == null)
                    {
                        return;
                    }
                    environmentManager.LoadEnvironment((string)e.Parameter, documentController.DocumentViewModel.CurrentEnvironmentDataModel);
                }
                else
                {
                    environmentManager.LoadBackplate(filename);
                }
            }
        }
    }
}
