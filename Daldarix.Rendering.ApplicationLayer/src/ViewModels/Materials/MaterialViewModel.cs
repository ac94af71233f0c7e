/*
 * Backs the editing panel for one inventory material. It mirrors an IInventoryMaterialDataModel
 * into bindable properties: the material type picker, a per-type user material view model, and
 * seven texture slots. Assigning DataModel subscribes to the model's PropertyChanged and rebuilds
 * everything; later model changes arrive through DataModelMaterialNodePropertyChanged, which
 * refreshes only the part named by the event. Writes from the view go back through
 * changer.ChangeProperty, and texture loads and saves run their file work through the long job
 * manager before assigning the result the same way. Most members verify Dispatcher access, so
 * callers are expected to be on the dispatcher thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.Base.General;
using Daldarix.Common.DataModel.Asset;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.DataModel.Manage;
using Daldarix.Common.DataModel.Project;
using Daldarix.Common.DataModel.ViewModels;
using Daldarix.Common.Graphics.Interfaces.Asset;
using Daldarix.Common.Graphics.Material;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Asset;
using Daldarix.Common.Interfaces.Framework;
using Daldarix.Common.Interfaces.Image;
using Daldarix.Common.Interfaces.Progress;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Interfaces.Threading;
using Daldarix.Common.Interfaces.UI;
using Daldarix.Common.Interfaces.ViewModels;
using System.Diagnostics.CodeAnalysis;
using Daldarix.Exchange.Imaging.Types;
using Daldarix.LocalizationResources.ApplicationLayerResources;
using Daldarix.LocalizationResources.CommonResources;
using Daldarix.LocalizationResources.MaterialResources;
using Daldarix.LocalizationResources.NodePropertiesResources;
using Daldarix.Presentation.BasicControls;
using Daldarix.Rendering.ApplicationLayer.Controllers;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Comparer;
using Daldarix.Rendering.ApplicationLayer.ViewModels.Nodes;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using Daldarix.ObjectPanarchy.Panarchy;
using Daldarix.Common.Base.Types;
using IContext = Daldarix.ObjectPanarchy.Panarchy.IContext;
using Path = System.IO.Path;
using Daldarix.Common.Project.Nodes;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
    /// <summary>
    /// View model for a single material. It is paired with the property-changed handler at the end
    /// of the class, which keeps its texture view models, selected type and user material view
    /// model in step with the data model.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class MaterialViewModel : BaseMaterialViewModel, IMaterialViewModel
    {
        /// <summary>
        /// Material types offered in the picker. It is built once in the constructor from
        /// GetSupportedMaterialTypes, and afterwards only IsMultiLayerMaterialLayer adds or removes
        /// its multi-layer entry. Lookups match on the CLR type, and some types appear twice (flat
        /// and emissive color, glass and gem), told apart by ParamCheck.
        /// </summary>
        private readonly List<MaterialType> materialTypes;

        private readonly IImageManager imageManager;

        private readonly INotifications notifications;

        /// <summary>
        /// Currently selected entry, normally an item of materialTypes. When no entry matches the
        /// material, it is an ad hoc MaterialType built from the material itself. It stays null
        /// until UpdateSelectedMaterialType finds a material.
        /// </summary>
        private MaterialType materialType;

        /// <summary>
        /// Editor for the type-specific parameters. It is a UserMultiLayerMaterialViewModel for
        /// multi-layer materials and a UserMaterialViewModel otherwise. Its PropertyChanged is
        /// hooked and unhooked only by UpdateMaterialViewModel.
        /// </summary>
        private BaseUserMaterialViewModel userMaterialViewModel;

        /// <summary>
        /// When true, this view model edits a layer inside a multi-layer material, and the
        /// multi-layer type is taken out of materialTypes.
        /// </summary>
        private bool isMultiLayerMaterialLayer;

        /// <summary>
        /// One view model per texture slot, each null while the data model has no texture in that
        /// slot. They are rebuilt by the matching Update*Map method whenever the slot changes.
        /// </summary>
        private TextureViewModel diffuseMap;

        private TextureViewModel specularMap;

        private TextureViewModel metallicMap;

        private TextureViewModel roughnessMap;

        private TextureViewModel transparencyMap;

        private TextureViewModel bumpMap;
        
        private TextureViewModel anisotropicMap;

        /// <summary>
        /// Selected texture tab. The indices used throughout are 0 diffuse, 1 specular, 2 metallic,
        /// 3 roughness, 4 transparency, 5 anisotropic and 6 bump.
        /// </summary>
        private int currentTextureTabIndex;

        /// <summary>
        /// Reentrancy guard for SyncTextureTiling. It is true only while one sync is copying shift
        /// and tiling to the other maps, so nested calls made during that copy return at once.
        /// </summary>
        private bool synchingTextureParameters;
        /// <summary>
        /// Created lazily by LoadTextureCommand on first access and reused after that.
        /// </summary>
        private RelayCommand<string> loadTextureCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="MaterialViewModel" /> class.
        /// </summary>
        public MaterialViewModel(
            IUiChanger changer,
            IProjectDocumentHelpers projectDocumentHelpers,
            ILongJobManager longJobManager,
            IFileDialogManager fileDialogManager,
            IMaterialFileOperator materialFileOperator,
            IMainWindowController mainWindowController,
            IUserFolders userFolders,
            IMainWindowViewModel currentViewportProvider,
            IUserSettings userSettings,
            IComposerProductSettings productSettings,
            IClipboardManager clipboardManager,
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            ICurrentViewportContextProvider currentViewportContextProvider,
            IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
            IUiPositionChanger positionChanger,
            IAnimationAssetAccessor animationAssetAccessor,
            IAnimationDataProvider animationDataProvider,
            IDeveloperSettings developerSettings,
            DocumentViewModel documentViewModel,
            IImageManager imageManager,
            IProjectAssetAcquisitionManager projectAssetAcquisitionManager,
            INotifications notifications,
            IThumbnailBuilder<IBaseDataModel> thumbnailBuilder,
            IContext context)
            : base(
                changer,
                projectDataStoreProvider,
                currentViewportContextProvider,
                nodeThumbnailQueue,
                userSettings,
                positionChanger,
                animationAssetAccessor,
                developerSettings,
                productSettings,
                longJobManager,
                fileDialogManager,
                materialFileOperator,
                userFolders,
                mainWindowController,
                thumbnailBuilder,
                animationDataProvider,
                currentViewportProvider,
                clipboardManager,
                context,
                projectDocumentHelpers,
                documentViewModel,
                projectAssetAcquisitionManager)
        {
            // The image manager is used only when saving a texture, and the notifications service
            // only to report save failures.
            this.imageManager = imageManager;
            this.notifications = notifications;

            // This runs after the base constructor, so ProductSettings and userSettings are
            // already available to the filter. isMultiLayerMaterialLayer is still false here, so
            // the multi-layer type is filtered out only by product settings at this point.
            materialTypes = new List<MaterialType>(GetSupportedMaterialTypes());
        }

        /// <summary>
        /// Only the setter is overridden; the getter comes from the base. Replacing the model
        /// rebuilds every derived piece of state in dependency order.
        /// </summary>
        public override IInventoryMaterialDataModel DataModel
        {
            set
            {
                // Detach from the outgoing model before the base setter replaces it. Otherwise the
                // old model would keep calling into this view model and driving updates for a
                // model no longer shown.
                if (DataModel != null)
                {
                    DataModel.PropertyChanged -= DataModelMaterialNodePropertyChanged;

                    if (DataModel.Animations != null)
                    {
                        DataModel.Animations.CollectionChanged -= DataModelAnimationsCollectionChanged;
                    }
                }

                // The base setter must run between the unsubscribe and the subscribe, because
                // DataModel switches from the old model to the new one at this point.
                base.DataModel = value;

                if (DataModel != null)
                {
                    DataModel.PropertyChanged += DataModelMaterialNodePropertyChanged;

                    if (DataModel.Animations != null)
                    {
                        DataModel.Animations.CollectionChanged += DataModelAnimationsCollectionChanged;
                    }
                }

                // The type must be selected before UpdateMaterialViewModel, which reads
                // MaterialType.Type to choose between the multi-layer and the single user material
                // view model. The map updates run in fixed order, and each one takes linked tiling
                // from whatever map view model FindAnyTextureViewModel finds first.
                DetermineIsAnimated();
                UpdateSelectedMaterialType();
                UpdateMaterialViewModel();
                UpdateDiffuseMap();
                UpdateSpecularMap();
                UpdateMetallicMap();
                UpdateRoughnessMap();
                UpdateTransparencyMap();
                UpdateBumpMap();
                UpdateAnisotropicMap();

                // A material without a diffuse slot would otherwise leave the panel on a tab it
                // cannot use, so the specular tab (index 1) is selected instead.
                if (!CanUseDiffuseMap)
                {
                    CurrentTextureTabIndex = 1;
                }

                UpdateTextureMapping();
            }
        }

        /// <summary>
        /// Constant true, so the view treats this view model as editing exactly one material.
        /// </summary>
        public bool IsSingleSelection => true;

        /// <summary>
        /// Whether the remove button applies to the tab in view. It follows the same index order as
        /// SyncTextureTiling. Example: tab 3 with a material whose CanUseRoughnessMap is false
        /// gives false, and any index outside 0–6 also gives false.
        /// </summary>
        public bool RemoveTextureEnabled
        {
            get
            {
                switch (CurrentTextureTabIndex)
                {
                    case 0:
                        return CanUseDiffuseMap;
                    case 1:
                        return CanUseSpecularMap;
                    case 2:
                        return CanUseMetallicMap;
                    case 3:
                        return CanUseRoughnessMap;
                    case 4:
                        return CanUseTransparencyMap;
                    case 5:
                        return CanUseAnisotropicMap;
                    case 6:
                        return CanUseBumpMap;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Set as a side effect of reading IsMaterialEnabled. It holds the reason the material
        /// cannot be edited, and keeps its last value once the material becomes supported again.
        /// </summary>
        public string UnsupportedMaterialText { get; set; }

        /// <summary>
        /// Label for the roughness tab. A PbrMaterial using the SpecularGlossiness workflow shows
        /// the glossiness label; every other PBR workflow and every non-PBR material shows
        /// roughness. It is re-raised when the material node changes.
        /// </summary>
        public string RoughnessTextureTabName
        {
            get
            {
                if (DataModel.Material is PbrMaterial)
                {
                    if (((PbrMaterial)DataModel.Material).Workflow != PbrMaterial.WorkflowEnum.SpecularGlossiness)
                    {
                        return MaterialResource.M_Roughness;
                    }
                    return MaterialResource.M_Glossiness;
                }
                return MaterialResource.M_Roughness;
            }
        }

        /// <summary>
        /// Looks up the material's class in materialTypes by type only, taking the first entry for
        /// that type. A found entry returns its IsSupported value, and an unsupported one sets the
        /// unsupported text. A null material or a class not in the list sets the unrecognized text
        /// and returns false.
        /// </summary>
        public bool IsMaterialEnabled
        {
            get
            {
                if (DataModel.Material != null)
                {
                    MaterialType foundMaterialType =
                        materialTypes.Find(m => m.Type == DataModel.Material.GetType());

                    if (foundMaterialType != null)
                    {
                        if (!foundMaterialType.IsSupported)
                        {
                            UnsupportedMaterialText =
                                ApplicationLayerResource.MVM_Appearance_is_not_supported_UnsupportedMaterialText;
                        }
                        return foundMaterialType.IsSupported;
                    }
                }

                UnsupportedMaterialText =
                    ApplicationLayerResource.MVM_Unrecognized_Appearance_UnsupportedMaterialText;
                return false;
            }
        }

        public List<MaterialType> MaterialTypes
        {
            get { return materialTypes; }
        }

        /// <summary>
        /// Getter and setter both require the dispatcher thread. The getter selects a type lazily
        /// when none is set yet, and it can still return null when the data model has no material.
        /// </summary>
        public override MaterialType MaterialType
        {
            get
            {
                Dispatcher?.VerifyAccess();

                // Covers reads that happen before the DataModel setter has run
                // UpdateSelectedMaterialType.
                if (materialType == null)
                {
                    UpdateSelectedMaterialType();
                }

                return materialType;
            }

            set
            {
                Dispatcher?.VerifyAccess();

                // An equal value returns early, so neither the material conversion nor the change
                // notifications run again.
                if (value == materialType)
                {
                    return;
                }

                // The field is assigned before MaterialIsDifferentFromType runs, because that
                // method consults the field's ParamsAreValid. Here the field and the argument are
                // the same object.
                materialType = value;

                // A replacement is built only when the material's class differs or the new entry's
                // parameters do not hold. Example: switching from Flat to Emissive keeps
                // ColorMaterial but still converts, so ParamInit can raise Intensity to 10.
                if (MaterialIsDifferentFromType(materialType))
                {
                    UserMaterial newMaterial = null;
                    Type type = materialType.Type;

                    // Each supported class has its own converter that starts from the current
                    // material. Multi-layer is the exception: it always starts from a new empty
                    // material. A type outside this chain leaves newMaterial null, so nothing is
                    // stored.
                    if (type == typeof(AnisotropicMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToAnisotropicMaterial(DataModel.Material);
                    }
                    else if (type == typeof(ColorMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToColorMaterial(DataModel.Material);
                    }
                    else if (type == typeof(GenericMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToGenericMaterial(DataModel.Material);
                    }
                    else if (type == typeof(Look2Material))
                    {
                        newMaterial = MaterialConverter.ConvertToLook2Material(DataModel.Material);
                    }
                    else if (type == typeof(GlassMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToGlassMaterial(DataModel.Material);
                    }
                    else if (type == typeof(ThinFilmMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToThinFilmMaterial(DataModel.Material);
                    }
                    else if (type == typeof(PaintMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToPaintMaterial(DataModel.Material);
                    }
                    else if (type == typeof(PlasticMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToPlasticMaterial(DataModel.Material);
                    }
                    else if (type == typeof(MatteMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToMatteMaterial(DataModel.Material);
                    }
                    else if (type == typeof(MetalMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToMetalMaterial(DataModel.Material);
                    }
                    else if (type == typeof(MetallicPaintMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToMetallicPaint(DataModel.Material);
                    }
                    else if (type == typeof(MultiLayerRuntimeMaterial))
                    {
                        newMaterial = new MultiLayerRuntimeMaterial();
                    }
                    else if (type == typeof(BackscatterMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToBackscatterMaterial(DataModel.Material);
                    }
                    else if (type == typeof(SubsurfaceMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToSubsurfaceMaterial(DataModel.Material);
                    }
                    else if (type == typeof(GenericMdlMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToGenericMdlMaterial(DataModel.Material);
                    }
                    else if (type == typeof(PbrMaterial))
                    {
                        newMaterial = MaterialConverter.ConvertToPbrMaterial(DataModel.Material);
                    }

                    if (newMaterial != null)
                    {
                        // ParamInit separates entries that share a class, for example setting
                        // IsGem for the gem entry. It runs on the new material before the material
                        // is stored.
                        materialType.ParamInit?.Invoke(newMaterial);

                        // The new material goes through the changer like every other edit from
                        // this view model, not onto the data model directly.
                        changer.ChangeProperty(DataModel, NODE_TYPE_NAME, newMaterial);

                        // Switching to PBR turns on linked tiling and notifies the view of the
                        // change.
                        if (newMaterial.MaterialType.Equals("PbrMaterial"))
                        {
                            LinkTiling = true;
                            RaisePropertyChanged("LinkTiling");
                        }
                    }

                    // Rebuilt even when no material was stored, so the user material editor always
                    // matches the selected type.
                    UpdateMaterialViewModel();

                    // Don't undo/save in datamodel again, it is already the new value
                    AdditionalInfo1 = materialType.Name;

                    // Same tab fallback as in the DataModel setter, for materials with no diffuse
                    // slot.
                    if (!CanUseDiffuseMap)
                    {
                        CurrentTextureTabIndex = 1;
                    }
                }

                // These three are raised even when no conversion happened, because
                // SupportsTextures and IsMaterialEnabled both depend on the selected type.
                RaiseThisPropertyChanged("MaterialType");
                RaisePropertyChanged("SupportsTextures");
                RaisePropertyChanged("IsMaterialEnabled");
            }
        }

        /// <summary>
        /// Only the setter raises the notification. The field is also reassigned only through this
        /// setter, from UpdateMaterialViewModel.
        /// </summary>
        public BaseUserMaterialViewModel UserMaterialViewModel
        {
            get { return userMaterialViewModel; }
            set
            {
                if (userMaterialViewModel == value)
                {
                    return;
                }
                userMaterialViewModel = value;
                RaiseThisPropertyChanged("UserMaterialViewModel");
            }
        }

        /// <summary>
        ///     Gets a value indicating whether the diffuse map alpha channel can be used in the alpha map
        ///     channel.
        /// </summary>
        public bool CanLinkAlphaToDiffuse
        {
            // True exactly when the data model currently holds a diffuse texture.
            // LinkAlphaToDiffuse depends on this for both reading and writing.
            get
            {
                if (DataModel.DiffuseMap == null)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Reads as false whenever there is no diffuse map, whatever the data model stores. Writes
        /// are dropped in that case, which is why the remove methods clear the link before removing
        /// the diffuse map.
        /// </summary>
        public bool LinkAlphaToDiffuse
        {
            get { return CanLinkAlphaToDiffuse && DataModel.LinkAlphaToDiffuse; }
            set
            {
                if (CanLinkAlphaToDiffuse)
                {
                    changer.ChangeProperty(DataModel, "LinkAlphaToDiffuse", value);
                    RaiseThisPropertyChanged("LinkAlphaToDiffuse");
                }
            }
        }

        /// <summary>
        /// Writes only when the value changes. The view is notified later, when the data model
        /// reports BumpAsDisplacement to DataModelMaterialNodePropertyChanged, which also notifies
        /// the bump map view model.
        /// </summary>
        public bool BumpAsDisplacement
        {
            get { return DataModel.BumpAsDisplacement; }
            set
            {
                if (value == DataModel.BumpAsDisplacement)
                {
                    return;
                }
                changer.ChangeProperty(DataModel, "BumpAsDisplacement", value);
            }
        }

        /// <summary>
        /// False only for multi-layer materials, whose textures belong to their layers. It reads
        /// materialType directly, so it depends on a type already having been selected.
        /// </summary>
        public bool SupportsTextures => materialType.Type != typeof(MultiLayerRuntimeMaterial);


        /// <summary>
        /// Toggles whether the multi-layer entry is offered. Turning it on removes that entry;
        /// turning it off appends a new one at the end of the list, after the PBR entry, without
        /// checking product settings. The view is told the list changed either way.
        /// </summary>
        public bool IsMultiLayerMaterialLayer
        {
            get => isMultiLayerMaterialLayer;
            set
            {
                if (isMultiLayerMaterialLayer == value)
                {
                    return;
                }

                isMultiLayerMaterialLayer = value;
                RaiseThisPropertyChanged("IsMultiLayerMaterialLayer");

                if (isMultiLayerMaterialLayer)
                {
                    // multilayer materials are not supported in material layers
                    var foundMaterial = materialTypes.FirstOrDefault(x => x.Type == typeof(MultiLayerRuntimeMaterial));

                    if (foundMaterial != null)
                    {
                        materialTypes.Remove(foundMaterial);
                    }
                }
                else
                {
                    materialTypes.Add(new MaterialType
                    {
                        Name = ApplicationLayerResource.MVM_Multi_Layer_MaterialName,
                        Type = typeof(MultiLayerRuntimeMaterial)
                    });
                }

                RaisePropertyChanged("MaterialTypes");
            }
        }

        #region User Settings

        /// <summary>
        /// Gets or sets if the Texture Expander is expanded
        /// </summary>
        public bool MaterialTabTextureExpanded
        {
            // The three expander flags write straight to userSettings without saving, unlike the
            // auto-load flags below.
            get { return userSettings.MaterialTabTextureExpanded; }
            set { userSettings.MaterialTabTextureExpanded = value; }
        }


        public bool MaterialTabTextureMappingExpanded
        {
            get { return userSettings.MaterialTabTextureMappingExpanded; }
            set { userSettings.MaterialTabTextureMappingExpanded = value; }
        }

        /// <summary>
        /// Gets or sets if the Save Appearance Expander is expanded
        /// </summary>
        public bool MaterialTabSaveAppeareanceExpanded
        {
            get { return userSettings.MaterialTabSaveAppeareanceExpanded; }
            set { userSettings.MaterialTabSaveAppeareanceExpanded = value; }
        }

        /// <summary>
        /// Whether to ask before auto-loading matching PBR textures. The setting is saved on every
        /// assignment, including the ones AutoLoadTextures makes from the user's answer in the
        /// dialog.
        /// </summary>
        public bool AutoLoadAskUser
        {
            get { return userSettings.AutoLoadAskUser; }
            set
            {
                userSettings.AutoLoadAskUser = value;
                userSettings.Save();
                RaiseThisPropertyChanged("AutoLoadAskUser");
            }
        }

        /// <summary>
        /// Whether matching textures are auto-loaded. Together with AutoLoadAskUser it decides in
        /// AutoLoadTextures whether to load silently, to ask, or to skip.
        /// </summary>
        public bool AutoLoadAlways
        {
            get { return userSettings.AutoLoadAlways; }
            set
            {
                userSettings.AutoLoadAlways = value;
                userSettings.Save();
                RaiseThisPropertyChanged("AutoLoadAlways");
            }
        }

        public ICommand LoadTexture { get; set; }
        #endregion

        #region Textures

        /// <summary>
        /// Each CanUse*Map flag is false when there is no material, and otherwise the material
        /// itself decides. They are re-raised together whenever the material node changes.
        /// </summary>
        public bool CanUseDiffuseMap
        {
            get { return DataModel.Material != null && DataModel.Material.CanUseDiffuseSurfaceMap(); }
        }

        public bool CanUseSpecularMap
        {
            get { return DataModel.Material != null && DataModel.Material.CanUseSpecularSurfaceMap(); }
        }

        public bool CanUseMetallicMap
        {
            get { return DataModel.Material != null && DataModel.Material.CanUseMetallicMap(); }
        }

        public bool CanUseRoughnessMap
        {
            get { return DataModel.Material != null && DataModel.Material.CanUseRoughnessMap(); }
        }

        public bool CanUseBumpMap
        {
            get { return DataModel.Material != null && DataModel.Material.CanUseBumpMap(); }
        }

        public bool CanUseTransparencyMap
        {
            get { return DataModel.Material != null && DataModel.Material.CanUseTransparencyMap(); }
        }

        public bool CanUseAnisotropicMap
        {
            get { return DataModel.Material != null && DataModel.Material.CanUseAnisotropicMap(); }
        }

        /// <summary>
        /// Every map setter also raises IsTextured, since that value depends on which map view
        /// models exist. No equality check is made, so assigning the same value still notifies.
        /// </summary>
        public TextureViewModel DiffuseMap
        {
            get { return diffuseMap; }
            set
            {
                diffuseMap = value;
                RaiseThisPropertyChanged("DiffuseMap");
                RaisePropertyChanged("IsTextured");
            }
        }

        public TextureViewModel SpecularMap
        {
            get { return specularMap; }
            set
            {
                specularMap = value;
                RaiseThisPropertyChanged("SpecularMap");
                RaisePropertyChanged("IsTextured");
            }
        }

        public TextureViewModel MetallicMap
        {
            get { return metallicMap; }
            set
            {
                metallicMap = value;
                RaiseThisPropertyChanged("MetallicMap");
                RaisePropertyChanged("IsTextured");
            }
        }

        public TextureViewModel RoughnessMap
        {
            get { return roughnessMap; }
            set
            {
                roughnessMap = value;
                RaiseThisPropertyChanged("RoughnessMap");
                RaisePropertyChanged("IsTextured");
            }
        }

        public TextureViewModel TransparencyMap
        {
            get { return transparencyMap; }
            set
            {
                transparencyMap = value;
                RaiseThisPropertyChanged("TransparencyMap");
                RaisePropertyChanged("IsTextured");
            }
        }

        public TextureViewModel BumpMap
        {
            get { return bumpMap; }
            set
            {
                bumpMap = value;
                RaiseThisPropertyChanged("BumpMap");
                RaisePropertyChanged("IsTextured");
            }
        }

        public TextureViewModel AnisotropicMap
        {
            get { return anisotropicMap; }
            set
            {
                anisotropicMap = value;
                RaiseThisPropertyChanged("AnisotropicMap");
                RaisePropertyChanged("IsTextured");
            }
        }

        /// <summary>
        /// True only for an editable material that has at least one map view model of its own or,
        /// for multi-layer materials, one in a layer.
        /// </summary>
        public override bool IsTextured
        {
            get { return IsMaterialEnabled && FindAnyTextureViewModel() != null; }
        }

        /// <summary>
        /// Checks the slots in fixed order (diffuse, specular, metallic, roughness, transparency,
        /// bump, anisotropic) and returns the first one present. The Update*Map methods also use it
        /// as the source for linked tiling.
        /// </summary>
        private TextureViewModel FindAnyTextureViewModel()
        {
            if (diffuseMap != null)
            {
                return diffuseMap;
            }

            if (specularMap != null)
            {
                return specularMap;
            }

            if (metallicMap != null)
            {
                return metallicMap;
            }

            if (roughnessMap != null)
            {
                return roughnessMap;
            }

            if (transparencyMap != null)
            {
                return transparencyMap;
            }

            if (bumpMap != null)
            {
                return bumpMap;
            }

            if (anisotropicMap != null)
            {
                return anisotropicMap;
            }

            // With no type selected there is no way to know whether layers should be searched.
            if (materialType == null)
            {
                return null;
            }

            // A multi-layer material keeps its textures in its layers. Each layer that is a
            // MaterialViewModel is searched recursively, and the first hit among the layers is
            // returned.
            if (materialType.Type == typeof(MultiLayerRuntimeMaterial))
            {
                UserMultiLayerMaterialViewModel userMultiLayerMaterialViewModel = userMaterialViewModel as UserMultiLayerMaterialViewModel;

                if (userMultiLayerMaterialViewModel?.Layers == null)
                {
                    return null;
                }
                else
                {
                    foreach (BaseMaterialViewModel layer in userMultiLayerMaterialViewModel.Layers)
                    {
                        if (layer is MaterialViewModel)
                        {
                            TextureViewModel foundModel = (layer as MaterialViewModel)?.FindAnyTextureViewModel();


                            if (foundModel != null)
                            {
                                return foundModel;
                            }
                        }


                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the diffuse map view model from the data model. The new view model comes from
        /// the context and gets back-references to this view model and its data model.
        /// </summary>
        private void UpdateDiffuseMap()
        {
            Dispatcher?.VerifyAccess();

            if (DataModel.DiffuseMap != null)
            {
                DiffuseTextureViewModel mapViewModel = _context.Get<DiffuseTextureViewModel>();
                mapViewModel.MaterialDataModel = this.DataModel;
                mapViewModel.Material = this;

                // The tiling source is found before DiffuseMap is reassigned. It can therefore be
                // the previous diffuse view model or any other map already present.
                if (LinkTiling)
                {
                    TextureViewModel sourceMapViewModel = FindAnyTextureViewModel();
                    if (sourceMapViewModel != null)
                    {
                        mapViewModel.CopyShiftAndTiling(sourceMapViewModel);
                    }
                }

                // For PBR materials the new view model runs its WatchFileForChangesCommand as soon
                // as it is created.
                if (IsPbrMAterial())
                {
                    mapViewModel.WatchFileForChangesCommand.Execute(null);
                }

                // Assigned before queuing the thumbnail, so the property in view already refers to
                // the view model whose thumbnail is pending. QueueRebuildThumbnail(false) is the
                // initial, asynchronous request.
                DiffuseMap = mapViewModel;

                // Initially queue async thumbnail
                DiffuseMap.QueueRebuildThumbnail(false);
            }
            else
            {
                DiffuseMap = null;
            }

            // Only the diffuse update raises these, because both alpha-link properties depend on
            // whether a diffuse map exists.
            RaisePropertyChanged("CanLinkAlphaToDiffuse");
            RaisePropertyChanged("LinkAlphaToDiffuse");
        }

        /// <summary>
        /// Same pattern as UpdateDiffuseMap for the specular slot: create from the context, wire
        /// the back-references, copy linked tiling, watch the file for PBR, assign, then queue the
        /// thumbnail.
        /// </summary>
        private void UpdateSpecularMap()
        {
            Dispatcher?.VerifyAccess();

            if (DataModel.SpecularMap != null)
            {
                SpecularTextureViewModel mapViewModel = _context.Get<SpecularTextureViewModel>();
                mapViewModel.MaterialDataModel = this.DataModel;
                mapViewModel.Material = this;

                if (LinkTiling)
                {
                    TextureViewModel sourceMapViewModel = FindAnyTextureViewModel();
                    if (sourceMapViewModel != null)
                    {
                        mapViewModel.CopyShiftAndTiling(sourceMapViewModel);
                    }
                }

                if (IsPbrMAterial())
                {
                    mapViewModel.WatchFileForChangesCommand.Execute(null);
                }

                SpecularMap = mapViewModel;

                // Initially queue async thumbnail
                SpecularMap.QueueRebuildThumbnail(false);
            }
            else
            {
                SpecularMap = null;
            }
        }

        /// <summary>
        /// Metallic slot, handled the same way as the other maps. In AutoLoadTextures, the
        /// SpecularGlossiness PBR workflow drops this slot from auto-loading.
        /// </summary>
        private void UpdateMetallicMap()
        {
            Dispatcher?.VerifyAccess();

            if (DataModel.MetallicMap != null)
            {
                MetallicTextureViewModel mapViewModel = _context.Get<MetallicTextureViewModel>();
                mapViewModel.MaterialDataModel = this.DataModel;
                mapViewModel.Material = this;

                if (LinkTiling)
                {
                    TextureViewModel sourceMapViewModel = FindAnyTextureViewModel();
                    if (sourceMapViewModel != null)
                    {
                        mapViewModel.CopyShiftAndTiling(sourceMapViewModel);
                    }
                }

                if (IsPbrMAterial())
                {
                    mapViewModel.WatchFileForChangesCommand.Execute(null);
                }

                MetallicMap = mapViewModel;

                // Initially queue async thumbnail
                MetallicMap.QueueRebuildThumbnail(false);
            }
            else
            {
                MetallicMap = null;
            }
        }

        /// <summary>
        /// Roughness slot. Under the SpecularGlossiness workflow it also holds the glossiness
        /// texture and is labeled that way through RoughnessTextureTabName.
        /// </summary>
        private void UpdateRoughnessMap()
        {
            Dispatcher?.VerifyAccess();

            if (DataModel.RoughnessMap != null)
            {
                RoughnessTextureViewModel mapViewModel = _context.Get<RoughnessTextureViewModel>();
                mapViewModel.MaterialDataModel = DataModel;
                mapViewModel.Material = this;

                if (LinkTiling)
                {
                    TextureViewModel sourceMapViewModel = FindAnyTextureViewModel();
                    if (sourceMapViewModel != null)
                    {
                        mapViewModel.CopyShiftAndTiling(sourceMapViewModel);
                    }
                }

                if (IsPbrMAterial())
                {
                    mapViewModel.WatchFileForChangesCommand.Execute(null);
                }

                // The thumbnail is queued on the local variable, which is the same object just
                // assigned to RoughnessMap.
                RoughnessMap = mapViewModel;

                // Initially queue async thumbnail
                mapViewModel.QueueRebuildThumbnail(false);
            }
            else
            {
                RoughnessMap = null;
            }
        }

        /// <summary>
        /// Transparency slot. Its data model property is TransparencyMap, while loading and
        /// removing address it through the AlphaMapItem key.
        /// </summary>
        private void UpdateTransparencyMap()
        {
            Dispatcher?.VerifyAccess();

            if (DataModel.TransparencyMap != null)
            {
                TransparencyTextureViewModel mapViewModel = _context.Get<TransparencyTextureViewModel>();
                mapViewModel.MaterialDataModel = DataModel;
                mapViewModel.Material = this;

                if (LinkTiling)
                {
                    TextureViewModel sourceMapViewModel = FindAnyTextureViewModel();
                    if (sourceMapViewModel != null)
                    {
                        mapViewModel.CopyShiftAndTiling(sourceMapViewModel);
                    }
                }

                if (IsPbrMAterial())
                {
                    mapViewModel.WatchFileForChangesCommand.Execute(null);
                }

                TransparencyMap = mapViewModel;

                // Initially queue async thumbnail
                TransparencyMap.QueueRebuildThumbnail(false);
            }
            else
            {
                TransparencyMap = null;
            }
        }

        /// <summary>
        /// Bump slot. Textures loaded into it are built with TextureUsage.Bump in
        /// DoFindOrBuildTextures.
        /// </summary>
        private void UpdateBumpMap()
        {
            Dispatcher?.VerifyAccess();

            if (DataModel.BumpMap != null)
            {
                BumpTextureViewModel mapViewModel = _context.Get<BumpTextureViewModel>();
                mapViewModel.MaterialDataModel = DataModel;
                mapViewModel.Material = this;

                if (LinkTiling)
                {
                    TextureViewModel sourceMapViewModel = FindAnyTextureViewModel();
                    if (sourceMapViewModel != null)
                    {
                        mapViewModel.CopyShiftAndTiling(sourceMapViewModel);
                    }
                }

                if (IsPbrMAterial())
                {
                    mapViewModel.WatchFileForChangesCommand.Execute(null);
                }

                BumpMap = mapViewModel;

                // Initially queue async thumbnail
                BumpMap.QueueRebuildThumbnail(false);
            }
            else
            {
                BumpMap = null;
            }
        }
        /// <summary>
        /// Anisotropic slot. Unlike the other slots, it never starts file watching, even for PBR
        /// materials.
        /// </summary>
        private void UpdateAnisotropicMap()
        {
            Dispatcher?.VerifyAccess();

            if (DataModel.AnisotropicMap != null)
            {
                AnisotropicTextureViewModel mapViewModel = _context.Get<AnisotropicTextureViewModel>();
                mapViewModel.MaterialDataModel = DataModel;
                mapViewModel.Material = this;

                if (LinkTiling)
                {
                    TextureViewModel sourceMapViewModel = FindAnyTextureViewModel();
                    if (sourceMapViewModel != null)
                    {
                        mapViewModel.CopyShiftAndTiling(sourceMapViewModel);
                    }
                }

                AnisotropicMap = mapViewModel;

                // Initially queue async thumbnail
                AnisotropicMap.QueueRebuildThumbnail(false);
            }
            else
            {
                AnisotropicMap = null;
            }
        }

        /// <summary>
        /// Resolves the texture asset behind a slot. textureType must be one of the data model's
        /// map property names, for example "BumpMap"; any other name leaves model null, and null is
        /// passed on as is.
        /// </summary>
        public ITextureWrapper GetTextureWrapper(string textureType)
        {
            Dispatcher?.VerifyAccess();

            IInventoryTextureDataModel model = null;

            switch (textureType)
            {
                case "DiffuseMap":
                    {
                        model = DataModel.DiffuseMap;
                        break;
                    }
                case "SpecularMap":
                    {
                        model = DataModel.SpecularMap;
                        break;
                    }
                case "MetallicMap":
                    {
                        model = DataModel.MetallicMap;
                        break;
                    }
                case "RoughnessMap":
                    {
                        model = DataModel.RoughnessMap;
                        break;
                    }
                case "BumpMap":
                    {
                        model = DataModel.BumpMap;
                        break;
                    }
                case "TransparencyMap":
                    {
                        model = DataModel.TransparencyMap;
                        break;
                    }
                case "AnisotropicMap":
                    {
                        model = DataModel.AnisotropicMap;
                        break;
                    }
            }

            // The first lookup only finds assets that are already loaded. On a miss, the relevant
            // assets are acquired synchronously and the lookup is tried once more, so the result
            // can still be null.
            ITextureWrapper asset = animationAssetAccessor.GetAsset(model) as ITextureWrapper;

            if (asset == null)
            {
                _projectAssetAcquisitionManager.AcquireRelevantAssets(model, true, null, new DummyProgressState());

                asset = animationAssetAccessor.GetAsset(model) as ITextureWrapper;
            }

            return asset;
        }

        /// <summary>
        /// Writes the slot's current image to file, then stores the saved file as that slot's
        /// texture. textureType doubles as the data model property name given to the changer, so it
        /// has to match one of the names GetTextureWrapper accepts.
        /// </summary>
        public void SaveTexture(string file, string textureType)
        {
            ITextureWrapper textureWrapper = GetTextureWrapper(textureType);

            if (textureWrapper != null)
            {
                // The image is read before the job starts, so the job saves the image that was
                // current when the save was requested.
                Image image = textureWrapper.AssetImage;

                // The first delegate saves and builds the texture, the second receives its result,
                // and the third receives any exception. The texture is always built with
                // TextureUsage.Color, even when the slot is the bump map.
                _longJobManager.RunLongJob(
                    delegate
                    {
                        imageManager.SaveImage(image,
                            file,
                            1f,
                            new DummyProgressState());

                        return _projectDocumentHelpers.FindOrBuildTexture(file, true, TextureUsage.Color);
                    },
                    delegate (IInventoryTextureDataModel newTexture)
                    {
                        changer.ChangeProperty(DataModel, textureType, newTexture);
                    },
                    delegate (Exception exception)
                    {
                        // The message is logged in full, but the user sees only the file name,
                        // without its directory.
                        Log.Error(exception.Message);
                        string filename = Path.GetFileName(file);
                        notifications.Show(string.Format(ApplicationLayerResource.MVM_Error_saving_texture_Notification, filename), NotificationButtons.OK, NotificationTypes.GenericError);
                    });
            }
            else
            {
                // With no asset even after acquisition, nothing is written and the user is told
                // the save failed.
                notifications.Show(ApplicationLayerResource.MVM_Failed_to_save_texture_Notification, NotificationButtons.OK, NotificationTypes.GenericError);
            }
        }

        /// <summary>
        /// Each Load*Texture method loads one file into one slot through LoadTextureGeneric, keyed
        /// by the slot's map item constant.
        /// </summary>
        public void LoadColorTexture(string file)
        {
            LoadTextureGeneric(DiffuseMapItem, file);
        }

        public void LoadSpecularTexture(string file)
        {
            LoadTextureGeneric(SpecularMapItem, file);
        }

        public void LoadMetallicTexture(string file)
        {
            LoadTextureGeneric(MetallicMapItem, file);
        }

        public void LoadRoughnessTexture(string file)
        {
            LoadTextureGeneric(RoughnessMapItem, file);
        }

        public void LoadBumpTexture(string file)
        {
            LoadTextureGeneric(BumpMapItem, file);
        }

        public void LoadTransparencyTexture(string file)
        {
            LoadTextureGeneric(AlphaMapItem, file);
        }

        public void LoadAnisotropicTexture(string file)
        {
            LoadTextureGeneric(AnisotropicMapItem, file);
        }
        /// <summary>
        /// The link is cleared first because the LinkAlphaToDiffuse setter ignores writes once no
        /// diffuse map exists. Clearing it after the removal could leave the stored link set.
        /// </summary>
        public void RemoveColorTexture()
        {
            LinkAlphaToDiffuse = false;
            RemoveTextureGeneric(DiffuseMapItem);
            RaisePropertyChanged("CanLinkAlphaToDiffuse");
        }

        public void RemoveSpecularTexture()
        {
            RemoveTextureGeneric(SpecularMapItem);
        }

        public void RemoveMetallicTexture()
        {
            RemoveTextureGeneric(MetallicMapItem);
        }

        public void RemoveRoughnessTexture()
        {
            RemoveTextureGeneric(RoughnessMapItem);
        }

        public void RemoveBumpTexture()
        {
            RemoveTextureGeneric(BumpMapItem);
        }

        /// <summary>
        /// A transparency texture and the diffuse alpha link are alternatives for the same channel,
        /// so removing the texture also clears the link.
        /// </summary>
        public void RemoveTransparencyTexture()
        {
            LinkAlphaToDiffuse = false;
            RemoveTextureGeneric(AlphaMapItem);
        }

        public void RemoveAnisotropicTexture()
        {
            RemoveTextureGeneric(AnisotropicMapItem);
        }

        /// <summary>
        /// The setter always notifies, even for an unchanged index. Several methods here set it to
        /// show the tab of the slot they just touched.
        /// </summary>
        public int CurrentTextureTabIndex
        {
            get { return currentTextureTabIndex; }
            set
            {
                currentTextureTabIndex = value;
                RaiseThisPropertyChanged("CurrentTextureTabIndex");
            }
        }

        /// <summary>
        /// Copies shift and tiling from one map to every other map when LinkTiling is on. A null
        /// source is taken to mean the current tab's map. Example: a null source with tab 6 uses
        /// BumpMap; a tab with no map leaves the source null, and the method returns.
        /// </summary>
        public override void SyncTextureTiling(TextureViewModel sourceTexture)
        {
            if (sourceTexture == null)
            {
                switch (CurrentTextureTabIndex)
                {
                    case 0:
                        sourceTexture = DiffuseMap;
                        break;
                    case 1:
                        sourceTexture = SpecularMap;
                        break;
                    case 2:
                        sourceTexture = MetallicMap;
                        break;
                    case 3:
                        sourceTexture = RoughnessMap;
                        break;
                    case 4:
                        sourceTexture = TransparencyMap;
                        break;
                    case 5:
                        sourceTexture = AnisotropicMap;
                        break;
                    case 6:
                        sourceTexture = BumpMap;
                        break;
                }
            }

            // The guard stops nested calls, which can come from CopyShiftAndTiling on the other
            // maps, from starting another round of copying.
            if (synchingTextureParameters || sourceTexture == null)
            {
                return;
            }

            synchingTextureParameters = true;

            if (LinkTiling)
            {
                // A source on the transparency operations path, with no transparency map of this
                // view model's own and no alpha link, is replaced by the diffuse map. The diffuse
                // settings then drive every map.
                if (TransparencyMap == null && sourceTexture.TextureOperationsPropertyPath == "TransparencyTextureOperations" && !LinkAlphaToDiffuse && DiffuseMap != null)
                {
                    sourceTexture = DiffuseMap;

                }

                // The source itself is skipped, and all other present maps receive its values.
                // Absent slots are ignored.
                if (DiffuseMap != null && DiffuseMap != sourceTexture)
                {
                    DiffuseMap.CopyShiftAndTiling(sourceTexture);
                }
                if (SpecularMap != null && SpecularMap != sourceTexture)
                {
                    SpecularMap.CopyShiftAndTiling(sourceTexture);
                }
                if (TransparencyMap != null && TransparencyMap != sourceTexture)
                {
                    TransparencyMap.CopyShiftAndTiling(sourceTexture);
                }
                if (BumpMap != null && BumpMap != sourceTexture)
                {
                    BumpMap.CopyShiftAndTiling(sourceTexture);
                }
                if (AnisotropicMap != null && AnisotropicMap != sourceTexture)
                {
                    AnisotropicMap.CopyShiftAndTiling(sourceTexture);
                }
                if (MetallicMap != null && MetallicMap != sourceTexture)
                {
                    MetallicMap.CopyShiftAndTiling(sourceTexture);
                }
                if (RoughnessMap != null && RoughnessMap != sourceTexture)
                {
                    RoughnessMap.CopyShiftAndTiling(sourceTexture);
                }
            }

            synchingTextureParameters = false;
        }

        #endregion

        /// <summary>
        /// Takes the map item key as its parameter, for example the value of BumpMapItem, and opens
        /// the file picker for that slot.
        /// </summary>
        public ICommand LoadTextureCommand
        {
            get
            {
                if (loadTextureCommand == null)
                {
                    loadTextureCommand = new RelayCommand<string>(RelayLoadTextureCommand);
                }
                return loadTextureCommand;
            }
        }

        /// <summary>
        /// Loads one picked file, plus any auto-detected companions, in a single job. A cancelled
        /// picker returns null and nothing changes.
        /// </summary>
        private void RelayLoadTextureCommand(string mapItem)
        {
            string file = AskUserForImageFile();

            if (file == null)
            {
                return;
            }

            IDictionary<string, string> autoLoadTextures = AutoLoadTextures(mapItem, file);

            // The picked file is added after auto-detection, so the dictionary's Add throws if the
            // auto-loader already returned an entry under the same key.
            autoLoadTextures.Add(mapItem, file);

            LoadTexturesGeneric(autoLoadTextures);

            // Switches to the tab of the slot the user chose, not the tabs of any auto-loaded
            // companions.
            CurrentTextureTabIndex = TextureDescriptors[mapItem].TextureTabIndex;
        }

        /// <summary>
        /// Finds other texture files that belong with the picked one. It returns an empty
        /// dictionary unless auto-load applies, and also when the user declines in the dialog.
        /// </summary>
        private IDictionary<string, string> AutoLoadTextures(string mapItem, string file)
        {
            if (!AutoLoadApplicable())
            {
                return new Dictionary<string, string>();
            }
            // Only the dictionary is copied; the descriptor objects in it are the same ones
            // TextureDescriptors holds. The label and suffix edits below therefore show through
            // TextureDescriptors too.
            Dictionary<string, MaterialTextureDescriptor> usableTextureDescriptors = new Dictionary<string, MaterialTextureDescriptor>(TextureDescriptors);

            // The cast relies on AutoLoadApplicable having checked for the PBR type. Under
            // SpecularGlossiness the roughness slot matches glossiness suffixes and the metallic
            // slot is dropped; in any other workflow roughness suffixes are used and the specular
            // slot is dropped.
            if (((PbrMaterial)DataModel.Material).Workflow == PbrMaterial.WorkflowEnum.SpecularGlossiness)
            {
                usableTextureDescriptors[RoughnessMapItem].SuffixList = userSettings.GlossinessSuffixList.Cast<string>().ToList();
                usableTextureDescriptors[RoughnessMapItem].Label = MaterialResource.M_Glossiness;
                usableTextureDescriptors.Remove(MetallicMapItem);
            }
            else
            {
                usableTextureDescriptors[RoughnessMapItem].SuffixList = userSettings.RoughnessSuffixList.Cast<string>().ToList();
                usableTextureDescriptors[RoughnessMapItem].Label = NodePropertiesResource.NP_Roughness;
                usableTextureDescriptors.Remove(SpecularMapItem);
            }

            MaterialTextureAutoLoader autoLoader = new MaterialTextureAutoLoader(usableTextureDescriptors);
            //Look for matches
            IDictionary<string, string> autoLoadFileNames = autoLoader.FindAutoLoadFiles(mapItem, file);
            //Ask the user what he wants 
            if ((!AutoLoadAskUser && AutoLoadAlways) || autoLoadFileNames.Count == 0)
            {
                return autoLoadFileNames;
            }
            // The dialog's answers are written back through the AutoLoad properties, which save
            // the settings. Example: if the user unticks auto-load, AutoLoadAlways becomes false
            // and an empty dictionary comes back, so only the picked file loads.
            bool userSetAskUser;
            bool userSetAutoLoad;
            autoLoader.AskUserForAutoLoad(autoLoadFileNames, out userSetAskUser, out userSetAutoLoad);
            AutoLoadAskUser = userSetAskUser;
            AutoLoadAlways = userSetAutoLoad;
            if (!AutoLoadAlways)
            {
                IDictionary<string, string> result = new Dictionary<string, string>();
                return result;
            }
            return autoLoadFileNames;
        }

        /// <summary>
        /// Clears the slot by storing null under the descriptor's data model property name. The
        /// slot's view model is then rebuilt by the property-changed handler.
        /// </summary>
        private void RemoveTextureGeneric(string mapItem)
        {
            changer.ChangeProperty<IInventoryTextureDataModel>(DataModel, TextureDescriptors[mapItem].DataModelName, null);
        }

        private void LoadTextureGeneric(string mapItem, string file)
        {
            if (String.Equals(mapItem, DiffuseMapItem) && LinkAlphaToDiffuse)
            {
                // broke this into LinkAlpha because if linked we can't 
                // change texture on the impplied alphamap...
                LinkAlphaToDiffuse = false;
            }

            // The tab switches before the job starts, so the view already shows the slot being
            // loaded.
            CurrentTextureTabIndex = TextureDescriptors[mapItem].TextureTabIndex;
            LoadTexturesGeneric(new Dictionary<string, string> { { mapItem, file } });
        }
        /// <summary>
        /// Runs in two steps: the texture models are found or built from file names in the job,
        /// then handed to DoChangeTextureProperty. Each key must be a map item present in
        /// TextureDescriptors.
        /// </summary>
        protected void LoadTexturesGeneric(IDictionary<string, string> load)
        {
            Dispatcher?.VerifyAccess();

            _longJobManager.RunLongJob(
              () => DoFindOrBuildTextures(load),
              DoChangeTextureProperty);
        }

        private IDictionary<string, IInventoryTextureDataModel> DoFindOrBuildTextures(
          IDictionary<string, string> load)
        {
            // Maps each map item key to its texture model. The bump slot is built with
            // TextureUsage.Bump and every other slot with TextureUsage.Color.
            return load.ToDictionary(
              kvp => kvp.Key,
              kvp => _projectDocumentHelpers.FindOrBuildTexture(kvp.Value, true, kvp.Key.Equals(BumpMapItem) ? TextureUsage.Bump : TextureUsage.Color));
        }

        /// <summary>
        /// Stores each texture under its descriptor's data model property.
        /// EnsureRelevantPartsAreAtLeastBoxMapped runs once after all slots are set, and the
        /// diffuse-link availability is re-raised because a diffuse map may just have appeared.
        /// </summary>
        protected void DoChangeTextureProperty(IDictionary<string, IInventoryTextureDataModel> textures)
        {
            foreach (var texture in textures)
            {
                changer.ChangeProperty(DataModel, TextureDescriptors[texture.Key].DataModelName, texture.Value);
            }
            EnsureRelevantPartsAreAtLeastBoxMapped();
            RaisePropertyChanged("CanLinkAlphaToDiffuse");
        }

        /// <summary>
        /// Autoload is only applicable if it's pbr material and there are no textures already spoken for.
        /// </summary>
        /// <returns></returns>
        private bool AutoLoadApplicable()
        {
            // Auto-load applies only to a PBR material with all seven slots empty, and only when
            // at least one of the two auto-load settings is on.
            return IsPbrMAterial() && NumTexturesAssigned() == 0
                   && (AutoLoadAskUser || AutoLoadAlways);
        }

        /// <summary>
        /// Reads the MaterialType property, so it can trigger the lazy type selection.
        /// </summary>
        private bool IsPbrMAterial()
        {
            return MaterialType.Type == typeof(PbrMaterial);
        }

        /// <summary>
        /// Counts the filled slots, from 0 to 7; each non-null map adds 1.
        /// </summary>
        private int NumTexturesAssigned()
        {
            return (DataModel.DiffuseMap == null ? 0 : 1) + (DataModel.SpecularMap == null ? 0 : 1) +
              (DataModel.MetallicMap == null ? 0 : 1) + (DataModel.RoughnessMap == null ? 0 : 1) +
              (DataModel.TransparencyMap == null ? 0 : 1) + (DataModel.BumpMap == null ? 0 : 1) +
              (DataModel.AnisotropicMap == null ? 0 : 1);
        }

        private RelayCommand syncTextureTilingCommand;
        /// <summary>
        /// Passes its parameter to SyncTextureTiling. A parameter that is not a TextureViewModel
        /// becomes null, so the current tab's map is used as the source.
        /// </summary>
        public ICommand SyncTextureTilingCommand
        {
            get
            {
                if (syncTextureTilingCommand == null)
                    syncTextureTilingCommand = new RelayCommand(
                        delegate (object param)
                        {
                            SyncTextureTiling(param as TextureViewModel);

                        });
                return syncTextureTilingCommand;
            }
        }

        /// <summary>
        /// One comparer instance shared by all material view models.
        /// </summary>
        public static IBaseComparer Comparer { get; } = new MaterialComparer();

        /// <summary>
        /// Builds a new list on every call, so each view model can edit its own copy. Entries that
        /// share a class are told apart by ParamCheck when reading a material and set up by
        /// ParamInit when converting to that entry.
        /// </summary>
        public static IEnumerable<MaterialType> GetAllMaterialTypes()
        {
            return new List<MaterialType>
            {
                new MaterialType
                {
                    // An entry without ParamCheck accepts every material of its class, and an
                    // entry without ParamInit leaves the converted material as the converter made
                    // it.
                    Name = NodePropertiesResource.NP_Anisotropic,
                    Type = typeof(AnisotropicMaterial)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Emissive_MaterialName,
                    Type = typeof(ColorMaterial),
                    ParamCheck =
                        material => ((ColorMaterial)material.Material).Intensity != 1.0f,
                    ParamInit =
                        userMaterial => ((ColorMaterial)userMaterial).Intensity = 10.0f
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Flat_MaterialName,
                    Type = typeof(ColorMaterial),
                    ParamCheck =
                        material => ((ColorMaterial)material.Material).Intensity == 1.0f,
                    ParamInit =
                        userMaterial => ((ColorMaterial)userMaterial).Intensity = 1.0f
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_GeneriC_AppearanceName,
                    Type = typeof(GenericMaterial)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_DeltaGen_Appearances_AppearanceName,
                    Type = typeof(Look2Material)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Glass_MaterialName,
                    Type = typeof(GlassMaterial),
                    ParamCheck =
                        material => !(((GlassMaterial)material.Material).IsGem),
                    ParamInit =
                        userMaterial =>
                        {
                            // Choosing plain glass sets AbbeNumber to 0 and clears IsGem, so
                            // ParamCheck then selects this entry rather than the gem entry.
                            var mat = (GlassMaterial)userMaterial;
                            mat.AbbeNumber = 0.0f;
                            mat.IsGem = false;
                        }
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Gem_MaterialName,
                    Type = typeof(GlassMaterial),
                    ParamCheck =
                        material => ((GlassMaterial)material.Material).IsGem,
                    ParamInit =
                        userMaterial =>
                        {
                            // Choosing gem sets IsGem, which is what its ParamCheck tests, and
                            // also turns on two-sided rendering.
                            var mat = (GlassMaterial)userMaterial;
                            mat.IsGem = true;
                            mat.TwoSidedRendering = true;
                        }
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Matte_MaterialName,
                    Type = typeof(MatteMaterial)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Metal_MaterialName,
                    Type = typeof(MetalMaterial)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Metallic_Paint_MaterialName,
                    Type = typeof(MetallicPaintMaterial)
                },
                new MaterialType
                {
                    Name = CommonResource.C_Paint,
                    Type = typeof(PaintMaterial)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_PlastiC_AppearanceName,
                    Type = typeof(PlasticMaterial)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Thin_Film_MaterialName,
                    Type = typeof(ThinFilmMaterial)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Backscattering_MaterialName,
                    Type = typeof(BackscatterMaterial)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Subsurface_MaterialName,
                    Type = typeof(SubsurfaceMaterial)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_Multi_Layer_MaterialName,
                    Type = typeof(MultiLayerRuntimeMaterial)
                },
                new MaterialType
                {
                    Name = @"NVIDIA® Material Definition Language (MDL)",
                    Type = typeof(GenericMdlMaterial)
                },
                new MaterialType
                {
                    Name = ApplicationLayerResource.MVM_PBR_MaterialName,
                    Type = typeof(PbrMaterial)
                }
            };
        }


        /// <summary>
        /// Filters the full list against product features and the active render engine. It runs
        /// only from the constructor, so later changes to these settings are not reflected in
        /// materialTypes.
        /// </summary>
        private IEnumerable<MaterialType> GetSupportedMaterialTypes()
        {
            var internalMaterialTypes = new List<MaterialType>(GetAllMaterialTypes());

            if (!ProductSettings.FeatureSettings.SupportsLook2Materials)
            {
                // Silently remove it if not supported.
                var foundMaterial = internalMaterialTypes.FirstOrDefault(x => x.Type == typeof(Look2Material));

                if (foundMaterial != null)
                {
                    internalMaterialTypes.Remove(foundMaterial);
                }
            }
            // isMultiLayerMaterialLayer is still false whenever the constructor calls this method,
            // so at that point only the product setting removes the multi-layer entry.
            if (!ProductSettings.FeatureSettings.SupportsMultiLayerMaterials || isMultiLayerMaterialLayer)
            {
                // multilayer materials are not supported in material layers
                var foundMaterial = internalMaterialTypes.FirstOrDefault(x => x.Type == typeof(MultiLayerRuntimeMaterial));

                if (foundMaterial != null)
                {
                    internalMaterialTypes.Remove(foundMaterial);
                }
            }
            if (userSettings.RenderEngine == RenderEngine.ProRender)
            {
                // mdl materials are not supported by prorender
                var foundMaterial = internalMaterialTypes.FirstOrDefault(x => x.Type == typeof(GenericMdlMaterial));

                if (foundMaterial != null)
                {
                    internalMaterialTypes.Remove(foundMaterial);
                }
            }
            return internalMaterialTypes;
        }

        /// <summary>
        /// Decides whether the material must be replaced to match matType. A null type never
        /// triggers a replacement; a missing material or a different class always does; a matching
        /// class does only when the type's ParamsAreValid rejects the data model.
        /// </summary>
        private bool MaterialIsDifferentFromType(MaterialType matType)
        {
            if (matType == null)
            {
                return false;
            }

            if (DataModel.Material == null || DataModel.Material.GetType() != matType.Type)
            {
                // if not setup with the new type and/or parameters we need to replace the material
                return true;
            }

            if (!materialType.ParamsAreValid(DataModel))
            {
                // if the parameters aren't valid we should replace the material as well
                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks the first entry of the material's class whose ParamCheck accepts the data model.
        /// Example: a ColorMaterial with Intensity 1.0 fails the emissive check (Intensity != 1.0)
        /// and matches Flat. With no material it leaves the selection unchanged.
        /// </summary>
        private void UpdateSelectedMaterialType()
        {
            Dispatcher?.VerifyAccess();

            if (DataModel.Material == null)
            {
                return;
            }

            MaterialType foundMaterialType =
                materialTypes.Where(x => x.Type == DataModel.Material.GetType()).FirstOrDefault(x => x.ParamCheck == null || x.ParamCheck(DataModel));

            if (foundMaterialType != null)
            {
                // This goes through the MaterialType setter. For an entry that matches,
                // MaterialIsDifferentFromType normally reports no difference, so the material is
                // not converted again.
                MaterialType = foundMaterialType;
                AdditionalInfo1 = foundMaterialType.Name;
            }
            else
            {
                // A class that appears in no entry still gets a selection, built from the
                // material's own type name. That selection is not added to the picker list.
                MaterialType =
                    new MaterialType
                    {
                        Name = DataModel.Material.MaterialType,
                        Type = DataModel.Material.GetType()
                    };
                AdditionalInfo1 = DataModel.Material.MaterialType;
            }
        }

        /// <summary>
        /// Replaces the user material editor to match the selected type. The old editor's handler
        /// is unhooked before the swap and the new one's hooked after, so only the current editor
        /// can raise IsTextured here.
        /// </summary>
        private void UpdateMaterialViewModel()
        {
            Dispatcher?.VerifyAccess();

            if (userMaterialViewModel != null)
            {
                userMaterialViewModel.PropertyChanged -= OnUserMaterialViewModelPropertyChanged;
            }

            if (DataModel.Material != null)
            {
                // Multi-layer materials get the layer editor, which takes the document view model
                // and animation data provider; every other class gets the single-material editor.
                if (MaterialType.Type == typeof(MultiLayerRuntimeMaterial))
                {
                    UserMaterialViewModel = new UserMultiLayerMaterialViewModel(changer,
                                                           projectPackageDataStoreProvider,
                                                           currentViewportContextProvider,
                                                           nodeThumbnailQueue, userSettings,
                                                           animationAssetAccessor,
                                                           positionChanger,
                                                           developerSettings,
                                                           _documentViewModel,
                                                           ProductSettings,
                                                           _animationDataProvider)
                    {
                        DataModel = DataModel
                    };
                }
                else
                {
                    UserMaterialViewModel = new UserMaterialViewModel(changer,
                                                           projectPackageDataStoreProvider,
                                                           currentViewportContextProvider,
                                                           nodeThumbnailQueue, userSettings,
                                                           animationAssetAccessor,
                                                           positionChanger,
                                                           developerSettings,
                                                           FeatureSettings,
                                                           ProductSettings)
                    {
                        DataModel = DataModel
                    };
                }
            }
            else
            {
                UserMaterialViewModel = null;
            }


            if (userMaterialViewModel != null)
            {
                userMaterialViewModel.PropertyChanged += OnUserMaterialViewModelPropertyChanged;
            }
        }

        /// <summary>
        /// Layers only changes on the multi-layer editor. IsTextured is re-raised because
        /// FindAnyTextureViewModel searches those layers.
        /// </summary>
        private void OnUserMaterialViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //When a change occurs in user material view model, update the reference to its property. It should only
            //occur with multilayer materials
            if (e.PropertyName == "Layers")
            {
                RaisePropertyChanged("IsTextured");
            }
        }


        /// <summary>
        /// Central handler for data model changes. Events from other threads are re-posted to the
        /// dispatcher and handled there; each branch refreshes only what the named property
        /// affects.
        /// </summary>
        public override void DataModelMaterialNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new PropertyChangedDelegate(DataModelMaterialNodePropertyChanged), sender, e);
                return;
            }

            Dispatcher?.VerifyAccess();

            // The material object itself changed, for example after the changer stored a converted
            // material. The type is reselected only when the selection no longer fits, while the
            // editor and all slot availability flags are always refreshed.
            if (e.PropertyName == NODE_TYPE_NAME)
            {
                if (MaterialIsDifferentFromType(materialType))
                {
                    UpdateSelectedMaterialType();
                }
                UpdateMaterialViewModel();
                RaisePropertyChanged("CanUseDiffuseMap");
                RaisePropertyChanged("CanUseMetallicMap");
                RaisePropertyChanged("CanUseRoughnessMap");
                RaisePropertyChanged("CanUseSpecularMap");
                RaisePropertyChanged("CanUseBumpMap");
                RaisePropertyChanged("CanUseTransparencyMap");
                RaisePropertyChanged("CanUseAnisotropicMap");
                RaisePropertyChanged("UserMaterialViewModel");
                RaisePropertyChanged("RoughnessTextureTabName");
            }
            else if (e.PropertyName == "DiffuseMap")
            {
                UpdateDiffuseMap();
            }
            else if (e.PropertyName == "SpecularMap")
            {
                UpdateSpecularMap();
            }
            else if (e.PropertyName == "MetallicMap")
            {
                UpdateMetallicMap();
            }
            else if (e.PropertyName == "RoughnessMap")
            {
                UpdateRoughnessMap();
            }
            else if (e.PropertyName == "TransparencyMap")
            {
                UpdateTransparencyMap();
            }
            else if (e.PropertyName == "BumpMap")
            {
                UpdateBumpMap();
            }
            else if (e.PropertyName == "AnisotropicMap")
            {
                UpdateAnisotropicMap();
            }
            else if (e.PropertyName == "BumpAsDisplacement")
            {
                RaisePropertyChanged("BumpAsDisplacement");
                if (bumpMap != null)
                {
                    bumpMap.RaisePropertyChanged("BumpAsDisplacement");
                }
            }
            else if (e.PropertyName == "Animations")
            {
                if (DataModel != null && DataModel.Animations != null)
                {
                    DataModel.Animations.CollectionChanged += DataModelAnimationsCollectionChanged;

                    DetermineIsAnimated();
                }
            }
            else if (e.PropertyName == "LinkAlphaToDiffuse")
            {
                RaisePropertyChanged("LinkAlphaToDiffuse");
            }
        }
    }

}
