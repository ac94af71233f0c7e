/*
 * Lets each parameter of a generic material be modulated by a texture from the material's texture
 * list, and keeps the material node's texture views in step with that list. Assigning, loading,
 * saving or removing a texture clones the material, edits the matching parameter item, and commits
 * the material, the texture operations list and the texture references through the UI changer
 * inside one composite command, so each edit is a single undo step. Changes to the data model and
 * to its texture collection come back through DataModelMaterialNodePropertyChanged, which moves to
 * the dispatcher thread and rebuilds the texture view models. UpdateTextureViewModels keeps one
 * GenericTextureViewModel per textured parameter and mirrors additions and removals into the
 * texture bank once BuildUi has produced the property panel. File loads and saves run as long
 * jobs, and the texture is assigned in the job's completion callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Input;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.Graphics.Direct3DWrapper;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using IContext = Daldarix.ObjectPanarchy.Panarchy.IContext;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
    /// <summary>
    /// Material node of a generic (MDL) material. Its parameters are edited through the generic
    /// user material view model; each parameter can be modulated by a texture of the material's
    /// texture list, which the parameter names by its texture reference and whose operations are
    /// kept under the parameter's name.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class GenericMaterialViewModel : BaseMaterialViewModel
    {
        /// <summary>
        /// Static logger; in this class it records only the message of a failed texture save.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger();

        private readonly IImageManager imageManager;
        private readonly INotifications notifications;
        /// <summary>
        /// Backing field of SelectedTexture; UpdateTextureViewModels clears it when the selected
        /// view model is dropped.
        /// </summary>
        private GenericTextureViewModel selectedTexture;
        /// <summary>
        /// Reentrancy guard held for the whole copy in SyncTextureTiling, so a nested call made
        /// during the copy returns at once instead of recursing.
        /// </summary>
        private bool synchingTextureParameters;
        /// <summary>
        /// Created on first read of ApplyCachedTextureCommand and reused afterwards.
        /// </summary>
        private RelayCommand applyCachedTextureCommand;

        /// <summary>
        /// The texture dropped on the viewport, waiting for the user to pick the parameter it goes
        /// to in the texture selector.
        /// </summary>
        public IInventoryTextureDataModel _cachedTextureSelectorTexture;

        /// <summary>
        /// Every service except the image manager and notifications is passed on to the base class.
        /// </summary>
        public GenericMaterialViewModel(IUiChanger changer, IProjectPackageDataStoreProvider projectPackageDataStoreProvider, ICurrentViewportContextProvider currentViewportContextProvider, IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue, IUserSettings userSettings, IUiPositionChanger positionChanger, IAnimationAssetAccessor animationAssetAccessor, IDeveloperSettings developerSettings, IComposerProductSettings composerProductSettings, ILongJobManager longJobManager,
            IFileDialogManager fileDialogManager, IMaterialFileOperator materialFileOperator, IUserFolders userFolders, IMainWindowController mainWindowController, IThumbnailBuilder<IBaseDataModel> thumbnailBuilder, IAnimationDataProvider animationDataProvider, IMainWindowViewModel currentViewportProvider, IClipboardManager clipboardManager, IContext context, IProjectDocumentHelpers projectDocumentHelpers, DocumentViewModel documentViewModel, IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
            IImageManager imageManager, INotifications notifications)
            : base(changer, projectPackageDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, positionChanger, animationAssetAccessor, developerSettings, composerProductSettings, longJobManager,
                fileDialogManager, materialFileOperator, userFolders, mainWindowController, thumbnailBuilder, animationDataProvider, currentViewportProvider, clipboardManager, context, projectDocumentHelpers, documentViewModel, projectAssetAcquisitionManager)
        {
            this.imageManager = imageManager;
            this.notifications = notifications;
            // The parameter editor comes from the context, and it must exist before DataModel is
            // set, because the DataModel setter hands the material on to it.
            GenericUserMaterialViewModel = context.Get<GenericUserMaterialViewModel>();
        }

        public override IInventoryMaterialDataModel DataModel
        {
            set
            {
                // The base value is set first so that the DataModel getter used on the next lines
                // already returns the new material.
                base.DataModel = value;
                GenericUserMaterialViewModel.DataModel = value;
                DataModel.PropertyChanged += DataModelMaterialNodePropertyChanged;
                // Collection changes are turned into a Textures property change, so the same
                // switch case in DataModelMaterialNodePropertyChanged rebuilds the texture view
                // models.
                DataModel.Textures.CollectionChanged += (sender, e) => DataModelMaterialNodePropertyChanged(sender, new PropertyChangedEventArgs(nameof(DataModel.Textures)));
                // Builds the view models for the textures the material already has, since no
                // change event will report them.
                UpdateTextureViewModels();
            }
        }

        /// <summary>
        /// Edits the material's parameters; its control content is the material's property panel.
        /// </summary>
        public GenericUserMaterialViewModel GenericUserMaterialViewModel { get; }

        /// <summary>
        /// One texture view model per parameter that a texture of the material modulates.
        /// </summary>
        public ObservableCollection<GenericTextureViewModel> TextureViewModels { get; } = new ObservableCollection<GenericTextureViewModel>();

        /// <summary>
        /// The texture whose tab is open in the texture bank.
        /// </summary>
        public GenericTextureViewModel SelectedTexture
        {
            get { return selectedTexture; }
            set
            {
                selectedTexture = value;
                RaiseThisPropertyChanged(nameof(SelectedTexture));
            }
        }

        /// <summary>
        /// Always true for this node.
        /// </summary>
        public bool IsSingleSelection => true;

        /// <summary>
        /// True as soon as one parameter has a texture view model; UpdateTextureViewModels raises
        /// its change after every rebuild.
        /// </summary>
        public override bool IsTextured => TextureViewModels.Any();

        /// <summary>
        /// Builds the property panel and puts a tab in its texture bank for each texture.
        /// </summary>
        public void BuildUi()
        {
            // The panel is built first because the texture bank tabs go into its ControlContent.
            // View models created before this call got no tab, since UpdateTextureViewModels adds
            // tabs only once ControlContent exists, so they get one here.
            GenericUserMaterialViewModel.BuildUi(this);
            foreach (var textureViewModel in TextureViewModels)
            {
                AddTextureBank(textureViewModel);
            }
        }

        /// <summary>
        /// Loads the image file as a texture and lets it modulate the parameter; the file is read
        /// off the UI thread.
        /// </summary>
        public void LoadGenTexture(string parameterName, string file)
        {
            // Throws when called off the dispatcher thread; without a dispatcher the check is
            // skipped.
            Dispatcher?.VerifyAccess();

            // The first delegate runs as the job and finds or builds the texture; the second
            // receives it and assigns it, passing the file so that it becomes the parameter's
            // image path.
            _longJobManager.RunLongJob(
                () => _projectDocumentHelpers.FindOrBuildTexture(file, true),
                texture => AssignTexture(parameterName, texture, file));
        }

        /// <summary>
        /// Takes the texture off the parameter, as one undo step. A texture no other parameter
        /// uses leaves the material's texture list.
        /// </summary>
        public void RemoveGenTexture(string parameterName)
        {
            Dispatcher?.VerifyAccess();

            // The clone is edited so the live material stays untouched until the changer commits
            // the new one as an undoable change.
            var material = (IGenericUserMaterial)DataModel.Material.Clone();
            var parameterItem = material.MaterialParameterItemList.FirstOrDefault(p => p.ParameterName == parameterName);
            if (parameterItem == null)
            {
                // An unknown parameter name leaves the material unchanged.
                return;
            }

            // The texture is looked up before the reference is cleared, because FindTexture reads
            // that reference.
            var texture = FindTexture(parameterItem);
            parameterItem.TextureReferenceGuid = Guid.Empty;
            // Only ModulatedParameter survives. The reference guid inside the texture info has to
            // go as well, since FindTexture falls back to it when TextureReferenceGuid is empty.
            if (parameterItem.ParameterValue is SimpleTextureInfo textureInfo)
            {
                parameterItem.ParameterValue = new SimpleTextureInfo { ModulatedParameter = textureInfo.ModulatedParameter };
            }

            // Drops this parameter's texture operations; those of the other parameters are kept.
            var textureOperationsList = DataModel.TextureOperationsList.Where(t => t.ParameterName != parameterName).ToList();

            using (changer.BeginCompositeCommand())
            {
                changer.ChangeProperty(DataModel, nameof(DataModel.Material), material);
                changer.ChangeProperty(DataModel, nameof(DataModel.TextureOperationsList), textureOperationsList);
                // The test runs against the edited clone, so the removed parameter no longer
                // counts. For example, if two parameters share texture T and one is cleared, T
                // stays in the list; it leaves only when no parameter still finds it.
                if (texture != null && !material.MaterialParameterItemList.Any(p => FindTexture(p) == texture))
                {
                    changer.RemoveReference(DataModel, nameof(DataModel.Textures), texture);
                }
            }
        }

        /// <summary>
        /// Saves the texture's image to the file and lets the saved file modulate the parameter
        /// from then on.
        /// </summary>
        public void SaveGenTexture(string file, GenericTextureViewModel textureViewModel)
        {
            // May acquire the texture synchronously on the UI thread when it is not loaded yet.
            ITextureWrapper textureWrapper = GetTextureWrapper(textureViewModel.DataModel);
            if (textureWrapper == null)
            {
                notifications.Show(ApplicationLayerResource.MVM_Failed_to_save_texture_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
                return;
            }

            // The image and the parameter name are read on the UI thread before the job starts;
            // the job and its callbacks use these copies.
            var image = textureWrapper.AssetImage;
            string parameterName = textureViewModel.MappedParameterItem.ParameterName;
            _longJobManager.RunLongJob(
                delegate
                {
                    // The image is written at quality 1 with progress discarded, and the written
                    // file is then found or built as a texture.
                    imageManager.SaveImage(image, file, 1f, new DummyProgressState());
                    return _projectDocumentHelpers.FindOrBuildTexture(file, true);
                },
                delegate (IInventoryTextureDataModel newTexture)
                {
                    // Passing the file makes the saved image the parameter's image path.
                    AssignTexture(parameterName, newTexture, file);
                },
                delegate (Exception exception)
                {
                    // On failure nothing is assigned; the error is logged and the notification
                    // shows only the file name, not the full path.
                    Log.Error(exception.Message);
                    notifications.Show(string.Format(ApplicationLayerResource.MVM_Error_saving_texture_Notification, Path.GetFileName(file)), NotificationButtons.OK, NotificationTypes.GenericError);
                });
        }

        /// <summary>
        /// The loaded texture of the data model; a texture not loaded yet is acquired first.
        /// </summary>
        public ITextureWrapper GetTextureWrapper(IInventoryTextureDataModel texture)
        {
            Dispatcher?.VerifyAccess();

            // The accessor is asked first; acquisition runs only on a miss, then the lookup is
            // repeated. The result can still be null, which SaveGenTexture reports as a failed
            // save.
            ITextureWrapper asset = animationAssetAccessor.GetAsset(texture) as ITextureWrapper;
            if (asset == null)
            {
                _projectAssetAcquisitionManager.AcquireRelevantAssets(texture, true, null, new DummyProgressState());
                asset = animationAssetAccessor.GetAsset(texture) as ITextureWrapper;
            }
            return asset;
        }

        public void SelectTextureTab(GenericTextureViewModel textureViewModel)
        {
            // Before BuildUi there is no panel, so there is no tab to select.
            if (GenericUserMaterialViewModel.ControlContent != null)
            {
                MaterialUiGenerator.SelectTextureBank(GenericUserMaterialViewModel.ControlContent, textureViewModel);
            }
        }

        /// <summary>
        /// Puts the texture dropped on the viewport on the parameter the selector's button names,
        /// then closes the selector.
        /// </summary>
        public ICommand ApplyCachedTextureCommand
        {
            get
            {
                // The command parameter is the parameter name carried by the selector's button.
                return applyCachedTextureCommand ?? (applyCachedTextureCommand = new RelayCommand(param =>
                {
                    // With no cached texture nothing is assigned, but the selector still closes.
                    if (_cachedTextureSelectorTexture != null)
                    {
                        // No image path is passed, so the parameter keeps its previous image path.
                        AssignTexture((string)param, _cachedTextureSelectorTexture);
                    }
                    IsTextureSelectorPopupOpen = false;
                }));
            }
        }

        /// <summary>
        /// Copies the tiling of the source, or of the selected texture, onto the other textures
        /// while tiling is linked.
        /// </summary>
        public override void SyncTextureTiling(TextureViewModel sourceTexture)
        {
            // A null source falls back to the open tab's texture.
            sourceTexture = sourceTexture ?? SelectedTexture;
            // Returns when a sync is already running, when there is no source, or when tiling is
            // not linked.
            if (synchingTextureParameters || sourceTexture == null || !LinkTiling)
            {
                return;
            }

            synchingTextureParameters = true;
            try
            {
                foreach (var textureViewModel in TextureViewModels.Where(t => t != sourceTexture))
                {
                    textureViewModel.CopyShiftAndTiling(sourceTexture);
                }
            }
            finally
            {
                // The flag is reset even when a copy throws, so later syncs are not blocked.
                synchingTextureParameters = false;
            }
        }

        public override void DataModelMaterialNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Calls from other threads are queued on the dispatcher and handled later, in order,
            // on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedDelegate(DataModelMaterialNodePropertyChanged), sender, e);
                return;
            }

            switch (e.PropertyName)
            {
                // Changes to the node type, the texture list or the texture operations all lead to
                // a full reconciliation of the texture view models.
                case NODE_TYPE_NAME:
                case nameof(IInventoryMaterialDataModel.Textures):
                case nameof(IInventoryMaterialDataModel.TextureOperationsList):
                    UpdateTextureViewModels();
                    break;
                case nameof(IInventoryMaterialDataModel.LinkTiling):
                    RaisePropertyChanged(nameof(LinkTiling));
                    break;
                case "Animations":
                    DetermineIsAnimated();
                    break;
            }
        }

        /// <summary>
        /// The parameter takes the texture, as one undo step: the texture joins the material's
        /// texture list, the parameter references it and gets texture operations of its own.
        /// </summary>
        private void AssignTexture(string parameterName, IInventoryTextureDataModel texture, string imagePath = null)
        {
            // Works on a clone, as RemoveGenTexture does, so that the new material is committed as
            // one undoable change.
            var material = (IGenericUserMaterial)DataModel.Material.Clone();
            var parameterItem = material.MaterialParameterItemList.FirstOrDefault(p => p.ParameterName == parameterName);
            // An unknown parameter, or a null texture from a load, leaves everything unchanged.
            if (parameterItem == null || texture == null)
            {
                return;
            }

            // Both the reference and the texture info's reference guid are set, so FindTexture
            // finds the texture through either one.
            parameterItem.TextureReferenceGuid = texture.Guid;
            if (parameterItem.ParameterValue is SimpleTextureInfo textureInfo)
            {
                // The image falls back to the previous one when no path is given, and
                // ModulatedParameter defaults to the parameter's own name.
                parameterItem.ParameterValue = new SimpleTextureInfo
                {
                    Image = imagePath ?? textureInfo.Image,
                    Active = true,
                    RefInventoryTextureGuid = texture.Guid,
                    ModulatedParameter = textureInfo.ModulatedParameter ?? parameterName
                };
            }

            // An existing entry for the parameter is kept, so reassigning a texture keeps its
            // operations; only a missing entry is added.
            var textureOperationsList = DataModel.TextureOperationsList.ToList();
            if (!textureOperationsList.Any(t => t.ParameterName == parameterName))
            {
                textureOperationsList.Add(new TextureOperations { ParameterName = parameterName });
            }

            using (changer.BeginCompositeCommand())
            {
                // The texture enters the list once, even when several parameters share it.
                if (!DataModel.Textures.Contains(texture))
                {
                    changer.AddReference(DataModel, nameof(DataModel.Textures), texture);
                }
                changer.ChangeProperty(DataModel, nameof(DataModel.TextureOperationsList), textureOperationsList);
                changer.ChangeProperty(DataModel, nameof(DataModel.Material), material);
            }

            EnsureRelevantPartsAreAtLeastBoxMapped();
        }

        private IInventoryTextureDataModel FindTexture(MaterialParameterItem parameterItem)
        {
            Guid textureGuid = parameterItem.TextureReferenceGuid;
            // TextureReferenceGuid wins; the texture info's reference guid is used only when that
            // one is empty.
            if (textureGuid == Guid.Empty && parameterItem.ParameterValue is SimpleTextureInfo textureInfo)
            {
                textureGuid = textureInfo.RefInventoryTextureGuid;
            }
            // Null when both guids are empty or when no texture of the material's list has that
            // guid.
            return textureGuid == Guid.Empty ? null : DataModel.Textures.FirstOrDefault(t => t.Guid == textureGuid);
        }

        /// <summary>
        /// Keeps one texture view model per textured parameter: view models of parameters that
        /// lost or changed their texture are dropped, new ones are added, and the texture bank of
        /// the property panel follows.
        /// </summary>
        private void UpdateTextureViewModels()
        {
            Dispatcher?.VerifyAccess();

            // A material that is not a generic user material gives an empty list, so every texture
            // view model is removed.
            var material = DataModel.Material as IGenericUserMaterial;
            var textured = (material?.MaterialParameterItemList ?? new List<MaterialParameterItem>())
                               .Select(p => (Item: p, Texture: FindTexture(p)))
                               .Where(p => p.Texture != null)
                               .ToList();

            // Loops over a copy because items are removed from the collection during the loop.
            foreach (var textureViewModel in TextureViewModels.ToList())
            {
                // A view model stays only if its parameter still has the same texture; when the
                // texture changed, the view model is dropped here and a new one is built in the
                // loop below.
                if (!textured.Any(p => p.Item.ParameterName == textureViewModel.MappedParameterItem.ParameterName && p.Texture == textureViewModel.DataModel))
                {
                    TextureViewModels.Remove(textureViewModel);
                    textureViewModel.Dispose();
                    if (GenericUserMaterialViewModel.ControlContent != null)
                    {
                        MaterialUiGenerator.RemoveTextureBank(GenericUserMaterialViewModel.ControlContent, textureViewModel.MappedParameterItem.ParameterName);
                    }
                    if (SelectedTexture == textureViewModel)
                    {
                        // Cleared so SelectedTexture does not keep a disposed view model.
                        SelectedTexture = null;
                    }
                }
            }

            foreach (var parameter in textured)
            {
                // Parameters whose view model survived the first loop are skipped.
                if (TextureViewModels.Any(t => t.MappedParameterItem.ParameterName == parameter.Item.ParameterName))
                {
                    continue;
                }

                var textureViewModel = new GenericTextureViewModel(changer, projectPackageDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings,
                    animationAssetAccessor, positionChanger, developerSettings, _fileDialogManager, ProductSettings, parameter.Item)
                {
                    MaterialDataModel = DataModel,
                    Material = this
                };
                textureViewModel.DataModel = parameter.Texture;
                // With linked tiling, a new texture copies shift and tiling from the first
                // existing one; for example, if linked textures are tiled 2 by 2, the new one also
                // starts at 2 by 2.
                if (LinkTiling && TextureViewModels.Any())
                {
                    textureViewModel.CopyShiftAndTiling(TextureViewModels.First());
                }
                TextureViewModels.Add(textureViewModel);
                textureViewModel.QueueRebuildThumbnail(false);

                // The tab is added now only if the panel exists; otherwise BuildUi adds it later.
                if (GenericUserMaterialViewModel.ControlContent != null)
                {
                    AddTextureBank(textureViewModel);
                }
            }

            RaisePropertyChanged(nameof(IsTextured));
        }

        /// <summary>
        /// Adds the texture's tab to the texture bank and hands the texture to the parameter's
        /// add-texture button, which only non-uniform parameters have.
        /// </summary>
        private void AddTextureBank(GenericTextureViewModel textureViewModel)
        {
            var control = GenericUserMaterialViewModel.ControlContent;
            string parameterName = textureViewModel.MappedParameterItem.ParameterName;
            // The label is the attribute's display name, and the parameter name when there is no
            // definition, no attribute or no display name.
            var attributes = DataModel.MaterialDefinitionInfo()?.GenericMaterialAttributeSet?.Attributes;
            string displayName = attributes != null && attributes.TryGetValue(parameterName, out var attribute)
                ? attribute.DisplayName ?? parameterName
                : parameterName;

            MaterialUiGenerator.AddTextureBank(control, textureViewModel, displayName);
            // The button is looked up by the parameter's name; when none is found, the texture
            // gets only its tab.
            if (control.FindName(parameterName) is Button)
            {
                MaterialUiGenerator.HookUpButton(control, parameterName, textureViewModel);
            }
        }
    }
}
