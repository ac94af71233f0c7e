/*
 * Routes WPF commands for materials, textures, decals, cut planes and pasting materials from the
 * clipboard to the document view model and the data-model services. The constructor stores the
 * injected services and registers one CommandBinding per command, pairing each Execute handler
 * with an optional CanExecute handler. Most handlers read the focused SelectionViewModel or the
 * SelectedItems list from documentViewModel, test its type and forward to the matching view-model
 * method. Edits that must undo as one step run inside uiChanger.BeginCompositeCommand(). File
 * paths come either from the command parameter or from dialogs that fileDialogManager keeps
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Materials;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.Common.Interfaces.System;
using System.IO;
using Daldarix.Common.DataModel.Manipulate;
using System.Windows.Forms;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Material;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.DataModel.Asset;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.Presentation.BasicControls;
using System.Windows.Controls.Primitives;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Project;
using Daldarix.UI.Commands;
using Daldarix.UI.Materials;
using Daldarix.Presentation.BasicControls.Helpers;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Multi;
using Daldarix.Common.Asset.Asset;
using Daldarix.Common.Base.General;
using System.ComponentModel;
using Daldarix.UI.NodeProperties;
using System.Collections;
using Daldarix.Presentation;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    /// <summary>
    /// Handlers add their bindings to the commandBindings collection inherited from
    /// CommandHandlersBase. Every Execute handler checks the live selection again instead of
    /// trusting that its CanExecute handler just ran.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    public class MaterialCommandHandlers : CommandHandlersBase
    {
        /// <summary>
        /// Supplies the focused SelectionViewModel, the SelectedItems list, the EditingEnabled flag
        /// and the Materials list that the handlers read.
        /// </summary>
        private readonly DocumentViewModel documentViewModel;
        /// <summary>
        /// Supplies the texture and material open dialogs and the owner window. The texture dialog
        /// is the same instance on every call, so its InitialDirectory carries over from one call
        /// to the next.
        /// </summary>
        private readonly IFileDialogManager fileDialogManager;

        /// <summary>
        /// Creates new inventory materials and cut planes.
        /// </summary>
        private readonly IObjectCreationManager objectCreationManager;
        /// <summary>
        /// Scene selection of part and model instances that receives pasted materials; it is
        /// cleared after a decal gets a new material.
        /// </summary>
        private readonly IAnimationSelections animationSelection;
        /// <summary>
        /// Project-level selection, replaced with a newly created cut plane.
        /// </summary>
        private readonly IProjectSelection projectSelection;
        /// <summary>
        /// Finds or builds inventory textures and deletes unused materials and textures.
        /// </summary>
        private readonly Common.DataModel.Project.IProjectDocumentHelpers projectDocumentHelpers;
        /// <summary>
        /// Every property edit goes through this so it can be grouped with BeginCompositeCommand.
        /// </summary>
        private readonly IUiChanger uiChanger;
        /// <summary>
        /// Gives access to the project tree (Traverse) and its texture inventory.
        /// </summary>
        private readonly IDataProvider documentProvider;
        private readonly ITextureManager textureManager;
        private readonly IClipboardManager clipboardManager;
        /// <summary>
        /// EnableLiveThumbnailUpdate decides whether material thumbnails are rebuilt after a
        /// texture refresh.
        /// </summary>
        private readonly IUserSettings userSettings;
        private readonly IMaterialManager materialManager;
        private readonly IMaterialFileOperator materialFileOperator;
        /// <summary>
        /// CurrentAnimationSet is the target of every material import.
        /// </summary>
        private readonly Common.DataModel.Currents.IProjectCurrents projectCurrents;
        /// <summary>
        /// Translates data models between their document and animation counterparts, in both
        /// directions.
        /// </summary>
        private readonly IAnimationDataProvider animationDataProvider;

        /// <summary>
        /// mainWindowController and longJobManager are accepted here but are not stored.
        /// </summary>
        public MaterialCommandHandlers(DocumentViewModel documentViewModel,
            IFileDialogManager fileDialogManager,
            IMainWindowController mainWindowController,
            IObjectCreationManager objectCreationManager,
            IAnimationSelections animationSelection,
            IProjectSelection projectSelection,
            Common.DataModel.Project.IProjectDocumentHelpers projectDocumentHelpers,
            IUiChanger uiChanger,
            IDataProvider documentProvider,
            ITextureManager textureManager,
            IClipboardManager clipboardManager,
            IUserSettings userSettings,
            IMaterialManager materialManager,
            IMaterialFileOperator materialFileOperator,
            Common.DataModel.Currents.IProjectCurrents projectCurrents,
            Common.Interfaces.Threading.ILongJobManager longJobManager,
            IAnimationDataProvider animationDataProvider)
        {
            this.documentViewModel = documentViewModel;
            this.documentProvider = documentProvider;
            this.textureManager = textureManager;
            this.clipboardManager = clipboardManager;
            this.projectDocumentHelpers = projectDocumentHelpers;
            this.animationSelection = animationSelection;
            this.projectSelection = projectSelection;
            this.objectCreationManager = objectCreationManager;
            this.fileDialogManager = fileDialogManager;
            this.uiChanger = uiChanger;
            this.userSettings = userSettings;
            this.materialManager = materialManager;
            this.materialFileOperator = materialFileOperator;
            this.projectCurrents = projectCurrents;
            this.animationDataProvider = animationDataProvider;

            // Bindings without a CanExecute handler (SelectTextureBank, RemoveAnyTexture,
            // DeleteAllUnusedMaterialsAndTextures, RefreshAllTexturesFromDisk) are treated by WPF
            // as always enabled once an Executed handler exists.
            commandBindings.Add(new CommandBinding(MaterialCommands.ImportAppearance, ExecuteImportAppearance, CanExecuteImportAppearance));
            commandBindings.Add(new CommandBinding(MaterialCommands.NewAppearance, ExecuteNewMaterial, CanExecuteNewMaterial));
            commandBindings.Add(new CommandBinding(MaterialCommands.Load, ExecuteLoadMaterial, CanExecuteLoadMaterial));
            commandBindings.Add(new CommandBinding(MaterialCommands.LoadAnyTexture, ExecuteLoadGenericTexture, CanExecuteLoadGenericTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.SelectTextureBank, ExecuteSelectTextureBank));
            commandBindings.Add(new CommandBinding(MaterialCommands.LoadTexture, ExecuteLoadTexture, CanExecuteLoadTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.LoadColorTexture, ExecuteLoadColorTexture, CanExecuteLoadColorTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.LoadSpecularTexture, ExecuteLoadSpecularTexture, CanExecuteLoadSpecularTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.LoadBumpTexture, ExecuteLoadBumpTexture, CanExecuteLoadBumpTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.LoadTransparencyTexture, ExecuteLoadTransparencyTexture, CanExecuteLoadTransparencyTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.LoadAnisotropicTexture, ExecuteLoadAnisotropicTexture, CanExecuteLoadAnisotropicTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.RemoveColorTexture, ExecuteRemoveColorTexture, CanExecuteRemoveColorTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.RemoveSpecularTexture, ExecuteRemoveSpecularTexture, CanExecuteRemoveSpecularTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.RemoveBumpTexture, ExecuteRemoveBumpTexture, CanExecuteRemoveBumpTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.RemoveTransparencyTexture, ExecuteRemoveTransparencyTexture, CanExecuteRemoveTransparencyTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.RemoveAnisotropicTexture, ExecuteRemoveAnisotropicTexture, CanExecuteRemoveAnisotropicTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.RemoveMetallicTexture, ExecuteRemoveMetallicTexture, CanExecuteRemoveMetallicTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.RemoveRoughnessTexture, ExecuteRemoveRoughnessTexture, CanExecuteRemoveRoughnessTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.RemoveAnyTexture, ExecuteRemoveAnyTexture));
            commandBindings.Add(new CommandBinding(MaterialCommands.DeleteAllUnusedMaterialsAndTextures, ExecuteDeleteAllUnusedMaterialsAndTextures));
            commandBindings.Add(new CommandBinding(CutPlaneCommands.NewCutPlane, ExecuteNewCutPlane, CanExecuteNewCutPlane)); 
            commandBindings.Add(new CommandBinding(MaterialCommands.UnifyIdenticalMaterials, ExecuteUnifyIdenticalMaterials, CanExecuteUnifyIdenticalMaterials));
            commandBindings.Add(new CommandBinding(MaterialCommands.UnifyIdenticalTextures, ExecuteUnifyIdenticalTextures, CanExecuteUnifyIdenticalTextures));
            commandBindings.Add(new CommandBinding(MaterialCommands.RefreshAllTexturesFromDisk, ExecuteRefreshTexturesFromDisk));
            commandBindings.Add(new CommandBinding(MaterialCommands.RefreshMaterialTexturesFromDisk, ExecuteRefreshMaterialTexturesFromDisk, CanExecuteRefreshMaterialTexturesFromDisk));
            commandBindings.Add(new CommandBinding(MaterialCommands.RefreshTextureImageFromDisk, ExecuteRefreshTextureImageFromDisk, CanExecuteRefreshTextureImageFromDisk));

            commandBindings.Add(new CommandBinding(MaterialCommands.SelectMaterialToAddToMultiLayerMaterial, ExecuteSelectMaterialToAddToMultiLayerMaterial, CanExecuteSelectMaterialToAddToMultiLayerMaterial));
            // The decal binding reuses the multi-layer CanExecute handler, which always returns
            // true, so the command stays enabled even when no decal is focused.
            commandBindings.Add(new CommandBinding(MaterialCommands.SelectMaterialToAddToDecal, ExecuteSelectMaterialToAddToDecal, CanExecuteSelectMaterialToAddToMultiLayerMaterial));

            commandBindings.Add(new CommandBinding(MaterialCommands.ApplyMaterialToSelection, ExecuteApplyMaterialToSelection, CanExecuteApplyMaterialToSelection));
            commandBindings.Add(new CommandBinding(MaterialCommands.CreateNewAndApplyMaterialToSelection, ExecuteCreateNewAndApplyMaterialToSelection, CanExecuteCreateNewAndApplyMaterialToSelection));

            commandBindings.Add(new CommandBinding(MaterialCommands.SaveToFile, ExecuteSaveToFile, CanExecuteSaveToFile));
            commandBindings.Add(new CommandBinding(MaterialCommands.SaveToFolder, ExecuteSaveToFolder, CanExecuteSaveToFolder));
        }

        /// <summary>
        /// Enabled only when SelectedItems holds at least one BaseMaterialViewModel. A null
        /// SelectedItems counts as empty.
        /// </summary>
        private void CanExecuteSaveToFolder(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedMaterials().Any();
        }

        /// <summary>
        /// Only the focused SelectionViewModel is saved, not every selected item. The view model
        /// runs its own SaveToLibraryCommand with itself as the parameter. Any other selection type
        /// does nothing.
        /// </summary>
        private void ExecuteSaveToFolder(object sender, ExecutedRoutedEventArgs e)
        {
            if (documentViewModel.SelectionViewModel is BaseMaterialViewModel)
            {
                var material = (BaseMaterialViewModel)documentViewModel.SelectionViewModel;
                material.SaveToLibraryCommand.Execute(material);
            }
            else if (documentViewModel.SelectionViewModel is MultiMaterialViewModel)
            {
                var multiMaterial = documentViewModel.SelectionViewModel as MultiMaterialViewModel;
                multiMaterial?.SaveToLibraryCommand.Execute(multiMaterial);
            }
        }

        /// <summary>
        /// Same dispatch as the library save, but through each view model's SaveToFileCommand.
        /// </summary>
        private void ExecuteSaveToFile(object sender, ExecutedRoutedEventArgs e)
        {
            if (documentViewModel.SelectionViewModel is BaseMaterialViewModel)
            {
                var material = (BaseMaterialViewModel)documentViewModel.SelectionViewModel;
                material.SaveToFileCommand.Execute(material);
            }
            else if (documentViewModel.SelectionViewModel is MultiMaterialViewModel)
            {
                var multiMaterial = documentViewModel.SelectionViewModel as MultiMaterialViewModel;
                multiMaterial?.SaveToFileCommand.Execute(multiMaterial);
            }
        }

        private void CanExecuteSaveToFile(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedMaterials().Any();
        }

        /// <summary>
        /// A focused single decal is tried first. Otherwise a multi-decal view model is exported
        /// through its own command, and any other selection does nothing.
        /// </summary>
        private void ExecuteExportDecal(object sender, ExecutedRoutedEventArgs e)
        {
            var decal = documentViewModel.SelectionViewModel as DecalViewModel;
            if(decal != null)
            {
                decal.SaveToFileCommand.Execute(decal);
            }
            else
            {
                var multiDecal = documentViewModel.SelectionViewModel as MultiDecalViewModel;
                multiDecal?.SaveToFileCommand.Execute(multiDecal);
            }
        }

        /// <summary>
        /// Enabled when at least one DecalViewModel is among the selected items.
        /// </summary>
        private void CanExecuteExportDecal(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = SelectedDecals().Any();
        }

        /// <summary>
        /// Shows the shared texture dialog owned by the main Win32 window and returns the chosen
        /// path, or null on cancel; every caller treats null as an abort. On OK the chosen file's
        /// folder becomes the dialog's start folder. For example, picking D:\Textures\wood.png
        /// makes the next dialog open in D:\Textures.
        /// </summary>
        private string AskUserForImageFile()
        {
            var dialog = fileDialogManager.OpenTextureFileDialog;
            if (dialog.ShowDialog(fileDialogManager.Win32Window) == DialogResult.OK)
            {
                dialog.InitialDirectory = Path.GetDirectoryName(dialog.FileName);
                return dialog.FileName;
            }
            return null;
        }

        /// <summary>
        /// Returns the chosen material file, or null on cancel. Unlike the texture dialog, the
        /// start folder is not updated here.
        /// </summary>
        private string AskUserForMaterialFile()
        {
            var dialog = fileDialogManager.OpenMaterialFileDialog;
            if (dialog.ShowDialog(fileDialogManager.Win32Window) == DialogResult.OK)
            {
                return dialog.FileName;
            }
            return null;
        }

        /// <summary>
        /// True only when the focused view model is a single decal; multi-decal selections give
        /// false.
        /// </summary>
        private bool SelectionContainsDecals()
        {
            return documentViewModel.SelectionViewModel is DecalViewModel;
        }

        /// <summary>
        /// A null SelectedItems yields an empty sequence, so callers such as Any() return false
        /// instead of throwing. OfType is lazy, so the list is read again each time the result is
        /// enumerated.
        /// </summary>
        private IEnumerable<DecalViewModel> SelectedDecals()
        {
            if (documentViewModel.SelectedItems == null)
            {
                return Enumerable.Empty<DecalViewModel>();
            }
            else
            {
                return documentViewModel.SelectedItems.OfType<DecalViewModel>();
            }
        }

        /// <summary>
        /// Accepts both single and multi material view models as the focused selection. Most load
        /// and remove CanExecute handlers use this test.
        /// </summary>
        private bool SelectionContainsMaterials()
        {
            return documentViewModel.SelectionViewModel is BaseMaterialViewModel || documentViewModel.SelectionViewModel is MultiMaterialViewModel;
        }

        /// <summary>
        /// Filters SelectedItems the same way as SelectedDecals, so an empty result also covers a
        /// null list.
        /// </summary>
        private IEnumerable<BaseMaterialViewModel> SelectedMaterials()
        {
            if (documentViewModel.SelectedItems == null)
            {
                return Enumerable.Empty<BaseMaterialViewModel>();
            }
            else
            {
                return documentViewModel.SelectedItems.OfType<BaseMaterialViewModel>();
            }
        }

        /// <summary>
        /// Import is allowed even while EditingEnabled is false.
        /// </summary>
        private void CanExecuteImportAppearance(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Uses the material dialog's multi-file result. The list is first passed through
        /// ConfirmMaterialFilenamesAndWarnUser, and each remaining file is then imported into the
        /// current animation set one by one. The imports are not wrapped in a composite command.
        /// </summary>
        private void ExecuteImportAppearance(object sender, ExecutedRoutedEventArgs e)
        {
            if (fileDialogManager.OpenMaterialFileDialog.ShowDialog(fileDialogManager.Win32Window) != DialogResult.OK)
            {
                return;
            }

            // Reads FileNames from the same dialog instance that was just shown, so this relies on
            // the dialog keeping its last result.
            string[] filenames = fileDialogManager.ConfirmMaterialFilenamesAndWarnUser(fileDialogManager.OpenMaterialFileDialog.FileNames);
            foreach (string filename in filenames)
            {
                materialFileOperator.ImportMaterial(filename, projectCurrents.CurrentAnimationSet);
            }
        }

        private void CanExecuteNewMaterial(object sender, CanExecuteRoutedEventArgs e)
        {
            // Creating a material needs only editing to be enabled; no selection is required.
            e.CanExecute = documentViewModel.EditingEnabled;
        }

        /// <summary>
        /// The composite command makes creating the material and setting its default matte material
        /// undo as a single step.
        /// </summary>
        private void ExecuteNewMaterial(object sender, ExecutedRoutedEventArgs e)
        {
            using (uiChanger.BeginCompositeCommand())
            {
                CreateDefaultMaterial();
            }
        }

        /// <summary>
        /// This is the shared gate for load and remove commands: editing must be enabled and the
        /// focused selection must be a single or multi material view model.
        /// </summary>
        private void CanExecuteLoadMaterial(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        private void ExecuteLoadMaterial(object sender, ExecutedRoutedEventArgs e)
        {
            // A string parameter is used directly as the file path and skips the dialog. A missing
            // or non-string parameter falls back to asking the user.
            var filename = (e.Parameter as string) ?? AskUserForMaterialFile();
            if (filename == null)
            {
                return;
            }

            // Only MaterialViewModel and MultiMaterialViewModel can take a pasted file. Other
            // BaseMaterialViewModel types leave the chosen file unused.
            var selection = documentViewModel.SelectionViewModel;
            if (selection is MaterialViewModel)
            {
                ((MaterialViewModel)selection).PasteMaterialFile(filename);
            }
            else if (selection is MultiMaterialViewModel)
            {
                ((MultiMaterialViewModel)selection).PasteMaterialFile(filename);
            }
        }

        private void CanExecuteLoadTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        private void ExecuteLoadTexture(object sender, ExecutedRoutedEventArgs e)
        {
            // Gets the path from the parameter or the dialog in the same way as loading a material
            // file.
            var filename = (e.Parameter as string) ?? AskUserForImageFile();
            if (filename == null)
            {
                return;
            }

            // Reuses an inventory texture for this file when projectDocumentHelpers finds one;
            // otherwise it builds one. The returned texture is then offered for assignment through
            // the selector below.
            IInventoryTextureDataModel newTexture = projectDocumentHelpers.FindOrBuildTexture(filename, true);
            // Stays null when the focused selection is neither material type. The popup is still
            // built and opened in that case, with no DataContext.
            TextureSelectorViewModel vm = null;
            if (documentViewModel.SelectionViewModel is MaterialViewModel)
            {
                var targetMaterial = (MaterialViewModel)documentViewModel.SelectionViewModel;
                vm = new TextureSelectorViewModel(targetMaterial,
                                                     newTexture,
                                                     uiChanger);
            }
            else if (documentViewModel.SelectionViewModel is MultiMaterialViewModel)
            {
                var targetMaterial = (MultiMaterialViewModel)documentViewModel.SelectionViewModel;
                vm = new TextureSelectorViewModel(targetMaterial,
                                                     newTexture,
                                                     uiChanger);
            }
            var content = new TextureSelectorView()
            {
                DataContext = vm
            };
            // The popup appears at the mouse pointer with its arrow on top, and its title comes
            // from the shared localized resources.
            PopupEditor textureSelector = new PopupEditor()
            {
                Content = content,
                Title = Daldarix.LocalizationResources.CommonResources.CommonResource.C_Load_Texture,
                ArrowPlacement = PlacementMode.Top,
                Placement = PlacementMode.MousePoint
            };
            if (vm != null)
            {
                // Mirrors the view model's IsOpen onto the popup, so the selector can close its
                // own popup by clearing IsOpen. The handler captures both objects, so the popup
                // stays reachable for as long as the view model is.
                vm.PropertyChanged += delegate (object s, PropertyChangedEventArgs args)
                {
                    if (args.PropertyName == "IsOpen")
                    {
                        textureSelector.IsOpen = vm.IsOpen;
                    }
                };
            }
            // Opening is posted to the main dispatcher with zero delay instead of being done
            // inline, so the popup opens on a later dispatcher pass, after this command handler
            // has returned.
            Presentation.BasicControls.Helpers.DelayInvoke.OnMainDispatcher(new VoidDelegate(() => { textureSelector.IsOpen = true; }), TimeSpan.Zero);
        }


        /// <summary>
        /// Uses the same gate as the other loads, although the Execute handler only acts on a
        /// GenericMaterialViewModel.
        /// </summary>
        private void CanExecuteLoadGenericTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        private void ExecuteLoadGenericTexture(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter names the shader parameter slot to fill. A non-string parameter gives
            // null, which matches no slot.
            String targetTexture = e.Parameter as string;
            var materialViewModel = documentViewModel.SelectionViewModel as GenericMaterialViewModel;

            // The file is requested before the selection type matters. With a non-generic
            // selection the dialog still appears, and the later null-conditional call simply skips
            // the load.
            var filename = AskUserForImageFile();
            if (filename == null)
            {
                return;
            }

            // A texture already mapped to the same parameter name, compared with string.Equals,
            // which is case-sensitive, is removed first. The chosen file is then loaded into that
            // parameter.
            if (materialViewModel != null && materialViewModel.TextureViewModels.Count > 0 && materialViewModel.TextureViewModels.Any(x => x.MappedParameterItem.ParameterName.Equals(targetTexture)))
            {
                materialViewModel.RemoveGenTexture(targetTexture);
            }
            materialViewModel?.LoadGenTexture(targetTexture, filename);
        }

        /// <summary>
        /// Toggles or focuses an existing texture slot without asking for a file. A file is
        /// requested only when the generic material has no texture for the named parameter yet.
        /// </summary>
        private void ExecuteSelectTextureBank(object sender, ExecutedRoutedEventArgs e)
        {
            String targetTexture = e.Parameter as string;
            var materialViewModel = documentViewModel.SelectionViewModel as GenericMaterialViewModel;

            if (materialViewModel != null && materialViewModel.TextureViewModels.Count > 0 )
            {
                // Takes the first texture view model whose mapped parameter name matches, so
                // duplicates beyond the first are ignored.
                var textureViewModel = materialViewModel.TextureViewModels.FirstOrDefault(x => x.MappedParameterItem.ParameterName.Equals(targetTexture));
                
                if (textureViewModel != null)
                {
                    //if the tab isn't enabled, enable it	
                    if (!textureViewModel.IsTextureEnabled)
                    {
                        textureViewModel.IsTextureEnabled = true;
                    }
                    else
                        //if the tab is enabled then select it
                        materialViewModel.SelectTextureTab(textureViewModel);
                    // After enabling or selecting the tab, the handler returns so that no file
                    // dialog opens. Enabling a slot takes one invocation, and selecting its tab
                    // takes a second one.
                    return;
                }
            }

            // Reached when no generic material is focused or the slot does not exist. With no
            // generic material, the chosen file is dropped by the null-conditional call below.
            var filename = AskUserForImageFile();
            if (filename == null)
            {
                return;
            }

            materialViewModel?.LoadGenTexture(targetTexture, filename);
        }

        private void CanExecuteLoadColorTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        private void ExecuteLoadColorTexture(object sender, ExecutedRoutedEventArgs e)
        {
            // The file is requested before the selection is inspected, so cancelling exits before
            // any type checks run.
            var filename = AskUserForImageFile();
            if (filename == null)
            {
                return;
            }

            // The single-material case returns early. The multi-material branch below runs only
            // when the focused view model is not a MaterialViewModel.
            var singleMaterialViewModel = documentViewModel.SelectionViewModel as MaterialViewModel;
            if (singleMaterialViewModel != null)
            {
                singleMaterialViewModel.LoadColorTexture(filename);
                return;
            }

            if (documentViewModel.SelectionViewModel is MultiMaterialViewModel)
            {
                ((MultiMaterialViewModel)documentViewModel.SelectionViewModel).LoadColorTexture(filename);
            }
        }

        private void CanExecuteLoadSpecularTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Same pattern as the color texture: a single material is tried first, then a multi
        /// material, and any other selection ignores the file.
        /// </summary>
        private void ExecuteLoadSpecularTexture(object sender, ExecutedRoutedEventArgs e)
        {
            var filename = AskUserForImageFile();
            if (filename == null)
            {
                return;
            }

            if (documentViewModel.SelectionViewModel is MaterialViewModel)
            {
                ((MaterialViewModel)documentViewModel.SelectionViewModel).LoadSpecularTexture(filename);
            }
            else if (documentViewModel.SelectionViewModel is MultiMaterialViewModel)
            {
                ((MultiMaterialViewModel)documentViewModel.SelectionViewModel).LoadSpecularTexture(filename);
            }
        }

        private void CanExecuteLoadBumpTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Bump map loading follows the same single-then-multi dispatch.
        /// </summary>
        private void ExecuteLoadBumpTexture(object sender, ExecutedRoutedEventArgs e)
        {
            var filename = AskUserForImageFile();
            if (filename == null)
            {
                return;
            }

            if (documentViewModel.SelectionViewModel is MaterialViewModel)
            {
                ((MaterialViewModel)documentViewModel.SelectionViewModel).LoadBumpTexture(filename);
            }
            else if (documentViewModel.SelectionViewModel is MultiMaterialViewModel)
            {
                ((MultiMaterialViewModel)documentViewModel.SelectionViewModel).LoadBumpTexture(filename);
            }
        }

        private void CanExecuteLoadTransparencyTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Transparency map loading follows the same single-then-multi dispatch.
        /// </summary>
        private void ExecuteLoadTransparencyTexture(object sender, ExecutedRoutedEventArgs e)
        {
            var filename = AskUserForImageFile();
            if (filename == null)
            {
                return;
            }

            if (documentViewModel.SelectionViewModel is MaterialViewModel)
            {
                ((MaterialViewModel)documentViewModel.SelectionViewModel).LoadTransparencyTexture(filename);
            }
            else if (documentViewModel.SelectionViewModel is MultiMaterialViewModel)
            {
                ((MultiMaterialViewModel)documentViewModel.SelectionViewModel).LoadTransparencyTexture(filename);
            }
        }

        private void CanExecuteLoadAnisotropicTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Anisotropic map loading follows the same single-then-multi dispatch.
        /// </summary>
        private void ExecuteLoadAnisotropicTexture(object sender, ExecutedRoutedEventArgs e)
        {
            var filename = AskUserForImageFile();
            if (filename == null)
            {
                return;
            }

            if (documentViewModel.SelectionViewModel is MaterialViewModel)
            {
                ((MaterialViewModel)documentViewModel.SelectionViewModel).LoadAnisotropicTexture(filename);
            }
            else if (documentViewModel.SelectionViewModel is MultiMaterialViewModel)
            {
                ((MultiMaterialViewModel)documentViewModel.SelectionViewModel).LoadAnisotropicTexture(filename);
            }
        }

        private void CanExecuteRemoveColorTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Acts on every selected material, not just the focused one. Only MaterialViewModel items
        /// are changed; multi-material and other material view models in the selection are skipped
        /// even though CanExecute accepted them.
        /// </summary>
        private void ExecuteRemoveColorTexture(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var material in SelectedMaterials())
            {
                var singleMaterial = material as MaterialViewModel;
                if (singleMaterial != null)
                {
                    singleMaterial.RemoveColorTexture();
                }
            }
        }

        private void CanExecuteRemoveSpecularTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Specular removal applies the same filter: every selected MaterialViewModel, and nothing
        /// else.
        /// </summary>
        private void ExecuteRemoveSpecularTexture(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var material in SelectedMaterials())
            {
                var singleMaterial = material as MaterialViewModel;
                if (singleMaterial != null)
                {
                    singleMaterial.RemoveSpecularTexture();
                }
            }
        }

        private void CanExecuteRemoveBumpTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Bump removal applies the same filter over all selected items.
        /// </summary>
        private void ExecuteRemoveBumpTexture(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var material in SelectedMaterials())
            {
                var singleMaterial = material as MaterialViewModel;
                if (singleMaterial != null)
                {
                    singleMaterial.RemoveBumpTexture();
                }
            }
        }

        private void CanExecuteRemoveTransparencyTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Transparency removal applies the same filter over all selected items.
        /// </summary>
        private void ExecuteRemoveTransparencyTexture(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var material in SelectedMaterials())
            {
                var singleMaterial = material as MaterialViewModel;
                if (singleMaterial != null)
                {
                    singleMaterial.RemoveTransparencyTexture();
                }
            }
        }

        private void CanExecuteRemoveAnisotropicTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Anisotropic removal applies the same filter over all selected items.
        /// </summary>
        private void ExecuteRemoveAnisotropicTexture(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var material in SelectedMaterials())
            {
                var singleMaterial = material as MaterialViewModel;
                if (singleMaterial != null)
                {
                    singleMaterial.RemoveAnisotropicTexture();
                }
            }
        }

        private void CanExecuteRemoveMetallicTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Metallic removal applies the same filter over all selected items.
        /// </summary>
        private void ExecuteRemoveMetallicTexture(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var material in SelectedMaterials())
            {
                var singleMaterial = material as MaterialViewModel;
                if (singleMaterial != null)
                {
                    singleMaterial.RemoveMetallicTexture();
                }
            }
        }

        private void CanExecuteRemoveRoughnessTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!documentViewModel.EditingEnabled)
            {
                e.CanExecute = false;
                return;
            }
            e.CanExecute = SelectionContainsMaterials();
        }

        /// <summary>
        /// Roughness removal applies the same filter over all selected items.
        /// </summary>
        private void ExecuteRemoveRoughnessTexture(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var material in SelectedMaterials())
            {
                var singleMaterial = material as MaterialViewModel;
                if (singleMaterial != null)
                {
                    singleMaterial.RemoveRoughnessTexture();
                }
            }
        }

        /// <summary>
        /// Has no CanExecute handler, so the command is always enabled. It does nothing unless the
        /// focused selection is a GenericMaterialViewModel, and the parameter names the slot to
        /// clear.
        /// </summary>
        private void ExecuteRemoveAnyTexture(object sender, ExecutedRoutedEventArgs e)
        {
            String targetTexture = e.Parameter as string;
            var material = documentViewModel.SelectionViewModel as GenericMaterialViewModel;
            material?.RemoveGenTexture(targetTexture);
        }

        /// <summary>
        /// Walks the whole project tree and collects the inventory texture behind every video
        /// texture. For each one it maps the video texture into the animation data, reads that
        /// counterpart's Texture and maps it back to the document inventory. The resulting list is
        /// passed to the helper that deletes unused materials and textures. Duplicates are kept:
        /// two video textures that share one texture add it twice.
        /// </summary>
        private void ExecuteDeleteAllUnusedMaterialsAndTextures(object sender, ExecutedRoutedEventArgs e)
        {
            var videoTextures = documentProvider.Project.Traverse()
                                                .Where(node => node is IVideoTextureDataModel)
                                                .Select(node => (IVideoTextureDataModel)node);
            var textures = new List<IInventoryTextureDataModel>();
            foreach (var videoTexture in videoTextures)
            {
                var animVideoTexture = animationDataProvider.GetMappedDataModelDocumentToAnimation(videoTexture);
                textures.Add(animationDataProvider.GetMappedDataModelAnimationToDocument<IInventoryTextureDataModel>(animVideoTexture.Texture));
            }
            projectDocumentHelpers.DeleteAllUnusedMaterialsAndTextures(textures);
        }


        private void CanExecuteNewCutPlane(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentViewModel.EditingEnabled;
        }

        private void ExecuteNewCutPlane(object sender, ExecutedRoutedEventArgs e)
        {
            // A null result means no cut plane was created, and the current selection is then left
            // untouched.
            var cutPlane = objectCreationManager.CreateCutPlane();
            if (cutPlane == null)
            {
                return;
            }

            // Replaces the whole project selection with an array that holds only the new cut
            // plane.
            projectSelection.Selection = new ICutPlaneDataModel[] { cutPlane };
        }

        /// <summary>
        /// Always enabled; matching and merging identical materials is left entirely to
        /// materialManager.
        /// </summary>
        private void CanExecuteUnifyIdenticalMaterials(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExecuteUnifyIdenticalMaterials(object sender, ExecutedRoutedEventArgs e)
        {
            materialManager.UnifyIdenticalMaterials();
        }

        /// <summary>
        /// Always enabled; texture unification is likewise left to materialManager.
        /// </summary>
        private void CanExecuteUnifyIdenticalTextures(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExecuteUnifyIdenticalTextures(object sender, ExecutedRoutedEventArgs e)
        {
            materialManager.UnifyIdenticalTextures();
        }

        /// <summary>
        /// Refreshes every inventory texture. Unlike the per-texture and per-material refreshes, it
        /// queues no thumbnail rebuilds itself.
        /// </summary>
        private void ExecuteRefreshTexturesFromDisk(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var texture in documentProvider.Project.Inventory.Textures)
            {
                textureManager.RefreshTextureFromDisk(texture);
            }
        }

        /// <summary>
        /// A null view model is ignored, which lets callers pass empty material map slots directly.
        /// The live inventory texture is found by comparing asset handles with object.Equals. Only
        /// the first match gets its thumbnail queued and its image reloaded; if nothing matches,
        /// nothing happens.
        /// </summary>
        private void RefreshTextureImageFromDisk(TextureViewModel texture)
        {
            if (texture == null)
            {
                return;
            }

            foreach (var liveTexture in documentProvider.Project.Inventory.Textures)
            {
                if (object.Equals(texture.DataModel.AssetHandle, liveTexture.AssetHandle))
                {
                    // The thumbnail rebuild is queued before the texture is reloaded from disk.
                    texture.QueueRebuildThumbnail(true);
                    textureManager.RefreshTextureFromDisk(liveTexture);
                    break;
                }
            }
        }

        /// <summary>
        /// Enabled only for a TextureViewModel with a data model whose asset handle is a
        /// UriImageHandle. That handle must have a non-empty local path to a file that exists now.
        /// Every other handle type disables the command, and File.Exists hits the disk on every
        /// CanExecute requery.
        /// </summary>
        private void CanExecuteRefreshTextureImageFromDisk(object sender, CanExecuteRoutedEventArgs e)
        {
            var viewModel = e.Parameter as TextureViewModel;
            e.CanExecute = viewModel?.DataModel != null;
            if (!e.CanExecute)
            {
                return;
            }

            var imageHandle = viewModel.DataModel.AssetHandle as UriImageHandle;
            e.CanExecute = imageHandle != null &&
                imageHandle.Uri != null &&
                !string.IsNullOrEmpty(imageHandle.Uri.LocalPath) &&
                File.Exists(imageHandle.Uri.LocalPath);
        }

        /// <summary>
        /// After the texture is refreshed, the owning material's thumbnail is rebuilt only when
        /// live thumbnail updates are on and the texture has a Material.
        /// </summary>
        private void ExecuteRefreshTextureImageFromDisk(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = e.Parameter as TextureViewModel;
            if (null == viewModel)
                return;
            RefreshTextureImageFromDisk(viewModel);
            if (userSettings.EnableLiveThumbnailUpdate)
            {
                viewModel.Material?.QueueRebuildThumbnail(true);
            }
        }

        /// <summary>
        /// Needs only a material view model as the parameter. Whether any of its textures exist on
        /// disk is not checked here.
        /// </summary>
        private void CanExecuteRefreshMaterialTexturesFromDisk(object sender, CanExecuteRoutedEventArgs e)
        {
            var viewModel = e.Parameter as BaseMaterialViewModel;
            e.CanExecute = viewModel != null;
        }

        private void ExecuteRefreshMaterialTexturesFromDisk(object sender, ExecutedRoutedEventArgs e)
        {
            var viewModel = e.Parameter as BaseMaterialViewModel;
            if (viewModel == null)
            {
                return;
            }

            // A MaterialViewModel refreshes its seven fixed map slots, and any empty slot is
            // skipped by the null check in the helper. A generic material refreshes every texture
            // view model it holds. Other material types refresh no textures and can only get the
            // thumbnail rebuild below.
            MaterialViewModel singleMaterial = viewModel as MaterialViewModel;
            if (singleMaterial != null)
            {
                RefreshTextureImageFromDisk(singleMaterial.AnisotropicMap);
                RefreshTextureImageFromDisk(singleMaterial.BumpMap);
                RefreshTextureImageFromDisk(singleMaterial.DiffuseMap);
                RefreshTextureImageFromDisk(singleMaterial.SpecularMap);
                RefreshTextureImageFromDisk(singleMaterial.TransparencyMap);

                RefreshTextureImageFromDisk(singleMaterial.MetallicMap);
                RefreshTextureImageFromDisk(singleMaterial.RoughnessMap);
            }
            else
            {
                GenericMaterialViewModel genericMaterial = viewModel as GenericMaterialViewModel;
                if (genericMaterial != null)
                {
                    foreach (var texture in genericMaterial.TextureViewModels)
                    {
                        RefreshTextureImageFromDisk(texture);
                    }
                }
            }

            // Runs once for the whole material, after all of its textures have been refreshed.
            if (userSettings.EnableLiveThumbnailUpdate)
            {
                viewModel.QueueRebuildThumbnail(true);
            }
        }

        /// <summary>
        /// Always enabled. The Execute handler does nothing unless the parameter is a
        /// UserMultiLayerMaterialViewModel.
        /// </summary>
        private void CanExecuteSelectMaterialToAddToMultiLayerMaterial(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ExecuteSelectMaterialToAddToMultiLayerMaterial(object sender, ExecutedRoutedEventArgs e)
        {
            var multiMaterial = e.Parameter as UserMultiLayerMaterialViewModel;
            if (multiMaterial == null)
            {
                return;
            }

            // The current layers become the exclusion list for the candidate materials below.
            var alreadyAddedMaterialViewModels =
                multiMaterial.Layers.Select(x => x).OfType<object>().ToList();
            // Offers every material except multi-layer ones, identified by their runtime material
            // type, and those already present as layers. Except compares with the view models'
            // default equality.
            var materials =
                documentViewModel.Materials
                                    .Where(x => x.MaterialType.Type != typeof(MultiLayerRuntimeMaterial))
                                    .Except(alreadyAddedMaterialViewModels.OfType<BaseMaterialViewModel>())
                                    .OfType<object>()
                                    .ToList();
            // A modal dialog centred on the main window; its list allows multiple selection unless
            // it sets its own mode.
            var dialog = new MaterialSelectionWindow()
            {
                Materials = materials,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = System.Windows.Application.Current.MainWindow,
            };
            // Cancel, a closed dialog or an empty choice all end the command without changes.
            if (dialog.ShowDialog() != true || dialog.SelectedMaterials == null || dialog.SelectedMaterials.Count == 0)
            {
                return;
            }

            var materialsSelected = dialog.SelectedMaterials.ToList();
            foreach (var materialModel in materialsSelected)
            {
                // Each chosen material is added only if the multi-layer material's
                // AddMaterialCommand accepts it, so rejected choices are skipped without notice.
                if (multiMaterial.AddMaterialCommand.CanExecute(materialModel))
                {
                    multiMaterial.AddMaterialCommand.Execute(materialModel);
                }
            }
        }

        private void ExecuteSelectMaterialToAddToDecal(object sender, ExecutedRoutedEventArgs e)
        {
            // Offers only materials that DecalUtility accepts for decals. A data model that is not
            // an InventoryMaterialDataModel reaches that check as null.
            var materials =
                documentViewModel.Materials
                                 .Where(x => DecalUtility.IsMaterialSupported(x.DataModel as InventoryMaterialDataModel))
                                 .OfType<object>()
                                 .ToList();
            // Single selection mode, so the dialog returns at most one material and only the first
            // entry is used.
            var dialog = new MaterialSelectionWindow()
            {
                Materials = materials,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = System.Windows.Application.Current.MainWindow,
                ListSelectionMode = System.Windows.Controls.SelectionMode.Single
            };
            if (dialog.ShowDialog() != true || dialog.SelectedMaterials == null || dialog.SelectedMaterials.Count == 0)
            {
                return;
            }

            // The data model behind the chosen view model is what gets assigned, not the view
            // model itself.
            var material = (dialog.SelectedMaterials[0] as BaseMaterialViewModel).BaseDataModel;
            // The material goes to the focused decal only. If no single decal is focused, the
            // choice is discarded.
            var decal = documentViewModel.SelectionViewModel as DecalViewModel;
            if (decal != null)
            {
                // Set through uiChanger so the change is recorded. The scene selection is cleared
                // afterwards.
                uiChanger.ChangeProperty(decal.DataModel, "Material", material);
                animationSelection.Clear();
            }
        }

        /// <summary>
        /// Enabled only when the clipboard can supply a material and actually yields one. The
        /// material is read on each requery, and editing state is not checked.
        /// </summary>
        private void CanExecuteApplyMaterialToSelection(object sender, CanExecuteRoutedEventArgs e)
        {
            if (clipboardManager.CanPasteMaterialFromClipboard())
            {
                var materialToApply = clipboardManager.GetMaterialFromClipboard();
                if (materialToApply == null)
                {
                    e.CanExecute = false;
                    return;
                }
                else
                    e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
        }

        private void ExecuteApplyMaterialToSelection(object sender, ExecutedRoutedEventArgs e)
        {
            // Checks the clipboard again, because its contents may have changed since CanExecute
            // last ran.
            if (!clipboardManager.CanPasteMaterialFromClipboard())
            {
                return;
            }

            var materialToApply = clipboardManager.GetMaterialFromClipboard();
            if (materialToApply == null)
            {
                return;
            }

            // Selected part instances take precedence. If any are selected, only they get the
            // material and any selected models are ignored; with 2 parts and 1 model selected,
            // just the 2 parts change.
            List<IPartInstanceDataModel> selectedParts = animationSelection.OfType<IPartInstanceDataModel>().ToList();

            if (selectedParts.Any())
            {
                using (uiChanger.BeginCompositeCommand())
                {
                    foreach (var part in selectedParts)
                    {
                        uiChanger.ChangeProperty(part, "Material", materialToApply);
                    }
                }
                // The composite command closes before this return, so the part edits undo as one
                // step.
                return;
            }

            // Reached only when no part instance is selected. Each selected model instance then
            // applies the material to every part that has an InventoryPart, all in one composite
            // command. With an empty selection, an empty composite command is opened.
            List<IModelInstanceDataModel> models = animationSelection.OfType<IModelInstanceDataModel>().ToList();
            using (uiChanger.BeginCompositeCommand())
            {
                foreach (var model in models)
                {
                    var parts = model.Parts.Where(x => x.InventoryPart != null);
                    foreach (var part in parts)
                    {
                        uiChanger.ChangeProperty(part, "Material", materialToApply);
                    }
                }
            }
        }

        private void CanExecuteCreateNewAndApplyMaterialToSelection(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentViewModel.EditingEnabled;
        }

        /// <summary>
        /// Creates a default material and applies it to the target in the parameter, all in one
        /// composite command so both undo together. The types are tried in order: model, multi
        /// model, part and multi part. A part applies the material to itself and its children. With
        /// any other target the material is still created but applied to nothing.
        /// </summary>
        private void ExecuteCreateNewAndApplyMaterialToSelection(object sender, ExecutedRoutedEventArgs e)
        {
            var target = e.Parameter;
            using (uiChanger.BeginCompositeCommand())
            {
                var material = CreateDefaultMaterial();

                ModelViewModel targetModel = target as ModelViewModel;
                if (targetModel != null)
                {
                    targetModel.ApplyMaterial(material);
                    // Returning inside the using block still disposes the composite command, so
                    // the creation and the assignment stay grouped.
                    return;
                }

                MultiModelViewModel multiModel = target as MultiModelViewModel;
                if (multiModel != null)
                {
                    multiModel.ApplyMaterial(material);
                    return;
                }

                PartViewModel partModel = target as PartViewModel;
                if (partModel != null)
                {
                    partModel.ApplyMaterialToSelfAndChildren(material);
                    return;
                }

                MultiPartViewModel multiPartModel = target as MultiPartViewModel;
                if (multiPartModel != null)
                {
                    multiPartModel.ApplyMaterial(material);
                }
            }
        }

        /// <summary>
        /// Creates an inventory material and sets its Material property to a new MatteMaterial
        /// through uiChanger, so the default is an undoable change. Callers wrap this in a
        /// composite command so that creation and default setup undo together.
        /// </summary>
        private IInventoryMaterialDataModel CreateDefaultMaterial()
        {
            var material = objectCreationManager.CreateMaterial();
            uiChanger.ChangeProperty(material, "Material", new Common.Graphics.Material.MatteMaterial());
            return material;
        }

    }
}
