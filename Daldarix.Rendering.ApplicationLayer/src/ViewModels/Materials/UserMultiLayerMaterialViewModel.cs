/*
 * Keeps an observable list of layer view models in step with the material sequence of a
 * multi-layer runtime material, in both directions. Setting DataModel rebuilds the list by
 * matching each sequence entry's Guid against the document's materials. Edits made through the
 * add, remove and move commands raise CollectionChanged, and OnLayersCollectionChanged then clones
 * the runtime material, rebuilds its sequences from the list and writes the clone back through the
 * changer. A change reported by the runtime material rebuilds the list again with the list handler
 * detached, so that rebuild does not write back.
 */
using Daldarix.Common.Animation.AnimationUi;
using Daldarix.Common.Asset;
using Daldarix.Common.Base.Diagnostics;
using Daldarix.Common.DataModel.DataModels;
using Daldarix.Common.DataModel.DataProvider;
using Daldarix.Common.DataModel.Interfaces;
using Daldarix.Common.Graphics;
using Daldarix.Common.Interfaces;
using Daldarix.Common.Interfaces.Draw;
using Daldarix.Common.Interfaces.System;
using Daldarix.Common.Interfaces.Thumbnail;
using Daldarix.Common.Project.Base;
using Daldarix.Presentation.BasicControls;
using Daldarix.LorbeTra.Manipulate.Interfaces;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using static Daldarix.LocalizationResources.MaterialResources.MaterialResource;

namespace Daldarix.Rendering.ApplicationLayer.ViewModels.Materials
{
    public class UserMultiLayerMaterialViewModel : BaseUserMaterialViewModel
    {
        /// <summary>
        /// Upper bound on layers: AddMaterial and CanAddMaterialHandler refuse a fifth layer, and
        /// MoveMaterialLayerDownHandler also bounds its target index by it.
        /// </summary>
        private const int MaxLayerCount = 4;

        private static readonly ILog Log = LogManager.GetLogger();
        private DocumentViewModel documentViewModel;
        /// <summary>
        /// Used only by OnLayerMaterialChanged, to find the document counterpart of DataModel.
        /// </summary>
        public IAnimationDataProvider _animationDataProvider;
        private ParameterizedDelegateCommand addMaterialCommand;
        private ParameterizedDelegateCommand removeMaterial;
        private ParameterizedDelegateCommand moveMaterialLayerUp;
        private ParameterizedDelegateCommand moveMaterialLayerDown;
        /// <summary>
        /// The order of this list is the layer order written into MaterialSequence.
        /// </summary>
        private readonly ObservableCollection<BaseMaterialViewModel> layers = new ObservableCollection<BaseMaterialViewModel>();

        public UserMultiLayerMaterialViewModel(
            IUiChanger changer,
            IProjectPackageDataStoreProvider projectDataStoreProvider,
            ICurrentViewportContextProvider currentViewportContextProvider,
            IThumbnailQueue<IBaseDataModel> nodeThumbnailQueue,
            IUserSettings userSettings,
            IAnimationAssetAccessor animationAssetAccessor,
            IUiPositionChanger positionChanger,
            IDeveloperSettings developerSettings, 
            DocumentViewModel documentViewModel,
            IComposerProductSettings productSettings,
            IAnimationDataProvider animationDataProvider)
            : base(changer, projectDataStoreProvider, currentViewportContextProvider, nodeThumbnailQueue, userSettings, 
                  animationAssetAccessor, positionChanger, developerSettings, productSettings)
        {
            this.documentViewModel = documentViewModel;
            _animationDataProvider = animationDataProvider;
        }

        public override IInventoryMaterialDataModel DataModel
        {
            set
            {
                // The base setter runs first so that MultiLayerDataModel below reads the material
                // of the new value.
                base.DataModel = value;
                // The list handler is detached while the list is cleared and refilled, so loading
                // a data model does not write a new runtime material back through the changer.
                layers.CollectionChanged -= OnLayersCollectionChanged;
                layers.Clear();

                // Entries with no Guid match in the document's materials are skipped without a log
                // entry, and null entries are logged. AddMaterial also applies the layer limit, so
                // a sequence of six materials yields at most four layers.
                foreach (IInventoryMaterialDataModel material in MultiLayerDataModel.MaterialSequence)
                {
                    if (material != null)
                    {
                        var selectionMaterialViewModel = documentViewModel.Materials.FirstOrDefault(
                            mvm => mvm.DataModel.Guid == material.Guid);
                        if (selectionMaterialViewModel != null)
                        {
                            selectionMaterialViewModel.IsMultiLayerMaterialLayer = true;
                            AddMaterial(selectionMaterialViewModel);
                        }
                    }
                    else
                    {
                        Log.Info($"{M_Missing_Material}: {M_Multilayer_Missing_Material}.");
                    }
                }

                // Detached above and attached again here, so one handler stays attached however
                // often DataModel is set.
                layers.CollectionChanged += OnLayersCollectionChanged;

                if (MultiLayerDataModel != null)
                {
                    // Changes made on the runtime-material side are routed to
                    // OnRuntimeMaterialChanged, which rebuilds the list.
                    MultiLayerDataModel.OnCollectionChanged += OnRuntimeMaterialChanged;
                }
            }
        }

