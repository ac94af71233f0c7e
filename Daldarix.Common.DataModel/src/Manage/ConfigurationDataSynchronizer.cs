/*
 * Keeps configuration data models and the project's current selections (model set, scene,
 * background, plates, camera) consistent in both directions. It also applies a configuration's
 * stored cut-plane, model and part settings to the animation-side models. After OnBuiltUp
 * subscribes the handlers, a change of currents either writes the new selection into the current
 * configuration or, when no configuration is current, copies the camera, background or background
 * plate into every configuration outside an exception list. Property changes on the current
 * configuration flow the other way into the currents, and removed references are repaired in the
 * stored records. Switching configuration first restores the previous one's animation values from
 * snapshot lists, then applies the new one, while establishingCurrents, updatingConfigInternal and
 * currentsChangedDepth keep the handlers from feeding each other in a loop.
 */
using Daldarix.Common.DataModel.Currents;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataModels.Interfaces;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Microsoft.Practices.ObjectBuilder;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldarix.Common.DataModel.Manage
{
    /// <summary>
    /// Keeps models in sync between the Scene tab and Configuration tab.  When models change in the Scene tab, they are changed also in the Configuration tab,
    /// unless currently in-process of updating one or more of those models, in which case the changes will be reflected in the next update.  Also, when a scene is 
    /// selected, the associated configuration's definitions of models are applied to the Scene.
    /// </summary>
    public class ConfigurationDataSynchronizer : IConfigurationDataSynchronizer, IBuilderAware
    {
        /// <summary>
        /// When false, changes to the current configuration's part, model or cut-plane record lists
        /// no longer trigger ReDrawConfiguration from changes_PropertyChanged.
        /// </summary>
        public bool RedrawConfig { get; set; } = true;
        private readonly IProjectCurrents projectCurrents;
        private readonly IChanger changer;
        private readonly IChanges changes;
        private readonly IAnimationChanger animationChanger;
        private readonly IAnimationDataProvider animationDataProvider;
        /// <summary>
        /// Animation-side configurations whose own background, background plate or camera was
        /// overwritten while they were current; they are skipped when a selection is broadcast to
        /// all configurations. Each is added at most once, and nothing in this class removes
        /// entries.
        /// </summary>
        private List<IConfigurationDataModel> _exceptionConfigurationDataModels = new List<IConfigurationDataModel>();
        /// <summary>
        /// Only stores the dependencies; the event subscriptions and the initial currentConfig are
        /// set up in OnBuiltUp, so the instance reacts to nothing until that runs.
        /// </summary>
        public ConfigurationDataSynchronizer(IChanger changer, IProjectCurrents projectCurrents, IAnimationDataProvider animationDataProvider,
            IAnimationChanger animationChanger, IChanges changes)
        {
            this.changer = changer;
            this.animationChanger = animationChanger;
            this.animationDataProvider = animationDataProvider;
            this.projectCurrents = projectCurrents;                        
            this.changes = changes;
        }
        /// <summary>
        /// Handles every change of the project's currents. It first detects a switch of
        /// configuration and swaps the applied model data. Then, unless a configuration is being
        /// established or is locked, it copies each differing current selection into the current
        /// configuration together with its Configure flag. With no current configuration it instead
        /// broadcasts camera, background and background plate changes to the project's
        /// configurations.
        /// </summary>
        private void projectCurrents_CurrentsChanged(object sender, CurrentsChangedEventArgs e)
        {
            try
            {
                // Detached while this handler writes to configurations, so those writes do not
                // echo back through changes_PropertyChanged and push values into the currents
                // again. The outermost call's finally block re-attaches it, even when a change throws.
                if (currentsChangedDepth++ == 0)
                    changes.PropertyChanged -= changes_PropertyChanged;
                // currentConfig is assigned before Unestablish/Establish run, so if applying the
                // new configuration's selections raises this event again, the nested call sees no
                // switch and does not establish it a second time.
                if (projectCurrents.CurrentConfiguration != currentConfig)
                {
                    IConfigurationDataModel oldConfig = currentConfig;
                    currentConfig = projectCurrents.CurrentConfiguration;
                    // The previous configuration's animation values are restored from the snapshot
                    // lists before the new configuration's values are applied, so the two do not
                    // mix.
                    if (oldConfig != null)
                        UnestablishConfiguration();
                    if (currentConfig != null)
                        EstablishConfiguration(currentConfig);
                }
                // establishingCurrents is true while EstablishConfiguration copies the
                // configuration into the currents; skipping here stops those same values being
                // written straight back into the configuration. A locked configuration is left as
                // stored in this branch.
                if ((currentConfig != null) && (!establishingCurrents) && !currentConfig.Locked)
                {
                    if (currentConfig.ModelSetDataModel != projectCurrents.CurrentModelSet)
                    {
                        // Set this configuration's model set to the currently selected model set.
                        using (changer.BeginCompositeCommand())
                        {

                            changer.ChangeProperty(currentConfig, "ModelSetDataModel", projectCurrents.CurrentModelSet);
                            changer.ChangeProperty(currentConfig, "ConfigureModelSet", true);
                        }
                    }
                    if (currentConfig.SceneDataModel != projectCurrents.CurrentScene)
                    {
                        // Set this configurtion's scene to the currently selected scene.
                        using (changer.BeginCompositeCommand())
                        {

                            changer.ChangeProperty(currentConfig, "SceneDataModel", projectCurrents.CurrentScene);
                            changer.ChangeProperty(currentConfig, "ConfigureScene", true);
                        }
                    }
                    if (currentConfig.BackgroundDataModel != projectCurrents.CurrentBackground)
                    {
                        // Set this configuration's background to the currently selected background.
                        if (currentConfig.BackgroundDataModel != null)
                        {
                            // Before a configuration's existing background is overwritten, its
                            // animation-side counterpart is listed as an exception and so is
                            // excluded from all later broadcasts made with no current
                            // configuration. A configuration whose background was still null is
                            // not listed.
                            IConfigurationDataModel animationConfig = animationDataProvider.GetMappedDataModelDocumentToAnimation<IConfigurationDataModel>(currentConfig);
                            if (!_exceptionConfigurationDataModels.Contains(animationConfig))
                            {
                                _exceptionConfigurationDataModels.Add(animationConfig);
                            }
                        }
                        using (changer.BeginCompositeCommand())
                        {
                            changer.ChangeProperty(currentConfig, "BackgroundDataModel", projectCurrents.CurrentBackground);
                            changer.ChangeProperty(currentConfig, "ConfigureBackground", true);
                        }
                    }
                    if (currentConfig.BackgroundPlateDataModel != projectCurrents.CurrentBackgroundPlate)
                    {
                        // Set this configuration's background plate to the currently selected background plate.
                        if (currentConfig.BackgroundPlateDataModel != null)
                        {
                            // Same exception rule as for the background, applied when an existing
                            // background plate is replaced.
                            IConfigurationDataModel animationConfig = animationDataProvider.GetMappedDataModelDocumentToAnimation<IConfigurationDataModel>(currentConfig);
                            if (!_exceptionConfigurationDataModels.Contains(animationConfig))
                            {
                                _exceptionConfigurationDataModels.Add(animationConfig);
                            }
                        }
                        using (changer.BeginCompositeCommand())
                        {

                            changer.ChangeProperty(currentConfig, "BackgroundPlateDataModel", projectCurrents.CurrentBackgroundPlate);
                            changer.ChangeProperty(currentConfig, "ConfigureBackgroundPlate", true);
                        }
                    }
                    // Unlike background, background plate and camera, this change adds no
                    // exception entry; the broadcasts below do not touch the foreground plate.
                    if (currentConfig.ForegroundPlateDataModel != projectCurrents.CurrentForegroundPlate)
                    {
                        // Set this configuration's foreground plate to the currently selected foreground plate.
                        using (changer.BeginCompositeCommand())
                        {
                            changer.ChangeProperty(currentConfig, "ForegroundPlateDataModel", projectCurrents.CurrentForegroundPlate);
                            changer.ChangeProperty(currentConfig, "ConfigureForegroundPlate", true);
                        }
                    }
                    if (currentConfig.CameraDataModel != projectCurrents.CurrentCamera)
                    {
                        // Set this configuration's camera to the currently selected camera.
                        if (currentConfig.CameraDataModel != null)
                        {
                            // Same exception rule as for the background, applied when an existing
                            // camera is replaced.
                            IConfigurationDataModel animationConfig = animationDataProvider.GetMappedDataModelDocumentToAnimation<IConfigurationDataModel>(currentConfig);
                            if (!_exceptionConfigurationDataModels.Contains(animationConfig))
                            {
                                _exceptionConfigurationDataModels.Add(animationConfig);
                            }
                        }
                        using (changer.BeginCompositeCommand())
                        {
                            changer.ChangeProperty(currentConfig, "CameraDataModel", projectCurrents.CurrentCamera);
                            changer.ChangeProperty(currentConfig, "ConfigureCamera", true);
                        }
                    }
                }
                else if (currentConfig == null && !DontPushToOtherConfigurations && animationDataProvider.Project != null)
                {
                    // Reached only when no configuration is current; the changed property name
                    // picks which selection is pushed to all configurations. A change to any other
                    // current, such as CurrentModelSet, is not broadcast.
                    if (e.PropertyName == "CurrentCamera")
                    {
                        // The provider's configurations and the exception list are both
                        // animation-side, so they are filtered first and each result is mapped
                        // back to its document model before changer writes to it. Except also
                        // drops duplicate entries.
                        foreach (ConfigurationDataModel configuration in animationDataProvider.Project.Configurations.Except(_exceptionConfigurationDataModels))
                        {
                            ConfigurationDataModel mappedConfiguration = animationDataProvider.GetMappedDataModelAnimationToDocument<ConfigurationDataModel>(configuration);
                            changer.ChangeProperty(mappedConfiguration, "CameraDataModel", projectCurrents.CurrentCamera);
                            changer.ChangeProperty(mappedConfiguration, "ConfigureCamera", true);
                        }
                        // Records the animation-side copy of the broadcast camera as BaseCamera;
                        // the background branches below do the same for their types.
                        HoldBaseConfigDataModels(projectCurrents.CurrentCamera);

                    }
                    else if (e.PropertyName == "CurrentBackground")
                    {
                        foreach (ConfigurationDataModel configuration in animationDataProvider.Project.Configurations.Except(_exceptionConfigurationDataModels))
                        {
                            ConfigurationDataModel mappedConfiguration = animationDataProvider.GetMappedDataModelAnimationToDocument<ConfigurationDataModel>(configuration);
                            changer.ChangeProperty(mappedConfiguration, "BackgroundDataModel", projectCurrents.CurrentBackground);
                            changer.ChangeProperty(mappedConfiguration, "ConfigureBackground", true);
                        }
                        HoldBaseConfigDataModels(projectCurrents.CurrentBackground);
                    }
                    else if (e.PropertyName == "CurrentBackgroundPlate")
                    {
                        foreach (ConfigurationDataModel configuration in animationDataProvider.Project.Configurations.Except(_exceptionConfigurationDataModels))
                        {
                            ConfigurationDataModel mappedConfiguration = animationDataProvider.GetMappedDataModelAnimationToDocument<ConfigurationDataModel>(configuration);
                            changer.ChangeProperty(mappedConfiguration, "BackgroundPlateDataModel", projectCurrents.CurrentBackgroundPlate);
                            changer.ChangeProperty(mappedConfiguration, "ConfigureBackgroundPlate", true);
                        }
                        HoldBaseConfigDataModels(projectCurrents.CurrentBackgroundPlate);
                    }
                }
            }
            finally
            {
                if (--currentsChangedDepth == 0)
                    changes.PropertyChanged += changes_PropertyChanged;
            }
        }

        /// <summary>
        /// Maps a document model to its animation counterpart and stores it in the Base property
        /// matching its runtime type. The first matching interface wins, and null or any other type
        /// leaves all three properties unchanged.
        /// </summary>
        private void HoldBaseConfigDataModels(IBaseDataModel dataModel)
        {
            if (dataModel is ICameraDataModel)
            {
                BaseCamera = animationDataProvider.GetMappedDataModelDocumentToAnimation<ICameraDataModel>(dataModel as ICameraDataModel);

            }
            else if (dataModel is IBackgroundDataModel)
            {
                BaseBackground = animationDataProvider.GetMappedDataModelDocumentToAnimation<IBackgroundDataModel>(dataModel as IBackgroundDataModel);

            }
            else if (dataModel is IBackgroundPlateDataModel)
            {
                BaseBackgroundPlate = animationDataProvider.GetMappedDataModelDocumentToAnimation<IBackgroundPlateDataModel>(dataModel as IBackgroundPlateDataModel);

            }
        }

        /// <summary>
        /// Animation-side camera, background and background plate last broadcast to all
        /// configurations, or current when OnBuiltUp ran.
        /// </summary>
        public ICameraDataModel BaseCamera { get; set; }
        public IBackgroundDataModel BaseBackground { get; set; }
        public IBackgroundPlateDataModel BaseBackgroundPlate { get; set; }
        /// <summary>
        /// When true, selection changes made while no configuration is current are not copied into
        /// the configurations.
        /// </summary>
        public bool DontPushToOtherConfigurations { get; set; } = false;
        /// <summary>
        /// Copies the configuration's selections into the currents, each only when its Configure
        /// flag is set, then applies its model data. The flag is reset in finally even if a setter
        /// throws, but EstablishConfiguredModelData sits after the try block and is skipped on an
        /// exception.
        /// </summary>
        private void EstablishConfiguration(IConfigurationDataModel configuration)
        {
            try
            {
                establishingCurrents = true;
                if (configuration.ConfigureModelSet)
                    projectCurrents.CurrentModelSet = configuration.ModelSetDataModel;
                if (configuration.ConfigureBackground)
                    projectCurrents.CurrentBackground = configuration.BackgroundDataModel;
                // If the configuration left no background (flag off or stored null),
                // UpdateCurrents is called before the plates and camera are set; the camera gets
                // the same check below.
                if (projectCurrents.CurrentBackground == null) projectCurrents.UpdateCurrents();
                if (configuration.ConfigureBackgroundPlate)
                    projectCurrents.CurrentBackgroundPlate = configuration.BackgroundPlateDataModel;

                if (configuration.ConfigureForegroundPlate)
                    projectCurrents.CurrentForegroundPlate = configuration.ForegroundPlateDataModel;

                if (configuration.ConfigureCamera)
                    projectCurrents.CurrentCamera = configuration.CameraDataModel;
                if (projectCurrents.CurrentCamera == null) projectCurrents.UpdateCurrents();
                if (configuration.ConfigureScene)
                    projectCurrents.CurrentScene = configuration.SceneDataModel;
            }
            finally
            {
                establishingCurrents = false;
            }
            EstablishConfiguredModelData(configuration);
        }
        /// <summary>
        /// Applies the configuration's cut-plane, model and part records to their animation-side
        /// counterparts inside one animation composite command. The records are copied into the
        /// live lists first, so UnestablishConfiguredModelData later restores exactly the entries
        /// applied here even if the configuration's records change in between. Records whose model
        /// has no animation mapping are skipped, and ChangePropertyIfNotEqual receives both the
        /// current and the configured value.
        /// </summary>
        private void EstablishConfiguredModelData(IConfigurationDataModel configuration)
        {
            using (animationChanger.BeginCompositeCommand())
            {
                liveConfiguredCutPlanes = configuration.MakeCopyOfConfigCutPlaneRecords();
                foreach (ConfigurationDataModelCutPlaneRecord cutPlaneRecord in liveConfiguredCutPlanes)
                {
                    ICutPlaneDataModel mappedCutPlaneDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<ICutPlaneDataModel>(cutPlaneRecord.CutPlaneDataModel);
                    if (mappedCutPlaneDataModel != null)
                        animationChanger.ChangePropertyIfNotEqual(mappedCutPlaneDataModel, "Active", mappedCutPlaneDataModel.Active, cutPlaneRecord.Active);
                }
                liveConfiguredModels = configuration.MakeCopyOfConfigModelRecords();
                foreach (ConfigurationDataModelModelRecord modelRecord in liveConfiguredModels)
                {
                    IModelInstanceDataModel mappedPartDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<IModelInstanceDataModel>(modelRecord.ModelDataModel);
                    if (mappedPartDataModel != null)
                    {
                        // For model instances, the record's Visible drives the animation model's
                        // Active flag, and VisibleOpacity drives its Opacity.
                        animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "Active", mappedPartDataModel.Active, modelRecord.Visible);
                        animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "Opacity", mappedPartDataModel.Opacity, modelRecord.VisibleOpacity);
                    }
                }
                liveConfiguredParts = configuration.MakeCopyOfConfigPartRecords();
                foreach (ConfigurationDataModelPartRecord partRecord in liveConfiguredParts)
                {
                    IPartInstanceDataModel mappedPartDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<IPartInstanceDataModel>(partRecord.PartDataModel);
                    if (mappedPartDataModel != null)
                    {
                        // Visibility with shadow-catcher settings and the material are applied
                        // independently, each only when the record's own flag is set.
                        if (partRecord.DoConfigureVisibility)
                        {
                            animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "Visible", mappedPartDataModel.Visible, partRecord.Visible);
                            animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "Opacity", mappedPartDataModel.Opacity, partRecord.VisibleOpacity);
                            animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "IsShadowCatcher", mappedPartDataModel.IsShadowCatcher, partRecord.ShadowCatcherEnabled);
                            animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "ShadowCatcherIntensity", mappedPartDataModel.ShadowCatcherIntensity, partRecord.ShadowCatcherIntensity);
                            animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "ShadowCatcherReflection", mappedPartDataModel.ShadowCatcherReflection, partRecord.ShadowCatcherReflection);
                            animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "ShadowCatcherRoughness", mappedPartDataModel.ShadowCatcherRoughness, partRecord.ShadowCatcherRoughness);
                        }
                        if (partRecord.DoConfigureMaterial)
                        {
                            // A record with no material clears any material on the animation part.
                            // A record whose material has no animation mapping leaves the part's
                            // material unchanged.
                            if (partRecord.PartMaterial != null)
                            {
                                IInventoryMaterialDataModel mappedInventoryMaterialDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryMaterialDataModel>(partRecord.PartMaterial);
                                if ((mappedInventoryMaterialDataModel != null) && (partRecord.PartMaterial != mappedPartDataModel.Material))
                                    animationChanger.ChangeProperty(mappedPartDataModel, "Material", mappedInventoryMaterialDataModel);
                            }
                            else if (mappedPartDataModel.Material != null)
                                animationChanger.ChangeProperty<IInventoryMaterialDataModel>(mappedPartDataModel, "Material", null);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Only restores model data; the currents keep the old configuration's selections until the
        /// new configuration overwrites them.
        /// </summary>
        private void UnestablishConfiguration()
        {
            UnestablishConfiguredModelData();
        }
        /// <summary>
        /// Restores each animation model listed in the live snapshots to the values of its own
        /// document model; for example, a part that the configuration showed at opacity 0.3 gets
        /// back its document opacity. Clearing the lists at the end makes a second call do nothing
        /// until the next establish.
        /// </summary>
        private void UnestablishConfiguredModelData()
        {
            // If the animation provider is not initialized, nothing is restored and the snapshot
            // lists stay as they are.
            if (!animationDataProvider.IsInitialized) return;
            using (animationChanger.BeginCompositeCommand())
            {
                // Reset activity of cut planes based on the cut planes' own settings.
                if (liveConfiguredCutPlanes != null)
                    foreach (ConfigurationDataModelCutPlaneRecord cutPlaneRecord in liveConfiguredCutPlanes)
                    {
                        ICutPlaneDataModel mappedCutPlaneDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<ICutPlaneDataModel>(cutPlaneRecord.CutPlaneDataModel);
                        if (mappedCutPlaneDataModel != null)
                            animationChanger.ChangePropertyIfNotEqual(mappedCutPlaneDataModel, "Active", mappedCutPlaneDataModel.Active, cutPlaneRecord.CutPlaneDataModel.Active);
                    }
                if (liveConfiguredModels != null)
                    foreach (ConfigurationDataModelModelRecord modelRecord in liveConfiguredModels)
                    {
                        IModelInstanceDataModel mappedModelDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<IModelInstanceDataModel>(modelRecord.ModelDataModel);
                        if (mappedModelDataModel != null)
                        {
                            animationChanger.ChangePropertyIfNotEqual(mappedModelDataModel, "Active", mappedModelDataModel.Active, modelRecord.ModelDataModel.Active);
                            animationChanger.ChangePropertyIfNotEqual(mappedModelDataModel, "Opacity", mappedModelDataModel.Opacity, modelRecord.ModelDataModel.Opacity);
                        }
                    }
                if (liveConfiguredParts != null)
                    foreach (ConfigurationDataModelPartRecord partRecord in liveConfiguredParts)
                    {
                        IPartInstanceDataModel mappedPartDataModel = animationDataProvider.GetMappedDataModelDocumentToAnimation<IPartInstanceDataModel>(partRecord.PartDataModel);
                        if (mappedPartDataModel != null)
                        {
                            if (partRecord.DoConfigureVisibility)
                            {
                                animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "Visible", mappedPartDataModel.Visible, partRecord.PartDataModel.Visible);
                                animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "Opacity", mappedPartDataModel.Opacity, partRecord.PartDataModel.Opacity);
                                animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "IsShadowCatcher", mappedPartDataModel.IsShadowCatcher, partRecord.PartDataModel.IsShadowCatcher);
                                animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "ShadowCatcherIntensity", mappedPartDataModel.ShadowCatcherIntensity, partRecord.PartDataModel.ShadowCatcherIntensity);
                                animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "ShadowCatcherReflection", mappedPartDataModel.ShadowCatcherReflection, partRecord.PartDataModel.ShadowCatcherReflection);
                                animationChanger.ChangePropertyIfNotEqual(mappedPartDataModel, "ShadowCatcherRoughness", mappedPartDataModel.ShadowCatcherRoughness, partRecord.PartDataModel.ShadowCatcherRoughness);
                            }
                            // When the document part's material differs from the animation part's,
                            // the animation part gets the animation mapping of the document
                            // material.
                            if (partRecord.DoConfigureMaterial)
                                if (partRecord.PartDataModel.Material != mappedPartDataModel.Material)
                                    animationChanger.ChangeProperty(mappedPartDataModel, "Material", animationDataProvider.GetMappedDataModelDocumentToAnimation<IInventoryMaterialDataModel>(partRecord.PartDataModel.Material));
                        }
                    }
                liveConfiguredCutPlanes = null;
                liveConfiguredModels = null;
                liveConfiguredParts = null;
            }
        }
        /// <summary>
        /// Repairs configurations after a data reference is removed, with updatingConfigInternal
        /// set so the resulting writes do not re-enter changes_PropertyChanged. Afterwards the
        /// current configuration, if any, is established again so currents and model data reflect
        /// the repaired records; the material case redraws and returns early instead.
        /// </summary>
        void changes_ReferenceRemoved(object sender, ReferenceRemovedEventArgs eventArgs)
        {
            // Non-data references are ignored entirely, including the re-establish at the end.
            if (!eventArgs.IsDataReference) return;
            try
            {
                updatingConfigInternal = true;
                if (eventArgs.Referent is ICameraDataModel)
                {
                    // Every configuration whose camera is no longer among the current world's
                    // cameras is pointed at the world's first camera. With no camera left the
                    // handler throws, after finally has cleared the flag.
                    ICameraDataModel aCamera = projectCurrents.CurrentWorld.Cameras.FirstOrDefault();
                    if (aCamera == null)
                        throw new ApplicationException("Scene should contain at least one camera!");
                    foreach (IConfigurationDataModel config in projectCurrents.CurrentWorld.DataProvider.Project.Configurations)
                        if (!projectCurrents.CurrentWorld.Cameras.Contains(config.CameraDataModel))
                        {
                            changer.ChangeProperty(config, "CameraDataModel", aCamera);
                            changer.ChangeProperty(config, "ConfigureCamera", true);
                        }

                }
                else if (eventArgs.Referent is IInventoryMaterialDataModel)
                {
                    if (projectCurrents.CurrentConfiguration != null)
                    {
                        ReDrawConfiguration(projectCurrents.CurrentConfiguration);
                        // The return still runs the finally block but skips the
                        // EstablishConfiguration call after it.
                        return;
                    }
                }
                else if (eventArgs.Referent is IPartInstanceDataModel)
                {
                    IPartInstanceDataModel deletedPart = eventArgs.Referent as IPartInstanceDataModel;
                    foreach (IConfigurationDataModel config in projectCurrents.CurrentWorld.DataProvider.Project.Configurations)
                        RemoveDeletedPartRecords(config, deletedPart);
                }
                else if (eventArgs.Referent is IModelInstanceDataModel)
                {
                    // Removing a model instance removes the records of each of its parts from
                    // every configuration; a model with 3 parts and 2 configurations gives 6
                    // PartRecords writes.
                    foreach (IPartInstanceDataModel deletedPart in (eventArgs.Referent as IModelInstanceDataModel).Parts)
                        foreach (IConfigurationDataModel config in projectCurrents.CurrentWorld.DataProvider.Project.Configurations)
                            RemoveDeletedPartRecords(config, deletedPart);
                }
            }
            finally
            {
                updatingConfigInternal = false;
            }
            if (projectCurrents.CurrentConfiguration != null)
                EstablishConfiguration(projectCurrents.CurrentConfiguration);
        }

        /// <summary>
        /// Public entry to reapply a configuration: restores the previously applied model data from
        /// the snapshots, then applies config's records. The currents are not touched.
        /// </summary>
        public void ReDrawConfiguration(IConfigurationDataModel config)
        {
                UnestablishConfiguredModelData();
                EstablishConfiguredModelData(config);        
        }

        /// <summary>
        /// Pushes edits made to the current configuration into the currents or the animation
        /// models. It is ignored while ReferenceRemoved repairs configurations and detached while
        /// CurrentsChanged writes into configurations, so currents and configuration do not update
        /// each other in a loop.
        /// </summary>
        void changes_PropertyChanged(object sender, DataModelPropertyChangedEventArgs eventArgs)
        {
            if (updatingConfigInternal) return;
            // Only the current configuration matters here; edits to any other configuration take
            // effect when it is next established.
            if (eventArgs.DataModel is IConfigurationDataModel && eventArgs.DataModel == projectCurrents.CurrentConfiguration)
            {
                if (eventArgs.PropertyName == "PartRecords" || eventArgs.PropertyName == "ModelRecords" || eventArgs.PropertyName == "CutPlaneRecords")
                {
                    if (RedrawConfig)
                        ReDrawConfiguration(eventArgs.DataModel as IConfigurationDataModel);
                }
                else if (eventArgs.PropertyName == "CameraDataModel")
                {
                    IConfigurationDataModel config = eventArgs.DataModel as IConfigurationDataModel;
                    // A selection flows to the currents only when its Configure flag is set and
                    // the value actually differs, which stops a set from echoing back as another
                    // change.
                    if (config.ConfigureCamera && projectCurrents.CurrentCamera != config.CameraDataModel)
                    {
                        projectCurrents.CurrentCamera = config.CameraDataModel;                                                                      
                    }
                }
                else if (eventArgs.PropertyName == "BackgroundDataModel")
                {
                    IConfigurationDataModel config = eventArgs.DataModel as IConfigurationDataModel;
                    if (config.ConfigureBackground && projectCurrents.CurrentBackground != config.BackgroundDataModel)
                    {                       
                        projectCurrents.CurrentBackground = config.BackgroundDataModel;
                    }
                }
                else if (eventArgs.PropertyName == "BackgroundPlateDataModel")
                {
                    IConfigurationDataModel config = eventArgs.DataModel as IConfigurationDataModel;
                    if (config.ConfigureBackgroundPlate && projectCurrents.CurrentBackgroundPlate != config.BackgroundPlateDataModel)
                    {
                        projectCurrents.CurrentBackgroundPlate = config.BackgroundPlateDataModel;
                    }
                }
                else if (eventArgs.PropertyName == "ModelSetDataModel")
                {
                    IConfigurationDataModel config = eventArgs.DataModel as IConfigurationDataModel;
                    if (config.ConfigureModelSet && projectCurrents.CurrentModelSet != config.ModelSetDataModel)
                    {                       
                        projectCurrents.CurrentModelSet = config.ModelSetDataModel;
                    }
                }
            }
        }
        /// <summary>
        /// A configuration newly added to a project becomes the current configuration; if the
        /// currents setter raises CurrentsChanged, that handler then establishes it.
        /// </summary>
        void changes_ReferenceAdded(object sender, ReferenceAddedEventArgs eventArgs)
        {
            if (eventArgs.Referrer is IProjectDataModel && eventArgs.Referent is IConfigurationDataModel)
                projectCurrents.CurrentConfiguration = eventArgs.Referent as IConfigurationDataModel;
        }
        /// <summary>
        /// Rebuilds the configuration's part records without any whose part has the deleted part's
        /// Guid, matching by Guid rather than by reference, and writes the new list through
        /// changer. For records of parts A, B, C with B deleted, the written list holds A and C;
        /// the list is written even when nothing matched.
        /// </summary>
        private void RemoveDeletedPartRecords(IConfigurationDataModel config, IPartInstanceDataModel deletedPart)
        {
            List<ConfigurationDataModelPartRecord> partRecords = new List<ConfigurationDataModelPartRecord>();
            foreach (ConfigurationDataModelPartRecord partRecord in config.PartRecords)
                if (partRecord.PartDataModel.Guid != deletedPart.Guid)
                    partRecords.Add(partRecord);
            changer.ChangeProperty(config, "PartRecords", partRecords);
        }
        #region IBuilderAware Members

        /// <summary>
        /// Subscribes the handlers and takes the current configuration as already established
        /// without applying it, so no snapshot lists exist yet. It also seeds the Base properties
        /// from the current camera, background and background plate.
        /// </summary>
        public void OnBuiltUp(string id)
        {
            projectCurrents.CurrentsChanged += projectCurrents_CurrentsChanged;
            currentConfig = projectCurrents.CurrentConfiguration;
            changes.ReferenceRemoved += changes_ReferenceRemoved;
            changes.ReferenceAdded += changes_ReferenceAdded;
            changes.PropertyChanged += changes_PropertyChanged;
            HoldBaseConfigDataModels(projectCurrents.CurrentCamera);
            HoldBaseConfigDataModels(projectCurrents.CurrentBackground);
            HoldBaseConfigDataModels(projectCurrents.CurrentBackgroundPlate);
        }

        /// <summary>
        /// Detaches the four handlers subscribed in OnBuiltUp.
        /// </summary>
        public void OnTearingDown()
        {
            projectCurrents.CurrentsChanged -= projectCurrents_CurrentsChanged;
            changes.ReferenceRemoved -= changes_ReferenceRemoved;
            changes.ReferenceAdded -= changes_ReferenceAdded;
            changes.PropertyChanged -= changes_PropertyChanged;
        }

        #endregion

        /// <summary>
        /// True only inside EstablishConfiguration's try block; projectCurrents_CurrentsChanged
        /// reads it to avoid writing currents back into the configuration being applied.
        /// </summary>
        private bool establishingCurrents = false;
        /// <summary>
        /// Configuration last seen by projectCurrents_CurrentsChanged; a difference from
        /// projectCurrents.CurrentConfiguration is what marks a configuration switch.
        /// </summary>
        private IConfigurationDataModel currentConfig = null;

        /// <summary>
        /// Set during changes_ReferenceRemoved so changes_PropertyChanged ignores the configuration
        /// edits it makes.
        /// </summary>
        private bool updatingConfigInternal = false;
        /// <summary>
        /// Nesting depth of projectCurrents_CurrentsChanged. Traced: the outer call goes 0 to 1 and
        /// detaches PropertyChanged, a nested call goes 1 to 2 and leaves it, the nested finally
        /// goes 2 to 1 and does nothing, and the outer finally goes 1 to 0 and re-attaches it.
        /// </summary>
        private int currentsChangedDepth = 0;
        /// <summary>
        /// Snapshots of the records last applied by EstablishConfiguredModelData; null when nothing
        /// is applied.
        /// </summary>
        private List<ConfigurationDataModelModelRecord> liveConfiguredModels;
        private List<ConfigurationDataModelPartRecord> liveConfiguredParts;
        private List<ConfigurationDataModelCutPlaneRecord> liveConfiguredCutPlanes;
    }
}
