/*
 * Acts as the view model for a selection of several materials: one object wraps a list of
 * BaseMaterialViewModel items and passes each edit on to all of them. Assigning ViewModels
 * rebuilds the selection text and, for each texture slot, flags telling whether at least one item
 * and whether every item can take that map. Edits to the document are grouped with
 * changer.BeginCompositeCommand, so one user action becomes one composite change rather than one
 * per item. Texture loading and saving to disk run through longJobManager.RunLongJob, and the
 * commands are built on first read and then cached in their fields.
 */
namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Multi
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using Daldarix.Common.Base.Types;
    using Daldarix.Common.DataModel.Asset;
    using Daldarix.Common.DataModel.Currents;
    using Daldarix.Common.DataModel.DataModels;
    using Daldarix.Common.DataModel.Manage;
    using Daldarix.Common.DataModel.Project;
    using Daldarix.Common.DataModel.ViewModels;
    using Daldarix.Common.Interfaces.Progress;
    using Daldarix.Common.Interfaces.System;
    using Daldarix.Common.Interfaces.Threading;
    using Daldarix.Presentation.BasicControls;
    using Daldarix.Presentation.BasicControls.FolderBrowser;
    using Daldarix.Rendering.ApplicationLayer.Controllers;
    using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
    using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
    using Daldarix.LorbeTra.Manipulate.Interfaces;
    using Daldarix.LocalizationResources;
    using Daldarix.LocalizationResources.ApplicationLayerResources;
    using Daldarix.Common.Project.Nodes;

    [Obfuscation(Exclude = true)]
    public class MultiMaterialViewModel : MultiDataModelViewModel<BaseMaterialViewModel>, IMultiMaterialViewModel
    {

        #region <Fields>

        /// <summary>
        /// Read by SaveToLibrary to find the library's materials folder.
        /// </summary>
        private readonly IUserFolders userFolders;
        private readonly IMaterialFileOperator materialFileOperator;
        private readonly IProgressManager progressManager;
        private readonly IProjectDocumentHelpers projectDocumentHelpers;
        /// <summary>
        /// Read by the dialog-driven SaveToFolder overload to pick the folder the dialog opens in.
        /// </summary>
        private readonly IUserFolders userFolder;
        private readonly IMainWindowController mainWindowController;
        private readonly ILongJobManager longJobManager;
        private readonly IFeatureSettings featureSettings;
        private readonly ISimpleCurrents simpleCurrents;
        private readonly IClipboardManager clipboardManager;
        /// <summary>
        /// Searched by the Set*TextureNode methods for every part whose material matches a changed
        /// material.
        /// </summary>
        private readonly DocumentViewModel documentViewModel;

        /// <summary>
        /// Set in the ViewModels setter: a flag is raised by the first MaterialViewModel in the
        /// list that can use that map, and stays false for an empty list or one with no
        /// MaterialViewModel items.
        /// </summary>
        private bool canOneUseDiffuseMap;
        private bool canOneUseSpecularMap;
        private bool canOneUseMetallicMap;
        private bool canOneUseRoughnessMap;
        private bool canOneUseTransparencyMap;
        private bool canOneUseBumpMap;
        private bool canOneUseAnisotropicMap;

        /// <summary>
        /// Start true in the ViewModels setter and are cleared by the first MaterialViewModel that
        /// cannot use the map; items that are not MaterialViewModel are skipped, so a list without
        /// any leaves every one of these true.
        /// </summary>
        private bool canAllUseDiffuseMap;
        private bool canAllUseSpecularMap;
        private bool canAllUseMetallicMap;
        private bool canAllUseRoughnessMap;
        private bool canAllUseTransparencyMap;
        private bool canAllUseBumpMap;
        private bool canAllUseAnisotropicMap;

        /// <summary>
        /// Start null and are filled once by the matching command properties below.
        /// </summary>
        private RelayCommand pasteMaterialCommand;
        private RelayCommand saveToLibraryCommand;
        private RelayCommand saveToFileCommand;
        private RelayCommand hideAllPartsCommand;
        private RelayCommand hideSelectedPartsCommand;
        private RelayCommand copyMaterialCommand;

        #endregion

        #region <Constructors and Destructors>


        /// <summary>
        /// uiChanger and userSettings are handed to the base class, and the changer and
        /// userSettings members used below are inherited. Only the FeatureSettings value of
        /// productSettings is kept, read once here.
        /// </summary>
        public MultiMaterialViewModel(
            ISimpleCurrents simpleCurrents,
            IUserFolders userFolders,
            IMaterialFileOperator materialFileOperator,
            IProgressManager progressManager,
            IProjectDocumentHelpers projectDocumentHelpers,
            IUiChanger uiChanger,
            IUserFolders userFolder,
            IUserSettings userSettings,
            IMainWindowController mainWindowController,
            IClipboardManager clipboardManager,
            ILongJobManager longJobManager,
            IComposerProductSettings productSettings,
            DocumentViewModel documentViewModel)
            : base(uiChanger, userSettings)
        {
            this.simpleCurrents = simpleCurrents;
            this.clipboardManager = clipboardManager;
            this.userFolders = userFolders;
            this.materialFileOperator = materialFileOperator;
            this.progressManager = progressManager;
            this.projectDocumentHelpers = projectDocumentHelpers;
            this.mainWindowController = mainWindowController;
            this.userFolder = userFolder;
            this.longJobManager = longJobManager;
            this.documentViewModel = documentViewModel;
            featureSettings = productSettings.FeatureSettings;
        }



        #endregion

        #region <Properties>



        /// <summary>
        /// Only the setter is overridden. It stores the list through the base first, so the loop
        /// below scans the new list, and then it rebuilds the selection text and all fourteen
        /// flags.
        /// </summary>
        public override IList<BaseMaterialViewModel> ViewModels
        {
            set
            {
                base.ViewModels = value;
                // The count is formatted into the resource text; for example three selected
                // materials give that text with 3.
                SelectionInfo = string.Format(ApplicationLayerResource.MMVM_Appearances_Selected_SelectionInfo, viewModels.Count);

                // Every flag is reset before the scan so nothing carries over from the previous
                // list. Example: item A can use a diffuse map and item B cannot, so
                // CanOneUseDiffuseMap ends true and CanAllUseDiffuseMap ends false.
                canOneUseDiffuseMap = false;
                canOneUseSpecularMap = false;
                canOneUseMetallicMap = false;
                canOneUseRoughnessMap = false;
                canOneUseTransparencyMap = false;
                canOneUseBumpMap = false;
                canOneUseAnisotropicMap = false;
                canAllUseDiffuseMap = true;
                canAllUseSpecularMap = true;
                canAllUseMetallicMap = true;
                canAllUseRoughnessMap = true;
                canAllUseTransparencyMap = true;
                canAllUseBumpMap = true;
                canAllUseAnisotropicMap = true;
                foreach (BaseMaterialViewModel baseViewModel in ViewModels)
                {
                    // Only MaterialViewModel offers the CanUse*Map checks; other
                    // BaseMaterialViewModel kinds change neither set of flags.
                    var viewModel = baseViewModel as MaterialViewModel;
                    if (viewModel != null)
                    {
                        if (viewModel.CanUseDiffuseMap)
                            canOneUseDiffuseMap = true;
                        else
                            canAllUseDiffuseMap = false;
                        if (viewModel.CanUseSpecularMap)
                            canOneUseSpecularMap = true;
                        else
                            canAllUseSpecularMap = false;
                        if (viewModel.CanUseMetallicMap)
                            canOneUseMetallicMap = true;
                        else
                            canAllUseMetallicMap = false;
                        if (viewModel.CanUseRoughnessMap)
                            canOneUseRoughnessMap = true;
                        else
                            canAllUseRoughnessMap = false;
                        if (viewModel.CanUseBumpMap)
                            canOneUseBumpMap = true;
                        else
                            canAllUseBumpMap = false;
                        if (viewModel.CanUseTransparencyMap)
                            canOneUseTransparencyMap = true;
                        else
                            canAllUseTransparencyMap = false;
                        if (viewModel.CanUseAnisotropicMap)
                            canOneUseAnisotropicMap = true;
                        else
                            canAllUseAnisotropicMap = false;

                    }


                }

            }
        }

        /// <summary>
        /// Builds a new list on every read, keeping only items that also implement
        /// IBaseDataModelViewModel; the result is null when ViewModels is null.
        /// </summary>
        public IList<IBaseDataModelViewModel> BaseViewModels => ViewModels?.OfType<IBaseDataModelViewModel>().ToList();

        public IFeatureSettings FeatureSettings => featureSettings;

        public bool IsSingleSelection => false;


        /// <summary>
        /// These getters only report the flags from the ViewModels setter, so they change only when
        /// that list is assigned again.
        /// </summary>
        public bool CanOneUseDiffuseMap => canOneUseDiffuseMap;


        public bool CanOneUseMetallicMap => canOneUseMetallicMap;


        public bool CanOneUseRoughnessMap => canOneUseRoughnessMap;


        public bool CanOneUseTransparencyMap => canOneUseTransparencyMap;


        public bool CanOneUseSpecularMap => canOneUseSpecularMap;


        public bool CanOneUseBumpMap => canOneUseBumpMap;


        public bool CanOneUseAnisotropicMap => canOneUseAnisotropicMap;


        /// <summary>
        /// True unless some MaterialViewModel in the list lacks the slot, including when the list
        /// holds no MaterialViewModel at all.
        /// </summary>
        public bool CanAllUseDiffuseMap => canAllUseDiffuseMap;
        public bool CanAllUseTransparencyMap => canAllUseTransparencyMap;
        public bool CanAllUseSpecularMap => canAllUseSpecularMap;
        public bool CanAllUseMetallicMap => canAllUseMetallicMap;

        public bool CanAllUseRoughnessMap => canAllUseRoughnessMap;

        public bool CanAllUseBumpMap => canAllUseBumpMap;

        public bool CanAllUseAnisotropicMap => canAllUseAnisotropicMap;

        /// <summary>
        /// Reads and writes straight through to the user settings, so the chosen tab lasts beyond
        /// this instance.
        /// </summary>
        public MaterialTabTabItem CurrentMaterialTabTabItem
        {
            get { return userSettings.SelectedMaterialTabTabItem; }
            set { userSettings.SelectedMaterialTabTabItem = value; }
        }

        #endregion

        #region <Actions>

        /// <summary>
        /// Gathers the selected parts of every item and drops repeats, so a part reached through
        /// two materials is changed only once. Repeats are found with List.Contains, which uses the
        /// parts' own equality.
        /// </summary>
        private IList<IPartInstanceDataModel> GetSelectedPartInstances()
        {
            var selectedParts = new List<IPartInstanceDataModel>();
            foreach (BaseMaterialViewModel baseViewModel in ViewModels)
            foreach (IPartInstanceDataModel part in baseViewModel.GetSelectedPartInstances())
                if (!selectedParts.Contains(part))
                    selectedParts.Add(part);
            return selectedParts;
        }

        /// <summary>
        /// Reads the material from the clipboard and hands it to ApplyMaterial; what a null result
        /// does is left to each item's ApplyMaterial.
        /// </summary>
        public void PasteMaterialFromClipboard()
        {
            IInventoryMaterialDataModel materialDataModel = clipboardManager.GetMaterialFromClipboard();
            ApplyMaterial(materialDataModel);
        }

        public void ApplyMaterial(IInventoryMaterialDataModel materialDataModel)
        {
            // All items' changes sit in one composite command, which closes when the using block
            // disposes it.
            using (changer.BeginCompositeCommand())
                foreach (BaseMaterialViewModel baseViewModel in ViewModels)
                    baseViewModel.ApplyMaterial(materialDataModel);
        }

        /// <summary>
        /// Unlike ApplyMaterial, this sets the Material property on the selected part instances
        /// themselves. When no part is selected, no composite command is opened.
        /// </summary>
        public void PasteMaterial(IInventoryMaterialDataModel material)
        {
            IList<IPartInstanceDataModel> selectedParts = GetSelectedPartInstances();
            if (selectedParts.Count > 0)
                using (changer.BeginCompositeCommand())
                {
                    foreach (IPartInstanceDataModel partInstance in selectedParts)
                        changer.ChangeProperty(partInstance, "Material", material);
                }
        }

        /// <summary>
        /// Uses the same part selection as PasteMaterial, but gives each part the material package
        /// from file. The current animation set is read from simpleCurrents once per part, at call
        /// time.
        /// </summary>
        public void PasteMaterialFile(string file)
        {
            IList<IPartInstanceDataModel> selectedParts = GetSelectedPartInstances();
            if (selectedParts.Count > 0)
                using (changer.BeginCompositeCommand())
                {
                    foreach (IPartInstanceDataModel selectedPart in selectedParts)
                        materialFileOperator.ApplyMaterialPackage(file, selectedPart,
                            simpleCurrents.CurrentAnimationSet);
                }
        }




        /// <summary>
        /// Sets the map only on items that are MaterialViewModel and report CanUseDiffuseMap; items
        /// that cannot take it are skipped without error. After each change, every part that is not
        /// a group and whose material has the same Guid gets
        /// ApplyOptionalDefaultAutoSizedBoxMapping. Parts are matched by Guid, not by reference.
        /// </summary>
        public void SetDiffuseTextureNode(IInventoryTextureDataModel texture)
        {
            using (changer.BeginCompositeCommand())
                foreach (BaseMaterialViewModel viewModel in ViewModels.Where(x => (x as MaterialViewModel)?.CanUseDiffuseMap == true))
                {
                    changer.ChangeProperty(viewModel.DataModel, "DiffuseMap", texture);
                    // All parts of all models are scanned again for each changed material; for
                    // example 3 materials and 200 parts give 600 checks.
                    foreach (PartViewModel child in documentViewModel.AllModels.SelectMany(m => m.AllParts).Where(p => !p.IsGroup && p.DataModel.Material != null && p.DataModel.Material.Guid == viewModel.DataModel.Guid))
                        child.ApplyOptionalDefaultAutoSizedBoxMapping();
                }
        }

        /// <summary>
        /// Same steps as SetDiffuseTextureNode, but for the SpecularMap property and gated by
        /// CanUseSpecularMap.
        /// </summary>
        public void SetSpecularTextureNode(IInventoryTextureDataModel textureDataModel)
        {
            using (changer.BeginCompositeCommand())
                foreach (BaseMaterialViewModel viewModel in ViewModels.Where(x => (x as MaterialViewModel)?.CanUseSpecularMap == true))
                {
                    changer.ChangeProperty(viewModel.DataModel, "SpecularMap", textureDataModel);
                    foreach (PartViewModel child in documentViewModel.AllModels.SelectMany(m => m.AllParts).Where(p => !p.IsGroup && p.DataModel.Material != null && p.DataModel.Material.Guid == viewModel.DataModel.Guid))
                        child.ApplyOptionalDefaultAutoSizedBoxMapping();
                }
        }

        /// <summary>
        /// Same steps as SetDiffuseTextureNode, but for the MetallicMap property and gated by
        /// CanUseMetallicMap.
        /// </summary>
        public void SetMetallicTextureNode(IInventoryTextureDataModel textureDataModel)
        {
            using (changer.BeginCompositeCommand())
                foreach (BaseMaterialViewModel viewModel in ViewModels.Where(x => (x as MaterialViewModel)?.CanUseMetallicMap == true))
                {
                    changer.ChangeProperty(viewModel.DataModel, "MetallicMap", textureDataModel);
                    foreach (PartViewModel child in documentViewModel.AllModels.SelectMany(m => m.AllParts).Where(p => !p.IsGroup && p.DataModel.Material != null && p.DataModel.Material.Guid == viewModel.DataModel.Guid))
                        child.ApplyOptionalDefaultAutoSizedBoxMapping();
                }
        }

        /// <summary>
        /// Same steps as SetDiffuseTextureNode, but for the RoughnessMap property and gated by
        /// CanUseRoughnessMap.
        /// </summary>
        public void SetRoughnessTextureNode(IInventoryTextureDataModel textureDataModel)
        {
            using (changer.BeginCompositeCommand())
                foreach (BaseMaterialViewModel viewModel in ViewModels.Where(x => (x as MaterialViewModel)?.CanUseRoughnessMap == true))
                {
                    changer.ChangeProperty(viewModel.DataModel, "RoughnessMap", textureDataModel);
                    foreach (PartViewModel child in documentViewModel.AllModels.SelectMany(m => m.AllParts).Where(p => !p.IsGroup && p.DataModel.Material != null && p.DataModel.Material.Guid == viewModel.DataModel.Guid))
                        child.ApplyOptionalDefaultAutoSizedBoxMapping();
                }
        }

        /// <summary>
        /// Same steps as SetDiffuseTextureNode, but for the TransparencyMap property and gated by
        /// CanUseTransparencyMap.
        /// </summary>
        public void SetTransparencyTextureNode(IInventoryTextureDataModel texture)
        {
            using (changer.BeginCompositeCommand())
                foreach (BaseMaterialViewModel viewModel in
                    ViewModels.Where(x => (x as MaterialViewModel)?.CanUseTransparencyMap == true))
                {
                    changer.ChangeProperty(viewModel.DataModel, "TransparencyMap", texture);
                    foreach (PartViewModel child in documentViewModel.AllModels.SelectMany(m => m.AllParts).Where(p => !p.IsGroup && p.DataModel.Material != null && p.DataModel.Material.Guid == viewModel.DataModel.Guid))
                        child.ApplyOptionalDefaultAutoSizedBoxMapping();
                }
        }

        /// <summary>
        /// Same steps as SetDiffuseTextureNode, but for the BumpMap property and gated by
        /// CanUseBumpMap.
        /// </summary>
        public void SetBumpTextureNode(IInventoryTextureDataModel texture)
        {
            using (changer.BeginCompositeCommand())
                foreach (BaseMaterialViewModel viewModel in
                    ViewModels.Where(x => (x as MaterialViewModel)?.CanUseBumpMap == true))
                {
                    changer.ChangeProperty(viewModel.DataModel, "BumpMap", texture);
                    foreach (PartViewModel child in documentViewModel.AllModels.SelectMany(m => m.AllParts).Where(p => !p.IsGroup && p.DataModel.Material != null && p.DataModel.Material.Guid == viewModel.DataModel.Guid))
                        child.ApplyOptionalDefaultAutoSizedBoxMapping();
                }
        }

        /// <summary>
        /// Same steps as SetDiffuseTextureNode, but for the AnisotropicMap property and gated by
        /// CanUseAnisotropicMap.
        /// </summary>
        public void SetAnisotropicTextureNode(IInventoryTextureDataModel texture)
        {
            using (changer.BeginCompositeCommand())
                foreach (BaseMaterialViewModel viewModel in
                    ViewModels.Where(x => (x as MaterialViewModel)?.CanUseAnisotropicMap == true))
                {
                    changer.ChangeProperty(viewModel.DataModel, "AnisotropicMap", texture);
                    foreach (PartViewModel child in documentViewModel.AllModels.SelectMany(m => m.AllParts).Where(p => !p.IsGroup && p.DataModel.Material != null && p.DataModel.Material.Guid == viewModel.DataModel.Guid))
                        child.ApplyOptionalDefaultAutoSizedBoxMapping();
                }
        }

        /// <summary>
        /// The texture lookup and the assignment run together as one long job. FindOrBuildTexture
        /// gets true and TextureUsage.Color, and its result goes straight to SetDiffuseTextureNode.
        /// </summary>
        public void LoadColorTexture(string file)
        {
            longJobManager.RunLongJob(() =>
            {
                IInventoryTextureDataModel textureDataModel = projectDocumentHelpers.FindOrBuildTexture(file, true, TextureUsage.Color);
                SetDiffuseTextureNode(textureDataModel);
            });
        }

        /// <summary>
        /// Loads with TextureUsage.Color and assigns through SetSpecularTextureNode inside the same
        /// long job.
        /// </summary>
        public void LoadSpecularTexture(string file)
        {
            longJobManager.RunLongJob(() =>
            {
                IInventoryTextureDataModel textureDataModel = projectDocumentHelpers.FindOrBuildTexture(file, true, TextureUsage.Color);
                SetSpecularTextureNode(textureDataModel);
            });
        }

        /// <summary>
        /// Loads with TextureUsage.Color and assigns through SetMetallicTextureNode inside the same
        /// long job.
        /// </summary>
        public void LoadMetallicTexture(string file)
        {
            longJobManager.RunLongJob(() =>
            {
                IInventoryTextureDataModel textureDataModel = projectDocumentHelpers.FindOrBuildTexture(file, true, TextureUsage.Color);
                SetMetallicTextureNode(textureDataModel);
            });
        }

        /// <summary>
        /// Loads with TextureUsage.Color and assigns through SetRoughnessTextureNode inside the
        /// same long job.
        /// </summary>
        public void LoadRoughnessTexture(string file)
        {
            longJobManager.RunLongJob(() =>
            {
                IInventoryTextureDataModel textureDataModel = projectDocumentHelpers.FindOrBuildTexture(file, true, TextureUsage.Color);
                SetRoughnessTextureNode(textureDataModel);
            });
        }

        public void LoadBumpTexture(string file)
        {
            longJobManager.RunLongJob(() =>
            {
                // The only loader here that asks for TextureUsage.Bump; all the others pass
                // TextureUsage.Color.
                IInventoryTextureDataModel textureDataModel = projectDocumentHelpers.FindOrBuildTexture(file, true, TextureUsage.Bump);
                SetBumpTextureNode(textureDataModel);
            });
        }

        /// <summary>
        /// Loads with TextureUsage.Color and assigns through SetTransparencyTextureNode inside the
        /// same long job.
        /// </summary>
        public void LoadTransparencyTexture(string file)
        {
            longJobManager.RunLongJob(() =>
            {
                IInventoryTextureDataModel textureDataModel = projectDocumentHelpers.FindOrBuildTexture(file, true, TextureUsage.Color);
                SetTransparencyTextureNode(textureDataModel);
            });
        }

        /// <summary>
        /// Loads with TextureUsage.Color and assigns through SetAnisotropicTextureNode inside the
        /// same long job.
        /// </summary>
        public void LoadAnisotropicTexture(string file)
        {
            longJobManager.RunLongJob(() =>
            {
                IInventoryTextureDataModel textureDataModel = projectDocumentHelpers.FindOrBuildTexture(file, true, TextureUsage.Color);
                SetAnisotropicTextureNode(textureDataModel);
            });
        }

        #endregion

        #region <Commands>

        /// <summary>
        /// Built on first read. Its can-execute check also keeps the command's Title up to date.
        /// </summary>
        public ICommand PasteMaterialCommand => pasteMaterialCommand ??
                                                (pasteMaterialCommand = new RelayCommand(param => PasteMaterialFromClipboard(), CanExecutePasteMaterial));

        /// <summary>
        /// Besides answering, sets Title: the clipboard material's name when there is one, or the
        /// generic copied-appearance text when paste is not possible. If paste is possible but the
        /// material comes back null, the old Title stays and true is still returned. The clipboard
        /// is read on every query.
        /// </summary>
        private bool CanExecutePasteMaterial(object param)
        {
            if (clipboardManager != null && clipboardManager.CanPasteMaterialFromClipboard())
            {
                var clipboardMaterial = clipboardManager.GetMaterialFromClipboard();
                if (clipboardMaterial != null)
                {
                    pasteMaterialCommand.Title = string.Format(
                        ApplicationLayerResource.MVM_Assign_Appearance,
                        clipboardMaterial.Name);
                }
                return true;
            }
            pasteMaterialCommand.Title = ApplicationLayerResource.MMV_Assign_Copied_Appearance;
            return false;
        }

        /// <summary>
        /// Does nothing, without telling the user, when no materials folder is set or it does not
        /// exist on disk.
        /// </summary>
        private void SaveToLibrary()
        {
            if (userFolders.MaterialsFolder == null || !Directory.Exists(userFolders.MaterialsFolder))
                return;
            SaveToFolder(userFolders.MaterialsFolder);
        }

        private void SaveToFolder()
        {
            // The dialog opens in the first subfolder of the materials folder when there is one.
            // Otherwise, including when that folder is missing, it opens on the configured path
            // itself.
            DirectoryInfo firstFolder = Directory.Exists(this.userFolder.MaterialsFolder)
                ? new DirectoryInfo(this.userFolder.MaterialsFolder).EnumerateDirectories().FirstOrDefault()
                : null;
            WpfFolderBrowserDialog dialog = new WpfFolderBrowserDialog
            {
                SelectedPath = firstFolder == null ? this.userFolder.MaterialsFolder : firstFolder.FullName
            };
            // The dialog is owned by the window that holds the main window controller's Window, so
            // it stays modal to it.
            Window window = Window.GetWindow(mainWindowController.Window);
            var result = dialog.ShowDialog(window);
            // Only an explicit true from the dialog goes on; cancel gives false or null and ends
            // here, as does a chosen path that does not exist.
            if (result != true)
                return;
            string folder = dialog.SelectedPath;
            if (!Directory.Exists(folder))
                return;
            SaveToFolder(folder);
        }

        private void SaveToFolder(string folder)
        {
            // Name and DataModel are copied into a list on the calling thread before the long job
            // starts, so the files written match the items selected when the save was asked for.
            var tuples = ViewModels.Select(viewModel => new {viewModel.DataModel, viewModel.Name}).ToList();
            longJobManager.RunLongJob(() =>
                {
                    using (IProgressState progressState = progressManager.CreateJob(ApplicationLayerResource.MMVM_Saving_Appearances_ProgressState))
                    {
                        // Pre-incremented below, so tasks are numbered from 1; with two items the
                        // tasks are 1 and 2.
                        int taskId = 0;
                        foreach (var tuple in tuples)
                        {
                            using (progressState.CreateTask(++taskId, ViewModels.Count))
                            {
                                // BaseMaterialViewModel.GetMaterialFilePath builds the path from
                                // the item name and target folder, with true as its third
                                // argument.
                                string filePath = BaseMaterialViewModel.GetMaterialFilePath(tuple.Name, folder, true);
                                materialFileOperator.SaveMaterialDocumentFile(filePath, tuple.DataModel);
                            }
                        }
                    }

                }
            );
        }

        /// <summary>
        /// Each item hides its own parts, and all of them share one composite command.
        /// </summary>
        public void HideAllParts()
        {
            using (changer.BeginCompositeCommand())
                foreach (BaseMaterialViewModel viewModel in ViewModels)
                    viewModel.HideAllParts();
        }

        /// <summary>
        /// Each item hides its own selected parts, and all of them share one composite command.
        /// </summary>
        public void HideSelectedParts()
        {
            using (changer.BeginCompositeCommand())
                foreach (BaseMaterialViewModel viewModel in ViewModels)
                    viewModel.HideSelectedParts();
        }


        /// <summary>
        /// Built on first read; calls SaveToLibrary with no parameter and no can-execute check.
        /// </summary>
        public ICommand SaveToLibraryCommand => saveToLibraryCommand ??
                                                (saveToLibraryCommand = new RelayCommand(param => SaveToLibrary()));

     

        /// <summary>
        /// Runs the dialog-driven SaveToFolder overload, which asks the user for the target folder.
        /// </summary>
        public ICommand SaveToFileCommand => saveToFileCommand ??
                                             (saveToFileCommand = new RelayCommand(param => SaveToFolder()));




        /// <summary>
        /// Built on first read and cached; the parameter is ignored.
        /// </summary>
        public ICommand HideAllPartsCommand => hideAllPartsCommand ??
                                               (hideAllPartsCommand = new RelayCommand(param => HideAllParts()));


        public ICommand HideSelectedPartsCommand => hideSelectedPartsCommand ??
                                                    (hideSelectedPartsCommand = new RelayCommand(param => HideSelectedParts()));


        public ICommand CopyMaterialCommand =>
            copyMaterialCommand ??
            (copyMaterialCommand = new RelayCommand(a => { }, param => false));



        #endregion
    }
}
