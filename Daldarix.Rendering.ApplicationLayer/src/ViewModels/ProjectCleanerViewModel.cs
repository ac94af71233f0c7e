/*
 * Finds unused project content and removes what the user confirms. Analyze clears six candidate
 * lists and, for each category whose Clean flag is set, fills its list: inventory parts, materials
 * and textures that nothing but the Inventory points at, plus document cameras, backgrounds and
 * background plates that only one object points at and that are not current. The user ticks
 * IsSelected on entries, one by one or through the select-all/none commands. Clean removes the
 * selected entries' references in one composite undo/redo command, flushes their cached thumbnails
 * and asset wrappers, and also purges inventory textures left unreferenced. It then optionally
 * saves, reports a count and clears the lists, so Analyze must run again before another Clean.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Presentation.BasicControls;
using Daldarix.Common.DataModel.Base;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels
{
    /// <summary>
    /// View model behind the project cleaner. Its state is the six Clean flags, which pick
    /// categories for both Analyze and Clean, and the six candidate lists, which Analyze fills and
    /// Clean reads and InitExecution clears.
    /// </summary>
    public class ProjectCleanerViewModel : BaseViewModel
    {
        /// <summary>
        /// One logger shared by all instances; Analyze and Clean use it to record caught exceptions
        /// before notifying the user.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger();

        /// <summary>
        /// Source of the Project graph, including Inventory, Worlds and WhoPointsAt, and of the
        /// ProjectDataStore whose thumbnail and asset-wrapper caches Clean flushes.
        /// </summary>
        private readonly IUndoRedoDataProvider undoRedoDataProvider;
        /// <summary>
        /// Supplies the Cameras, Environments and BackgroundPlates view models that Analyze scans,
        /// and the current camera, environment and backplate, which are never offered for deletion.
        /// </summary>
        private readonly DocumentViewModel documentViewModel;
        /// <summary>
        /// Performs each RemoveReference and opens the composite command that groups all of one
        /// Clean run's removals.
        /// </summary>
        private readonly IUndoRedoChanger undoRedoChanger;
        /// <summary>
        /// Maps a document view model's data model to the data model that Analyze stores as a
        /// camera, background or plate candidate. A null result means the item is skipped.
        /// </summary>
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly IDocumentManager documentManager;
        private readonly INotifications notifications;

        /// <summary>
        /// Candidate lists filled by Analyze. Each entry wraps one data model with an IsSelected
        /// flag, and Clean acts only on entries whose flag is set when it runs.
        /// </summary>
        private SelectableList<ProjectCleanerData<IBackgroundPlateDataModel>> delBackPlates = new SelectableList<ProjectCleanerData<IBackgroundPlateDataModel>>();
        private SelectableList<ProjectCleanerData<IBackgroundDataModel>> delBackgrounds = new SelectableList<ProjectCleanerData<IBackgroundDataModel>>();
        private SelectableList<ProjectCleanerData<ICameraDataModel>> delCameras = new SelectableList<ProjectCleanerData<ICameraDataModel>>();
        private SelectableList<ProjectCleanerData<IInventoryTextureDataModel>> delTextures = new SelectableList<ProjectCleanerData<IInventoryTextureDataModel>>();
        private SelectableList<ProjectCleanerData<IInventoryMaterialDataModel>> delMaterials = new SelectableList<ProjectCleanerData<IInventoryMaterialDataModel>>();
        private SelectableList<ProjectCleanerData<IInventoryPartDataModel>> delParts = new SelectableList<ProjectCleanerData<IInventoryPartDataModel>>();

        /// <summary>
        /// Only stores its dependencies. The candidate lists start empty and every Clean flag
        /// starts false, so Analyze finds nothing until at least one flag is set.
        /// </summary>
        public ProjectCleanerViewModel(IUndoRedoDataProvider undoRedoDataProvider, DocumentViewModel documentViewModel, IUndoRedoChanger undoRedoChanger,
            IAnimationDataProvider animationDataProvider, IDocumentManager documentManager, INotifications notifications)
        {
            this.undoRedoDataProvider = undoRedoDataProvider;
            this.undoRedoChanger = undoRedoChanger;
            this.documentViewModel = documentViewModel;
            this.animationDataProvider = animationDataProvider;
            this.documentManager = documentManager;
            this.notifications = notifications;
        }

        #region Properties
        /// <summary>
        /// The exposed collections are the same instances Analyze and InitExecution modify, so
        /// bindings see those changes without the property being replaced.
        /// </summary>
        public SelectableList<ProjectCleanerData<IInventoryMaterialDataModel>> DeleteMaterials
        {
            get { return delMaterials; }
        }

        public SelectableList<ProjectCleanerData<IInventoryTextureDataModel>> DeleteTextures
        {
            get { return delTextures; }
        }

        public SelectableList<ProjectCleanerData<IInventoryPartDataModel>> DeleteParts
        {
            get { return delParts; }
        }

        public SelectableList<ProjectCleanerData<ICameraDataModel>> DeleteCameras
        {
            get { return delCameras; }
        }

        public SelectableList<ProjectCleanerData<IBackgroundDataModel>> DeleteBackgrounds
        {
            get { return delBackgrounds; }
        }

        public SelectableList<ProjectCleanerData<IBackgroundPlateDataModel>> DeleteBackPlates
        {
            get { return delBackPlates; }
        }

        /// <summary>
        /// Read by Clean after the removals: when true the project is saved before the count is
        /// shown. It raises no change notification.
        /// </summary>
        public bool SaveAfterClean { get; set; }

        private bool cleanMaterials;
        /// <summary>
        /// Chooses whether Analyze looks for unused materials and whether Clean removes selected
        /// ones. Both methods read it, so turning it off between the two calls means the existing
        /// candidates are skipped.
        /// </summary>
        public bool CleanMaterials
        {
            get { return cleanMaterials;}
            set
            {
                cleanMaterials = value;
                RaiseThisPropertyChanged("CleanMaterials");
            }
        }

        private bool cleanTextures;
        public bool CleanTextures
        {
            get { return cleanTextures;}
            set
            {
                cleanTextures = value;
                RaiseThisPropertyChanged("CleanTextures");
            }
        }

        private bool cleanParts;
        public bool CleanParts
        {
            get { return cleanParts;}
            set
            {
                cleanParts = value;
                RaiseThisPropertyChanged("CleanParts");
            }
        }

        private bool cleanCameras;
        public bool CleanCameras
        {
            get { return cleanCameras;}
            set
            {
                cleanCameras = value;
                RaiseThisPropertyChanged("CleanCameras");
            }
        }

        private bool cleanBackgrounds;
        public bool CleanBackgrounds
        {
            get { return cleanBackgrounds;}
            set
            {
                cleanBackgrounds = value;
                RaiseThisPropertyChanged("CleanBackgrounds");
            }
        }

        private bool cleanBackPlates;
        public bool CleanBackPlates
        {
            get { return cleanBackPlates; }
            set
            {
                cleanBackPlates = value;
                RaiseThisPropertyChanged("CleanBackPlates");
            }
        }
        #endregion

        #region Commands
        private ICommand cleanAllCommand;
        /// <summary>
        /// Created on the first get and then cached, so every binding gets the same command
        /// instance. The same pattern is used for every command below.
        /// </summary>
        public ICommand CleanAllCommand
        {
            get
            {
                return cleanAllCommand ?? (cleanAllCommand = new DelegateCommand(() =>
                                                                                    {
                                                                                        // The chained assignment goes through each property
                                                                                        // setter, so each of the six flags raises its own
                                                                                        // change notification.
                                                                                        CleanMaterials = CleanTextures = CleanParts = CleanCameras = CleanBackgrounds = CleanBackPlates = true;
                                                                                    }));
            }
        }

        private ICommand cleanNoneCommand;
        public ICommand CleanNoneCommand
        {
            get
            {
                return cleanNoneCommand ?? (cleanNoneCommand = new DelegateCommand(() =>
                                                                                        {
                                                                                            // Clears all six category flags. Lists that are
                                                                                            // already filled stay as they are, but Clean will
                                                                                            // ignore them while their flags are off.
                                                                                            CleanMaterials = CleanTextures = CleanParts = CleanCameras = CleanBackgrounds = CleanBackPlates = false;
                                                                                        }));
            }
        }

        private DelegateCommand selectAllMaterialsCommand;
        public ICommand SelectAllMaterialsCommand
        {
            get
            {
                return selectAllMaterialsCommand ?? (selectAllMaterialsCommand = new DelegateCommand(() =>
                                                                {
                                                                    // Selects every current candidate. An empty list
                                                                    // makes the command a no-op.
                                                                    foreach (var item in DeleteMaterials)
                                                                    {
                                                                        item.IsSelected = true;
                                                                    }
                                                                    // Afterwards a change is raised for the whole
                                                                    // DeleteMaterials property, in addition to whatever
                                                                    // each entry reports for its own IsSelected change.
                                                                    RaisePropertyChanged("DeleteMaterials");
                                                                }));
            }
        }

        private DelegateCommand selectNoneMaterialsCommand;
        public ICommand SelectNoneMaterialsCommand
        {
            get
            {
                return selectNoneMaterialsCommand ?? (selectNoneMaterialsCommand = new DelegateCommand(() =>
                {
                    foreach (var item in DeleteMaterials)
                    {
                        item.IsSelected = false;
                    }
                    RaisePropertyChanged("DeleteMaterials");
                }));
            }
        }

        private DelegateCommand selectAllTexturesCommand;
        public ICommand SelectAllTexturesCommand
        {
            get
            {
                return selectAllTexturesCommand ?? (selectAllTexturesCommand = new DelegateCommand(() =>
                                                                                    {
                                                                                        // Sets IsSelected on each texture entry and raises
                                                                                        // no collection-level notification. The other
                                                                                        // select-all and select-none commands below follow
                                                                                        // the same shape for their lists.
                                                                                        foreach (var item in delTextures)
                                                                                        {
                                                                                            item.IsSelected = true;
                                                                                        }
                                                                                    }));
            }
        }

        private DelegateCommand selectNoneTexturesCommand;
        public ICommand SelectNoneTexturesCommand
        {
            get
            {
                return selectNoneTexturesCommand ?? (selectNoneTexturesCommand = new DelegateCommand(() =>
                                                                                        {
                                                                                            foreach (var item in delTextures)
                                                                                            {
                                                                                                item.IsSelected = false;
                                                                                            }
                                                                                        }));
            }
        }

        private DelegateCommand selectAllPartsCommand;
        public ICommand SelectAllPartsCommand
        {
            get
            {
                return selectAllPartsCommand ?? (selectAllPartsCommand = new DelegateCommand(() =>
                                                                                    {
                                                                                        foreach (var item in delParts)
                                                                                        {
                                                                                            item.IsSelected = true;
                                                                                        }
                                                                                    }));
            }
        }

        private DelegateCommand selectNonePartsCommand;
        public ICommand SelectNonePartsCommand
        {
            get
            {
                return selectNonePartsCommand ?? (selectNonePartsCommand = new DelegateCommand(() =>
                                                                                        {
                                                                                            foreach (var item in delParts)
                                                                                            {
                                                                                                item.IsSelected = false;
                                                                                            }
                                                                                        }));
            }
        }

        private DelegateCommand selectAllCamerasCommand;
        public ICommand SelectAllCamerasCommand
        {
            get
            {
                return selectAllCamerasCommand ?? (selectAllCamerasCommand = new DelegateCommand(() =>
                                                                                        {
                                                                                            foreach (var item in delCameras)
                                                                                            {
                                                                                                item.IsSelected = true;
                                                                                            }
                                                                                        }));
            }
        }

        private DelegateCommand selectNoneCamerasCommand;
        public ICommand SelectNoneCamerasCommand
        {
            get
            {
                return selectNoneCamerasCommand ?? (selectNoneCamerasCommand = new DelegateCommand(() =>
                                                                                            {
                                                                                                foreach (var item in delCameras)
                                                                                                {
                                                                                                    item.IsSelected = false;
                                                                                                }
                                                                                            }));
            }
        }

        private DelegateCommand selectAllBackgroundsCommand;
        public ICommand SelectAllBackgroundsCommand
        {
            get
            {
                return selectAllBackgroundsCommand ?? (selectAllBackgroundsCommand = new DelegateCommand(() =>
                                                                                        {
                                                                                            foreach (var item in delBackgrounds)
                                                                                            {
                                                                                                item.IsSelected = true;
                                                                                            }
                                                                                        }));
            }
        }

        private DelegateCommand selectNoneBackgroundsCommand;
        public ICommand SelectNoneBackgroundsCommand
        {
            get
            {
                return selectNoneBackgroundsCommand ?? (selectNoneBackgroundsCommand = new DelegateCommand(() =>
                                                                                            {
                                                                                                foreach (var item in delBackgrounds)
                                                                                                {
                                                                                                    item.IsSelected = false;
                                                                                                }
                                                                                            }));
            }
        }

        private DelegateCommand selectAllBackplatesCommand;
        public ICommand SelectAllBackplatesCommand
        {
            get
            {
                return selectAllBackplatesCommand ?? (selectAllBackplatesCommand = new DelegateCommand(() =>
                                                                {
                                                                    foreach (var item in delBackPlates)
                                                                    {
                                                                        item.IsSelected = true;
                                                                    }
                                                                }));
            }
        }

        private DelegateCommand selectNoneBackplatesCommand;
        public ICommand SelectNoneBackplatesCommand
        {
            get
            {
                return selectNoneBackplatesCommand ?? (selectNoneBackplatesCommand = new DelegateCommand(() =>
                {
                    foreach (var item in delBackPlates)
                    {
                        item.IsSelected = false;
                    }
                }));
            }
        }

        /// <summary>
        /// True when at least one list holds a candidate. Analyze and InitExecution raise its
        /// change after they modify the lists. Example: one unused part and nothing else gives
        /// true, and all six lists empty gives false.
        /// </summary>
        public bool CanClean
        {
            get
            {
                return this.delBackgrounds.Count > 0 || this.delBackPlates.Count > 0 ||
                    this.delCameras.Count > 0 || this.delParts.Count > 0 ||
                    this.delMaterials.Count > 0 || this.delTextures.Count > 0;
            }
        }

        private RelayCommand analyzeCommand;
        public ICommand AnalyzeCommand
        {
            get
            {
                if (analyzeCommand == null)
                {
                    // The command parameter is ignored. Analyze takes all its inputs from the
                    // Clean flags and the injected providers.
                    analyzeCommand = new RelayCommand((param) => Analyze());
                }

                return analyzeCommand;
            }
        }

        private RelayCommand cleanCommand;
        public ICommand CleanCommand
        {
            get
            {
                if (cleanCommand == null)
                {
                    // The parameter is ignored as well. Clean works only on what the last Analyze
                    // left in the lists.
                    cleanCommand = new RelayCommand((param) => Clean());
                }

                return cleanCommand;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Rebuilds the candidate lists from the project's current state. If an exception is thrown
        /// it is logged and shown, the lists keep whatever was added before the failure, and
        /// CanClean is still refreshed in finally.
        /// </summary>
        public void Analyze()
        {
            try
            {
                // Clears the previous results first, so repeated analyses never add duplicate
                // entries.
                InitExecution();

                #region Analyze Unused Inventory Parts

                if (CleanParts)
                {
                    // Go through each part in the inventory and see if there is a reference pointed to it, if not
                    // the inventory part will be marked as deletable  
                    foreach (var part in undoRedoDataProvider.Project.Inventory.Parts)
                    {
                        // WhoPointsAt lists the objects referring to the part. Example: if it
                        // returns {Inventory, some scene node}, Any finds the non-Inventory node
                        // and the part is kept. If it returns only {Inventory} or nothing at all,
                        // the part becomes a candidate.
                        bool isPartReferenced =
                            undoRedoDataProvider.Project.WhoPointsAt(part).Any(n => !n.Equals(undoRedoDataProvider.Project.Inventory));

                        if (!isPartReferenced)
                        {
                            delParts.Add(new ProjectCleanerData<IInventoryPartDataModel>(part));
                        }
                    }
                }
                #endregion

                #region Analyze Unused Inventory Materials

                if (CleanMaterials)
                {
                    // Go through each material in the inventory and see if there is a reference pointed to it, if not
                    // the inventory material will be marked as deletable  
                    foreach (var mat in undoRedoDataProvider.Project.Inventory.Materials)
                    {
                        // The same rule as for parts: a material is unused when every referrer is
                        // the Inventory itself.
                        bool isMatReferenced =
                            undoRedoDataProvider.Project.WhoPointsAt(mat).Any(n => !n.Equals(undoRedoDataProvider.Project.Inventory));

                        if (!isMatReferenced)
                        {
                            delMaterials.Add(new ProjectCleanerData<IInventoryMaterialDataModel>(mat));
                        }
                    }
                }
                #endregion

                #region Analyze Unused Inventory Textures
                if (CleanTextures)
                {
                    // Go through each texture in the inventory and see if there is a reference pointed to it, if not
                    // the inventory texture will be marked as deletable  
                    foreach (var texture in undoRedoDataProvider.Project.Inventory.Textures)
                    {
                        // Textures use the same check. A texture used only by a material that
                        // still sits in the inventory counts as referenced here, so deleting that
                        // material does not list the texture in this run.
                        bool isTextureReferenced =
                            undoRedoDataProvider.Project.WhoPointsAt(texture).Any(n => !n.Equals(undoRedoDataProvider.Project.Inventory));

                        if (!isTextureReferenced)
                        {
                            delTextures.Add(new ProjectCleanerData<IInventoryTextureDataModel>(texture));
                        }
                    }
                }
                #endregion

                #region Analyze Unused Cameras

                if (CleanCameras)
                {
                    // The cast to CameraViewModel in the foreach throws if the collection holds
                    // another type, and the catch below then ends the whole analysis.
                    foreach (CameraViewModel cameraVm in documentViewModel.Cameras)
                    {
                        // The test requires exactly one referrer. Example: a count of 1 makes the
                        // camera a candidate, while 2 or more, and also 0, leave it alone.
                        bool isCameraReferenced = cameraVm.DataModel.DataProvider.Project.WhoPointsAt(cameraVm.DataModel).Count() == 1;
                        // 1 Because the document references it

                        if (isCameraReferenced && documentViewModel.CurrentCamera != cameraVm)
                        {
                            // The candidate holds the mapped data model, not cameraVm.DataModel.
                            // Clean later removes that mapped model from each world's Cameras.
                            var cameraDataModel = animationDataProvider.GetMappedDataModelAnimationToDocument<ICameraDataModel>(cameraVm.DataModel);

                            if (cameraDataModel != null)
                            {
                                delCameras.Add(new ProjectCleanerData<ICameraDataModel>(cameraDataModel));
                            }
                        }
                    }
                }


                #endregion

                #region Analyze Unused Backgrounds

                if (CleanBackgrounds)
                {
                    foreach (BackgroundViewModel bgVm in documentViewModel.Environments)
                    {
                        // Backgrounds follow the camera rule: exactly one referrer, not the
                        // CurrentEnvironment, and a non-null mapped model.
                        bool isBackgroundReferenced = bgVm.DataModel.DataProvider.Project.WhoPointsAt(bgVm.DataModel).Count() == 1;
                        // 1 Because the document references it

                        if (isBackgroundReferenced && (documentViewModel.CurrentEnvironment != bgVm))
                        {
                            IBackgroundDataModel dataModel = animationDataProvider.GetMappedDataModelAnimationToDocument<IBackgroundDataModel>(bgVm.DataModel);

                            if (dataModel != null)
                            {
                                delBackgrounds.Add(new ProjectCleanerData<IBackgroundDataModel>(dataModel));
                            }
                        }
                    }
                }

                #endregion

                #region Analyze Unused BackgroundPlates

                if (CleanBackPlates)
                {
                    foreach (BackgroundPlateViewModel bpVm in documentViewModel.BackgroundPlates)
                    {
                        // Background plates use the same rule, with CurrentBackplate as the item
                        // that is always kept.
                        bool isBackPlateReferenced = bpVm.DataModel.DataProvider.Project.WhoPointsAt(bpVm.DataModel).Count() == 1;
                        // 1 Because the document references it

                        if (isBackPlateReferenced && (documentViewModel.CurrentBackplate != bpVm))
                        {
                            IBackgroundPlateDataModel dataModel = animationDataProvider.GetMappedDataModelAnimationToDocument<IBackgroundPlateDataModel>(bpVm.DataModel);

                            if (dataModel != null)
                            {
                                delBackPlates.Add(new ProjectCleanerData<IBackgroundPlateDataModel>(dataModel));
                            }
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any failure during the scans ends up here. The user sees a general error, and
                // the partial lists remain available for Clean.
                log.Error("Error analyzing project!", ex);
                notifications.ShowException(ExceptionNotificationTypes.GeneralError);
            }
            finally
            {
                // Runs on success and failure alike, so the Clean button's enabled state matches
                // whatever the lists now hold.
                RaisePropertyChanged("CanClean");
            }
        }

        /// <summary>
        /// Removes every selected candidate in the enabled categories. Categories are handled in a
        /// fixed order: materials, textures, parts, cameras, backgrounds, plates, then the orphan
        /// texture sweep. Each removed entry has IsSelected reset and adds one to the count.
        /// </summary>
        public void Clean()
        {
            // Counts only the selected entries that were removed. Textures deleted by
            // CheckAndDeleteAllTextures are not included.
            int deleted = 0;

            try
            {
                // The using block disposes the composite command even if a removal throws, so the
                // changes made before the failure are still closed off as one composite.
                using (undoRedoChanger.BeginCompositeCommand())
                {
                    if (CleanMaterials)
                    {
                        // Inventory Materials
                        foreach (ProjectCleanerData<IInventoryMaterialDataModel> datum in delMaterials)
                        {
                            if (datum.IsSelected)
                            {
                                IInventoryMaterialDataModel material = datum.Data;

                                // The "Materials" name identifies the Inventory collection that
                                // the reference is removed from.
                                undoRedoChanger.RemoveReference(undoRedoDataProvider.Project.Inventory, "Materials", material);

                                // The cached thumbnail is flushed only when one exists, so
                                // materials that never had a thumbnail are skipped.
                                if (undoRedoDataProvider.ProjectDataStore.ThumbnailStore.ContainsKey(material))
                                {
                                    undoRedoDataProvider.ProjectDataStore.ThumbnailStore.Flush(material);
                                }

                                // Resetting the flag means a second Clean over the same list would
                                // skip this entry. In practice finally clears the lists anyway.
                                datum.IsSelected = false;
                                deleted++;
                            }
                        }
                    }

                    if(CleanTextures)
                    {
                        // Inventory Texture
                        foreach (ProjectCleanerData<IInventoryTextureDataModel> datum in delTextures)
                        {
                            if (datum.IsSelected)
                            {
                                // DeleteTexture performs the Inventory removal and both cache
                                // flushes, which are shared with the orphan sweep.
                                DeleteTexture(datum.Data);
                                datum.IsSelected = false;
                                deleted++;
                            }
                        }
                    }

                    if (CleanParts)
                    {
                        // Inventory Parts
                        foreach (ProjectCleanerData<IInventoryPartDataModel> datum in delParts)
                        {
                            if (datum.IsSelected)
                            {
                                IInventoryPartDataModel part = datum.Data;

                                // Parts have two cached entries, a thumbnail and an asset wrapper,
                                // and each is flushed only if present.
                                undoRedoChanger.RemoveReference(undoRedoDataProvider.Project.Inventory, "Parts", part);

                                if (undoRedoDataProvider.ProjectDataStore.ThumbnailStore.ContainsKey(part))
                                {
                                    undoRedoDataProvider.ProjectDataStore.ThumbnailStore.Flush(part);
                                }

                                if (undoRedoDataProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(part))
                                {
                                    undoRedoDataProvider.ProjectDataStore.AssetWrapperStore.Flush(part);
                                }

                                datum.IsSelected = false;
                                deleted++;
                            }
                        }
                    }

                    if (CleanCameras)
                    {
                        // Cameras
                        foreach (ProjectCleanerData<ICameraDataModel> datum in delCameras)
                        {
                            if (datum.IsSelected)
                            {
                                ICameraDataModel cameraModel = datum.Data;

                                // RemoveReference is called for each world's Cameras with this
                                // camera, whichever world actually holds it.
                                foreach (var world in undoRedoDataProvider.Project.Worlds)
                                {
                                    undoRedoChanger.RemoveReference(world, "Cameras", cameraModel);
                                }

                                if (undoRedoDataProvider.ProjectDataStore.ThumbnailStore.ContainsKey(cameraModel))
                                {
                                    undoRedoDataProvider.ProjectDataStore.ThumbnailStore.Flush(cameraModel);
                                }

                                deleted++;
                                datum.IsSelected = false;
                            }
                        }
                    }

                    if (CleanBackgrounds)
                    {
                        // Backgrounds
                        foreach (ProjectCleanerData<IBackgroundDataModel> datum in delBackgrounds)
                        {
                            if (datum.IsSelected)
                            {
                                IBackgroundDataModel background = datum.Data;

                                // Backgrounds are removed from the Backgrounds of every scene in
                                // every world, which is one call per scene.
                                foreach (var world in undoRedoDataProvider.Project.Worlds)
                                {
                                    foreach (var scene in world.Scenes)
                                    {
                                        undoRedoChanger.RemoveReference(scene, "Backgrounds", background);
                                    }
                                }

                                if (undoRedoDataProvider.ProjectDataStore.ThumbnailStore.ContainsKey(background))
                                {
                                    undoRedoDataProvider.ProjectDataStore.ThumbnailStore.Flush(background);
                                }

                                datum.IsSelected = false;
                                deleted++;
                            }
                        }
                    }

                    if (CleanBackPlates)
                    {
                        // BackgroundPlates
                        foreach (ProjectCleanerData<IBackgroundPlateDataModel> datum in delBackPlates)
                        {
                            if (datum.IsSelected)
                            {
                                IBackgroundPlateDataModel backplate = datum.Data;

                                // Background plates go through the same nested world and scene
                                // loop, using each scene's BackgroundPlates.
                                foreach (var world in undoRedoDataProvider.Project.Worlds)
                                {
                                    foreach (var scene in world.Scenes)
                                    {
                                        undoRedoChanger.RemoveReference(scene, "BackgroundPlates", backplate);
                                    }
                                }

                                if (undoRedoDataProvider.ProjectDataStore.ThumbnailStore.ContainsKey(backplate))
                                {
                                    undoRedoDataProvider.ProjectDataStore.ThumbnailStore.Flush(backplate);
                                }

                                datum.IsSelected = false;
                                deleted++;
                            }
                        }
                    }

                    // If 'Parts' were deleted, we most likely have orphaned 'Textures'.  Let's get rid of those...
                    CheckAndDeleteAllTextures();
                }

                // The save happens after the using block has disposed the composite command, so
                // all removals are complete by the time the project is written.
                if (SaveAfterClean)
                {
                    documentManager.SaveProject(false);
                }

                // Reports the count through a localized format string. Example: two materials and
                // one part removed gives 3.
                notifications.Show(string.Format(ApplicationLayerResource.PCVM_Items_removed_Notification, deleted), NotificationButtons.Ok, NotificationTypes.GenericInformation);
            }
            catch (Exception ex)
            {
                // Errors from the removals, the save or the message are logged and shown as a
                // general error. No partial count is reported.
                log.Error("Error cleaning project!", ex);
                notifications.ShowException(ExceptionNotificationTypes.GeneralError);
            }
            finally
            {
                // The lists are always cleared, even after a failure, and CanClean becomes false.
                // The user has to Analyze again before cleaning again.
                InitExecution();
            }
        }

        // If 'Parts' were deleted, we most likely have orphaned 'Textures'.  Let's get rid of those...
        private void CheckAndDeleteAllTextures()
        {
            // Matching textures are collected first, so Inventory.Textures is not changed while it
            // is still being enumerated.
            var removeTextures = new System.Collections.Generic.List<IInventoryTextureDataModel>();

            foreach (IInventoryTextureDataModel texture in undoRedoDataProvider.Project.Inventory.Textures)
            {
                // The same test Analyze uses, but run after the part and material removals in this
                // composite, so it sees the references as they are now.
                bool isTextureReferenced =
                    undoRedoDataProvider.Project.WhoPointsAt(texture).Any(n => !n.Equals(undoRedoDataProvider.Project.Inventory));

                if (!isTextureReferenced)
                    removeTextures.Add(texture);
            }

            foreach (IInventoryTextureDataModel removeTexture in removeTextures)
            {
                DeleteTexture(removeTexture);
            }
        }

        /// <summary>
        /// Removes one texture from the Inventory's Textures and drops its cached thumbnail and
        /// asset wrapper if they exist. It is called by Clean for selected textures and by
        /// CheckAndDeleteAllTextures for orphans.
        /// </summary>
        private void DeleteTexture(IInventoryTextureDataModel texture)
        {
            this.undoRedoChanger.RemoveReference(this.undoRedoDataProvider.Project.Inventory, "Textures", texture);

            if (undoRedoDataProvider.ProjectDataStore.ThumbnailStore.ContainsKey(texture))
            {
                undoRedoDataProvider.ProjectDataStore.ThumbnailStore.Flush(texture);
            }

            if (undoRedoDataProvider.ProjectDataStore.AssetWrapperStore.ContainsKey(texture))
            {
                undoRedoDataProvider.ProjectDataStore.AssetWrapperStore.Flush(texture);
            }
        }

        /// <summary>
        /// Empties all six candidate lists. Analyze calls it before scanning and Clean calls it
        /// when finishing.
        /// </summary>
        private void InitExecution()
        {
            delBackgrounds.Clear();
            delBackPlates.Clear();
            delCameras.Clear();
            delMaterials.Clear();
            delParts.Clear();
            delTextures.Clear();

            // Notifies bindings right away because CanClean is now false. Analyze raises it again
            // once its scan has finished.
            RaisePropertyChanged("CanClean");
        }
        #endregion
    }
}
