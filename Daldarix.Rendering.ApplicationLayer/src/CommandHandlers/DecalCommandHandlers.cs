/*
 * Routes WPF decal commands to handlers that act on the project selection and the document view
 * model. The handlers create decals and video textures, reorder decals within their model set,
 * load colour and mask textures, jump to or delete a decal's material, export, refresh textures
 * from disk and detach a decal from a part. The constructor adds each handler pair to the
 * inherited command bindings, and the CanExecute handlers enable a command based on what is
 * selected or whether editing is on. Edits go through the UI changer, mostly inside composite
 * commands, while texture builds run through the long job manager with a callback that applies the
 * built texture. Reordering builds a sorted list from the decal's model set, swaps the selected
 * entries, then rewrites each SortIndex that changed.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Daldarix.Common.DataModel.Clipboard;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Manipulate;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.Selections;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Presentation.BasicControls.Dialogs;
using Daldarix.Presentation.BasicControls.Notifications;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using Daldarix.Raytrace.Neuray.Viewer.Extensions;
using Daldarix.Common.Base.Types;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Multi;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Rendering.ApplicationLayer.CommandHandlers
{
    [Obfuscation(Exclude = true)]
    public class DecalCommandHandlers : CommandHandlersBase
    {
        /// <summary>
        /// Supplies SelectionViewModel (the single active view model) and SelectedItems (the
        /// multi-selection); different handlers check different ones of these.
        /// </summary>
        private readonly DocumentViewModel documentViewModel;
        private readonly IFileDialogManager fileDialogManager;
        private readonly IObjectCreationManager objectCreationManager;
        /// <summary>
        /// Used only to move the selection to a decal's material when jumping to it.
        /// </summary>
        private readonly IAnimationSelections animationSelection;
        /// <summary>
        /// Holds the selected data models; the move, load-texture and detach handlers filter it by
        /// decal type.
        /// </summary>
        private readonly IProjectSelection projectSelection;
        private readonly IProjectDocumentHelpers projectDocumentHelpers;
        private readonly IUiChanger uiChanger;
        private readonly IDataProvider documentProvider;
        private readonly IAnimationDataProvider animationDataProvider;
        private readonly ITextureManager textureManager;
        private readonly ILongJobManager longJobManager;
        private readonly IMainWindowController mainWindowController;
        private readonly IDeletionManager deletionManager;
        private readonly IUserFolders userFolders;


        /// <summary>
        /// Stores the services and registers every decal and video texture command with its Execute
        /// and, where given, CanExecute handler.
        /// </summary>
        public DecalCommandHandlers(
            DocumentViewModel documentViewModel,
            IFileDialogManager fileDialogManager,
            IMainWindowController mainWindowController,
            IObjectCreationManager objectCreationManager,
            IAnimationSelections animationSelection,
            IProjectSelection projectSelection,
            IProjectDocumentHelpers projectDocumentHelpers,
            IUiChanger uiChanger,
            IDataProvider documentProvider,
            ITextureManager textureManager,
            ILongJobManager longJobManager,
            IDeletionManager deletionManager,
            IAnimationDataProvider animationDataProvider,
            IUserFolders userFolders)
        {
            this.documentViewModel = documentViewModel;
            this.documentProvider = documentProvider;
            this.textureManager = textureManager;
            this.projectDocumentHelpers = projectDocumentHelpers;
            this.animationSelection = animationSelection;
            this.projectSelection = projectSelection;
            this.objectCreationManager = objectCreationManager;
            this.fileDialogManager = fileDialogManager;
            this.uiChanger = uiChanger;
            this.longJobManager = longJobManager;
            this.mainWindowController = mainWindowController;
            this.deletionManager = deletionManager;
            this.animationDataProvider = animationDataProvider;
            this.userFolders = userFolders;

            commandBindings.Add(new CommandBinding(UI.Commands.DecalCommands.NewDecal,
                ExecuteNewDecal, CanExecuteNewDecal));

            commandBindings.Add(new CommandBinding(UI.Commands.DecalCommands.DecalMoveUp,
                ExecuteDecalMoveUp, CanExecuteDecalMove));
            commandBindings.Add(new CommandBinding(UI.Commands.DecalCommands.DecalMoveDown,
                ExecuteDecalMoveDown, CanExecuteDecalMove));

            commandBindings.Add(new CommandBinding(UI.Commands.DecalCommands.DecalJumpToMaterial,
                ExecuteDecalJumpToMaterial, CanExecuteDecalJumpToMaterial));
            commandBindings.Add(new CommandBinding(UI.Commands.DecalCommands.DecalDeleteMaterial,
                ExecuteDecalDeleteMaterial, CanExecuteDecalDeleteMaterial));

            commandBindings.Add(new CommandBinding(UI.Commands.DecalCommands.LoadDecalTexture,
                ExecuteLoadDecalTexture, CanExecuteLoadDecalTexture));
            commandBindings.Add(new CommandBinding(UI.Commands.DecalCommands.LoadDecalMaskTexture,
                ExecuteLoadDecalMaskTexture, CanExecuteLoadDecalMaskTexture));
            commandBindings.Add(new CommandBinding(UI.Commands.DecalCommands.ExportDecal,
                ExecuteExportDecal, CanExecuteExportDecal));

            // This binding and the next one have no CanExecute handler, so their Execute handlers
            // check the selection or parameter themselves and return early when it does not fit.
            commandBindings.Add(new CommandBinding(
                UI.Commands.DecalCommands.RefreshDecalTextureFromDisk, ExecuteRefreshDecalTextureFromDisk));

            commandBindings.Add(new CommandBinding(
                UI.Commands.DecalCommands.RemoveDecalFromPartCommand, ExecuteRemoveDecalFromPartCommand));

            // Both video texture commands use the same enabling rule as a new decal: they are
            // available only while editing is enabled.
            commandBindings.Add(new CommandBinding(
                UI.Commands.VideoTextureCommands.NewImageSequenceVideoTexture, ExecuteNewImageSequenceVideoTexture,
                CanExecuteNewDecal
                ));

            commandBindings.Add(new CommandBinding(
                UI.Commands.VideoTextureCommands.NewVideoTexture, ExecuteNewVideoTexture,
                CanExecuteNewDecal
                ));
        }

        /// <summary>
        /// Detaches the first selected decal from its part by deleting it and creating a standalone
        /// decal of the same kind, path and name.
        /// </summary>
        private void ExecuteRemoveDecalFromPartCommand(object sender, ExecutedRoutedEventArgs e)
        {
           
            if (SelectedDecals().Any())
            {
                // Only the first selected decal is used, even when several are selected.
                DecalViewModel selectedDecal = SelectedDecals().FirstOrDefault();
                string texturePathToReuse = selectedDecal.DataModel.Texture.GetImagePath();
                float fpsToReuse = 0;
                string nameToReUse = selectedDecal.Name;
                // Video textures need a different source path: an image sequence is rebuilt from
                // the folder that holds its image, along with its FPS, and a plain video from its
                // VideoLocation.
                if (selectedDecal.DataModel is IVideoTextureDataModel)
                {
                    VideoTextureDataModel videoDataModel = selectedDecal.DataModel as VideoTextureDataModel;
                    if (videoDataModel.IsImageSequence)
                    {
                        texturePathToReuse = Path.GetDirectoryName(texturePathToReuse);
                        fpsToReuse = videoDataModel.FPS;
                    }
                    else
                    {
                        texturePathToReuse = videoDataModel.VideoLocation;
                    }
                }

                // Wrapping the work in one composite command keeps the deletion and the
                // re-creation together as a single change.
                using (uiChanger.BeginCompositeCommand())
                {
                    // Part instances are filtered out so that only the other selected items, the
                    // decal among them, are deleted. When the decal is not attached, nothing is
                    // deleted and a new decal is still created.
                    if (selectedDecal.IsAttachedToPart)
                    {
                        IEnumerable<IBaseDataModel> selectionWithoutPartInstances = ((IEnumerable<IBaseDataModel>)projectSelection).Where(selected => !(selected is IPartInstanceDataModel));
                        deletionManager.Delete(selectionWithoutPartInstances, true);
                    }

                    //Create new standalone decal
                    IDecalDataModel newDecal = null;
                    if ((selectedDecal.DataModel is IVideoTextureDataModel) == true)
                    {
                        VideoTextureDataModel vtdm = selectedDecal.DataModel as VideoTextureDataModel;
                        if (vtdm.IsImageSequence)
                        {
                            newDecal = objectCreationManager.CreateImageSequenceVideoTexture(texturePathToReuse, fpsToReuse, nameToReUse);
                        }
                        else
                        {
                            newDecal = objectCreationManager.CreateVideoTexture(texturePathToReuse, nameToReUse);
                        }
                    }
                    else
                    {
                        // CreateDecal takes no name, which is why the name is set afterwards
                        // through ChangeProperty for every kind of new decal.
                        newDecal = objectCreationManager.CreateDecal(texturePathToReuse);
                    }

                    if (newDecal != null)
                    {
                        uiChanger.ChangeProperty(newDecal, "Name", nameToReUse);
                    }
                }
            }
        }

        /// <summary>
        /// Shared by the new-decal, new-image-sequence and new-video commands.
        /// </summary>
        private void CanExecuteNewDecal(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = documentViewModel.EditingEnabled;
        }

        private void ExecuteNewDecal(object sender, ExecutedRoutedEventArgs e)
        {
            objectCreationManager.CreateDecal();
        }

        /// <summary>
        /// Moves each selected decal one place toward index 0. The upward loop lets a block of
        /// selected decals move together: with [A,B,C] and B and C selected, i=1 gives [B,A,C],
        /// then i=2 gives [B,C,A]. A selected decal already at index 0 stays where it is.
        /// </summary>
        private void ExecuteDecalMoveDown(object sender, ExecutedRoutedEventArgs e)
        {
            var allDecals = BuildCurrentDecalList();
            if (allDecals == null)
            {
                return;
            }
            for (int i = 1; i < allDecals.Count; ++i)
            {
                if (projectSelection.Selection.Contains(allDecals[i]))
                {
                    var dm = allDecals[i];
                    allDecals[i]     = allDecals[i - 1];
                    allDecals[i - 1] = dm;
                }
            }
            ApplyDecalSortOrder(allDecals);
        }

        /// <summary>
        /// Mirrors the move down: it walks from the second-to-last entry back to the first and
        /// swaps each selected decal one place toward the end. Walking backwards lets adjacent
        /// selected decals shift as a block, and the last decal cannot move.
        /// </summary>
        private void ExecuteDecalMoveUp(object sender, ExecutedRoutedEventArgs e)
        {
            var allDecals = BuildCurrentDecalList();
            if (allDecals == null)
            {
                return;
            }
            for (int i = allDecals.Count - 2; i >= 0; --i)
            {
                if (projectSelection.Selection.Contains(allDecals[i]))
                {
                    var dm = allDecals[i];
                    allDecals[i] = allDecals[i + 1];
                    allDecals[i + 1] = dm;
                }
            }
            ApplyDecalSortOrder(allDecals);
        }

        /// <summary>
        /// Enabled whenever any decal data model is in the project selection. Only decals in the
        /// same model set as the first one are reordered.
        /// </summary>
        private void CanExecuteDecalMove(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = projectSelection.OfType<IDecalDataModel>().Any();
        }

        /// <summary>
        /// Requires SelectionViewModel to be a single decal view model, and exactly one decal in
        /// SelectedItems that has a material.
        /// </summary>
        private void CanExecuteDecalJumpToMaterial(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (this.SelectionContainsDecals())
            {
                List<DecalViewModel> decals = this.SelectedDecals().ToList();
                if (decals.Count == 1 && decals[0].HasMaterial)
                {
                    e.CanExecute = true;
                }
            }
        }

        private void ExecuteDecalJumpToMaterial(object sender, ExecutedRoutedEventArgs e)
        {
            // Rechecks the condition because the command can run without a fresh CanExecute query;
            // it then selects the decal's material in the animation selection.
            List<DecalViewModel> viewModels = this.SelectedDecals().ToList();
            if (viewModels.Count == 1 && viewModels[0].HasMaterial)
            {
                animationSelection.SetSelection(viewModels[0].DataModel.Material);
            }
        }

        private void CanExecuteDecalDeleteMaterial(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
            if (this.SelectionContainsDecals())
            {
                List<DecalViewModel> decals = this.SelectedDecals().ToList();
                if (decals.Count == 1 && decals[0].HasMaterial)
                {
                    e.CanExecute = true;
                }
            }
        }

        /// <summary>
        /// Applies the same one-decal-with-material rule before asking the view model to delete the
        /// decal's appearance.
        /// </summary>
        private void ExecuteDecalDeleteMaterial(object sender, ExecutedRoutedEventArgs e)
        {
            List<DecalViewModel> viewModels = this.SelectedDecals().ToList();
            if (viewModels.Count == 1 && viewModels[0].HasMaterial)
            {
                viewModels[0].DeleteAppearanceOnDecal();
            }
        }

        private void CanExecuteLoadDecalTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            // Video textures are excluded, so the command is off when any video texture is
            // selected, even alongside plain decals.
            e.CanExecute = projectSelection.OfType<IDecalDataModel>().Any() && !projectSelection.OfType<IVideoTextureDataModel>().Any();
        }

        private void ExecuteLoadDecalTexture(object sender, ExecutedRoutedEventArgs e)
        {
            // The cast to the concrete DecalDataModel returns null for other IDecalDataModel
            // implementations, and the handler then does nothing.
            var decal = projectSelection.FirstOrDefault(s => s is IDecalDataModel) as DecalDataModel;
            if (decal == null)
            {
                return;
            }

            string filename = AskUserForImageFile();
            if (filename == null)
            {
                return;
            }



            using (uiChanger.BeginCompositeCommand())
            {
                // The first delegate finds or builds the inventory texture on the long job; the
                // second receives that texture and applies it to the decal.
                longJobManager.RunLongJob(
                    delegate
                    {
                        return projectDocumentHelpers.FindOrBuildTexture(filename, true, TextureUsage.Color);
                    },
                    delegate(IInventoryTextureDataModel texture)
                    {
                        uiChanger.ChangeProperty(decal, "Texture", texture);
                        var viewContext = mainWindowController.FindVisibleViewportViewContext();
                        // If the image has alpha, the same texture also serves as the transparency
                        // texture with an embedded alpha mask; otherwise the mask type is cleared
                        // to None.
                        if (viewContext.GetService<IDecalHelpers>().DecalImageSupportsAlpha(filename))
                        {
                            uiChanger.ChangeProperty(decal, "DecalImageMaskType", DecalMaskType.EmbeddedAlphaMask);
                            uiChanger.ChangeProperty(decal, "TransparencyTexture", texture);
                        }
                        else
                        {
                            uiChanger.ChangeProperty(decal, "DecalImageMaskType", DecalMaskType.None);
                        }
                    });
            }

            // Queues a rebuild of the thumbnail for the active decal view model, which refreshes
            // the preview.
            if (documentViewModel.SelectionViewModel != null && documentViewModel.SelectionViewModel is DecalViewModel)
            {
                (documentViewModel.SelectionViewModel as DecalViewModel).QueueRebuildThumbnail(true);
            }
        }

        private void CanExecuteLoadDecalMaskTexture(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = projectSelection.OfType<IDecalDataModel>().Any();
        }

        /// <summary>
        /// Loads a mask image into the first selected DecalDataModel's transparency texture, using
        /// the same image picker as the colour texture.
        /// </summary>
        private void ExecuteLoadDecalMaskTexture(object sender, ExecutedRoutedEventArgs e)
        {
            var decal = projectSelection.FirstOrDefault(s => s is IDecalDataModel) as DecalDataModel;
            if (decal == null)
            {
                return;
            }

            string filename = AskUserForImageFile();
            if (filename == null)
            {
                return;
            }

            // With no mask yet, the built texture is assigned directly. Otherwise it replaces the
            // current mask only through inventory entries whose AssetHandle matches it.
            if (decal.TransparencyTexture == null)
            {
                using (uiChanger.BeginCompositeCommand())
                {
                    longJobManager.RunLongJob(
                        delegate
                        {
                            return projectDocumentHelpers.FindOrBuildTexture(filename, true, TextureUsage.Color);
                        },
                        delegate(IInventoryTextureDataModel texture)
                        {
                            uiChanger.ChangeProperty(decal, "TransparencyTexture", texture);
                        });
                }
            }
            else
            {
                // One job is run for each matching inventory entry. If no entry matches, the mask
                // is left unchanged, although the view model path below is still updated.
                foreach (IInventoryTextureDataModel texture in documentProvider.Project.Inventory.Textures)
                {
                    IAssetHandle handle = texture.AssetHandle;
                    if (decal.TransparencyTexture.AssetHandle == handle)
                    {
                        using (uiChanger.BeginCompositeCommand())
                        {
                            longJobManager.RunLongJob(
                                delegate
                                {
                                    return projectDocumentHelpers.FindOrBuildTexture(filename, true, TextureUsage.Color);
                                },
                                delegate(IInventoryTextureDataModel texture2)
                                {
                                    uiChanger.ChangeProperty(decal, "TransparencyTexture", texture2);
                                });
                        }
                    }
                }
            }

            if (documentViewModel.SelectionViewModel != null && documentViewModel.SelectionViewModel is DecalViewModel)
            {
                var decalViewModel = documentViewModel.SelectionViewModel as DecalViewModel;
                // The path is set and its change raised by hand, so the property panel shows the
                // chosen file even before the long job's callback has run.
                decalViewModel.DecalMaskImagePath = filename;
                decalViewModel.RaisePropertyChanged("DecalMaskImagePath");
            }
        }

        /// <summary>
        /// Delegates to the view model's own save command, for either a single decal or a
        /// multi-decal selection. It does nothing if the active view model is neither, even when
        /// CanExecute allowed it.
        /// </summary>
        private void ExecuteExportDecal(object sender, ExecutedRoutedEventArgs e)
        {
            if (documentViewModel.SelectionViewModel is DecalViewModel decalViewModel)
            {
                decalViewModel.SaveToFileCommand.Execute(decalViewModel);
            }
            else if (documentViewModel.SelectionViewModel is MultiDecalViewModel multiDecalViewModel)
            {
                multiDecalViewModel.SaveToFileCommand.Execute(multiDecalViewModel);
            }
        }

        /// <summary>
        /// Based on SelectedItems rather than SelectionViewModel, so it can be enabled when Execute
        /// finds neither kind of view model.
        /// </summary>
        private void CanExecuteExportDecal(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.SelectedDecals().Any();
        }

        /// <summary>
        /// Takes the decal view model from the command parameter, not from the selection, and
        /// refreshes its textures from their files.
        /// </summary>
        private void ExecuteRefreshDecalTextureFromDisk(object sender, ExecutedRoutedEventArgs e)
        {
            var decalViewModel = e.Parameter as DecalViewModel;
            if (decalViewModel == null)
            {
                return;
            }

            IInventoryTextureDataModel dataModelTexture = decalViewModel.DataModel.Texture;
            if (dataModelTexture == null)
            {
                return;
            }

            // Refreshes the inventory entry that has the decal texture's Guid, not the decal's own
            // reference, and stops at the first match.
            foreach (IInventoryTextureDataModel inventoryTexture in documentProvider.Project.Inventory.Textures)
            {
                if (inventoryTexture.Guid == dataModelTexture.Guid)
                {
                    textureManager.RefreshTextureFromDisk(inventoryTexture);
                    break;
                }
            }

            // The transparency texture is refreshed only if a mask exists. This loop tests the
            // main texture's Guid and, on the first match, refreshes the transparency texture
            // object itself.
            IInventoryTextureDataModel alphaDataModelTexture = decalViewModel.DataModel.TransparencyTexture;
            if (alphaDataModelTexture != null)
            {
                foreach (IInventoryTextureDataModel inventoryTexture in documentProvider.Project.Inventory.Textures)
                {
                    if (inventoryTexture.Guid == dataModelTexture.Guid)
                    {
                        textureManager.RefreshTextureFromDisk(alphaDataModelTexture);
                        break;
                    }
                }
            }


            // Runs even when no inventory entry matched, so the thumbnail is always queued for a
            // rebuild.
            decalViewModel.QueueRebuildThumbnail(true);
        }
        /// <summary>
        /// Creates an image-sequence video texture from a folder chosen by the user, with an FPS
        /// taken from a settings dialog.
        /// </summary>
        private void ExecuteNewImageSequenceVideoTexture(object sender, ExecutedRoutedEventArgs e)
        {
            string SelectedPath = "";
            float selectedFPS = 5f;
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            // The folder browser starts in the user's textures folder.
            fbd.SelectedPath = userFolders.TexturesFolder;
            if (fbd.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            SelectedPath = fbd.SelectedPath;
            ImageSequenceVideoTextureSetting ss = new ImageSequenceVideoTextureSetting();
            ImageSequenceVideoTextureSettingVM ss_VM = new ImageSequenceVideoTextureSettingVM();
            ss.DataContext = ss_VM;

            // ShowDialog returns a nullable bool. Only an explicit false cancels, so a null result
            // goes on with the FPS held by the settings view model.
            bool? dialogResult = ss.ShowDialog();
            if (dialogResult == false)
            {
                return;
            }

            // The default of 5 is always replaced by the view model's value once the dialog has
            // not been cancelled.
            selectedFPS = ss_VM.SelectedFPS;

            string[] decalSupportedExtensions = new string[] { ".psd", ".bmp", ".dds", ".gif", ".hdr", ".jpeg", ".jpg", ".png", ".exr", ".tga", ".tiff", ".tif", ".sgi", ".rgb", ".rgba", ".bw"
                        };
            // Extensions are compared ignoring case, so upper-case extensions such as ".PNG"
            // count as frames. A folder with no matching file shows a notice and creates nothing.
            if (Directory.GetFiles(SelectedPath).Where(file => decalSupportedExtensions.Contains(Path.GetExtension(file), StringComparer.OrdinalIgnoreCase)).ToArray().Length == 0)
            {
                TextMessageBox.Show(NodePropertiesResource.DVT_Zero_Frames_Notif, NotificationButtons.Ok, NotificationTypes.AssetLoadingError);
                return;
            }

            // Directory.GetFiles reads only the top level of the folder, so images in subfolders
            // do not count toward the frame check. A null name is passed for the new texture.
            objectCreationManager.CreateImageSequenceVideoTexture(SelectedPath, selectedFPS, null);

        }
        private void ExecuteNewVideoTexture(object sender, ExecutedRoutedEventArgs e)
        {
            //Select path
            string selectedVideoPath = "";
            // The open dialog comes from the file dialog manager and is shown owned by its Win32
            // window.
            System.Windows.Forms.OpenFileDialog ofd = fileDialogManager.OpenVideoFileDialog;
            if (ofd.ShowDialog(fileDialogManager.Win32Window) != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            selectedVideoPath = ofd.FileName;
            string[] allowedExtensions = { ".mp4", ".avi" };
            // This check is case-sensitive, so a file named clip.MP4 is rejected with the
            // invalid-format notice.
            if (!allowedExtensions.Contains(Path.GetExtension(selectedVideoPath)))
            {
                TextMessageBox.Show(NodePropertiesResource.DCL_Format_Invalid, NotificationButtons.Ok, NotificationTypes.AssetInformation);
                return;
            }

            objectCreationManager.CreateVideoTexture(selectedVideoPath, null);

        }

        /// <summary>
        /// Writes the list position of each decal back as its SortIndex, inside one composite
        /// command. Only changed values are written: after the swap [B(1),A(0)], B is set to 0 and
        /// A to 1, while unmoved decals create no change.
        /// </summary>
        private void ApplyDecalSortOrder(List<IDecalDataModel> allDecals)
        {
            using (uiChanger.BeginCompositeCommand())
            {
                for (int i = 0; i < allDecals.Count; ++i)
                {
                    if (allDecals[i].SortIndex != i)
                    {
                        uiChanger.ChangeProperty(allDecals[i], "SortIndex", i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the decals of the model set that owns the first selected decal, sorted by
        /// SortIndex. It returns null when no decal is selected or the owner is not a model set.
        /// </summary>
        private List<IDecalDataModel> BuildCurrentDecalList()
        {
            var d = projectSelection.FirstOrDefault(s => s is IDecalDataModel);
            if (d == null)
            {
                return null;
            }
            var modelSet = documentProvider.Project.WhoOwns(d) as IModelSetDataModel;
            if (modelSet == null)
            {
                return null;
            }
            var result = modelSet.Decals.ToList();
            // List.Sort is not stable, so decals with equal SortIndex may come out in either
            // order; ApplyDecalSortOrder then gives them distinct indices.
            result.Sort((IDecalDataModel d1, IDecalDataModel d2) => Math.Sign(d1.SortIndex - d2.SortIndex));
            return result;
        }

        /// <summary>
        /// Tests only the single active view model, not the multi-selection in SelectedItems.
        /// </summary>
        private bool SelectionContainsDecals()
        {
            return documentViewModel.SelectionViewModel is DecalViewModel;
        }

        /// <summary>
        /// Returns an empty sequence when SelectedItems is null, so callers can use Any and ToList
        /// without a null check.
        /// </summary>
        private IEnumerable<DecalViewModel> SelectedDecals()
        {
            if (documentViewModel.SelectedItems == null)
            {
                return Enumerable.Empty<DecalViewModel>();
            }
            return documentViewModel.SelectedItems.OfType<DecalViewModel>();
        }

        /// <summary>
        /// Returns the chosen image path, or null if the dialog is not confirmed. The dialog comes
        /// from the file dialog manager, and setting InitialDirectory to the chosen file's folder
        /// makes its next opening start there.
        /// </summary>
        private string AskUserForImageFile()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = fileDialogManager.OpenTextureFileDialog;
            if (openFileDialog.ShowDialog(fileDialogManager.Win32Window) == System.Windows.Forms.DialogResult.OK)
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(openFileDialog.FileName);
                return openFileDialog.FileName;
            }
            return null;
        }
    }
}
