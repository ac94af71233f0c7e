/*
 * Routes WPF document commands for configurations and model sets to handlers that change the
 * project, mostly through uiChanger. The constructor binds each command to an Execute handler and,
 * for most, a CanExecute check gated by product feature settings. Most "InNew" handlers first
 * build a name from the selection and create a configuration with CreateNewConfiguration, then
 * reuse the matching current-configuration method, which writes onto
 * projectCurrents.CurrentConfiguration. Data models taken from view models are passed through
 * animationDataProvider.GetMappedDataModelAnimationToDocument before they are written into or
 * removed from the project. Two fields carry state between calls: duplicatedName links a
 * duplication to the rename that follows it, and isModelSetNameExist carries the rename CanExecute
 * result to its Execute handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.UI.Commands;
using Daldarix.UI.SmartComboBox;
using Daldarix.UI.NodeProperties;
using Daldarix.Presentation.BasicControls.SmartComboBox;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers {
  /// <summary>
  ///   This handler class handles Document Commands related to configurations and model sets.
  /// </summary>
  [Obfuscation(Exclude = true)]
  public class ConfigurationCommandHandlers : CommandHandlersBase {
    /// <summary>
    /// Most project edits go through this: property changes and reference additions and removals.
    /// BeginCompositeCommand opens the scopes that group several of them.
    /// </summary>
    readonly IUiChanger uiChanger;
    readonly IAnimationChanger animationChanger;
    /// <summary>
    /// Source of the project whose Configurations and Worlds are read and changed here.
    /// </summary>
    readonly IDataProvider dataProvider;
    readonly ObjectNameManager objectNameManager;
    readonly IProjectCurrents projectCurrents;
    readonly IAnimationCurrents animationCurrents;
    readonly IObjectCreationManager objectCreationManager;
    /// <summary>
    /// View-model side: the selection, the configuration list, the model set list and the current
    /// model set are read from here, and the current model set is also set here.
    /// </summary>
    readonly DocumentViewModel documentViewModel;
    readonly IComposerProductSettings productSettings;
    readonly INotifications notifications;
    /// <summary>
    /// Maps data models taken from view models and the selection to the objects that are written
    /// into or removed from the project.
    /// </summary>
    readonly IAnimationDataProvider animationDataProvider;

    /// <summary>
    /// Written by CanExecuteRenameModelSet on each query with a SmartComboBox and read by
    /// ExecuteSmartComboBoxRenameModelSet. Its value is therefore the result of the most recent
    /// check, not of one made at execute time.
    /// </summary>
    private bool isModelSetNameExist = false; 
    /// <summary>
    /// Holds the name given to the last duplicated configuration. ExecuteEditComplete skips the
    /// rename when the edited text equals it. It is reset to empty after an edit completes or a new
    /// configuration is created.
    /// </summary>
    private string duplicatedName = string.Empty;

    /// <summary>
    /// Registers each command with its handlers in commandBindings, then stores the dependencies.
    /// The handlers run only when a command is routed, so the fields are set by then.
    /// </summary>
    public ConfigurationCommandHandlers(IUiChanger uiChanger, IDataProvider dataProvider, ObjectNameManager objectNameManager, 
      IProjectCurrents projectCurrents, IAnimationCurrents animationCurrents, IObjectCreationManager objectCreationManager, 
      DocumentViewModel documentViewModel, IComposerProductSettings productSettings, IAnimationDataProvider animationDataProvider, 
      IAnimationChanger animationChanger, INotifications notifications) {
      commandBindings.Add(new CommandBinding(ConfigurationCommands.New, ExecuteNewConfiguration, CanExecuteNewConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.NextConfiguration, ExecuteNextConfiguration, CanExecuteNextConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.PrevConfiguration, ExecutePrevConfiguration, CanExecutePrevConfiguration));
      // NoConfiguration, NewModelSet, NewScene and all the InNew commands reuse
      // CanExecuteNewConfiguration, which only checks whether configurations are supported.
      commandBindings.Add(new CommandBinding(ConfigurationCommands.NoConfiguration, ExecuteNoConfiguration, CanExecuteNewConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.DeleteConfiguration, ExecuteDeleteConfiguration, CanExecuteDeleteConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.DuplicateConfiguration, ExecuteDuplicateConfiguration, CanExecuteDuplicateConfiguration));
      // EditComplete has no CanExecute handler; its Execute handler makes its own checks.
      commandBindings.Add(new CommandBinding(ConfigurationCommands.EditComplete, ExecuteEditComplete));

      commandBindings.Add(new CommandBinding(ConfigurationCommands.NewModelSet, ExecuteNewModelSet, CanExecuteNewConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.NewScene, ExecuteNewScene, CanExecuteNewConfiguration));

      // Stepping through model sets is gated by SupportsMultipleModelSets rather than
      // SupportsConfigurations.
      commandBindings.Add(new CommandBinding(ConfigurationCommands.NextModelSet, ExecuteNextCurrentModelSet, CanExecuteNextModelSet));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.PreviousModelSet, ExecutePreviousModelSet, CanExecutePreviousModelSet));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.DeleteModelSet, ExecuteDeleteModelSet, CanExecuteDeleteModelSet));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.RenameModelSet, ExecuteRenameModelSet, CanExecuteRenameModelSet));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SmartComboBoxRenameModelSet, ExecuteSmartComboBoxRenameModelSet, CanExecuteRenameModelSet));

      // Commands acting on the current configuration use CanExecuteHasCurrentConfiguration, which
      // needs one to exist and not be locked.
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetSelectionVisibleInCurrentConfiguration, ExecuteSetVisibleInCurrent, CanExecuteHasCurrentConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetSelectionVisibleInNewConfiguration, ExecuteSetVisibleInNew, CanExecuteNewConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetSelectionHiddenInCurrentConfiguration, ExecuteSetHiddenInCurrent, CanExecuteHasCurrentConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetSelectionHiddenInNewConfiguration, ExecuteSetHiddenInNew, CanExecuteNewConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetSelectionMaterialInNewConfiguration, ExecuteSetMaterialInNew, CanExecuteNewConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetSelectionMaterialInCurrentConfiguration, ExecuteSetMaterialInCurrent, CanExecuteHasCurrentConfiguration));

      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetCameraInCurrentConfiguration, ExecuteSetCameraInCurConfig, CanExecuteHasCurrentConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetCameraInNewConfiguration, ExecuteSetCameraInNewConfig, CanExecuteNewConfiguration));

      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetBackgroundInCurrentConfiguration, ExecuteSetBackgroundInCurConfig, CanExecuteHasCurrentConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetBackgroundInNewConfiguration, ExecuteSetBackgroundInNewConfig, CanExecuteNewConfiguration));

      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetNoBackgroundPlateInCurrentConfiguration, ExecuteSetNoBackgroundPlateInCurConfig, CanExecuteHasCurrentConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetBackgroundPlateInCurrentConfiguration, ExecuteSetBackgroundPlateInCurConfig, CanExecuteHasCurrentConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetBackgroundPlateInNewConfiguration, ExecuteSetBackgroundPlateInNewConfig, CanExecuteNewConfiguration));

      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetForegroundPlateInCurrentConfiguration, ExecuteSetForegroundPlateInCurConfig, CanExecuteHasCurrentConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetForegroundPlateInNewConfiguration, ExecuteSetForegroundPlateInNewConfig, CanExecuteNewConfiguration));

      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetSceneInCurrentConfiguration, ExecuteSetSceneInCurConfig, CanExecuteHasCurrentConfiguration));
      commandBindings.Add(new CommandBinding(ConfigurationCommands.SetSceneInNewConfiguration, ExecuteSetSceneInNewConfig, CanExecuteNewConfiguration));

      this.uiChanger = uiChanger;
      this.animationChanger = animationChanger;
      this.animationDataProvider = animationDataProvider;
      this.objectCreationManager = objectCreationManager;
      this.documentViewModel = documentViewModel;
      this.productSettings = productSettings;
      this.projectCurrents = projectCurrents;
      this.animationCurrents = animationCurrents;
      this.objectNameManager = objectNameManager;
      this.dataProvider = dataProvider;
      this.notifications = notifications;
    }

    #region Camera

    /// <summary>
    /// The command parameter takes precedence over the current selection. Anything other than a
    /// CameraViewModel is ignored without a change.
    /// </summary>
    void ExecuteSetCameraInNewConfig(object sender, ExecutedRoutedEventArgs e) {
      object selected = e.Parameter ?? documentViewModel.SelectionViewModel;
      if (selected is CameraViewModel) {
        SetCameraInNewConfig((selected as CameraViewModel).DataModel);
      }
    }

    /// <summary>
    /// Builds the name from the localized camera label, a space and the camera's name, and passes
    /// the existing configuration names to CreateName. Creation and camera assignment share one
    /// composite command.
    /// </summary>
    internal void SetCameraInNewConfig(ICameraDataModel camera) {
      var names = documentViewModel.Configurations.Select(x => x.Name);
      var name = CommonResource.C_Camera + " " + camera.Name;
      var newName = objectNameManager.CreateName(name, names.ToList(), false);

      // SetCameraInCurrConfig writes to whatever projectCurrents.CurrentConfiguration is after the
      // configuration has been added.
      using (uiChanger.BeginCompositeCommand()) {
        CreateNewConfiguration(newName);
        SetCameraInCurrConfig(camera);
      }
    }

    /// <summary>
    /// Checks for a current configuration before reading the selection. SetCameraInCurrConfig
    /// repeats the check for callers that reach it directly.
    /// </summary>
    void ExecuteSetCameraInCurConfig(object sender, ExecutedRoutedEventArgs e) {
      if (projectCurrents.CurrentConfiguration == null)
        return;
      
      object selected = e.Parameter ?? documentViewModel.SelectionViewModel;
      if (selected is CameraViewModel) {
        SetCameraInCurrConfig((selected as CameraViewModel).DataModel);
      }
    }

    internal void SetCameraInCurrConfig(ICameraDataModel camera) {
      if (projectCurrents.CurrentConfiguration == null)
        return;

      using(uiChanger.BeginCompositeCommand()) {
        // The ConfigureCamera flag is set along with the camera itself; a configuration from
        // CreateNewConfiguration starts with this flag false.
        uiChanger.ChangeProperty(projectCurrents.CurrentConfiguration, "ConfigureCamera", true);
        // The stored camera is the object returned by the mapper, not the one held by the view
        // model.
        uiChanger.ChangeProperty(projectCurrents.CurrentConfiguration, "CameraDataModel", animationDataProvider.GetMappedDataModelAnimationToDocument(camera));
      }
    }
    #endregion

    #region Background
    void ExecuteSetBackgroundInNewConfig(object sender, ExecutedRoutedEventArgs e) {
      object selected = e.Parameter ?? documentViewModel.SelectionViewModel;
      if (selected is BackgroundViewModel) {
        SetBackgroundInNewConfig((selected as BackgroundViewModel).DataModel);
      }
    }

    /// <summary>
    /// Same flow as the camera version, with the localized environment label as the name prefix.
    /// </summary>
    internal void SetBackgroundInNewConfig(IBackgroundDataModel background) {
      var names = documentViewModel.Configurations.Select(x => x.Name);
      var name = CommonResource.C_Environment + " " + background.Name;
      var newName = objectNameManager.CreateName(name, names.ToList(), false );

      using (uiChanger.BeginCompositeCommand()) {
        CreateNewConfiguration(newName);
        SetBackgroundInCurrConfig(background);
      }
    }

    /// <summary>
    /// Unlike the camera handler, no current-configuration check is made here;
    /// SetBackgroundInCurrConfig returns when there is none.
    /// </summary>
    void ExecuteSetBackgroundInCurConfig(object sender, ExecutedRoutedEventArgs e) {
      object selected = e.Parameter ?? documentViewModel.SelectionViewModel;
      if (selected is BackgroundViewModel) {
        SetBackgroundInCurrConfig((selected as BackgroundViewModel).DataModel);
      }
    }

    internal void SetBackgroundInCurrConfig(IBackgroundDataModel background) {
      if (projectCurrents.CurrentConfiguration == null)
        return;
      
      using(uiChanger.BeginCompositeCommand()) {
        // Applying a background turns on both the background and background-plate flags, but only
        // BackgroundDataModel is assigned; BackgroundPlateDataModel keeps its value.
        uiChanger.ChangeProperty(projectCurrents.CurrentConfiguration, "ConfigureBackground", true);
        uiChanger.ChangeProperty(projectCurrents.CurrentConfiguration, "ConfigureBackgroundPlate", true);
        uiChanger.ChangeProperty(projectCurrents.CurrentConfiguration, "BackgroundDataModel", animationDataProvider.GetMappedDataModelAnimationToDocument(background));
      }
    }
    #endregion

    #region BackgroundPlate

    void ExecuteSetBackgroundPlateInNewConfig(object sender, ExecutedRoutedEventArgs e) {
      object selected = e.Parameter ?? documentViewModel.SelectionViewModel;
      if (selected is BackgroundPlateViewModel) {
        SetBackgroundPlateInNewConfig((selected as BackgroundPlateViewModel).DataModel);
      }
    }

    /// <summary>
    /// Same flow as the camera and background versions, with the localized backplate label as the
    /// name prefix.
    /// </summary>
    internal void SetBackgroundPlateInNewConfig(IBackgroundPlateDataModel backgroundPlate) {
      var names = documentViewModel.Configurations.Select(x => x.Name);
      var name = CommonResource.C_Backplate + " " + backgroundPlate.Name;
      var newName = objectNameManager.CreateName(name, names.ToList(), false);

      using (uiChanger.BeginCompositeCommand()) {
        CreateNewConfiguration(newName);
        SetBackgroundPlateInCurrConfig(backgroundPlate);
      }
    }

    void ExecuteSetBackgroundPlateInCurConfig(object sender, ExecutedRoutedEventArgs e) {
      object selected = e.Parameter ?? documentViewModel.SelectionViewModel;
      if (selected is BackgroundPlateViewModel) {
        SetBackgroundPlateInCurrConfig((selected as BackgroundPlateViewModel).DataModel);
      }
    }

    internal void SetBackgroundPlateInCurrConfig(IBackgroundPlateDataModel backgroundPlate) {
      if (projectCurrents.CurrentConfiguration == null)
        return;

      using(uiChanger.BeginCompositeCommand()) {
        // Enabling ConfigureBackgroundPlate together with the mapped plate makes the plate part of
        // this configuration.
        uiChanger.ChangeProperty(projectCurrents.CurrentConfiguration, "ConfigureBackgroundPlate", true);
        uiChanger.ChangeProperty(projectCurrents.CurrentConfiguration, "BackgroundPlateDataModel", animationDataProvider.GetMappedDataModelAnimationToDocument(backgroundPlate));
      }
    }

    /// <summary>
    /// Turns plate configuration on while storing null, so the configured plate value is "no
    /// plate". A configuration with the flag off does not configure a plate at all.
    /// </summary>
    internal void ExecuteSetNoBackgroundPlateInCurConfig(object sender, ExecutedRoutedEventArgs e) {
      if (projectCurrents.CurrentConfiguration == null)
        return;

      using(uiChanger.BeginCompositeCommand()) {
        uiChanger.ChangeProperty(projectCurrents.CurrentConfiguration, "ConfigureBackgroundPlate", true);
        // The cast gives the null argument the plate interface type for the ChangeProperty call.
        uiChanger.ChangeProperty(projectCurrents.CurrentConfiguration, "BackgroundPlateDataModel", (IBackgroundPlateDataModel) null);
      }
    }
    #endregion

    #region Scene
    /// <summary>
    /// Creates a configuration with a default name, then hands the same event arguments to the
    /// current-configuration handler. No composite command wraps the two steps.
    /// </summary>
    void ExecuteSetSceneInNewConfig(object sender, ExecutedRoutedEventArgs e) {

      CreateNewConfiguration(null);
      ExecuteSetSceneInCurConfig(sender, e);
    }

    void ExecuteSetSceneInCurConfig(object sender, ExecutedRoutedEventArgs e) {
      if (projectCurrents.CurrentConfiguration == null)
        return;

      object selected = e.Parameter ?? documentViewModel.SelectionViewModel;
      throw new NotImplementedException("Scenes don't exist in the UI ViewModel layer currently, no selection to use.");
    }
    #endregion

    #region Foreground
    /// <summary>
    /// Same sequence as the scene version: a configuration with a default name is added first, then
    /// the current-configuration handler runs.
    /// </summary>
    void ExecuteSetForegroundPlateInNewConfig(object sender, ExecutedRoutedEventArgs e) {

      CreateNewConfiguration(null);
      ExecuteSetForegroundPlateInCurConfig(sender, e);
    }

    void ExecuteSetForegroundPlateInCurConfig(object sender, ExecutedRoutedEventArgs e) {
      if (projectCurrents.CurrentConfiguration == null)
        return;

      object selected = e.Parameter ?? documentViewModel.SelectionViewModel;
      throw new NotImplementedException("ForegroundPlates don't exist in the UI ViewModel layer currently, no selection to use.");
    }
    #endregion

    #region Material

    /// <summary>
    /// When no configuration is current, SetPartMaterialInConfig returns after reading the
    /// selection, so nothing changes.
    /// </summary>
    void ExecuteSetMaterialInCurrent(object sender, ExecutedRoutedEventArgs e) {
      object selection = e.Parameter ?? documentViewModel.SelectionViewModel;

      SetPartMaterialInConfig(selection, projectCurrents.CurrentConfiguration);
    }

    /// <summary>
    /// The name is derived from the selection while the configuration list still lacks the new
    /// entry.
    /// </summary>
    void ExecuteSetMaterialInNew(object sender, ExecutedRoutedEventArgs e) {
      object selection = e.Parameter ?? documentViewModel.SelectionViewModel;

      // Intentionally placed BEFORE creation of the new config
      var newName = GuessConfigNameForMaterials(selection);

      var selectedConfig = documentViewModel.CurrentConfiguration;

      using(uiChanger.BeginCompositeCommand()) {
        // The new configuration is passed directly to SetPartMaterialInConfig, so this path does
        // not depend on which configuration is current.
        IConfigurationDataModel newConfig = CreateNewConfiguration(newName);

        SetPartMaterialInConfig(selection, newConfig);
      }
    }

    /// <summary>
    /// Splits the selection into models, parts and cut planes, but records materials for parts
    /// only. For each part, the part's own current material is stored in the configuration's part
    /// record, with both part and material passed through the mapper first.
    /// </summary>
    void SetPartMaterialInConfig(object selection, IConfigurationDataModel configToSet) {
      List<ModelViewModel> selectedModels;
      List<PartViewModel> selectedParts;
      List<ViewModels.CutPlaneViewModel> selectedcutPlanes;
      SelectionHelpers.PullModelsAndPartsAndCutPlanesOutOfSelection(documentViewModel, selection, out selectedModels, out selectedParts, out selectedcutPlanes);

      if (configToSet == null)
        return;

      using(uiChanger.BeginCompositeCommand()) {
        if (selectedParts.Count > 0) {

          foreach (PartViewModel part in selectedParts) {
            configToSet.UpdateOrAddPartRecordMaterial(animationDataProvider.GetMappedDataModelAnimationToDocument(part.DataModel),
              animationDataProvider.GetMappedDataModelAnimationToDocument(part.DataModel.Material), uiChanger);
          }
        }
      }
    }

    #endregion

    #region Visibility

    /// <summary>
    /// Configurations must be supported, one must be current, and it must not be locked.
    /// </summary>
    void CanExecuteHasCurrentConfiguration(object sender, CanExecuteRoutedEventArgs e) {
      e.CanExecute = productSettings.FeatureSettings.SupportsConfigurations && projectCurrents.CurrentConfiguration != null && projectCurrents.CurrentConfiguration.Locked == false;
    }

    /// <summary>
    /// Converts the selection to data models and delegates, so the internal overloads can also be
    /// called with data models directly.
    /// </summary>
    void ExecuteSetVisibleInNew(object sender, ExecutedRoutedEventArgs e) {
      object selection = e.Parameter ?? documentViewModel.SelectionViewModel;

      List<IModelInstanceDataModel> selectedModelsDataModel;
      List<IPartInstanceDataModel> selectedPartsDataModel;
      List<ICutPlaneDataModel> selectedCutPlanesDataModel;
      PullModelAndPartAndCutPlaneDataModelsFromSelection(selection, out selectedModelsDataModel, out selectedPartsDataModel,out selectedCutPlanesDataModel);

      SetVisibleInNew(selectedModelsDataModel, selectedPartsDataModel, selectedCutPlanesDataModel);
    }

    /// <summary>
    /// Guessing first means the name is built from the configuration list as it was before the
    /// addition. Creation and the visibility changes then share one composite command.
    /// </summary>
    internal void SetVisibleInNew(IEnumerable<IModelInstanceDataModel> models, IEnumerable<IPartInstanceDataModel> parts, IEnumerable<ICutPlaneDataModel> cutPlanes) {
      // Intentionally placed BEFORE creation of the new config.
      string name = GuessConfigNameForVisibility(models, parts, cutPlanes);

      using (uiChanger.BeginCompositeCommand()) {
        CreateNewConfiguration(name);
        SetVisibleInCurrent(models, parts, cutPlanes);
      }
    }

    void ExecuteSetVisibleInCurrent(object sender, ExecutedRoutedEventArgs e) {
      object selection = e.Parameter ?? documentViewModel.SelectionViewModel;

      List<IModelInstanceDataModel> selectedModelsDataModel;
      List<IPartInstanceDataModel> selectedPartsDataModel;
      List<ICutPlaneDataModel> selectedCutPlanesDataModel;
      PullModelAndPartAndCutPlaneDataModelsFromSelection(selection, out selectedModelsDataModel, out selectedPartsDataModel, out selectedCutPlanesDataModel);

      SetVisibleInCurrent(selectedModelsDataModel, selectedPartsDataModel, selectedCutPlanesDataModel);
    }

    /// <summary>
    /// Visible at full opacity (1f) in whatever configuration is current; with none current,
    /// SetPartVisibilityInConfig does nothing.
    /// </summary>
    internal void SetVisibleInCurrent(IEnumerable<IModelInstanceDataModel> models, IEnumerable<IPartInstanceDataModel> parts, IEnumerable<ICutPlaneDataModel> cutplanes) {
      SetPartVisibilityInConfig(projectCurrents.CurrentConfiguration, true, 1f, parts, models, cutplanes);
    }

    void ExecuteSetHiddenInNew(object sender, ExecutedRoutedEventArgs e) {
      object selection = e.Parameter ?? documentViewModel.SelectionViewModel;

      List<IModelInstanceDataModel> selectedModelsDataModel;
      List<IPartInstanceDataModel> selectedPartsDataModel;
      List<ICutPlaneDataModel> selectedCutPlanesDataModel;
      PullModelAndPartAndCutPlaneDataModelsFromSelection(selection, out selectedModelsDataModel, out selectedPartsDataModel, out selectedCutPlanesDataModel);

      SetHiddenInNew(selectedModelsDataModel, selectedPartsDataModel, selectedCutPlanesDataModel);
    }

    internal void SetHiddenInNew(IEnumerable<IModelInstanceDataModel> models, IEnumerable<IPartInstanceDataModel> parts, IEnumerable<ICutPlaneDataModel> cutplanes) {
      // Intentionally placed BEFORE creation of the new config
      string name = GuessConfigNameForVisibility(models, parts, cutplanes);

      using (uiChanger.BeginCompositeCommand()) {
        CreateNewConfiguration(name);
        SetHiddenInCurrent(models, parts, cutplanes);
      }
    }

    void ExecuteSetHiddenInCurrent(object sender, ExecutedRoutedEventArgs e) {
      object selection = e.Parameter ?? documentViewModel.SelectionViewModel;

      List<IModelInstanceDataModel> selectedModelsDataModel;
      List<IPartInstanceDataModel> selectedPartsDataModel;
      List<ICutPlaneDataModel> selectedCutPlanesDataModel;
      PullModelAndPartAndCutPlaneDataModelsFromSelection(selection, out selectedModelsDataModel, out selectedPartsDataModel, out selectedCutPlanesDataModel);

      SetHiddenInCurrent(selectedModelsDataModel, selectedPartsDataModel, selectedCutPlanesDataModel);
    }

    /// <summary>
    /// Same as SetVisibleInCurrent but with visible set to false; the opacity 1f is still passed.
    /// </summary>
    internal void SetHiddenInCurrent(IEnumerable<IModelInstanceDataModel> models, IEnumerable<IPartInstanceDataModel> parts, IEnumerable<ICutPlaneDataModel> cutplanes) {
      SetPartVisibilityInConfig(projectCurrents.CurrentConfiguration, false, 1f, parts, models, cutplanes);
    }

    /// <summary>
    /// Delegates the split to SelectionHelpers, then replaces each view model with its DataModel.
    /// The outputs are new lists in the order SelectionHelpers returns.
    /// </summary>
    void PullModelAndPartAndCutPlaneDataModelsFromSelection(object selection, out List<IModelInstanceDataModel> selectedModelsDataModel, out List<IPartInstanceDataModel> selectedPartsDataModel, out List<ICutPlaneDataModel> selectedCutPlanesDataModel) {
      List<ModelViewModel> selectedModels;
      List<PartViewModel> selectedParts;
      List<ViewModels.CutPlaneViewModel> selectedCutplanes;
      SelectionHelpers.PullModelsAndPartsAndCutPlanesOutOfSelection(documentViewModel, selection, out selectedModels, out selectedParts, out selectedCutplanes);

      List<IPartInstanceDataModel> parts = new List<IPartInstanceDataModel>();
      selectedParts.ForEach(p => parts.Add(p.DataModel));

      List<IModelInstanceDataModel> models = new List<IModelInstanceDataModel>();
      selectedModels.ForEach(m => models.Add(m.DataModel));

      List<ICutPlaneDataModel> cps = new List<ICutPlaneDataModel>();
      selectedCutplanes.ForEach(m => cps.Add(m.DataModel));

      selectedModelsDataModel = models;
      selectedPartsDataModel = parts;
      selectedCutPlanesDataModel = cps;
    }

    /// <summary>
    /// Does nothing when configToSet is null. Otherwise, inside one composite command, each
    /// non-empty group is mapped to document objects and written. Parts and models each go in one
    /// batch call with the visibility flag and opacity; cut planes go one at a time with the flag
    /// only.
    /// </summary>
    void SetPartVisibilityInConfig(IConfigurationDataModel configToSet, bool visible, float visibleOpacity, IEnumerable<IPartInstanceDataModel> selectedParts, IEnumerable<IModelInstanceDataModel> selectedModels, IEnumerable<ICutPlaneDataModel> selectedCutPlanes) {

      // set visibiltiy
      if (configToSet == null)
        return;


      using(uiChanger.BeginCompositeCommand()) {
        // update part visibility
        if (selectedParts.Count() > 0) {
          // Mapping into a new list means the configuration receives the mapped objects rather
          // than the ones from the caller.
          List<IPartInstanceDataModel> partsDataModelAnimation = new List<IPartInstanceDataModel>();
          foreach (var part in selectedParts) {
            partsDataModelAnimation.Add(animationDataProvider.GetMappedDataModelAnimationToDocument(part));
          }
          configToSet.UpdatePartRecordsVisibility(partsDataModelAnimation, visible, visibleOpacity, uiChanger);
        }
        // update model visibility
        if (selectedModels.Count() > 0) {
          List<IModelInstanceDataModel> modelsDataModelAnimation = new List<IModelInstanceDataModel>();
          foreach (var model in selectedModels) {
            modelsDataModelAnimation.Add(animationDataProvider.GetMappedDataModelAnimationToDocument(model));
          }
          configToSet.UpdateModelRecords(modelsDataModelAnimation, visible, visibleOpacity, uiChanger);
        }

           // update cutplane visibility
        if (selectedCutPlanes.Count() > 0) {
          List<ICutPlaneDataModel> cutplanesDataModelAnimation = new List<ICutPlaneDataModel>();
          foreach (var cutplane in selectedCutPlanes) {
            cutplanesDataModelAnimation.Add(animationDataProvider.GetMappedDataModelAnimationToDocument(cutplane));
          }
          // Cut planes take no opacity, and each is updated with its own UpdateCutPlaneRecord
          // call.
          foreach (var cutPlane in cutplanesDataModelAnimation) {
            configToSet.UpdateCutPlaneRecord(cutPlane, visible, uiChanger);
          }
        }
      }
    }

    /// <summary>
    /// Starts from a fixed default, and later single-item checks overwrite earlier ones, so a lone
    /// cut plane wins over a lone part, which wins over a lone model. With one model and two parts,
    /// the model name is used; with one model and one part, the part name is used. Null groups and
    /// groups with more than one item leave the earlier choice.
    /// </summary>
    string GuessConfigNameForVisibility(IEnumerable<IModelInstanceDataModel> models, IEnumerable<IPartInstanceDataModel> parts, IEnumerable<ICutPlaneDataModel> cutPlanes)
    {
      // Build default name of context-sensitive configurations.
      var names = documentViewModel.Configurations.Select(configs => configs.Name);
      // This fallback is a literal English string, unlike the localized prefixes below.
      var defaultName = "Visibility Configuration";

      if (models != null && models.Count() == 1) {
        defaultName = CommonResource.C_Model_Visibility + " " + models.ElementAt(0).Name;
      }
      if (parts != null && parts.Count() == 1) {
        defaultName = CommonResource.C_Part_Visibility + " " + parts.ElementAt(0).Name;
      }
      if (cutPlanes != null && cutPlanes.Count() == 1)
      {
        defaultName = CommonResource.C_CutPlane_Visibility + " " + cutPlanes.ElementAt(0).Name;
      }

      return objectNameManager.CreateName(defaultName, names.ToList(), false);
    }

    /// <summary>
    /// Reads the selection itself rather than taking data models. A single model gives the model's
    /// name; otherwise, any selected parts give the name of the model owning the first part, and a
    /// single cut plane overrides both. For example, two models and three parts of model A yield
    /// the part-appearance prefix with A's name.
    /// </summary>
    string GuessConfigNameForMaterials(object selection) {
      List<ModelViewModel> selectedModels;
      List<PartViewModel> selectedParts;
      List<ViewModels.CutPlaneViewModel> selectedCutplanes;
      SelectionHelpers.PullModelsAndPartsAndCutPlanesOutOfSelection(documentViewModel, selection, out selectedModels, out selectedParts, out selectedCutplanes);

      // Build default name of context-sensitive configurations.
      var names = documentViewModel.Configurations.Select(configs => configs.Name);
      var defaultName = "Material Configuration";

      if (selectedModels.Count == 1) {
        defaultName = CommonResource.C_Model_Appearance + " " + selectedModels[0].DataModel.Name;
      } else if (selectedParts.Count > 0) {
        defaultName = CommonResource.C_Part_Appearance + " " + selectedParts[0].DataModel.Model.Name;
      }

      if (selectedCutplanes != null && selectedCutplanes.Count() == 1)
      {
        // Here the view model's Name is used, whereas the model and part branches read names from
        // DataModel.
        defaultName = CommonResource.C_CutPlane_Appearance + " " + selectedCutplanes.ElementAt(0).Name;
      }

      return objectNameManager.CreateName(defaultName, names.ToList(), false);
    }

    #endregion

    /// <summary>
    /// Only clears the current configuration; the project itself is not changed.
    /// </summary>
    void ExecuteNoConfiguration(object sender, ExecutedRoutedEventArgs e) {
      projectCurrents.CurrentConfiguration = null;
    }

    void CanExecutePrevConfiguration(object sender, CanExecuteRoutedEventArgs e) {
      e.CanExecute = productSettings.FeatureSettings.SupportsConfigurations && dataProvider?.Project?.Configurations != null && dataProvider.Project.Configurations.Any();
    }

    /// <summary>
    /// Steps backwards with wrap-around. IndexOf gives -1 when nothing is current, and both -1 and
    /// 0 count as the start. With three configurations, index 0 or none current selects list[2],
    /// and index 2 selects list[1]. CanExecutePrevConfiguration requires a non-empty list.
    /// </summary>
    void ExecutePrevConfiguration(object sender, ExecutedRoutedEventArgs e) {
      var list = dataProvider.Project.Configurations.ToList();
      var index = list.IndexOf(projectCurrents.CurrentConfiguration);
      if (index <= 0) {
        index = list.Count;
      }
      projectCurrents.CurrentConfiguration = list[index - 1];
    }

    void CanExecuteNextConfiguration(object sender, CanExecuteRoutedEventArgs e) {
      e.CanExecute = productSettings.FeatureSettings.SupportsConfigurations && dataProvider?.Project?.Configurations != null && dataProvider.Project.Configurations.Any();
    }

    /// <summary>
    /// Steps forwards with wrap-around: the last index resets to -1, so list[0] follows. With
    /// nothing current, IndexOf gives -1, which also selects list[0]. With three entries, index 1
    /// moves to list[2].
    /// </summary>
    void ExecuteNextConfiguration(object sender, ExecutedRoutedEventArgs e) {
      var list = dataProvider.Project.Configurations.ToList();
      var index = list.IndexOf(projectCurrents.CurrentConfiguration);
      if (index >= list.Count - 1) {
        index = -1;
      }
      projectCurrents.CurrentConfiguration = list[index + 1];
    }

    /// <summary>
    /// The created scene becomes current straight away, without a composite command or a uiChanger
    /// call here.
    /// </summary>
    void ExecuteNewScene(object sender, ExecutedRoutedEventArgs e) {
      ISceneDataModel scene = objectCreationManager.CreateScene();
      projectCurrents.CurrentScene = scene;
    }

    /// <summary>
    /// A non-null parameter naming an existing model set stops with a warning before anything is
    /// created. A null, empty or non-string parameter falls back to a generated default name.
    /// </summary>
    void ExecuteNewModelSet(object sender, ExecutedRoutedEventArgs e) {
      if ((e.Parameter != null) &&
        (documentViewModel.ModelSets.Any(x => x.DataModel.Name == e.Parameter.ToString()))) {
        notifications.Show(string.Format(ApplicationLayerResource.MS_Error_Creating_ModelSet, e.Parameter.ToString()), NotificationButtons.OK,
          NotificationTypes.GenericWarning);
        return;
      }
      string modelSetName = e.Parameter as string;
      if (string.IsNullOrEmpty(modelSetName)) {
        modelSetName = objectNameManager.CreateName(typeof (ModelSetDataModel), ApplicationLayerResource.PAL_Model_Set);
      }

      ModelSetDataModel newModelSet = new ModelSetDataModel();
      using (uiChanger.BeginCompositeCommand()){
        // The target world is the one whose ModelSets contains the mapped current model set, so
        // the new set joins the same world as the current one.
        IModelSetDataModel originalModelSet = animationDataProvider.GetMappedDataModelAnimationToDocument(documentViewModel.CurrentModelSet.DataModel);
        IWorldDataModel world = dataProvider.Project.Worlds.FirstOrDefault(w => w.ModelSets.Contains(originalModelSet));
        // The new model set gets one animation set with a generated name, a duration of 1, 30
        // frames per second and automatic duration off. It is added to the model set directly and
        // its Guid recorded as current before either reference is added to the world.
        AnimationSetDataModel animation = new AnimationSetDataModel() { Name = objectNameManager.CreateName(typeof(AnimationSetDataModel), ApplicationLayerResource.Motion_Study_Name), AutomaticallySetDurationToLastKeyframeTime = false, Duration = 1, DefaultFramesPerSecond = 30 };
        newModelSet.AnimationSets.Add(animation);
        newModelSet.CurrentAnimationSetGuid = animation.Guid;
        uiChanger.AddReference(world, "AnimationSets", animation);
        uiChanger.AddReference(world, "ModelSets", newModelSet);
        // The name is applied through uiChanger after the set is referenced, rather than in an
        // initializer.
        uiChanger.ChangeProperty(newModelSet, "Name", modelSetName);
      }
    }
    void CanExecuteNewConfiguration(object sender, CanExecuteRoutedEventArgs e) {
      e.CanExecute = productSettings.FeatureSettings.SupportsConfigurations;
    }

    /// <summary>
    /// Creates only when IsConfigurationNameUnique passes; otherwise that method has already shown
    /// a warning. A null or empty parameter still passes unless a configuration has that name, and
    /// CreateNewConfiguration then generates a default name.
    /// </summary>
    void ExecuteNewConfiguration(object sender, ExecutedRoutedEventArgs e) {
      var name = e.Parameter as string;
      if (IsConfigurationNameUnique(name)) {
      CreateNewConfiguration(name);
      }
    }

    /// <summary>
    /// Creates a configuration with every Configure flag off, so it overrides nothing until a later
    /// call turns a flag on. It adds the configuration to the project's Configurations through
    /// uiChanger and returns it. Clearing duplicatedName makes a following EditComplete check the
    /// name as usual.
    /// </summary>
    IConfigurationDataModel CreateNewConfiguration(string name) {

      var newName = name;
      if (string.IsNullOrEmpty(newName)) {
        newName = objectNameManager.CreateName(typeof(ConfigurationDataModel), CommonResource.C_Configuration);
      }
      
      ConfigurationDataModel configuration = new ConfigurationDataModel() {
        Name = newName,
        ConfigureBackground = false,
        ConfigureBackgroundPlate = false,
        ConfigureCamera = false,
        ConfigureForegroundPlate = false,
        ConfigureModelSet = false,
        ConfigureScene = false,
      };

      uiChanger.AddReference(dataProvider.Project, "Configurations", configuration);
      duplicatedName = string.Empty;
      return configuration;
    }

    /// <summary>
    /// Enabled only when the parameter is a ConfigurationViewModel; the Execute handler also
    /// returns for anything else.
    /// </summary>
    void CanExecuteDeleteConfiguration(object sender, CanExecuteRoutedEventArgs e) {
      var configViewModel = e.Parameter as ConfigurationViewModel;
      e.CanExecute = productSettings.FeatureSettings.SupportsConfigurations && (configViewModel != null);
    }

    void ExecuteDeleteConfiguration(object sender, ExecutedRoutedEventArgs e) {
      var configViewModel = e.Parameter as ConfigurationViewModel;
      if (configViewModel == null) return;

      // The mapped configuration is the one removed from the project.
      var dataProviderConfiguration = animationDataProvider.GetMappedDataModelAnimationToDocument(configViewModel.DataModel);

      uiChanger.RemoveReference(dataProvider.Project, "Configurations", dataProviderConfiguration);
    }

    /// <summary>
    /// Enabled only when the parameter is a non-empty string, which becomes the clone's name.
    /// </summary>
    void CanExecuteDuplicateConfiguration(object sender, CanExecuteRoutedEventArgs e) {
      var name = e.Parameter as string;
      e.CanExecute = productSettings.FeatureSettings.SupportsConfigurations && !string.IsNullOrEmpty(name);
    }

    /// <summary>
    /// Clones the mapped current configuration with Clone(true), names the clone after the command
    /// parameter and adds it to the project. duplicatedName ends up holding that name, so an
    /// EditComplete that follows does not report the clone's own name as a duplicate.
    /// </summary>
    void ExecuteDuplicateConfiguration(object sender, ExecutedRoutedEventArgs e) {
      var configToDuplicate = documentViewModel.CurrentConfiguration;
      if (configToDuplicate != null) {
        var configToDuplicateClone = (ConfigurationDataModel)(animationDataProvider.GetMappedDataModelAnimationToDocument(configToDuplicate.DataModel)).Clone(true);
        var newConfigName = e.Parameter as string;
        if (string.IsNullOrEmpty(duplicatedName)) {
          string newName = configToDuplicate.Name;
          if (!newName.Contains(" " + CommonResource.C_Copy))
            newName = configToDuplicate.Name + " " + CommonResource.C_Copy;

          var names = documentViewModel.AllModels.Select(m => m.Name);
          ObjectNameManager objectNameManager = new ObjectNameManager();

          duplicatedName = objectNameManager.CreateName(newName, names.ToList(), false);
        }

        configToDuplicateClone.Name = newConfigName;
        duplicatedName = configToDuplicateClone.Name;

        uiChanger.AddReference(dataProvider.Project, "Configurations", configToDuplicateClone);
      }
    }
    /// <summary>
    /// Returns false and shows a localized warning naming the text when any configuration already
    /// has exactly that name. The comparison uses string equality, which is ordinal and
    /// case-sensitive.
    /// </summary>
    bool IsConfigurationNameUnique(string name) {
      if (documentViewModel.Configurations.Any(x => x.DataModel.Name == name)) {
        notifications.Show(string.Format(ApplicationLayerResource.MS_Error_Creating_Configuration, name), NotificationButtons.OK,
          NotificationTypes.GenericWarning);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Renames the current configuration to the parameter text. Text equal to duplicatedName is
    /// skipped without any check, which covers the name just given to a duplicate. Otherwise a
    /// clash shows the warning and leaves the name unchanged. duplicatedName is cleared in every
    /// case past the null check.
    /// </summary>
    void ExecuteEditComplete(object sender, ExecutedRoutedEventArgs e) {
      if (projectCurrents.CurrentConfiguration == null)
        return;

      string newName = e.Parameter as string;
      if (duplicatedName != newName && this.IsConfigurationNameUnique(newName)) {
        uiChanger.ChangeProperty(projectCurrents.CurrentConfiguration, "Name", newName);
      }

      duplicatedName = string.Empty;
    }

    /// <summary>
    /// Needs more than one model set, so at least one remains, and the parameter must be a
    /// ModelSetNodeViewModel.
    /// </summary>
    void CanExecuteDeleteModelSet(object sender, CanExecuteRoutedEventArgs e) {
      var smartComboBox = e.Parameter as ModelSetNodeViewModel;
      e.CanExecute = productSettings.FeatureSettings.SupportsConfigurations && documentViewModel.EditingEnabled && (documentViewModel.ModelSets.Count > 1) && smartComboBox != null;
    }

    /// <summary>
    /// At least one model set is always kept. When the model set being deleted is current, the one
    /// before it becomes current, or the second one when it is first. This happens before anything
    /// is removed.
    /// </summary>
    void ExecuteDeleteModelSet(object sender, ExecutedRoutedEventArgs e) {
      var modelSet = e.Parameter as ModelSetNodeViewModel;
      if ((modelSet == null) || (documentViewModel.ModelSets.Count <= 1))
        return;
      
      using (uiChanger.BeginCompositeCommand()) {
        // Guids are compared rather than references. Example of the replacement: with four sets
        // and the deleted one current at position 0, position 1 becomes current; at position 3,
        // position 2 does.
        if (documentViewModel.CurrentModelSet.DataModel.Guid == modelSet.DataModel.Guid) {
          IModelSetDataModel originalModelSet = animationDataProvider.GetMappedDataModelAnimationToDocument(documentViewModel.CurrentModelSet.DataModel);
          IWorldDataModel world = dataProvider.Project.Worlds.FirstOrDefault(w => w.ModelSets.Contains(originalModelSet));
          var position = documentViewModel.ModelSets.IndexOf(modelSet);
          var index = position == 0 ? 1 : Math.Max(0, position - 1);
          var newSelection = documentViewModel.ModelSets.ElementAt(index);
          documentViewModel.CurrentModelSet = newSelection;
        } else {
          IModelSetDataModel originalModelSet = animationDataProvider.GetMappedDataModelAnimationToDocument(modelSet.DataModel);
          IWorldDataModel world = dataProvider.Project.Worlds.FirstOrDefault(w => w.ModelSets.Contains(originalModelSet));
        }
        // Each collection is copied into a list first, so removals through uiChanger do not change
        // a collection while it is being enumerated. Models, then decals, then animation sets are
        // detached before the model set itself is removed.
        List<IModelInstanceDataModel> models = new List<IModelInstanceDataModel>(modelSet.DataModel.Models);
        foreach (IModelInstanceDataModel selectedModel in models) {
          uiChanger.RemoveReference(modelSet.DataModel, "Models", selectedModel);
        }

        List<IDecalDataModel> decals = new List<IDecalDataModel>(modelSet.DataModel.Decals);
        foreach (IDecalDataModel decal in decals) {
          uiChanger.RemoveReference(modelSet.DataModel, "Decals", decal);
        }

        // Animation sets are removed last-first, each from both the model set and the current
        // world.
        foreach (IAnimationSetDataModel anim in modelSet.DataModel.AnimationSets.Reverse().ToList()) {
          uiChanger.RemoveReference(modelSet.DataModel, "AnimationSets", anim);
          uiChanger.RemoveReference(projectCurrents.CurrentWorld, "AnimationSets", anim);
        }

        // The set is removed from projectCurrents.CurrentWorld, not from a world found by
        // containment.
        uiChanger.RemoveReference(projectCurrents.CurrentWorld, "ModelSets", modelSet.DataModel);
      }
    }

    void CanExecutePreviousModelSet(object sender, CanExecuteRoutedEventArgs e) {
      e.CanExecute = productSettings.FeatureSettings.SupportsMultipleModelSets && documentViewModel.ModelSets != null && documentViewModel.ModelSets.Count > 1;
    }

    /// <summary>
    /// Wraps like the configuration stepping: index 0 or -1 moves to the last set.
    /// ElementAtOrDefault yields null for an index out of range, and in that case the current set
    /// stays as it is.
    /// </summary>
    void ExecutePreviousModelSet(object sender, ExecutedRoutedEventArgs e) {
      var index = documentViewModel.ModelSets.IndexOf(documentViewModel.CurrentModelSet);
      if (index <= 0) {
        index = documentViewModel.ModelSets.Count;
      }
      var previousIndex = index - 1;
      var newModelSet = documentViewModel.ModelSets.ElementAtOrDefault(previousIndex);
      if (newModelSet == null)
        return;

      documentViewModel.CurrentModelSet = newModelSet;
    }

    void CanExecuteNextModelSet(object sender, CanExecuteRoutedEventArgs e) {
      e.CanExecute = productSettings.FeatureSettings.SupportsMultipleModelSets && documentViewModel.ModelSets != null && documentViewModel.ModelSets.Count > 1;
    }

    /// <summary>
    /// An index at or past the last entry wraps to 0; with three sets, index 2 moves to 0 and index
    /// 0 moves to 1.
    /// </summary>
    void ExecuteNextCurrentModelSet(object sender, ExecutedRoutedEventArgs e) {
      var index = documentViewModel.ModelSets.IndexOf(documentViewModel.CurrentModelSet);
      if (index >= documentViewModel.ModelSets.Count - 1) {
        index = -1;
      }
      var nextIndex = index + 1;
      var newModelSet = documentViewModel.ModelSets.ElementAtOrDefault(nextIndex);
      if (newModelSet == null)
        return;

      documentViewModel.CurrentModelSet = newModelSet;
    }

    /// <summary>
    /// With no SmartComboBox as the parameter, the command is enabled for a model set data model,
    /// as ExecuteRenameModelSet takes. Whitespace-only text disables the command. Whether the name
    /// already exists is cached here for ExecuteSmartComboBoxRenameModelSet to use.
    /// </summary>
    void CanExecuteRenameModelSet(object sender, CanExecuteRoutedEventArgs e) {
      var smartComboBox = e.Parameter as SmartComboBox;
      if (smartComboBox == null) {
        e.CanExecute = productSettings.FeatureSettings.SupportsConfigurations && documentViewModel.EditingEnabled && e.Parameter is IModelSetDataModel;
        return;
      }

      if (smartComboBox.EditControlText.Trim().Length == 0) {
        e.CanExecute = false;
      }

      var modelSet = smartComboBox.SelectedItem as ModelSetNodeViewModel;

      // An exact, case-sensitive comparison with the untrimmed edit text.
      this.isModelSetNameExist = documentViewModel.ModelSets.Any(x => x.DataModel.Name == smartComboBox.EditControlText);
      e.CanExecute = productSettings.FeatureSettings.SupportsConfigurations && documentViewModel.EditingEnabled && modelSet != null && smartComboBox.EditControlText.Trim().Length > 0;
    }

    /// <summary>
    /// Uses the SmartComboBox's selected model set and its edit text. It leaves silently when the
    /// text equals the current name and warns and stops when the cached isModelSetNameExist says
    /// the name is taken. Otherwise it renames the project's model set, found by Guid across all
    /// worlds.
    /// </summary>
    void ExecuteSmartComboBoxRenameModelSet(object sender, ExecutedRoutedEventArgs e) {
      var smartComboBox = e.Parameter as SmartComboBox;
      if (smartComboBox == null)
        return;

      ModelSetNodeViewModel modelSet = smartComboBox.SelectedItem as ModelSetNodeViewModel;
      if (modelSet == null)
        return;

      // This check comes before the duplicate warning, so retyping the current name, which the
      // cached check counts as existing, shows no warning.
      if (modelSet.Name == smartComboBox.EditControlText)
        return;

      if (this.isModelSetNameExist) {
        this.notifications.Show(string.Format(ApplicationLayerResource.MS_Error_Creating_ModelSet, smartComboBox.EditControlText), NotificationButtons.OK,
          NotificationTypes.GenericWarning);
        return;
      }

      var dataProviderModelSet = this.dataProvider.Project.Worlds.SelectMany(world => world.ModelSets, (world, set) => set).FirstOrDefault(x => x.Guid == modelSet.DataModel.Guid);

      if (dataProviderModelSet != null && !string.IsNullOrEmpty(smartComboBox.EditControlText)) {
        this.uiChanger.ChangeProperty(dataProviderModelSet, "Name", smartComboBox.EditControlText);
      }
    }

    /// <summary>
    /// Opens a modal window owned by the main window with the current name prefilled. Only a true
    /// result from ShowDialog applies the name; a false or null result leaves it unchanged.
    /// </summary>
    void ExecuteRenameModelSet(object sender, ExecutedRoutedEventArgs e) {
      var modelSet = e.Parameter as IModelSetDataModel;
      if (modelSet == null)
        return;

      EditModelSetWindow editModelSetWindow = new EditModelSetWindow() { Owner = Application.Current.MainWindow, NewName = modelSet.Name };
      if (editModelSetWindow.ShowDialog() == true) {
        // The name is written to the project's model set with the parameter's Guid, searched
        // across every world.
        var dataProviderModelSet = this.dataProvider.Project.Worlds.SelectMany(world => world.ModelSets, (world, set) => set).FirstOrDefault(x => x.Guid == modelSet.Guid);
        if (dataProviderModelSet != null) {
          this.uiChanger.ChangeProperty(dataProviderModelSet, "Name", editModelSetWindow.NewName);
        }
      }
    }
  }
}