        public MultiLayerRuntimeMaterial MultiLayerDataModel
        {
            get
            {
                // Null when there is no DataModel or when its material is not a
                // MultiLayerRuntimeMaterial.
                return (DataModel != null) ? DataModel.Material as MultiLayerRuntimeMaterial : null;
            }
        }

        public ObservableCollection<BaseMaterialViewModel> Layers => layers;

        public ParameterizedDelegateCommand AddMaterialCommand
        {
            get
            {
                // The command is created once and reused, so the Invalidate calls in
                // OnLayersCollectionChanged reach the same instance the view is bound to.
                if (addMaterialCommand == null)
                {
                    addMaterialCommand = new ParameterizedDelegateCommand(
                        AddMaterial,
                        CanAddMaterialHandler);
                }

                return addMaterialCommand;
            }
        }

        public ParameterizedDelegateCommand RemoveMaterial
        {
            get
            {
                if (removeMaterial == null)
                {
                    removeMaterial = new ParameterizedDelegateCommand(
                        RemoveMaterialHandler,
                        CanRemoveMaterialHandler);
                }

                return removeMaterial;
            }
        }

        public ParameterizedDelegateCommand MoveMaterialLayerUp
        {
            get
            {
                if (moveMaterialLayerUp == null)
                {
                    moveMaterialLayerUp = new ParameterizedDelegateCommand(
                        MoveMaterialLayerUpHandler,
                        CanMoveMaterialLayerUpHandler);
                }

                return moveMaterialLayerUp;
            }
        }

        public ParameterizedDelegateCommand MoveMaterialLayerDown
        {
            get
            {
                if (moveMaterialLayerDown == null)
                {
                    moveMaterialLayerDown = new ParameterizedDelegateCommand(
                        MoveMaterialLayerDownHandler,
                        CanMoveMaterialLayerDownHandler);
                }

                return moveMaterialLayerDown;
            }
        }

        private void AddMaterial(object param)
        {
            // Rejects null, a full list, and a multi-layer material, so layers cannot nest. The
            // PropertyChanged subscription lets edits to a layer's material reach
            // OnLayerMaterialChanged.
            BaseMaterialViewModel material = param as BaseMaterialViewModel;

            if (material == null || layers.Count >= MaxLayerCount || material.MaterialType.Type == typeof(MultiLayerRuntimeMaterial))
            {
                return;
            }

            material.IsMultiLayerMaterialLayer = true;
            material.DataModel.PropertyChanged += OnLayerMaterialChanged;

            layers.Add(material);
        }

        private bool CanAddMaterialHandler(object param)
        {
            BaseMaterialViewModel material = param as BaseMaterialViewModel;

            // Uses the same conditions as AddMaterial, so the command's enabled state matches what
            // AddMaterial accepts.
            return material != null && layers.Count < MaxLayerCount && material.MaterialType.Type != typeof(MultiLayerRuntimeMaterial);
        }

        private void RemoveMaterialHandler(object param)
        {
            BaseMaterialViewModel material = param as BaseMaterialViewModel;

            if (material == null)
            {
                return;
            }

            // Only list members are unflagged and unsubscribed. A view model that is not in the
            // list is left untouched.
            if (layers.Contains(material))
            {
                material.IsMultiLayerMaterialLayer = false;
                material.DataModel.PropertyChanged -= OnLayerMaterialChanged;
                layers.Remove(material);
            }
        }

        private bool CanRemoveMaterialHandler(object param)
        {
            // Enabled whenever any layer exists, even if param is not in the list. In that case
            // the handler does nothing.
            return (param is BaseMaterialViewModel) && layers.Count > 0;
        }

        private void MoveMaterialLayerUpHandler(object param)
        {
            var material = param as BaseMaterialViewModel;

            if (material == null || !layers.Contains(material))
            {
                return;
            }

            int index = layers.IndexOf(material);

            // Index 0 is the first layer, so moving the first layer up does nothing.
            if (index > 0)
            {
                layers.Move(index, index - 1);
            }
        }

        private bool CanMoveMaterialLayerUpHandler(object param)
        {
            // Always enabled. The handler itself ignores moves past either end.
            return true;
        }

        private void MoveMaterialLayerDownHandler(object param)
        {
            var material = param as BaseMaterialViewModel;

            if (material == null || !layers.Contains(material))
            {
                return;
            }

            int index = layers.IndexOf(material);

            // For example, with 3 layers a layer at index 1 moves to 2, but a layer at index 2
            // fails 3 < 3 and stays where it is.
            if (index + 1 < Math.Min(layers.Count, MaxLayerCount))
            {
                layers.Move(index, index + 1);
            }
        }

        private bool CanMoveMaterialLayerDownHandler(object param)
        {
            return true;
        }

        private void OnLayersCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Detached so the write below does not come back into OnRuntimeMaterialChanged and
            // rebuild the list in the middle of this handler.
            MultiLayerDataModel.OnCollectionChanged -= OnRuntimeMaterialChanged;
            // The current runtime material is cloned rather than edited in place, so the changer
            // receives a new value for DataModel.Material.
            var newMlrm = (MultiLayerRuntimeMaterial)MultiLayerDataModel.Clone();

            // The three sequences are rebuilt in parallel, one entry per layer. Every layer gets
            // the Add operation and InvSourceAlpha destination blend, so any blend settings held
            // before are replaced.
            newMlrm.MaterialSequence.Clear();
            newMlrm.DestinationBlend.Clear();
            newMlrm.BlendSequence.Clear();

            foreach (var layerVm in layers)
            {
                newMlrm.MaterialSequence.Add(layerVm.DataModel);
                newMlrm.BlendSequence.Add(BlendOperation.Add);
                newMlrm.DestinationBlend.Add(Blend.InvSourceAlpha);
            }

            changer.ChangeProperty(DataModel, nameof(DataModel.Material), newMlrm);

            // Re-evaluates the enabled state of each command against the new layer count.
            AddMaterialCommand.Invalidate();
            RemoveMaterial.Invalidate();
            MoveMaterialLayerUp.Invalidate();
            MoveMaterialLayerDown.Invalidate();

            // Subscribes to whatever MultiLayerDataModel returns after the change was written.
            if (MultiLayerDataModel != null)
            {
                MultiLayerDataModel.OnCollectionChanged += OnRuntimeMaterialChanged;
            }

            RaisePropertyChanged(nameof(Layers));
        }

        private void OnRuntimeMaterialChanged(object sender, EventArgs e)
        {
            // Layers are taken from the sender's sequence rather than from MultiLayerDataModel.
            var multiLayerMaterial = sender as MultiLayerRuntimeMaterial;
            // Layers is rebuilt from the runtime material without the CollectionChanged path
            // writing back, since the layers handler is detached during the rebuild.
            layers.CollectionChanged -= OnLayersCollectionChanged;
            layers.Clear();
            foreach (var material in multiLayerMaterial.MaterialSequence)
            {
                var selectionMaterialViewModel = documentViewModel.Materials.FirstOrDefault(
                    mvm => mvm.DataModel.Guid == material.Guid);

                if (selectionMaterialViewModel != null)
                {
                    selectionMaterialViewModel.IsMultiLayerMaterialLayer = true;
                    // Entries are added directly rather than through AddMaterial, so the layer
                    // limit and the OnLayerMaterialChanged subscription are not applied on this
                    // path.
                    layers.Add(selectionMaterialViewModel);
                }
            }

            layers.CollectionChanged += OnLayersCollectionChanged;

            RaisePropertyChanged(nameof(Layers));
        }

        private void OnLayerMaterialChanged(object sender, EventArgs e)
        {
            // Maps this multi-layer DataModel, not the layer that changed, to its document
            // counterpart and forces a material property change there. A null mapping result does
            // nothing.
            var materialInProject = (InventoryMaterialDataModel)_animationDataProvider.GetMappedDataModelAnimationToDocument(DataModel);
            materialInProject?.ForceMaterialPropertyChanged();
        }
    }
}
